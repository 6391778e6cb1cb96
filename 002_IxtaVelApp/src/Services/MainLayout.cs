namespace IxtaVel.App.Services;

/// <summary>
/// How the shelf sits under the preview: whether the strip is compact, and its height.
/// </summary>
public readonly record struct BottomFit(bool StripCompact, double StripHeight);

/// <summary>
/// Pure size rules fed with the current window or pane size. Thresholds run in descending width
/// order: lights 1500, top bar 1360, panel 1280, tabs 1200, narrow 1100.
/// </summary>
public static class LayoutRules
{
    /// <summary>
    /// The preview's floor. Below it the preview's frame disappears.
    /// </summary>
    public const double PreviewMinHeight = 240;

    /// <summary>
    /// The compact strip's height — bar + ruler + one track + trim, plus its own margin.
    /// </summary>
    public const double StripCompactHeight = 76;

    /// <summary>The floor a wanted height is clamped up to (the strip's settled floor).</summary>
    public const double StripMinHeight = 136;

    /// <summary>The default's cap.</summary>
    public const double StripDefaultMax = 200;

    /// <summary>
    /// The drag's cap — without it a drag could take the preview to nothing.
    /// </summary>
    public const double StripMaxHeight = 360;

    /// <summary>
    /// The strip's FIXED part over the tracks (ruler + one track row + trim margin).
    /// The tracks are the growing part, so the shell asking <c>52 + 44n</c> keeps
    /// n tracks fully visible as n moves.
    /// </summary>
    public const double StripCardExtra = 52;

    /// <summary>
    /// The panel's floor (300) and its open default (380).
    /// </summary>
    public const double PanelMinWidth = 300;
    /// <summary>
    /// The open default sits between the 300 floor and the 40% cap once the window is at least 950
    /// wide.
    /// </summary>
    public const double PanelDefaultWidth = 380;

    /// <summary>
    /// The panel never takes more than this share of the window's width.
    /// </summary>
    public const double PanelMaxFraction = 0.4;

    /// <summary>The strip goes compact when the window itself goes short.</summary>
    public static bool DefaultStripCompact(double windowHeight) => windowHeight < 800;

    /// <summary>
    /// The default strip height — 16.5% of the window's height, clamped 136–200.
    /// </summary>
    public static double DefaultStripHeight(double windowHeight) =>
        Math.Clamp(windowHeight * 0.165, StripMinHeight, StripDefaultMax);

    /// <summary>
    /// The panel opens on the shelf only when there is room for both (≥1280).
    /// </summary>
    public static bool DefaultPanelOpen(double windowWidth) => windowWidth >= 1280;

    /// <summary>The panel's width, clamped to the floor and to 40% of the window.</summary>
    public static double PanelWidth(double wanted, double windowWidth) =>
        Math.Clamp(wanted, PanelMinWidth, Math.Max(PanelMinWidth, windowWidth * PanelMaxFraction));

    /// <summary>
    /// Below 1360 the top bar goes compact — the phase lights as letters, the panel
    /// toggle as an icon.
    /// </summary>
    public static bool TopBarCompact(double windowWidth) => windowWidth < 1360;

    /// <summary>The tab labels tighten below 1200, recovering tab-box width.</summary>
    public static bool TabsTight(double windowWidth) => windowWidth < 1200;

    /// <summary>The phase lights drop to letters below 1500.</summary>
    public static bool LightsCompact(double windowWidth) => windowWidth < 1500;

    /// <summary>Below 1100 the top bar goes narrow.</summary>
    public static bool TopBarNarrow(double windowWidth) => windowWidth < 1100;

    /// <summary>Below 1100 a combo shows its current value only.</summary>
    public static bool CombosNarrow(double windowWidth) => windowWidth < 1100;

    /// <summary>
    /// The preview side's transport: below 960 the ⏮◀▶⏭ row drops to ▶ alone.
    /// </summary>
    public static bool TransportCompact(double previewSideWidth) => previewSideWidth < 960;

    /// <summary>
    /// Best-fit bottom rail: whatever is left under the <see cref="PreviewMinHeight"/>
    /// floor goes to the rail — down to the strip's own floor — and below that the strip
    /// goes compact.
    /// </summary>
    public static BottomFit Fit(double room, bool wantCompact, double wantHeight)
    {
        // Start from the user's wish; only a shortage of room forces compact, and a compact wish
        // is never widened back.
        var compact = wantCompact;
        // Wanted heights are clamped to 136–360 first. A wish of 100 becomes 136 and one of 500
        // becomes 360.
        var height = compact ? StripCompactHeight : Math.Clamp(wantHeight, StripMinHeight, StripMaxHeight);
        // Room left once the preview keeps its 240 floor. With room 450 this gives 210, and with
        // room 350 it gives 110.
        var allowed = room - PreviewMinHeight;
        if (!compact && height > allowed)
        {
            // Shrink to the leftover if it still clears the 136 floor. With room 450 and a wish of
            // 250, the height becomes 210. With room 350 the leftover is 110, so the strip goes
            // compact at 76.
            if (allowed >= StripMinHeight) height = allowed;
            else { compact = true; height = StripCompactHeight; }   // short heights go compact
        }
        // A compact result is always 76 tall, even when the room left is smaller than that.
        return new BottomFit(compact, height);
    }
}

/// <summary>
/// The emulated-screen size pill's value: width, height, scale.
/// </summary>
public readonly record struct EmulatedScreen(int Width, int Height, double Scale);
