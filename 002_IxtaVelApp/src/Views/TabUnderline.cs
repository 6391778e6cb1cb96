/*
 * Keeps an indicator bar, which sits in a Canvas inside a TabControl's template, lined up under
 * the selected tab header. Setting the attached flag to true hooks the control's Loaded,
 * SizeChanged and SelectionChanged events. Load and resize jump the bar straight to its place. A
 * selection change waits until layout has run, then slides the bar there. A private flag on the
 * bar records whether it is already placed, so after being hidden it jumps instead of sliding.
 */
namespace IxtaVel.App.Views;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using global::Resources;

/// <summary>
/// 标签头下方的动画指示条（附加属性 IsEnabled）。
/// 指示条是 TabControl 模板中 Canvas 内的元素；切换选中标签时，
/// 以 180 ms 的缓出动画移动到选中标签的位置并调整为其宽度。
/// </summary>
public static class TabUnderline {
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(StringTable.dr(), typeof(bool), typeof(TabUnderline), new PropertyMetadata(false, OnChanged));

    /// <summary>
    /// Set on the indicator element, not the TabControl: true once the bar has been positioned,
    /// false when it was hidden for lack of a visible selected tab.
    /// </summary>
    private static readonly DependencyProperty ActiveProperty = DependencyProperty.RegisterAttached(StringTable.dS(), typeof(bool), typeof(TabUnderline), new PropertyMetadata(false));

    public static bool GetIsEnabled(DependencyObject element) => (bool)element.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(DependencyObject element, bool value) => element.SetValue(IsEnabledProperty, value);

    private static void OnChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
        if (o is not TabControl tc) {
            return;
        }
        if (e.NewValue is not true) {
            return;
        }
        tc.Loaded += (_, _) => UpdateIndicator(tc, false);
        tc.SizeChanged += (_, _) => UpdateIndicator(tc, false);
        tc.SelectionChanged += (_, ev) => {
            // SelectionChanged bubbles up from selectors nested in tab content, so only changes
            // raised by this TabControl itself move the bar.
            if (!ReferenceEquals(ev.OriginalSource, tc)) {
                return;
            }
            // Loaded priority runs after layout, so the newly selected container has its
            // ActualWidth and position before they are measured.
            _ = tc.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () => UpdateIndicator(tc, true));
        };
    }

    /// <summary>
    /// Moves the indicator to the selected tab.
    /// </summary>
    private static void UpdateIndicator(TabControl tc, bool animate) {
        string path = StringTable.dQ();
        if (tc.Template?.FindName(path, tc) is not FrameworkElement ind) {
            return;
        }
        if (ind.Parent is not Canvas canvas) {
            return;
        }
        // Covers no selection, a container not yet generated, a hidden container and one with no
        // width laid out yet.
        if (tc.SelectedItem == null || tc.ItemContainerGenerator.ContainerFromItem(tc.SelectedItem) is not FrameworkElement sel || !sel.IsVisible || sel.ActualWidth <= 0) {
            ind.Visibility = Visibility.Collapsed; // 没有可见的选中标签——隐藏指示条
            ind.SetValue(ActiveProperty, false);
            return;
        }

        // A named part in the tab item's template gives the text position; if it is not found, the
        // whole item is used.
        string part = StringTable.dq();
        if ((sel as Control)?.Template?.FindName(part, sel) is not FrameworkElement content) {
            content = sel;
        }
        Point pos;
        try {
            pos = content.TransformToVisual(canvas).Transform(new Point(0, 0));
        } catch (InvalidOperationException) {
            return; // 几何尚未稳定——下个 Loaded 再说
        }

        FrameworkElement? border = (sel as Control)?.Template?.FindName(StringTable.dR(), sel) as FrameworkElement;
        double x0 = pos.X;
        double w0 = content.ActualWidth;
        // With a visible border part, the bar starts at the border's left edge and ends at the
        // content's right edge, e.g. border at 10, content at 18 with width 60 gives x0 = 10 and
        // w0 = 68.
        if (border != null && border.IsVisible && border.ActualWidth > 0) {
            try {
                x0 = border.TransformToVisual(canvas).Transform(new Point(0, 0)).X;
            } catch (InvalidOperationException) { /* 退回内容几何 */
            }
            w0 = (pos.X + content.ActualWidth) - x0;
        }

        bool wasActive = (bool)ind.GetValue(ActiveProperty);
        ind.Visibility = Visibility.Visible;

        // Animated values override local ones, so running animations are cleared before the
        // position and width are set directly.
        if (!animate || !wasActive) {
            ind.BeginAnimation(Canvas.LeftProperty, null); // 清除进行中的动画
            ind.BeginAnimation(FrameworkElement.WidthProperty, null);
            Canvas.SetLeft(ind, x0);
            ind.Width = w0;
            ind.SetValue(ActiveProperty, true);
            return;
        }

        var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
        TimeSpan duration = TimeSpan.FromMilliseconds(180);

        // With only a To value, each animation starts from the current value, so a new selection
        // during a slide carries on from where the bar is.
        DoubleAnimation slideLeft = new(x0, duration) { EasingFunction = ease };
        // Clearing the animation and writing the final value as a local value leaves later direct
        // sets free to take effect.
        slideLeft.Completed += (_, _) => {
            ind.BeginAnimation(Canvas.LeftProperty, null);
            Canvas.SetLeft(ind, x0);
        };
        DoubleAnimation slideWidth = new(w0, duration) { EasingFunction = ease };
        slideWidth.Completed += (_, _) => {
            ind.BeginAnimation(FrameworkElement.WidthProperty, null);
            ind.Width = w0;
        };
        ind.BeginAnimation(Canvas.LeftProperty, slideLeft);
        ind.BeginAnimation(FrameworkElement.WidthProperty, slideWidth);
    }
}
