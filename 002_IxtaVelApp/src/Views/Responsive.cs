using System.Windows;

namespace IxtaVel.App.Views;

/// <summary>
/// Size classes decided by a pane's own width rather than the window's, the same idea as the
/// container queries of web layout. A Dock document is a resizable sub-window, so window-level
/// media queries misread it: the Corrector can be moved and widened far past the two columns' worth
/// of space it asked for, while the window around it stays one size. Marking the pane compact lets
/// controls reflow for the space they actually get instead of the space the window measures.
/// </summary>
public static class Responsive
{
    /// <summary>
    /// No inheritance flag is set, so the value is read from the element it is set on, and it
    /// defaults to false.
    /// </summary>
    public static readonly DependencyProperty CompactProperty = DependencyProperty.RegisterAttached(
        "Compact", typeof(bool), typeof(Responsive), new PropertyMetadata(false));

    public static bool GetCompact(DependencyObject element) => (bool)element.GetValue(CompactProperty);

    public static void SetCompact(DependencyObject element, bool value) => element.SetValue(CompactProperty, value);
}
