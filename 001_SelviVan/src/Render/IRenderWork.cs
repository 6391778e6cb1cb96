using SelviVan.Store;

namespace SelviVan.Render;

/// <summary>Việc cụ thể cho 1 job render.</summary>
public interface IRenderWork
{
    /// <summary>
    /// Performs one job; progress reporting and cancellation come from the caller.
    /// </summary>
    Task RunAsync(RenderJob job, IProgress<RenderProgress> progress, CancellationToken ct);
}

/// <summary>Loại job render.</summary>
public enum RenderJobKind
{
    /// <summary>
    /// Changed, Full and Thumbs select what the job renders.
    /// </summary>
    Changed,
    Full,
    Thumbs,
}
