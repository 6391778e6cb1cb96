namespace SelviVan.Render;

/// <summary>
/// Tuỳ chọn render.
/// </summary>
public sealed record RenderOptions(bool Full)
{
}
