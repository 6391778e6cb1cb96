namespace SelviVan.Render;

/// <summary>One cacheable unit of the timeline.</summary>
/// <param name="Index">Order in the timeline.</param>
/// <param name="SceneId">The scene this segment renders.</param>
/// <param name="FromFrame">First video frame index inclusive.</param>
/// <param name="ToFrame">Last video frame index exclusive.</param>
/// <param name="Hash">Cache key.</param>
/// <param name="File">File holding the segment's output.</param>
public sealed record Segment(int Index, string SceneId, int FromFrame, int ToFrame, string Hash, string File)
{
    /// <summary>Number of video frames rendered by this segment.</summary>
    public int Frames => ToFrame - FromFrame;

    /// <summary>Whether the clip for this hash is already cached on disk.</summary>
    public bool UpToDate => System.IO.File.Exists(File);
}
