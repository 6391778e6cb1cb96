/*
 * Caches one plan store per episode root and one plan tool per render directory, so roots that
 * resolve to the same render directory share a tool. Keys compare case-insensitively. Disposing
 * the server disposes the plan tools it created.
 */
using System.Collections.Concurrent;
using SelviVan.Check;
using SelviVan.Media;
using SelviVan.Plan;
using SelviVan.Render;
using SelviVan.Store;
using ModelContextProtocol;

namespace IxtaVel.Mcp;

// Per-plan state for the server: one episode store plus one node plan tool per render directory,
// created on demand and disposed with the server.
public sealed class IxtaVelServer : IDisposable
{
    /// <summary>
    /// The ffmpeg search runs once; a null result is kept, so every later Stills call throws
    /// without searching again.
    /// </summary>
    private readonly Lazy<FfmpegTools> tools = new(() => FfmpegLocator.Find());
    private readonly ConcurrentDictionary<string, PlanStore> stores = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, NodePlanTool> planTools = new(StringComparer.OrdinalIgnoreCase);

    public PlanStore Open(string episode)
    {
        var root = new PlanPaths(episode).Root;
        // Concurrent first opens of one root may each run Create, but only one store is kept.
        return stores.GetOrAdd(root, Create);
    }

    public Stills Stills(PlanStore store) => new Stills(tools.Value ?? throw new McpException("No ffmpeg/ffprobe was found (set IXTAVEL_FFMPEG_DIR or put them on PATH)."), store.RenderDir);

    public void Dispose() { foreach (var tool in planTools.Values) tool.Dispose(); }

    private PlanStore Create(string root)
    {
        var renderDir = RenderLocator.FindOrThrow(root);
        var tool = planTools.GetOrAdd(renderDir, CreatePlanTool);
        return PlanStore.Open(root, tool, renderDir);
    }

    private static NodePlanTool CreatePlanTool(string renderDir) => new NodePlanTool(renderDir);
}
