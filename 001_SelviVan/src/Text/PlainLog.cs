using System.Globalization;
using System.Text.RegularExpressions;
using Resources;

namespace SelviVan.Text;

/// <summary>
/// Turns the remotion CLI's technical chatter into plain language.
/// </summary>
public sealed partial class PlainLog
{
    /// <summary>
    /// Opening line → plain-language caption and its share of the whole walk.
    /// </summary>
    static readonly (string Match, string Text, double Share)[] StepTable =
    [
        (StringTable.CachedText132(), StringTable.CachedText133(), 0.62),
        (StringTable.CachedText134(), StringTable.CachedText135(), 0.04),
        (StringTable.CachedText136(), StringTable.CachedText137(), 0.06),
        (StringTable.CachedText138(), StringTable.CachedText139(), 0.06),
        (StringTable.CachedText140(), StringTable.CachedText141(), 0.10),
        (StringTable.CachedText142(), StringTable.CachedText143(), 0.07),
        (StringTable.CachedText144(), StringTable.CachedText145(), 0.05),
    ];

    /// <summary>One track's alignment summary: cue count and share of syllables aligned.</summary>
    [GeneratedRegex(@"^[a-z0-9-]+:\s+(\d+)\s+cue,\s+\d+/\d+\s+âm tiết khớp\s+\(([\d.]+)\s*%\)")]
    private static partial Regex AlignSummary();

    /// <summary>An intro's alignment summary: share of syllables aligned.</summary>
    [GeneratedRegex(@"^[a-z0-9-]+:\s+\d+/\d+\s+syllables aligned\s+\(([\d.]+)\s*%")]
    private static partial Regex IntroAlign();

    /// <summary>A frame plan line.</summary>
    [GeneratedRegex(@"^[a-z0-9-]+:\s+\d+\s+frames\s+·\s+rest")]
    private static partial Regex Plan();

    /// <summary>
    /// Any line that is from the machine rather than from us: a tool's own command,
    /// a status tag, a metric.
    /// </summary>
    [GeneratedRegex(@"^[a-z0-9]+(?:-[a-z0-9]+)*:\s|\b(frames?|cue|syll\w*|rest|detected|reused)\b")]
    private static partial Regex Telemetry();

    /// <summary>A bare progress percentage.</summary>
    [GeneratedRegex(@"^(?:Nghe tiếng|Đang nghe lời đọc|Tiến độ)\s*:?\s*(\d{1,3})\s*%$", RegexOptions.IgnoreCase)]
    private static partial Regex PercentLine();

    /// <summary>"rig: 50 detected, 0 reused".</summary>
    [GeneratedRegex(@"^rig:\s+(\d+)\s+detected,\s+(\d+)\s+reused")]
    private static partial Regex RigLine();

    /// <summary>"bundle.js", "/bundle/", backslashed paths, extensions, errors, label-less lines.</summary>
    [GeneratedRegex(@"[A-Za-z]:\\|\\\\|/[a-z0-9_.-]+/|" +
                    @"\.(bin|exe|dll|json|ts|tsx|js|mjs|cjs|wav|mp4|png|md|txt|zip)\b|" +
                    @"\b(whisper|ffmpeg|ffprobe|remotion|node|npm|npx|tsx|mcp|conpty|webview|chromium|playwright|ggml|bundle|bundling|stack|exception|error|warn|http|https)\b|" +
                    @"^\s*at\s|[{}\[\]<>]|" +
                    @"Model nghe", RegexOptions.IgnoreCase)]
    private static partial Regex TechLine();

    string? _step;
    int _active = -1;
    readonly HashSet<int> _done = [];
    bool _replaying;
    DateTime _stepStarted;
    readonly Func<DateTime> _now;

    public PlainLog(Func<DateTime>? now = null) => _now = now ?? (() => DateTime.Now);

    /// <summary>How long a step took, in words ("4 phút 5 giây").</summary>
    public static string Duration(TimeSpan t)
        => t.TotalSeconds < 60 ? $"{Math.Max(1, (int)Math.Round(t.TotalSeconds))} giây"
            : t.TotalMinutes < 60 ? $"{(int)t.TotalMinutes} phút {t.Seconds} giây"
            : $"{(int)t.TotalHours} giờ {t.Minutes} phút";

    string? Commit()
    {
        if (_step == null) return null;
        // The elapsed time runs from the last step start to now. A step with no open caption
        // yields nothing.
        var line = Head(_step) + StringTable.CachedText112() + Duration(_now() - _stepStarted) + StringTable.CachedText113();
        // Only table steps are recorded as done. Unlisted steps carry -1 and are never replayed.
        if (_active >= 0) _done.Add(_active);
        _step = null;
        return line;
    }

    /// <summary>Drops the leading "in progress" word from a caption and capitalises what follows.</summary>
    static string Head(string text)
    {
        const string Passive = "Đang ";
        if (!text.StartsWith(Passive, StringComparison.Ordinal)) return text;
        // Index 5 is the first character after the five-character prefix.
        return char.ToUpper(text[5]) + text[6..];
    }

