namespace SelviVan.Render;

/// <summary>Outcome of a render build (full or partial).</summary>
public sealed record BuildResult(string Video, int Rendered, int Reused, TimeSpan Elapsed, bool Full);
