namespace IxtaVel.App.Services;

/// <summary>Pure sizing rules for where a window first opens.</summary>
public static class WindowGeometry
{
    /// <summary>The size the main window asks for, in DIP: room for the panel beside the preview.</summary>
    private const double WantedWidth = 1440;
    private const double WantedHeight = 900;

    /// <summary>
    /// First opening of the main window in a work area given in pixels. A work area that cannot
    /// hold the wanted size opens maximized; otherwise the window takes the wanted size, centred.
    /// The normal rectangle is given either way, for the restore size.
    /// </summary>
    public static (bool Maximized, PxRect Normal) FirstOpen(PxRect workArea, double scale)
    {
        int w = (int)Math.Round(WantedWidth * scale);
        int h = (int)Math.Round(WantedHeight * scale);
        bool maximized = w >= workArea.W || h >= workArea.H;
        w = Math.Min(w, workArea.W);
        h = Math.Min(h, workArea.H);
        return (maximized, new PxRect(workArea.X + (workArea.W - w) / 2, workArea.Y + (workArea.H - h) / 2, w, h));
    }

    /// <summary>
    /// A dialog's width and its height cap: the wanted width, but no more than maxFraction of the
    /// work area in either direction.
    /// </summary>
    public static (double W, double H) Dialog(double workW, double workH, double wanted = 820, double maxFraction = 0.9)
        => (Math.Min(wanted, workW * maxFraction), workH * maxFraction);
}
