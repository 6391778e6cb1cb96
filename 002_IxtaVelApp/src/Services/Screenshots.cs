/*
 * Drives the main window through a fixed series of screens and saves each as a PNG in a given
 * folder. RunAsync and RunSizedAsync do this by setting MainViewModel's TabIndex, PanelTab and
 * PanelOpen, waiting on a dispatcher timer, and then capturing. For its own shots, RunAsync
 * captures the window with GDI, or from WPF rendering while a process named by AppText is running,
 * and then draws the player's page over the stage. RunSizedAsync renders at an emulated scale and,
 * after each shot, walks the visual tree to write overflow, clipping, trimming and overlap
 * findings to a text report. Every step must run on the UI thread, because the delays use
 * DispatcherTimer.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using IxtaVel.App.Resources;
using IxtaVel.App.ViewModels;
using IxtaVel.App.Views;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace IxtaVel.App.Services;

/// <summary>画面ごとのスクリーンショットを撮り、出力フォルダに PNG で保存する。</summary>
public static class Screenshots
{
    // 作業領域の計算で、画面の高さから差し引く分（DIP）。
    private const double GlassMarginDip = 40;

    /// <summary>
    /// Fills the rectangle with the window's outer bounds in screen pixels, frame included; Capture
    /// sizes its bitmap from it and CaptureWithPlayerAsync takes its offset origin from it.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(nint hWnd, out NativeRect rect);

    [DllImport("user32.dll")]
    private static extern bool PrintWindow(nint hWnd, nint hdc, uint flags);

    [DllImport("user32.dll")]
    private static extern nint GetDC(nint hWnd);

    [DllImport("user32.dll")]
    private static extern int ReleaseDC(nint hWnd, nint hdc);

    [DllImport("gdi32.dll")]
    private static extern nint CreateCompatibleDC(nint hdc);

    [DllImport("gdi32.dll")]
    private static extern nint CreateCompatibleBitmap(nint hdc, int width, int height);

    [DllImport("gdi32.dll")]
    private static extern nint SelectObject(nint hdc, nint h);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(nint h);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteDC(nint hdc);

    /// <summary>
    /// The fields are declared in Win32 RECT order, so GetWindowRect can fill this struct directly
    /// through its out parameter.
    /// </summary>
    private struct NativeRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>「幅x高さ」とスケール（%）を、撮影用の画面寸法に直す。数値にならなければ null。</summary>
    public static EmulatedScreen? ParseScreen(string? size, string? scale)
    {
        // Either case of x separates the parts, so "1920x1080" gives 1920 and 1080; a null size, a
        // third part or a non-integer part makes the method return null.
        var parts = size?.Split('x', 'X');
        if (parts is not { Length: 2 } || !int.TryParse(parts[0], out var w) || !int.TryParse(parts[1], out var h))
            return null;
        // A missing or non-numeric scale falls back to 1.0; "150" gives 1.5.
        double s = double.TryParse(scale, out var percent) ? percent / 100 : 1.0;
        return new EmulatedScreen(w, h, s);
    }

    /// <summary>
    /// その画面寸法でエミュレーションした作業領域に、初めて開くときと同じ試算で
    /// 窓を置いたときの表示領域（DIP）。最大化になるときは、作業領域をそっくり使う。
    /// </summary>
    public static (double Width, double Height) ClientSize(EmulatedScreen s)
    {
        // The reserved height is converted to pixels before it is subtracted: 1920x1080 at scale
        // 1.5 removes round(40*1.5)=60 px, leaving a 1920x1020 work area.
        var work = new PxRect(0, 0, s.Width, s.Height - (int)Math.Round(GlassMarginDip * s.Scale));
        var opening = WindowGeometry.FirstOpen(work, s.Scale);
        // Pixel sizes are divided by the scale to get DIPs; a maximized 1920x1020 area at 1.5
        // becomes 1280x680.
        return opening.Maximized
            ? (work.W / s.Scale, work.H / s.Scale)
            : (opening.Normal.W / s.Scale, opening.Normal.H / s.Scale);
    }

    /// <summary>画面を順に切り替えながら、プレイヤーの表示込みでスクリーンショットを連続して撮る。</summary>
    public static async Task RunAsync(Window w, MainViewModel vm, string dir)
    {
        Directory.CreateDirectory(dir);
        // The player must be ready before anything is shown, or the first shots would lack its
        // content.
        await vm.WaitPlayerAsync();
        await DelayAsync(1500);
        // Scene 6 exists only when there are at least seven scenes; seeking to its thumbnail frame
        // gives the player a fixed frame for every shot.
        if (vm.Scenes.Count > 6)
        {
            await vm.SeekAndWaitAsync(vm.Scenes[6].ThumbFrame);
            await DelayAsync(800);
        }

        // Tabs 1 and 2 are captured only for customers.
        if (vm.IsCustomer)
        {
            await Step(AppText.Oc(), () => vm.TabIndex = 1);
            await Step(AppText.OD(), () => vm.TabIndex = 2);
        }

        // The panel is opened on tab 0 here, so the following FX-section and panel-tab steps act
        // on a panel that is already open.
        await Step(AppText.Od(), () =>
        {
            vm.TabIndex = 3;
            vm.PanelOpen = true;
            vm.PanelTab = 0;
        });
        await Step(AppText.OE(), () => ((MainWindow)w).ReviewPanel.SceneDetail.ShowFxSection());
        await Step(AppText.Oe(), () => vm.PanelTab = 3);
        await Step(AppText.OF(), () => vm.PanelTab = 1);
        await Step(AppText.Of(), () => vm.PanelTab = 2);
        // The panel is closed for this one shot only and reopened without a capture, so the next
        // tab shots show it open.
        await Step(AppText.OG(), () => vm.PanelOpen = false);
        vm.PanelOpen = true;
        await Step(AppText.Og(), () => vm.TabIndex = 4);
        await Step(AppText.OH(), () => vm.TabIndex = 5);
        await Step(AppText.Oh(), () => vm.TabIndex = 7);
        // Returns to tab 3 after the last shot.
        vm.TabIndex = 3;

        // Applies the change, waits (1200 ms by default) for layout and rendering to settle, then
        // captures with the player overlay into dir.
        async Task Step(string fileName, Action change, int delay = 1200)
        {
            change();
            await DelayAsync(delay);
            await CaptureWithPlayerAsync(w, Path.Combine(dir, fileName));
        }
    }

    /// <summary>
    /// 指定した画面寸法のスケールで画面ごとのスクリーンショットを撮り、
    /// 撮った画面ごとのレイアウトの問題を報告ファイルに書き出す。
    /// </summary>
    public static async Task RunSizedAsync(Window w, MainViewModel vm, string dir, EmulatedScreen screen)
    {
        Directory.CreateDirectory(dir);
        await DelayAsync(1500);

        var report = new StringBuilder();
        var root = FindContentRoot(w);
        // The first report line holds the emulated size, its scale and the content root's actual
        // DIP size.
        report.AppendLine(screen.Width + AppText.OI() + screen.Height + AppText.Oi()
            + screen.Scale.ToString(AppText.nC()) + AppText.OJ()
            + root.ActualWidth.ToString(AppText.Dx()) + AppText.OI()
            + root.ActualHeight.ToString(AppText.Dx()) + AppText.Oj());

        // With no episode, only tab 3 is captured and the report is written before returning.
        if (!vm.HasEpisode)
        {
            await Step(AppText.OK(), () => vm.TabIndex = 3);
            await File.WriteAllTextAsync(Path.Combine(dir, AppText.Ok()), report.ToString());
            return;
        }

        var player = FindDescendant<ReviewView>(w);
        // Picks scene 6, or the last scene when there are fewer; with no scenes the index is -1
        // and ElementAtOrDefault returns null, so the player setup is skipped.
        var scene = vm.Scenes.ElementAtOrDefault(Math.Min(6, vm.Scenes.Count - 1));
        if (scene is not null && player is not null && vm.Work is not null && vm.Store is not null)
        {
            // Passes a JSON message built from AppText keys and the scene's thumbnail frame to the
            // view model, in the same way as a player message.
            vm.OnPlayerMessage(new JsonObject { [AppText.fZ()] = AppText.fz(), [AppText.fz()] = scene.ThumbFrame });
            try
            {
                // Renders the frame at 0.5 and hands the still to the player; if this throws one
                // of the caught types, the message goes into the report and the run continues.
                player.ShowStill(await vm.Work.StillsOf(vm.Store).RenderFrameAsync(vm.Store, scene.ThumbFrame, 0.5, CancellationToken.None));
            }
            catch (Exception e) when (e is InvalidOperationException or IOException or ArgumentOutOfRangeException)
            {
                report.AppendLine(AppText.OL() + e.Message + AppText.Et());
            }
        }

        await Step(AppText.Ol(), () =>
        {
            vm.TabIndex = 3;
            vm.PanelTab = 0;
        }, 1500);

        // The stage is the Border with the AppText name; its size and its share of the root height
        // are reported, for example 540/900 gives 0.6.
        var stage = FindDescendant<Border>(w, AppText.OC());
        if (stage is not null)
        {
            report.AppendLine(AppText.OM() + stage.ActualWidth.ToString(AppText.Dx()) + AppText.OI()
                + stage.ActualHeight.ToString(AppText.Dx()) + AppText.Om()
                + (stage.ActualHeight / root.ActualHeight).ToString(AppText.nC()) + AppText.ON());
        }

        // Opens the panel before the panel-tab steps, so each of those shots has it visible.
        vm.PanelOpen = true;
        await Step(AppText.On(), () => vm.PanelTab = 0, 1000);
        await Step(AppText.OO(), () => vm.PanelTab = 1);
        await Step(AppText.Oo(), () => vm.PanelTab = 2);
        await Step(AppText.OP(), () => vm.PanelTab = 3);
        vm.PanelTab = 0;
        await Step(AppText.Op(), () => vm.TabIndex = 4);
        await Step(AppText.OQ(), () => vm.TabIndex = 5);
        await Step(AppText.Oq(), () => vm.TabIndex = 7);
        vm.TabIndex = 3;
        // The report is written only after all steps finish, so an exception in any step leaves no
        // report file.
        await File.WriteAllTextAsync(Path.Combine(dir, AppText.Ok()), report.ToString());

        // Captures at the emulated scale instead of the window's DPI, then appends the file name
        // and every layout finding for the whole root.
        async Task Step(string fileName, Action change, int delay = 800)
        {
            change();
            await DelayAsync(delay);
            CaptureWpf(w, Path.Combine(dir, fileName), screen.Scale);
            report.AppendLine(AppText.PY() + fileName + AppText.Py());
            foreach (var issue in LayoutIssues(root))
                report.AppendLine(AppText.PZ() + issue);
        }
    }

    private static FrameworkElement FindContentRoot(Window w)
    {
        // When the window content is a Canvas, its first child is used as the root instead of the
        // canvas itself.
        if (w.Content is Canvas canvas)
            return (FrameworkElement)canvas.Children[0];
        // FindDescendant checks the node itself first, and a Window is a FrameworkElement, so this
        // fallback returns the window.
        return w.Content as FrameworkElement ?? FindDescendant<FrameworkElement>(w)!;
    }

    /// <summary>はみ出し・切り詰め・重なりなど、レイアウトの問題を列挙する。</summary>
    private static List<string> LayoutIssues(FrameworkElement root)
    {
        var issues = new List<string>();
        var bounds = new Rect(0, 0, root.ActualWidth, root.ActualHeight);
        var targets = new List<(FrameworkElement Element, Rect Box)>();
        // Scan fills targets with unscrolled buttons and adds overflow, clip and trimming
        // findings; the overlap pass then compares every pair of targets.
        Scan(root, false);

        for (int i = 0; i < targets.Count; i++)
        {
            for (int j = i + 1; j < targets.Count; j++)
            {
                var first = targets[i];
                var second = targets[j];
                // A button nested in another button counts as containment, not overlap.
                if (first.Element.IsDescendantOf(second.Element) || second.Element.IsDescendantOf(first.Element))
                    continue;
                var overlap = Rect.Intersect(first.Box, second.Box);
                // Rect.Intersect returns Rect.Empty when the boxes are apart, and the 1-DIP
                // minimum on both sides ignores boxes that only touch along an edge.
                if (!overlap.IsEmpty && overlap.Width > 1 && overlap.Height > 1)
                    issues.Add(AppText.kd() + Describe(first.Element) + AppText.kE() + Describe(second.Element));
            }
        }

        // A placeholder line is added when nothing is found, so every step writes at least one
        // line under its file name.
        if (issues.Count == 0)
            issues.Add(AppText.ke());
        return issues;

        // Walks the visual tree depth first; the scrolled flag passes down from any ScrollViewer,
        // and elements under it skip the bounds, clip and overlap checks.
        void Scan(DependencyObject node, bool scrolled)
        {
            // A hidden element is skipped together with its whole subtree.
            if (node is UIElement { IsVisible: false })
                return;

            if (node is ScrollViewer scroll)
            {
                // Horizontal scrolling above 0.5 DIP is reported, unless the viewer belongs to a
                // ListBox with one of the two AppText names.
                bool report = scroll.ScrollableWidth > 0.5;
                if (report)
                {
                    bool exempt = scroll.TemplatedParent is ListBox list
                        && (list.Name == AppText.ki() || list.Name == AppText.kJ());
                    report = !exempt;
                }
                if (report)
                {
                    issues.Add(AppText.kj() + Describe(scroll) + AppText.HC()
                        + scroll.ScrollableWidth.ToString(AppText.Dx()) + AppText.kK());
                }
                // Descendants count as scrolled even when this viewer was exempt or scrolls less
                // than the limit.
                scrolled = true;
            }

            if (node is FrameworkElement element && element.ActualWidth > 0 && element.ActualHeight > 0)
            {
                // The box is taken in root coordinates, so it can be compared with bounds, whose
                // origin is 0,0.
                var box = element.TransformToAncestor(root)
                    .TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
                if (node is ButtonBase or ComboBox or TextBox or TextBlock)
                {
                    // A 0.5-DIP tolerance stops rounding noise from being reported as overflow.
                    if (!scrolled && (box.Left < -0.5 || box.Top < -0.5
                        || box.Right > bounds.Right + 0.5 || box.Bottom > bounds.Bottom + 0.5))
                    {
                        issues.Add(AppText.kk() + Describe(element) + AppText.eK() + FormatRect(box));
                    }
                    // A clip on a button or combo box is reported because it means part of the
                    // control is cut off.
                    if (!scrolled && node is ButtonBase or ComboBox && VisualTreeHelper.GetClip(element) is not null)
                        issues.Add(AppText.kL() + Describe(element));
                }

                if (node is ButtonBase && !scrolled)
                    targets.Add((element, box));

                if (node is TextBlock text && text.Text is { Length: > 0 } && !IsExempt(text))
                {
                    // Trimming is only reported for single-line text whose measured width is more
                    // than 0.5 DIP above its rendered width; otherwise a clip narrower than the
                    // text is checked.
                    if (text.TextTrimming != TextTrimming.None && text.TextWrapping == TextWrapping.NoWrap
                        && MeasureTextWidth(text) > text.ActualWidth + 0.5)
                    {
                        issues.Add(AppText.kl() + Shorten(text.Text) + AppText.kf());
                    }
                    else if (VisualTreeHelper.GetClip(text) is { } clip
                        && clip.Bounds.Width + 0.5 < MeasureTextWidth(text) && text.TextWrapping == TextWrapping.NoWrap)
                    {
                        issues.Add(AppText.kM() + Shorten(text.Text) + AppText.kf());
                    }
                }
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
                Scan(VisualTreeHelper.GetChild(node, i), scrolled);
        }
    }

    private static bool IsExempt(TextBlock text)
    {
        // Text with a tooltip, or text inside a list item or combo box, is left out of the
        // trimming and clip checks.
        return text.ToolTip is not null || text.FindAncestor<ListBoxItem>() is not null || text.FindAncestor<ComboBox>() is not null;
    }

    private static double MeasureTextWidth(TextBlock text)
    {
        var dpi = VisualTreeHelper.GetDpi(text);
        // Measures with the element's own font, flow direction and pixels-per-DIP; the brush does
        // not affect the measured width, and trailing spaces are included.
        return new FormattedText(text.Text, CultureInfo.CurrentUICulture, text.FlowDirection,
            new Typeface(text.FontFamily, text.FontStyle, text.FontWeight, text.FontStretch),
            text.FontSize, Brushes.White, dpi.PixelsPerDip).WidthIncludingTrailingWhitespace;
    }

    /// <summary>
    /// Cases are tried in order: string Content, then Tag, then ToolTip, then TextBlock text, and
    /// finally the element name or type name.
    /// </summary>
    private static string Describe(FrameworkElement element) => element switch
    {
        ContentControl { Content: string content } => AppText.kF() + Shorten(content) + AppText.kf(),
        ContentControl { Tag: string tag } => AppText.kF() + Shorten(tag) + AppText.kf(),
        ContentControl { ToolTip: string tip } => AppText.kF() + Shorten(tip) + AppText.kf(),
        TextBlock text => AppText.kF() + Shorten(text.Text) + AppText.kf(),
        _ => element.Name.Length > 0 ? element.Name : element.GetType().Name,
    };

    private static string Shorten(string text)
    {
        // Text longer than 40 characters is cut to 39 plus an AppText suffix, so a 50-character
        // label keeps its first 39 characters.
        if (text.Length <= 40)
            return text;
        return text.Substring(0, 39) + AppText.kG();
    }

    private static string FormatRect(Rect r)
    {
        return AppText.kg() + r.Left.ToString(AppText.Dx()) + AppText.kH() + r.Top.ToString(AppText.Dx())
            + AppText.kh() + r.Right.ToString(AppText.Dx()) + AppText.kH() + r.Bottom.ToString(AppText.Dx())
            + AppText.Et();
    }

    private static T? FindAncestor<T>(this DependencyObject node) where T : DependencyObject
    {
        // Walks visual parents only, starting from the parent, so the node itself is never
        // returned.
        for (var parent = VisualTreeHelper.GetParent(node); parent is not null; parent = VisualTreeHelper.GetParent(parent))
        {
            if (parent is T found)
                return found;
        }
        return null;
    }

    /// <summary>UI スレッドを止めずに待つ。</summary>
    private static Task DelayAsync(int ms)
    {
        var done = new TaskCompletionSource();
        // DispatcherTimer binds to the current thread's dispatcher, so the task completes on that
        // UI thread, and the UI keeps handling input and rendering while it waits.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
        timer.Tick += (_, _) =>
        {
            // The timer is stopped before completing the task, so SetResult runs once; a second
            // call would throw.
            timer.Stop();
            done.SetResult();
        };
        timer.Start();
        return done.Task;
    }

    /// <summary>
    /// True while any process named by AppText is running; the check queries the process list again
    /// on each read.
    /// </summary>
    private static bool Locked => Process.GetProcessesByName(AppText.kI()).Length != 0;

    private static T? FindDescendant<T>(DependencyObject node, string? name = null) where T : DependencyObject
    {
        // Depth-first and pre-order, including the starting node; given a name, only a
        // FrameworkElement with exactly that Name matches, and the first match wins.
        if (node is T match && (name is null || (node is FrameworkElement element && element.Name == name)))
            return match;
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
        {
            var found = FindDescendant<T>(VisualTreeHelper.GetChild(node, i), name);
            if (found is not null)
                return found;
        }
        return null;
    }

    private static IEnumerable<T> Descendants<T>(DependencyObject node) where T : DependencyObject
    {
        // Yields lazily in pre-order, starting with the node itself, so the tree is walked again
        // each time the result is enumerated.
        if (node is T self)
            yield return self;
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
        {
            foreach (var child in Descendants<T>(VisualTreeHelper.GetChild(node, i)))
                yield return child;
        }
    }

    /// <summary>窓の中身を WPF の描画から PNG にする。scale を省くと窓の DPI で撮る。</summary>
    public static void CaptureWpf(Window w, string file, double? scale = null)
    {
        var content = FindContentRoot(w);
        var dpi = VisualTreeHelper.GetDpi(w);
        double pxPerDip = scale ?? dpi.DpiScaleX;
        // Rounding up keeps the last partial pixel: 1280.4 DIP at 1.5 is 1920.6, which gives 1921
        // px.
        int captureWidth = (int)Math.Ceiling(content.ActualWidth * pxPerDip);
        int captureHeight = (int)Math.Ceiling(content.ActualHeight * pxPerDip);

        var drawing = new DrawingVisual();
        using (var context = drawing.RenderOpen())
        {
            // 窓の背景を先に敷く
            var rect = new Rect(0, 0, content.ActualWidth, content.ActualHeight);
            // A Pbgra32 target starts transparent, so without the background any transparent part
            // of the content would come out transparent in the PNG.
            context.DrawRectangle(w.Background, null, rect);
            // An absolute viewbox equal to the content bounds, without stretch and aligned to the
            // top left, maps the content one DIP to one DIP onto the rectangle.
            context.DrawRectangle(new VisualBrush(content)
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewbox = rect,
            }, null, rect);
        }

        // Setting the DPI to 96 times the scale makes one DIP map to pxPerDip pixels, matching the
        // computed pixel size.
        var bitmap = new RenderTargetBitmap(
            captureWidth, captureHeight, 96 * pxPerDip, 96 * pxPerDip, PixelFormats.Pbgra32);
        bitmap.Render(drawing);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = File.Create(file);
        encoder.Save(stream);
    }

    /// <summary>WPF の描画に、表示中の WebView の中身を重ねて PNG にする。</summary>
    public static async Task CaptureWpfWithWebAsync(Window w, string file)
    {
        var content = FindContentRoot(w);
        double pxPerDip = VisualTreeHelper.GetDpi(w).DpiScaleX;
        var pages = new List<(Rect Area, BitmapSource Image)>();
        // Only WebViews that are visible, have a CoreWebView2 and a nonzero width are captured.
        foreach (var web in Descendants<WebView2>(content).Where(v => v.IsVisible && v.CoreWebView2 is not null && v.ActualWidth > 0))
        {
            try
            {
                using var buffer = new MemoryStream();
                await web.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, buffer);
                buffer.Position = 0;
                // OnLoad decodes the whole image at once, so it stays usable after the using block
                // disposes the buffer.
                var image = BitmapDecoder.Create(buffer, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                // The position is taken relative to the content root, in the same DIP space as the
                // drawing rectangle.
                var at = web.TranslatePoint(new Point(0, 0), content);
                pages.Add((new Rect(at.X, at.Y, web.ActualWidth, web.ActualHeight), image));
            }
            catch (Exception e) when (e is InvalidOperationException or COMException or NotSupportedException)
            {
                // 撮れない WebView は飛ばす
            }
        }

        int captureWidth = (int)Math.Ceiling(content.ActualWidth * pxPerDip);
        int captureHeight = (int)Math.Ceiling(content.ActualHeight * pxPerDip);

        var drawing = new DrawingVisual();
        using (var context = drawing.RenderOpen())
        {
            var rect = new Rect(0, 0, content.ActualWidth, content.ActualHeight);
            context.DrawRectangle(w.Background, null, rect);
            context.DrawRectangle(new VisualBrush(content)
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewbox = rect,
            }, null, rect);
            // The pages are drawn after the visual brush, so they sit on top of whatever the WPF
            // render shows at those places, each scaled into its area.
            foreach (var (area, image) in pages)
                context.DrawImage(image, area);
        }

        var bitmap = new RenderTargetBitmap(
            captureWidth, captureHeight, 96 * pxPerDip, 96 * pxPerDip, PixelFormats.Pbgra32);
        bitmap.Render(drawing);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = File.Create(file);
        encoder.Save(stream);
    }

    /// <summary>窓を撮り、プレイヤーが表示されていればその中身を所定の枠の位置に重ねる。</summary>
    public static async Task CaptureWithPlayerAsync(Window w, string file)
    {
        // The plain capture is written first; each early return below leaves that file as the
        // result.
        Capture(w, file);
        var player = FindDescendant<ReviewView>(w);
        if (player is not { IsVisible: true })
            return;
        var stage = FindDescendant<Border>(w, AppText.OC());
        if (stage is null)
            return;

        var page = await player.CapturePageAsync();
        if (page is null)
            return;

        // Both the window rectangle and PointToScreen are in screen pixels, so their difference is
        // the stage's offset in the shot: a window at (100,50) with the stage at (400,170) puts
        // the page at (300,120).
        GetWindowRect(new WindowInteropHelper(w).Handle, out var windowRect);
        var origin = stage.PointToScreen(new Point(0, 0));
        BitmapSource shot;
        // The PNG is read fully into memory, so the file is closed before File.Create overwrites
        // it.
        using (var source = new MemoryStream(File.ReadAllBytes(file)))
            shot = BitmapDecoder.Create(source, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];

        var drawing = new DrawingVisual();
        using (var context = drawing.RenderOpen())
        {
            context.DrawImage(shot, new Rect(0, 0, shot.PixelWidth, shot.PixelHeight));
            context.DrawImage(page, new Rect(origin.X - windowRect.Left, origin.Y - windowRect.Top, page.PixelWidth, page.PixelHeight));
        }

        // At 96 DPI one drawing unit is one pixel, so the pixel sizes and offsets above apply
        // unchanged.
        var bitmap = new RenderTargetBitmap(shot.PixelWidth, shot.PixelHeight, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(drawing);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = File.Create(file);
        encoder.Save(stream);
    }

    /// <summary>窓を GDI で撮る。ロック中は WPF の描画から撮る。</summary>
    public static void Capture(Window w, string file)
    {
        // While Locked is true, the shot comes from WPF rendering at the window's DPI instead of
        // from PrintWindow.
        if (Locked)
        {
            CaptureWpf(w, file);
            return;
        }

        nint hwnd = new WindowInteropHelper(w).Handle;
        GetWindowRect(hwnd, out var rect);
        // Width and height are in physical pixels and include the window frame.
        int width = rect.Right - rect.Left;
        int height = rect.Bottom - rect.Top;
        nint screenDc = GetDC(IntPtr.Zero);
        nint memoryDc = CreateCompatibleDC(screenDc);
        // The bitmap is made compatible with the screen DC, and the memory DC must select it
        // before PrintWindow can draw into it.
        nint bitmap = CreateCompatibleBitmap(screenDc, width, height);
        nint previous = SelectObject(memoryDc, bitmap);
        try
        {
            // PW_RENDERFULLCONTENT
            PrintWindow(hwnd, memoryDc, 2);
            var source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                bitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using var stream = File.Create(file);
            encoder.Save(stream);
        }
        finally
        {
            // The previous object is selected back before the bitmap is deleted, then the memory
            // DC is deleted and the screen DC released.
            SelectObject(memoryDc, previous);
            DeleteObject(bitmap);
            DeleteDC(memoryDc);
            ReleaseDC(IntPtr.Zero, screenDc);
        }
    }
}
