namespace SelviVan.Plan;

/// <summary>
/// Where an episode keeps its plan and the files around it: the episode folder is <see cref="Root"/>,
/// the plan, its log, inbox and proposals live in <see cref="Dir"/> below it.
/// </summary>
public sealed class PlanPaths
{
    public const string Folder = "ixtavel";

    /// <summary>Takes an episode folder, or the path of its plan file.</summary>
    public PlanPaths(string episodeOrPlanPath)
    {
        var full = Path.GetFullPath(episodeOrPlanPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        if (full.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
        {
            Dir = Path.GetDirectoryName(full)!;
            Root = Path.GetDirectoryName(Dir)!;
        }
        else
        {
            Root = full;
            Dir = Path.Combine(Root, Folder);
        }
    }

    public string Root { get; }
    public string Dir { get; }

    public string Plan => Path.Combine(Dir, "plan.json");
    public string PlanPrev => Path.Combine(Dir, "plan.prev.json");
    public string OpLog => Path.Combine(Dir, "ops.jsonl");
    public string Source => Path.Combine(Dir, "source.json");
    public string Lock => Path.Combine(Dir, ".lock");
    public string Inbox => Path.Combine(Dir, "inbox.jsonl");
    public string Proposals => Path.Combine(Dir, "proposals");
    public string Settings => Path.Combine(Dir, "settings.json");
    public string Frames => Path.Combine(Dir, "frames");
    public string Thumbs => Path.Combine(Dir, "thumbs");
    public string Segments => Path.Combine(Dir, "segments");
    public string Exports => Path.Combine(Root, "exports");

    /// <summary>A path stored relative to <see cref="Dir"/>, made full.</summary>
    public string Resolve(string rel) => Path.GetFullPath(Path.Combine(Dir, rel));

    /// <summary>A path as stored: relative to <see cref="Dir"/>, with '/'.</summary>
    public string Relative(string path) => Path.GetRelativePath(Dir, path).Replace('\\', '/');
}
