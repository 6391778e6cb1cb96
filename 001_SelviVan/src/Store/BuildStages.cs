using System.Security.Cryptography;
using System.Text.Json.Nodes;
using SelviVan.Plan;
using Resources;

namespace SelviVan.Store;

/// <summary>
/// Which downstream stages of one episode already ran against its current voice.
/// Recorded inside the package itself, keyed by the voice file's hash.
/// </summary>
public sealed class BuildStages
{
    public const string Nghe = "nghe";
    public const string Khung = "khung";

    readonly string _file;
    readonly string _hash;
    readonly List<string> _done;

    BuildStages(string file, string hash, List<string> done)
    {
        _file = file;
        _hash = hash;
        _done = done;
    }

    /// <summary>Where the record lives for one episode package.</summary>
    public static string FileOf(string root) => Path.Combine(root, StringTable.CachedText149(), StringTable.CachedText150());

    /// <summary>The heard-marker of one episode, under the render directory.</summary>
    public static string HeardFile(string renderDir, string slug) =>
        Path.Combine(renderDir, StringTable.CachedText151(), StringTable.CachedText152(), slug + StringTable.CachedText153());

    /// <summary>SHA-256 of one file, lower-case hex.</summary>
    public static string Hash(string file)
    {
        using var fs = File.OpenRead(file);
        return Convert.ToHexString(SHA256.HashData(fs)).ToLowerInvariant();
    }

    /// <summary>
    /// The record for this package. Reloads only when it was written against this exact voice;
    /// otherwise it starts empty, the stale heard-marker is deleted and the record is rewritten.
    /// </summary>
    public static BuildStages ForVoice(string renderDir, string root)
    {
        var voice = EpisodeSteps.VoiceFile(root);
        // With no voice file, the hash is empty. A record written with an empty hash then matches,
        // and is reloaded.
        var hash = File.Exists(voice) ? Hash(voice) : "";
        var file = FileOf(root);

        var done = new List<string>();
        string? recorded = null;
        if (File.Exists(file))
        {
            try
            {
                var doc = PlanJson.ParseObject(File.ReadAllText(file));
                recorded = PlanDoc.Str(doc, StringTable.CachedText154());
                // Stages are trusted only when the stored hash equals the current one. A stale
                // list is never loaded.
                if (recorded == hash && doc[StringTable.CachedText155()] is JsonArray list)
                    done.AddRange(list.Select(n => (n?.GetValue<string>()) ?? "").Where(n => n.Length > 0));
            }
            catch (Exception ex) when (ex is InvalidDataException or System.Text.Json.JsonException or InvalidOperationException)
            {
                // A record we cannot read is a record we do not have: redo, and rewrite it.
            }
        }

        // The marker is deleted only when a readable record names a different hash. With no record
        // or an unreadable one, the marker is kept.
        if (recorded != null && recorded != hash)
        {
            // The wav changed, so downstream stages the next caller would trust are stale.
            var marker = HeardFile(renderDir, Path.GetFileName(root));
            if (File.Exists(marker)) File.Delete(marker);
        }

        var stages = new BuildStages(file, hash, done);
        // The record is rewritten whenever it was missing, unreadable or stale, so the file always
        // carries the current hash afterwards.
        if (recorded != hash) stages.Flush();
        return stages;
    }

    /// <summary>
    /// Starts a fresh record for the voice just written, with its first stage already done.
    /// </summary>
    public static void Heard(string root)
    {
        var voice = EpisodeSteps.VoiceFile(root);
        if (!File.Exists(voice)) return;
        // This overwrites any earlier record and replaces its stage list with just the first
        // stage.
        new BuildStages(FileOf(root), Hash(voice), [StringTable.CachedText156()]).Flush();
    }

    /// <summary>
    /// Drops the record and the heard-marker so the next build redoes every stage.
    /// A missing file is not an error.
    /// </summary>
    public static void Forget(string renderDir, string root)
    {
        foreach (var f in new[] { HeardFile(renderDir, Path.GetFileName(root)), FileOf(root) })
            if (File.Exists(f)) File.Delete(f);
    }

    public bool Done(string stage) => _done.Contains(stage);

    public IReadOnlyList<string> All => _done;

    /// <summary>Records a stage as done and writes through. A stage already recorded is left alone.</summary>
    public void Mark(string stage)
    {
        // Repeated marks add no duplicates and trigger no write.
        if (_done.Contains(stage)) return;
        _done.Add(stage);
        Flush();
    }

    void Flush()
    {
        // Creates the record's folder on first write. The file is then replaced whole, not merged.
        Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
        var json = new JsonObject
        {
            [StringTable.CachedText154()] = _hash,
            [StringTable.CachedText155()] = new JsonArray(_done.Select(s => (JsonNode?)JsonValue.Create(s)).ToArray()),
            [StringTable.CachedText157()] = DateTime.Now.ToString(StringTable.CachedText158()),
        }.ToJsonString();
        File.WriteAllText(_file, json);
    }

    /// <summary>True when the record for the current voice names some stages but not the last one.</summary>
    public static bool Unfinished(string root)
    {
        var file = FileOf(root);
        var voice = EpisodeSteps.VoiceFile(root);
        if (!File.Exists(file) || !File.Exists(voice)) return false;
        try
        {
            var doc = PlanJson.ParseObject(File.ReadAllText(file));
            // A record made for another voice counts as not unfinished. An unreadable record also
            // counts as not unfinished.
            if (PlanDoc.Str(doc, StringTable.CachedText154()) != Hash(voice)) return false;
            return doc[StringTable.CachedText155()] is JsonArray a && a.Count > 0 && !a.Any(n => (n?.GetValue<string>()) == StringTable.CachedText1961());
        }
        catch (Exception ex) when (ex is InvalidDataException or System.Text.Json.JsonException or InvalidOperationException) { return false; }
    }
}
