using System.Windows;
using System.Windows.Controls;
using IxtaVel.App.ViewModels;
using SelviVan.Plan;

namespace IxtaVel.App.Views;

/// <summary>
/// A Stage scene editor. Its <see cref="UserControl.DataContext"/> is a
/// <see cref="SceneDetail"/>.
/// </summary>
public partial class SceneDetailPanel : UserControl
{
    public SceneDetailPanel() => InitializeComponent();

    // Each dropdown writes its choice through its matching SceneDetail command
    // from its SelectionChanged.
    private void SceneKind_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Fires on deselect too; an empty AddedItems or a non-string item is ignored, so clearing
        // the box never runs the command.
        if (DataContext is SceneDetail scene && e.AddedItems.Count > 0 &&
            e.AddedItems[0] is string kind)
            scene.SetSceneKindCommand.Execute(kind);
    }

    /// <summary>
    /// The card variant box feeds the card variant command, not a separate shape setting.
    /// </summary>
    private void CardVariant_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is SceneDetail scene && e.AddedItems.Count > 0 &&
            e.AddedItems[0] is string variant)
            scene.SetCardVariantCommand.Execute(variant);
    }

    private void CardCapture_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only a NewsCapture item goes through; anything else in the box is dropped.
        if (DataContext is SceneDetail scene && e.AddedItems.Count > 0 &&
            e.AddedItems[0] is NewsCapture capture)
            scene.SetCardCaptureCommand.Execute(capture);
    }

    /// <summary>
    /// Scrolls the FX section header into view.
    /// </summary>
    public void ShowFxSection() => BringIntoView(FxSectionHeader);

    /// <summary>
    /// Scrolls the ACT section header into view.
    /// </summary>
    public void ShowActSection() => BringIntoView(ActSectionHeader);

    /// <summary>
    /// Brings a header of the scene pane into view. BringIntoView would scroll
    /// every scrolling ancestor, so this scrolls only
    /// the pane's own ScrollViewer — the UserControl's content.
    /// </summary>
    private void BringIntoView(FrameworkElement header)
    {
        // Content must stay the ScrollViewer root from the XAML, or this cast throws.
        var pane = (ScrollViewer)Content;
        // The header's offset is relative to the pane's viewport, so adding it to the current
        // offset puts the header at the top, e.g. offset 300 plus 120 scrolls to 420.
        double y = header.TranslatePoint(new Point(0, 0), pane).Y;
        pane.ScrollToVerticalOffset(pane.VerticalOffset + y);
    }

    /// <summary>
    /// Writes a scene stack row's pending sound edit on the closing edge of its
    /// slider drag — off the per-pixel change events, so dragging stays light.
    /// </summary>
    private void StackSlider_DragCompleted(object sender,
        System.Windows.Controls.Primitives.DragCompletedEventArgs e)
    {
        // A row whose DataContext is not an SfxEdit leaves nothing pending, so the drag end does
        // nothing.
        if ((sender as FrameworkElement)?.DataContext is SfxEdit edit)
            edit.Commit();
    }
}
