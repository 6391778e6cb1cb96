using System.Text.RegularExpressions;
using Resources;

namespace SelviVan.Text;

/// <summary>
/// What the tool actually said about a job, without its noise.
/// </summary>
public static partial class ToolFindings
{
    public const int Max = 4000;

    [GeneratedRegex(@"\.c?js:\d+$")]
    private static partial Regex ScriptLocation();

    [GeneratedRegex(@"^\s*(Rendered|Encoded|Stitched|Bundling|Bundled|Downloading|Nghe tiếng|Ghép)\b.*(\d+\s*/\s*\d+|\d+\s*%)\s*$")]
    private static partial Regex ProgressLine();

    /// <summary>
    /// What remotion printed about a stage: its non-blank lines without stack frames,
    /// caret markers and script locations, cut at <see cref="Max"/>.
    /// </summary>
    public static string Of(IEnumerable<string> lines)
    {
        // Stack frames, caret markers and lines ending in a script location are removed before
        // joining. Blank lines are removed too.
        var kept = lines.Where(c => !string.IsNullOrWhiteSpace(c))
                        .Where(c => !c.TrimStart().StartsWith("at ", StringComparison.Ordinal)
                                 && !c.Contains(StringTable.CachedText1956(), StringComparison.Ordinal)
                                 && !c.TrimStart().StartsWith('^') && !c.StartsWith(StringTable.CachedText1957(), StringComparison.Ordinal) && !ScriptLocation().IsMatch(c));
        var text = string.Join(StringTable.CachedText70(), kept).Trim();
        // Output is cut to Max characters, and a trailing mark shows where the cut was made.
        return text.Length <= Max ? text : text[..Max] + StringTable.CachedText146();
    }

    /// <summary>
    /// A short account of what one process printed: its first and last lines,
    /// without progress counters and noise, cut at <paramref name="max"/>.
    /// </summary>
    public static string Summary(IEnumerable<string> lines, int head = 6, int tail = 4, int max = 900)
    {
        var text = lines.Select(c => c.TrimEnd('\r'))
            .Where(c => !string.IsNullOrWhiteSpace(c) && !c.TrimStart().StartsWith("[+]", StringComparison.Ordinal)
                     && !c.TrimStart().StartsWith("req=", StringComparison.Ordinal)
                     && !c.TrimStart().StartsWith("waiting for ", StringComparison.Ordinal)
                     && !((c.Length > 300 && c.Contains(StringTable.CachedText1956(), StringComparison.Ordinal))) && !c.TrimStart().StartsWith('^') && !c.StartsWith(StringTable.CachedText1957(), StringComparison.Ordinal) && !ProgressLine().IsMatch(c))
            .Select(c => c.Trim()).ToList();
        var h = text.Take(head).ToList();
        // The tail starts no earlier than the head ends, so no line appears twice. With six lines
        // or fewer, the tail is empty.
        var t = text.Skip(Math.Max(head, text.Count - tail)).ToList();
        // A gap marker is placed between head and tail only when lines were actually skipped,
        // meaning the count is above head + tail. Otherwise a plain separator is used, or nothing
        // if the tail is empty.
        var body = string.Join(StringTable.CachedText147(), h) + (text.Count > head + tail ? StringTable.CachedText148() : t.Count > 0 ? StringTable.CachedText147() : StringTable.CachedText66()) + string.Join(StringTable.CachedText147(), t);
        return body.Length <= max ? body : body[..max] + StringTable.CachedText117();
    }
}
