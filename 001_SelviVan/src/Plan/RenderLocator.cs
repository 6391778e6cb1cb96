using SelviVan.Engine;

namespace SelviVan.Plan;

/// <summary>
/// Finds the render project: going up from a folder (the current one by default) to the first that
/// holds <c>code/package.json</c>, or is that <c>code</c> folder. A customer install renders in the
/// channel's own run folder.
/// </summary>
public static class RenderLocator
{
    public const string Project = "code";
    public const string Package = "package.json";

    public static string? Find(string? start = null)
    {
        for (var dir = new DirectoryInfo(Path.GetFullPath(start ?? Environment.CurrentDirectory)); dir != null; dir = dir.Parent)
        {
            if (dir.Name.Equals(Project, StringComparison.OrdinalIgnoreCase) && File.Exists(Path.Combine(dir.FullName, Package)))
                return dir.FullName;
            if (File.Exists(Path.Combine(dir.FullName, Project, Package)))
                return Path.Combine(dir.FullName, Project);
        }
        var engine = EngineContext.Current;
        if (!engine.IsCustomer) return null;
        var channel = (start != null ? ChannelStore.OfEpisode(start) : null) ?? ActiveChannel.Get(engine);
        return channel != null ? ChannelRuntime.RenderDir(engine, channel) : null;
    }

    public static string FindOrThrow(string? start = null) =>
        Find(start) ?? throw new InvalidOperationException(
            $"No render project found: no {Project}/{Package} above {Path.GetFullPath(start ?? Environment.CurrentDirectory)}.");
}