    /// <summary>Absorbs one console line into the rewritable caption line beneath the header. Returns what the
    /// viewer should show, or <c>null</c> when the line is noise. Called once, in order, on every console line.</summary>
    public PlainUpdate? Take(string? raw)
    {
        var line = (raw ?? "").Trim();
        if (line.Length == 0) return null;

        // Overall fraction is the sum of the shares of all earlier steps plus this step's share
        // scaled by sub. For example, step 2 at half gives 0.62 + 0.04 + 0.06 × 0.5 = 0.69. The
        // shares add up to 1.0, and the clamp keeps the result in range.
        static double Progress(int i, double sub) =>
            Math.Clamp(StepTable.Take(i).Sum(s => s.Share) + StepTable[i].Share * sub, 0, 1);

        if (line.StartsWith("▶", StringComparison.Ordinal))
        {
            line = line.TrimStart('▶', ' ');
            // Finds the first table row whose match text opens the line, ignoring case. A line
            // that fits no row gives -1, and then no share or step count is reported.
            var i = Array.FindIndex(StepTable, s => line.StartsWith(s.Match, StringComparison.OrdinalIgnoreCase));
            // A step that already finished and starts again is treated as replayed. The running
            // step is closed and the bar jumps to that step's end, but no new caption opens.
            if (i >= 0 && _done.Contains(i))
            {
                var done = Commit();
                // While the flag is set, every later line up to the closing check line is dropped
                // as noise.
                _replaying = true;
                _active = i;
                return done is null ? null : new PlainUpdate(null, done, null, Progress(i, 1), null);
            }
            _replaying = false;

            // A step not in the table is captioned with its own plain text, given the shared
            // prefix and a lower-case first letter. If even that is noise, a bare marker stands
            // in.
            var caption =
                i >= 0 ? StepTable[i].Text
                : Plainly(line) is { } p ? (p.StartsWith(StringTable.CachedText114(), StringComparison.Ordinal) ? p : StringTable.CachedText114() + char.ToLower(p[0]) + p[1..])
                : "▶ …";
            // Commit must run before _active and _step are replaced, or the finished step would be
            // credited to the wrong index and timed from the wrong start.
            var finished = Commit();
            _active = i;
            _step = caption;
            _stepStarted = _now();

            return new PlainUpdate(caption + StringTable.CachedText117(), finished, caption,
                i >= 0 ? Progress(i, 0) : double.NaN,
                i >= 0 ? (StringTable.CachedText118() + (i + 1) + StringTable.CachedText119() + StepTable.Length) : null);
        }

        if (_replaying && !line.StartsWith(StringTable.CachedText120(), StringComparison.Ordinal))
        {
            return null;
        }

        var percentLine = PercentLine().Match(line);
        if (percentLine.Success && _step != null)
        {
            // A captured value above 100 is capped at 100 %. Lines with more than three digits
            // never match the pattern at all.
            var percent = Math.Clamp(int.Parse(percentLine.Groups[1].Value) / 100.0, 0, 1);
            // Inside a known step, the percentage is mapped into that step's slice of the whole
            // run. Outside one, it stands as the overall fraction.
            return new PlainUpdate(null, _step + StringTable.CachedText121() + (int)Math.Round(percent * 100) + StringTable.CachedText122(), null,
                _active >= 0 ? Progress(_active, percent) : percent, null);
        }
        // The closing check line ends the run. It closes the last step, clears the active index
        // and reports completion as 1.0.
        if (line.StartsWith(StringTable.CachedText120(), StringComparison.Ordinal))
        {
            _replaying = false;
            var done = Commit();
            _active = -1;
            var headline = Plainly(line.TrimStart('✓', ' '));
            return new PlainUpdate(headline is null ? null : StringTable.CachedText123() + headline, done, null, 1.0, null);
        }

        var text = Plainly(line);
        return text is null ? null : new PlainUpdate(text, null, null, null, null);
    }

    /// <summary>Rewrites one tool line into plain words, or returns null when the line is noise.</summary>
    public static string? Plainly(string line)
    {
        var t = line.Trim();
        if (t.Length == 0) return null;

        var retold = Retold(t);
        // An empty result from Retold means the line is deliberately hidden. Null falls through to
        // the generic filters.
        if (retold is not null) return retold.Length == 0 ? null : retold;

        // Drop the machine's own chatter and keep anything that still reads as a sentence.
        if (TechLine().IsMatch(t) || Telemetry().IsMatch(t)) return null;
        // Pure-ASCII lines with more than eight letters are taken to be tool output and dropped.
        // Short ASCII fragments survive.
        if (!t.Any(c => c > 127) && t.Count(char.IsLetter) > 8) return null; // Diacritic-free words only the tool says — a log line in English.
        // Kept lines are cut to 160 characters, and a continuation mark is added.
        return t.Length > 160 ? t[..160] + StringTable.CachedText117() : t;
    }

    /// <summary>A concrete finding from the tools: counts and rates. <c>null</c> means "use the normal
    /// rewriting rule"; an empty string means "this line tells the viewer nothing".</summary>
    public static string? Retold(string t)
    {
        var inv = CultureInfo.InvariantCulture;

        if (AlignSummary().Match(t) is { Success: true } m)
            return StringTable.CachedText124() + Math.Round(double.Parse(m.Groups[2].Value, inv)).ToString(StringTable.CachedText125())
                + StringTable.CachedText126() + m.Groups[1].Value + StringTable.CachedText127();
        if (IntroAlign().Match(t) is { Success: true } intro)
            return StringTable.CachedText128() + Math.Round(double.Parse(intro.Groups[1].Value, inv)).ToString(StringTable.CachedText125()) + StringTable.CachedText129();
        if (RigLine().Match(t) is { Success: true } r)
            return StringTable.CachedText130() + (int.Parse(r.Groups[1].Value) + int.Parse(r.Groups[2].Value)) + StringTable.CachedText131();
        if (Plan().IsMatch(t))
            return StringTable.CachedText66();
        return null;
    }
}
