using SelviVan.Check;
using SelviVan.Plan;
using System.Text.Json.Nodes;
using Resources;

namespace SelviVan.Store;

/// <summary>
/// One episode in the listing: a folder that holds a <c>plan.json</c>. Listing is a pure
/// directory walk — no state file; a directory you removed on disk is simply not listed.
/// </summary>
public sealed record EpisodeInfo(string Root, string Name, long Rev, DateTime Modified);

public static class Episodes
{
    /// <summary>
    /// Where the episode folders live; when that folder is a link, the place it points to.
    /// </summary>
    public static string SamplesDir(string renderDir)
    {
        var dir = Path.GetFullPath(Path.Combine(renderDir, StringTable.CachedText189(), StringTable.CachedText190()));
        // When the samples folder is a link, a relative target is resolved against the link's
        // parent folder, not the working directory.
        var target = new DirectoryInfo(dir).LinkTarget;
        if (target == null) return dir;
        return Path.GetFullPath(target, Path.GetDirectoryName(dir) ?? dir);
    }

    public static IReadOnlyList<EpisodeInfo> List(string renderDir)
    {
        var samples = SamplesDir(renderDir);
        // A missing samples folder gives an empty list instead of an exception.
        if (!Directory.Exists(samples)) return Array.Empty<EpisodeInfo>();
        var found = new List<EpisodeInfo>();
        foreach (var dir in Directory.EnumerateDirectories(samples))
        {
            var p = new PlanPaths(dir);
            // Folders without a plan file are not episodes and are skipped silently.
            if (!File.Exists(p.Plan)) continue;
            try
            {
                found.Add(new EpisodeInfo(p.Root, EpisodeTitle.Of(p.Root), PlanDoc.Load(p.Plan).Rev, File.GetLastWriteTime(p.Plan)));
            }
            catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException or InvalidDataException)
            {
                // a plan that won't read shouldn't hide the rest
            }
        }
        // Newest plan write first; the order rests on the plan file's local write time, not on
        // Rev.
        return found.OrderByDescending(e => e.Modified).ToList();
    }

    /// <summary>
    /// Adopt an existing <c>plan.json</c> as an episode. The episode folder is <b>created when
    /// missing</b>; an existing one is reused.
    /// </summary>
    public static PlanStore Import(string planFile, IPlanTool tool, string renderDir, string? baseVideo = null, string? episode = null)
    {
        var doc = PlanDoc.Load(planFile);
        // A slug is needed only when no episode folder is given, since it names the folder.
        if (string.IsNullOrEmpty(doc.Slug) && episode == null)
            throw new InvalidDataException($"{planFile} has no slug (is it a real plan.json, not a scene draft?)");
        var dir = episode ?? Path.Combine(SamplesDir(renderDir), doc.Slug!);
        Directory.CreateDirectory(dir);
        var store = PlanStore.Open(dir, tool, renderDir);
        // An existing episode is reused as it stands; the given plan file is then not copied in.
        if (!store.Exists) store.Create(planFile, "imported", baseVideo);
        return store;
    }
}
