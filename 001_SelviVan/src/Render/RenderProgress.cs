/*
 * A render progress report: stage, fraction done, and optional time and frame counts.
 */
namespace SelviVan.Render;

using SelviVan.Store;

public sealed record RenderProgress(string Stage, double Fraction, TimeSpan? Remaining = null, int? Frame = null, int? Done = null, int? Total = null);
