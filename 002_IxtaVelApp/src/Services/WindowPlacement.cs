using System.Windows;
using System.Windows.Media;

namespace IxtaVel.App.Services;

/// <summary>Places the main window when it opens and keeps its placement in the settings.</summary>
public static class WindowPlacement
{
    /// <summary>
    /// Restores the saved placement when it still lies on the work area, else opens the window as
    /// <see cref="WindowGeometry.FirstOpen"/> says. On closing the placement is saved.
    /// </summary>
    public static void Attach(Window window, AppSettings settings)
    {
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.SourceInitialized += (_, _) =>
        {
            var work = SystemParameters.WorkArea;
            if (settings.Window is { Width: > 0, Height: > 0 } saved
                && work.IntersectsWith(new Rect(saved.Left, saved.Top, saved.Width, saved.Height)))
            {
                window.Left = saved.Left;
                window.Top = saved.Top;
                window.Width = saved.Width;
                window.Height = saved.Height;
                if (saved.Maximized) window.WindowState = WindowState.Maximized;
                return;
            }

            double scale = VisualTreeHelper.GetDpi(window).DpiScaleX;
            var (maximized, normal) = WindowGeometry.FirstOpen(
                new PxRect((int)Math.Round(work.X * scale), (int)Math.Round(work.Y * scale),
                    (int)Math.Round(work.Width * scale), (int)Math.Round(work.Height * scale)), scale);
            window.Left = normal.X / scale;
            window.Top = normal.Y / scale;
            window.Width = normal.W / scale;
            window.Height = normal.H / scale;
            if (maximized) window.WindowState = WindowState.Maximized;
        };
        window.Closing += (_, e) =>
        {
            if (e.Cancel) return;
            // RestoreBounds holds the normal rectangle while the window is maximized or minimized.
            var normal = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.Width, window.Height)
                : window.RestoreBounds;
            settings.Window = new SavedWindow
            {
                Left = normal.Left,
                Top = normal.Top,
                Width = normal.Width,
                Height = normal.Height,
                Maximized = window.WindowState == WindowState.Maximized,
            };
            settings.Save();
        };
    }

    /// <summary>Gives the window a fixed client size for an emulated screen; nothing is saved.</summary>
    public static void AttachEmulated(Window window, double w, double h)
    {
        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        window.WindowState = WindowState.Normal;
        window.SizeToContent = SizeToContent.Manual;
        window.Width = w;
        window.Height = h;
    }
}
