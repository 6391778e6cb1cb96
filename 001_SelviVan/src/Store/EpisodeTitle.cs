using System.Text;
using SelviVan.Plan;
using System.Text.Json.Nodes;
using Resources;

namespace SelviVan.Store;

/// <summary>
/// The episode's human title, for the episode table: the title it was saved with, else the
/// script's own title line, else the folder name. The slug stays the machine handle.
/// </summary>
public static class EpisodeTitle
{
    public static string FileOf(string root) => Path.Combine(root, StringTable.CachedText237());

    /// <summary>
    /// Record the display title an episode was created with.
    /// </summary>
    public static void Save(string root, string title)
    {
        var t = Normalize(title);
        // A blank title writes nothing, so Of falls back to the script or folder name.
        if (t.Length == 0) return;
        Directory.CreateDirectory(root);
        File.WriteAllText(FileOf(root), t, new UTF8Encoding(false));
    }

    public static string Of(string root)
    {
        try
        {
            if (File.Exists(FileOf(root)))
            {
                var saved = Normalize(File.ReadAllText(FileOf(root)));
                if (saved.Length > 0) return saved;
            }
            foreach (var file in new[] { EpisodeSteps.ScriptFile(root), EpisodeSteps.WrittenScript(root) })
            {
                if (!File.Exists(file)) continue;
                // Only the first 40 lines are searched for a title line.
                foreach (var raw in File.ReadLines(file).Take(40))
                {
                    var t = raw.Trim();
                    if (!t.StartsWith(StringTable.CachedText238(), StringComparison.Ordinal)) continue;
                    // Drops the two-character heading marker before normalizing.
                    var title = Normalize(t[2..]);
                    // Title lines starting with the excluded prefix are skipped,
                    // case-insensitively.
                    if (title.Length > 0 && !title.StartsWith(StringTable.CachedText239(), StringComparison.OrdinalIgnoreCase))
                        return title;
                }
            }
        }
        catch (IOException) { /* a busy file shouldn't break the list */ }
        // nothing usable: fall back to the folder name
        var fallback = Path.GetFileName(root.TrimEnd('\\', '/')).Replace('-', ' ').Trim();
        return fallback.Length == 0 ? StringTable.CachedText240() : char.ToUpper(fallback[0]) + fallback[1..];
    }

    private static string Normalize(string? text)
    {
        // Collapses line breaks and runs of spaces to single spaces, then strips heading and bold
        // marks at the ends.
        var raw = string.Join(' ',
            (text ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ')
                .Split(' ', StringSplitOptions.RemoveEmptyEntries)).Trim('#', ' ', '*');
        // Titles longer than 80 characters are cut at 80, trimmed and given a suffix.
        if (raw.Length <= 80) return raw;
        return raw[..80].TrimEnd() + StringTable.CachedText117();
    }
}
