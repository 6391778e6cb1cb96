using SelviVan.Render;

namespace SelviVan.Check;

/// <summary>
/// Contract for checking edit plans, laying out a single tag, and computing a horizontal shift from
/// media and existing tag rectangles.
/// </summary>
public interface IPlanTool
{
    /// <summary>Soát 1 plan.</summary>
    CheckResult Check(string planFile);

    /// <summary>Bố cục 1 tag.</summary>
    TagLayout LayoutTag(string layoutKind, string side, bool center, string content, string role, string anchor);

    /// <summary>Lệch ngang cần áp từ media + các tag.</summary>
    double MoveDx(string mascotSrc, string moveKind, string layoutKind, string side, IReadOnlyList<(double Anchor, double Offset, double Width, double Height)> tags);
}
