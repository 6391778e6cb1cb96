/*
 * Works out the episode guide from what is on disk and saves the script. Read reports a fixed list
 * of steps, each settled by file checks, plan marks or renders, and Next picks the first one whose
 * Xong is false. ReadScriptFile turns plain text or a .docx into text. SaveScript normalises that
 * text, adds the header when it is missing, and writes the script and its spoken part.
 */
using SelviVan.Plan;
using Resources;

namespace SelviVan.Store;

/// <summary>
/// One step of the episode guide.
/// </summary>
public sealed record StepState(StepKey Key, string Ten, bool Xong, string GhiChu);

/// <summary>
/// The episode guide's steps, detected from the files in the episode folder; reading never writes.
/// </summary>
public static partial class EpisodeSteps
{
    /// <summary>The script inside the episode's script folder.</summary>
    public static string ScriptFile(string root) => Path.Combine(root, "script", StringTable.CachedText202());

    public static string VoiceFile(string root) => Path.Combine(root, "script", StringTable.CachedText203());

    public static string WrittenScript(string root) => Path.Combine(root, ".akit", StringTable.CachedText202());

    public static IReadOnlyList<StepState> Read(string root)
    {
        var scriptDir = Path.Combine(root, "script");
        var planFile = new PlanPaths(root).Plan;
        var planExists = File.Exists(planFile);
        var hasMarks = false;
        if (planExists)
        {
            // Only an existing attachedPack.marks sets hasMarks. An I/O, JSON or data error while
            // loading leaves it false, and other exceptions propagate.
            try { hasMarks = PlanDoc.Load(planFile).Root["attachedPack"]?["marks"] != null; }
            catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException or InvalidDataException) { }
        }
        // Needs the renders folder and at least one file in it that matches the pattern;
        // subfolders are not searched.
        var hasRenders = Directory.Exists(Path.Combine(scriptDir, "renders"))
            && Directory.EnumerateFiles(Path.Combine(scriptDir, "renders"), StringTable.CachedText207()).Any();

        // The order here is the guide order that Next walks.
        return
        [
            new StepState(StepKey.KichBan, StringTable.CachedText208(),
                Has("script", StringTable.CachedText202()),
                StringTable.CachedText209()),
            new StepState(StepKey.Giong, StringTable.CachedText210(),
                planExists, StringTable.CachedText211()),
            new StepState(StepKey.PhanTich, StringTable.CachedText212(),
                Has("script", StringTable.CachedText213()) && Has("script", StringTable.CachedText214()),
                StringTable.CachedText215()),
            new StepState(StepKey.Nguon, StringTable.CachedText216(),
                Has("script", StringTable.CachedText217(), StringTable.CachedText218()),
                StringTable.CachedText219()),
            new StepState(StepKey.Anh, StringTable.CachedText220(),
                Has("script", StringTable.CachedText221(), StringTable.CachedText222()),
                StringTable.CachedText223()),
            new StepState(StepKey.LapPlan, StringTable.CachedText224(), hasMarks, StringTable.CachedText225()),
            new StepState(StepKey.Dung, StringTable.CachedText226(), hasRenders, StringTable.CachedText227()),
        ];

        bool Has(params string[] parts) => File.Exists(Path.Combine([root, .. parts]));
    }

    /// <summary>
    /// Returns null when every step is done.
    /// </summary>
    public static StepState Next(string root) => Read(root).FirstOrDefault(s => !s.Xong)!;

    /// <summary>
    /// The heading of the script's first block; a script saved without it gets the header
    /// put in front.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("^## KHỐI A\\b", System.Text.RegularExpressions.RegexOptions.Multiline)]
    private static partial System.Text.RegularExpressions.Regex TatKhoiA();

    /// <summary>Read the script as text; a .docx gives its paragraphs, one per line.</summary>
    public static string ReadScriptFile(string? file)
    {
        // The extension test ignores case, and any other extension is read whole as UTF-8 text.
        if (!Path.GetExtension(file!).Equals(StringTable.CachedText228(), StringComparison.OrdinalIgnoreCase))
            return File.ReadAllText(file!, System.Text.Encoding.UTF8);
        using var zip = System.IO.Compression.ZipFile.OpenRead(file!);
        using var stream = (zip.GetEntry(StringTable.CachedText229()) ?? throw new InvalidDataException(StringTable.CachedText230())).Open();
        System.Xml.Linq.XNamespace ns = StringTable.CachedText231();
        // Each paragraph becomes one line made of its text runs joined without separators, so
        // empty paragraphs give empty lines.
        var paragraphs = System.Xml.Linq.XDocument.Load(stream).Descendants(ns + StringTable.CachedText232())
            .Select(p => string.Concat(p.Descendants(ns + StringTable.Ju()).Select(t => t.Value)));
        return string.Join("\n", paragraphs);
    }

    /// <summary>
    /// Save the script and its spoken part; a changed script is refused once the episode has a plan.
    /// </summary>
    public static void SaveScript(string root, string text)
    {
        // Line endings become \n before trimming, so input that is only whitespace is rejected.
        var normalized = text.Replace("\r\n", "\n").Trim();
        if (normalized.Length == 0) throw new InvalidDataException(StringTable.CachedText233());
        // The pattern matches at the start of any line, so the header is added only when no line
        // opens the first block.
        var markdown = TatKhoiA().IsMatch(normalized)
            ? normalized + "\n"
            : StringTable.CachedText234() + normalized + "\n";
        var spoken = NewEpisode.SpokenPart(markdown);
        var scriptDir = Path.Combine(root, "script");
        var file = ScriptFile(root);
        // The save is refused only when a script exists, its text differs from the new one, and a
        // plan exists. Saving identical text, or any text before a plan exists, goes through.
        if (File.Exists(file)
            && File.ReadAllText(file, System.Text.Encoding.UTF8).Replace("\r\n", "\n") != markdown
            && File.Exists(new PlanPaths(root).Plan))
            throw new InvalidOperationException(StringTable.CachedText235());
        Directory.CreateDirectory(scriptDir);
        // Both files are UTF-8 without a byte-order mark, and the script is written before its
        // spoken part.
        File.WriteAllText(file, markdown, new System.Text.UTF8Encoding(false));
        File.WriteAllText(Path.Combine(scriptDir, StringTable.CachedText236()), spoken, new System.Text.UTF8Encoding(false));
    }
}
