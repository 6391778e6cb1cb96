/*
 * Packs a diagnostic zip into outDir and returns its path. It holds system info, up to six of the
 * most recently written logs with masked lines dropped, and the episode plan with produce.visuals
 * removed and secret fields starred. Every entry goes through the local Add helper while the
 * archive is open.
 */
using System.IO.Compression;
using SelviVan.Plan;
using System.Text.Json.Nodes;

namespace SelviVan.Engine;

public static class ErrorReport
{
    public static string Build(EngineContext engine, string? episode, string outDir)
    {
        Directory.CreateDirectory(outDir);
        // The name has one-second resolution, and ZipFile.Open in Create mode fails if a file with
        // that name already exists.
        var zip = Path.Combine(outDir, $"bao-loi-{DateTime.Now:yyyyMMdd-HHmmss}.zip");
        using var archive = ZipFile.Open(zip, ZipArchiveMode.Create);

        Add("info.txt",
            $"SelviVan {engine.Version} (build {engine.BuildKey})\n" +
            $"OS {Environment.OSVersion}, CPU {Environment.ProcessorCount} luồng, RAM {GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1_000_000_000} GB\n" +
            $"Tạo {DateTime.Now:yyyy-MM-dd HH:mm:ss}\n");

        if (Directory.Exists(engine.LogsDir))
            foreach (var f in Directory.EnumerateFiles(engine.LogsDir).OrderByDescending(File.GetLastWriteTime).Take(6))
            {
                string text;
                // Sharing ReadWrite and Delete lets the read succeed while a logger still holds
                // the file open.
                using (var fs = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var r = new StreamReader(fs))
                    text = r.ReadToEnd();
                Add("logs/" + Path.GetFileName(f), Masked(text));
            }

        if (episode != null && File.Exists(new PlanPaths(episode).Plan))
        {
            var obj = PlanJson.ParseObject(File.ReadAllText(new PlanPaths(episode).Plan));
            if (obj["produce"] is JsonObject produce) produce.Remove("visuals");
            Masked(obj);
            Add("plan.json", PlanJson.Write(obj, true));
        }

        return zip;

        void Add(string name, string text)
        {
            using var w = new StreamWriter(archive.CreateEntry(name).Open(), new System.Text.UTF8Encoding(false));
            w.Write(text);
        }
    }

    private static readonly string[] Masks = { "now", "mobile_home", "walmart", "storage", "dust", "temporary", "heat", "metatile" };

    private static string Masked(string s)
    {
        var lines = s.Split('\n')
            .Where(l => !Masks.Any(m => l.Contains(m, StringComparison.OrdinalIgnoreCase)));
        return string.Join('\n', lines);
    }

    private static readonly string[] SecretRoots =
        { "WebSceneId", "UploadDataId", "reporting_id", "game_token", "presenter_token", "api_key" };

    private static void Masked(JsonNode? n)
    {
        if (n is JsonArray a) { foreach (var x in a) Masked(x); return; }
        if (n is not JsonObject o) return;
        // Only scalar values under these keys become "***". An object or array under such a key is
        // walked like any other.
        foreach (var root in SecretRoots)
            if (o[root] is JsonValue) o[root] = "***";
        // Keep iteration over a snapshot: assigning o[k] inside foreach(o)
        // is "collection modified".
        foreach (var kv in o.ToList()) Masked(kv.Value);
    }
}
