using System.Text.Json.Nodes;
using SelviVan.Plan;
using SelviVan.Render;

namespace SelviVan.Store;

/// <summary>
/// The voice files an episode can narrate with, kept in a folder under the root together with an index of them.
/// </summary>
public static class VoiceLibrary
{
    public static string Dir(string root) => Path.Combine(root, Props.VoiceDir);

    private static string Index(string root) => Path.Combine(Dir(root), Props.VoiceIndex);

    /// <summary>A voice length to the nearest second.</summary>
    public static string Duration(double seconds)
    {
        TimeSpan t = TimeSpan.FromSeconds(Math.Round(seconds));
        // Rounding first means 59.6 becomes one minute, not 59 seconds; 125 gives two minutes and
        // five seconds, and 120 gives the minutes-only form.
        return t.TotalMinutes < 1 ? $"{t.Seconds}{Props.VoiceSecondsUnit}"
            : t.Seconds == 0 ? $"{(int)t.TotalMinutes}{Props.VoiceMinutesUnit}"
            : $"{(int)t.TotalMinutes}{Props.VoiceMinSecondsUnit}{t.Seconds}{Props.VoiceSecondsUnit}";
    }

    /// <summary>
    /// Every voice the library holds whose file is still there, plus the recording an episode is set to use when the
    /// library has no copy of it, newest first. The recording's length comes from the optional provider and is zero
    /// without one.
    /// </summary>
    public static IReadOnlyList<VoiceEntry> List(string root, Func<string, double>? seconds = null)
    {
        var entries = Read(root).Where(e => File.Exists(e.File)).ToList();
        string recording = EpisodeSteps.VoiceFile(root);
        // The recording is added only when no library entry has the same content, so a copy kept
        // in the library is never listed twice.
        if (File.Exists(recording) && !entries.Any(e => SameFile(e.File, recording)))
            entries.Add(new VoiceEntry(recording, Props.VoiceRecording, null, File.GetLastWriteTime(recording),
                seconds != null ? seconds(recording) : 0));
        return entries.OrderByDescending(e => e.At).ToList();
    }

    /// <summary>Whether an episode is currently set to narrate with this file.</summary>
    public static bool InUse(string root, VoiceEntry e)
    {
        string take = EpisodeSteps.VoiceFile(root);
        return File.Exists(take) && SameFile(e.File, take);
    }

    /// <summary>
    /// Brings a file into the library by copying it.
    /// </summary>
    public static VoiceEntry Add(string root, string file, string kind, double seconds, string? origin = null)
    {
        string dir = Dir(root);
        Directory.CreateDirectory(dir);
        // Bringing the same file in twice should not leave two copies of it, so identical content reuses the one there.
        if (Read(root).FirstOrDefault(e => File.Exists(e.File) && SameFile(e.File, file)) is VoiceEntry existing) return existing;

        DateTime at = DateTime.Now;
        // The name holds the time to the second, so two adds of different content of one kind
        // within a second share a name and the later overwrites the earlier.
        string copy = Path.Combine(dir, $"{kind}-{at:yyyyMMdd-HHmmss}{Props.VoiceExtension}");
        // When the file being added already is the target path, copying onto itself would fail, so
        // the copy is skipped and the entry is only indexed.
        if (!Path.GetFullPath(file).Equals(Path.GetFullPath(copy), StringComparison.OrdinalIgnoreCase))
            File.Copy(file, copy, overwrite: true);

        var entry = new VoiceEntry(copy, kind, origin, at, seconds);
        Write(root, Read(root).Append(entry));
        return entry;
    }

    /// <summary>
    /// Takes a file out of the library. The recording and any file an episode is set to use are never removable from here.
    /// </summary>
    public static void Remove(string root, VoiceEntry e)
    {
        if (e.Kind == Props.VoiceRecording || InUse(root, e))
            throw new InvalidOperationException(Strings.VoiceInUse);
        if (File.Exists(e.File)) File.Delete(e.File);
        // The index is rewritten even when the file was already gone, so a stale entry is still
        // dropped.
        Write(root, Read(root).Where(x => !x.File.Equals(e.File, StringComparison.OrdinalIgnoreCase)).ToList());
    }

    /// <summary>
    /// Whether two paths name the same file's contents, looking at length before content so the common negative answer costs
    /// nothing, and at content rather than the path so a copy of a file is recognised as the file it is a copy of.
    /// </summary>
    private static bool SameFile(string a, string b)
    {
        if (Path.GetFullPath(a).Equals(Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase)) return true;
        var (ia, ib) = (new FileInfo(a), new FileInfo(b));
        // Equal length is cheap to check and nearly always differs between unrelated files, so
        // hashing runs only when the lengths match.
        return ia.Length == ib.Length && BuildStages.Hash(a) == BuildStages.Hash(b);
    }

    private static List<VoiceEntry> Read(string root)
    {
        string path = Index(root);
        if (!File.Exists(path)) return new List<VoiceEntry>();
        try
        {
            JsonArray list = PlanJson.ParseObject(File.ReadAllText(path))[Props.VoicesKey] as JsonArray ?? new JsonArray();
            string dir = Dir(root);
            return list.OfType<JsonObject>().Select(o => new VoiceEntry(
                Path.Combine(dir, PlanDoc.Str(o, Props.VoiceFileKey) ?? Strings.Narration),
                PlanDoc.Str(o, Props.VoiceKindKey) ?? Props.VoiceNarration,
                PlanDoc.Str(o, Props.VoiceOriginKey),
                DateTime.TryParse(PlanDoc.Str(o, Props.AtKey), System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out DateTime at) ? at : DateTime.MinValue,
                o[Props.VoiceSecondsKey]?.GetValue<double>() ?? 0)).ToList();
        }
        catch (Exception ex) when (ex is InvalidDataException or System.Text.Json.JsonException or InvalidOperationException or FormatException)
        {
            return new List<VoiceEntry>();
        }
    }

    private static void Write(string root, IEnumerable<VoiceEntry> entries)
    {
        var list = new JsonArray();
        foreach (VoiceEntry e in entries)
            list.Add(new JsonObject
            {
                [Props.VoiceFileKey] = Path.GetFileName(e.File),
                [Props.VoiceKindKey] = e.Kind,
                [Props.VoiceOriginKey] = e.Origin,
                [Props.AtKey] = e.At.ToString(Props.InstantFormat),
                [Props.VoiceSecondsKey] = Math.Round(e.Seconds, 2),
            });
        File.WriteAllText(Index(root), new JsonObject { [Props.VoicesKey] = list }.ToJsonString(IndexJsonOptions));
    }

    private static readonly System.Text.Json.JsonSerializerOptions IndexJsonOptions = new()
    {
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = true,
    };
}
