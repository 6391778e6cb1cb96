using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WpfButton = Wpf.Ui.Controls.Button;

namespace IxtaVel.App.Views;

/// <summary>
/// Status block for a running operation. When <c>Value</c> holds a fraction, the block shows an
/// eased bar, the percentage and a rough remaining time. While <c>Value</c> is NaN there is no bar
/// and no estimate: a spinner, a sweeping bar and the elapsed time show that the work goes on.
/// After thirty seconds without progress the stall line appears, and the retry button appears
/// whenever a retry command is set. One copy serves the window and the docked editor.
/// </summary>
public partial class ProgressBlock : UserControl
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(ProgressBlock), new PropertyMetadata(string.Empty, (d, _) => ((ProgressBlock)d).Refresh()));

    // NaN means unknown: an operation with no honest fraction must not fabricate a bar or ETA.
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double), typeof(ProgressBlock), new PropertyMetadata(double.NaN, (d, _) => ((ProgressBlock)d).OnValue()));

    public static readonly DependencyProperty StepTextProperty = DependencyProperty.Register(
        nameof(StepText), typeof(string), typeof(ProgressBlock), new PropertyMetadata(string.Empty, (d, _) => ((ProgressBlock)d).Refresh()));

    public static readonly DependencyProperty DetailProperty = DependencyProperty.Register(
        nameof(Detail), typeof(string), typeof(ProgressBlock), new PropertyMetadata(string.Empty, (d, _) => ((ProgressBlock)d).Refresh()));

    public static readonly DependencyProperty NoteProperty = DependencyProperty.Register(
        nameof(Note), typeof(string), typeof(ProgressBlock), new PropertyMetadata(string.Empty, (d, _) => ((ProgressBlock)d).Refresh()));

    /// <summary>
    /// StallText has no callback; a new value shows on the next refresh, which the running clock
    /// drives every tick.
    /// </summary>
    public static readonly DependencyProperty StallTextProperty = DependencyProperty.Register(
        nameof(StallText), typeof(string), typeof(ProgressBlock), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty RetryCommandProperty = DependencyProperty.Register(
        nameof(RetryCommand), typeof(ICommand), typeof(ProgressBlock));

    public static readonly DependencyProperty IsRunningProperty = DependencyProperty.Register(
        nameof(IsRunning), typeof(bool), typeof(ProgressBlock), new PropertyMetadata(false, (d, e) => ((ProgressBlock)d).OnRunning((bool)e.NewValue)));

    /// <summary>
    /// Stacked layout for panes too narrow for the two-column form (the docked Corrector), where
    /// the elapsed and remaining times would otherwise be clipped against the right edge instead
    /// of wrapping beneath the title.
    /// </summary>
    public static readonly DependencyProperty CompactProperty = DependencyProperty.Register(
        nameof(Compact), typeof(bool), typeof(ProgressBlock), new PropertyMetadata(false, (d, _) => ((ProgressBlock)d).Refresh()));

    /// <summary>
    /// Thumbnail of the stage being produced, carried on the progress report while the work
    /// streams. Hidden while no image is set.
    /// </summary>
    public static readonly DependencyProperty PreviewProperty = DependencyProperty.Register(
        nameof(Preview), typeof(ImageSource), typeof(ProgressBlock), new PropertyMetadata(null, (d, _) => ((ProgressBlock)d).Refresh()));

    /// <summary>
    /// Completion affordance shown beside the finished preview, so capturing the image is the one
    /// obvious thing left to do rather than a copy button competing with every other control on
    /// the page.
    /// </summary>
    public static readonly DependencyProperty ActionsProperty = DependencyProperty.Register(
        nameof(Actions), typeof(object), typeof(ProgressBlock), new PropertyMetadata(null, (d, _) => ((ProgressBlock)d).Refresh()));

    // Drives every animation, so it is started only while running and visible: otherwise the
    // bar would eat timer ticks on idle pages and keep rendering after the work is gone.
    private readonly DispatcherTimer spinnerClock = new() { Interval = TimeSpan.FromMilliseconds(60) };
    private double lastKnown = double.NaN;    // last seen raw Value, NaN while indeterminate
    private double shownFraction;             // cosmetic eased fraction that owns the bar
    private DateTime startedAt = DateTime.MinValue;  // start of the current run
    private DateTime lastProgress;            // last genuine movement, for the stall watchdog
    private double smoothPhase;

    public ProgressBlock()
    {
        InitializeComponent();

        // One timer feeds the spinner, the eased bar, the sweep and the elapsed figure alike.
        spinnerClock.Tick += (_, _) => OnClockTick();
        // The clock runs only while the block is both running and visible; see UpdateClock.
        IsVisibleChanged += (_, _) => UpdateClock();
        // Refresh after UpdateClock, so the first paint already has the named parts and the track
        // width.
        Loaded += (_, _) => { UpdateClock(); Refresh(); };
        // Unloading stops the clock. Loaded starts it again if the block is still running.
        Unloaded += (_, _) => spinnerClock.Stop();
    }

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public string StepText { get => (string)GetValue(StepTextProperty); set => SetValue(StepTextProperty, value); }
    public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
    public string Note { get => (string)GetValue(NoteProperty); set => SetValue(NoteProperty, value); }
    public string StallText { get => (string)GetValue(StallTextProperty); set => SetValue(StallTextProperty, value); }
    public ICommand? RetryCommand { get => (ICommand?)GetValue(RetryCommandProperty); set => SetValue(RetryCommandProperty, value); }
    public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
    public bool Compact { get => (bool)GetValue(CompactProperty); set => SetValue(CompactProperty, value); }
    public ImageSource? Preview { get => (ImageSource?)GetValue(PreviewProperty); set => SetValue(PreviewProperty, value); }
    public object? Actions { get => GetValue(ActionsProperty); set => SetValue(ActionsProperty, value); }

    /// <summary>
    /// Reads the current Value, not lastKnown, so every caller sees the latest report.
    /// </summary>
    private bool Known => !double.IsNaN(Value);

    private void OnRunning(bool running)
    {
        if (running)
        {
            // A fresh run always starts from zero, even when the same instance is reused.
            startedAt = DateTime.Now;
            lastProgress = startedAt;
            // A run that starts with a fraction already known begins the eased bar there instead
            // of climbing from zero.
            shownFraction = Known ? Value : 0;
        }

        UpdateClock();
    }

    private void OnValue()
    {
        double current = Value;
        if (double.IsNaN(current))
        {
            // Going indeterminate forgets the last fraction, so the next determinate report is
            // taken as fresh movement.
            lastKnown = current;
            Refresh();
            return;
        }

        // A drop of more than 0.2 below the last report counts as a restart and snaps the eased
        // bar down. Smaller backward steps leave it where it is, because the tick only ever moves
        // it forward.
        if (!double.IsNaN(lastKnown) && current < lastKnown - 0.2)
        {
            // The operation restarted (a retry or a new item): the eased bar must start again
            // rather than keep serving the previous run's long-settled value.
            shownFraction = current;
        }

        // Changes of 0.0005 or less count as no movement, so repeated identical reports do not
        // hold off the stall line.
        if (double.IsNaN(lastKnown) || Math.Abs(current - lastKnown) > 0.0005)
            lastProgress = DateTime.Now;  // restart the stall clock only on genuine movement

        lastKnown = current;
        Refresh(); // the eased phase owns the bar; applying the raw report would make it leap
    }

    private void UpdateClock()
    {
        if (IsRunning && IsVisible) spinnerClock.Start();
        else spinnerClock.Stop();

        Refresh();
    }

    /// <summary>
    /// Drives the bar between sparse reports. Once some progress has been measured, the bar is
    /// extended along the slope observed so far, bounded at half of the remaining gap, and the
    /// shown fraction eases towards that target without moving backwards. The sweep and the
    /// spinners advance on every tick.
    /// </summary>
    private void OnClockTick()
    {
        if (Known)
        {
            double settled = Math.Clamp(Value, 0, 1);

            // Extend along the slope observed so far, but never beyond half of the remaining gap.
            TimeSpan elapsed = lastProgress - startedAt;
            // The observed rate is progress per second up to the last report, extended over the
            // silence since. Example: settled 0.4 after 20 s, and 5 s since then. That gives
            // 0.02/s × 5 = 0.1, so 0.5, which is under the cap of 0.4 + 0.6 × 0.5 = 0.7. Below 2%,
            // or within the first second, the slope is too noisy to use.
            if (settled > 0.02 && settled < 1 && elapsed.TotalSeconds > 1)
            {
                double extrapolated = settled / elapsed.TotalSeconds
                    * (DateTime.Now - lastProgress).TotalSeconds;
                settled = Math.Min(settled + extrapolated, settled + (1 - settled) * 0.5);
            }

            // Each 60 ms tick closes 12% of the gap, or at least 0.0015, and never overshoots the
            // target. Example: a gap of 0.1 moves 0.012 on the next tick.
            if (settled > shownFraction)
                shownFraction = Math.Min(settled, shownFraction + Math.Max(0.0015, (settled - shownFraction) * 0.12));
        }

        // The phase wraps at 1.3 rather than 1, so the sweep spends a stretch off-track before it
        // re-enters. With a 300 px track the shimmer runs from about −158 px to 414 px.
        smoothPhase = (smoothPhase + 0.012) % 1.3;
        SpinnerRotate.Angle = (SpinnerRotate.Angle + 9) % 360;
        CompactSpinnerRotate.Angle = SpinnerRotate.Angle;

        Refresh();
    }

    private static string FormatElapsed(TimeSpan elapsed)
        => elapsed.TotalHours >= 1 ? elapsed.ToString(@"h\:mm\:ss") : elapsed.ToString(@"m\:ss");

    /// <summary>
    /// Rough remaining time from the observed rate. Suppressed until there is enough progress
    /// to be meaningful, and phrased as an estimate by the caller: a fraction of one operation
    /// does not describe the whole, so this is a hint about this stage, never about the window.
    /// </summary>
    public static string? Left(TimeSpan spent, double done)
    {
        // No estimate below 3%, at 99.9% or above, or before 5 s have passed. Example: 60 s spent
        // at 0.25 done gives 180 s, so "3 min left". 5400 s gives "1.5 h left".
        if (done < 0.03 || done >= 0.999 || spent.TotalSeconds < 5) return null;

        TimeSpan remaining = TimeSpan.FromSeconds(spent.TotalSeconds * (1 - done) / done);
        // Anything under a minute is rounded up to one phrase, so short tails do not flicker
        // through seconds.
        if (remaining.TotalSeconds < 60) return "about a minute left";

        return remaining.TotalMinutes < 90
            ? $"{(int)Math.Ceiling(remaining.TotalMinutes)} min left"
            : $"{remaining.TotalHours:0.#} h left";
    }

    private void Refresh()
    {
        // Property callbacks can fire before the template is loaded. The Loaded handler calls
        // Refresh, so nothing set earlier is lost.
        if (!IsLoaded) return;

        CompactBorder.Visibility = Compact ? Visibility.Collapsed : Visibility.Visible;
        CompactPanel.Visibility = Compact ? Visibility.Visible : Visibility.Collapsed;

        // The elapsed time reads zero whenever the block is not running.
        TimeSpan elapsed = IsRunning ? DateTime.Now - startedAt : TimeSpan.Zero;
        string percent = Known ? $"{(int)Math.Floor(shownFraction * 100)}%" : string.Empty;
        string meta = IsRunning ? "Elapsed " + FormatElapsed(elapsed) + (Known ? Left(elapsed, shownFraction) is { } left ? " · " + left : "" : "") : string.Empty;

        TitleText.Text = Title;
        StepTextBlock.Text = StepText ?? string.Empty;
        StepTextBlock.Visibility = string.IsNullOrEmpty(StepText) ? Visibility.Collapsed : Visibility.Visible;
        // Without a fraction, the large figure shows the elapsed time instead of a percentage. It
        // gets the larger font from the resource below.
        PercentText.Text = Known ? percent : FormatElapsed(elapsed);
        // FindResource throws if the key is missing, and the resource must hold a double.
        PercentText.FontSize = (double)FindResource(Known ? "AppLabelSemibold" : "AppSectionSemibold");
        SpinnerEllipse.Visibility = IsRunning ? Visibility.Visible : Visibility.Hidden;

        double travel = ProgressTrack.ActualWidth;
        // The bar width follows the eased fraction, not the raw Value. Before layout, the track
        // width is zero and so is the fill.
        ProgressFill.Width = Known ? Math.Max(0, travel * shownFraction) : 0;
        IndeterminateBar.Visibility = IsRunning ? Visibility.Visible : Visibility.Collapsed;
        ShimmerTransform.X = (smoothPhase - 0.2) * (travel + 140) - 70;

        DetailText.Text = string.Join(" · ", new[] { Detail, meta }.Where(s => !string.IsNullOrEmpty(s)));
        DetailText.Visibility = DetailText.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;

        NoteText.Text = Note ?? string.Empty;
        NoteText.Visibility = string.IsNullOrEmpty(Note) ? Visibility.Collapsed : Visibility.Visible;

        // The stall line needs both a running operation and non-empty StallText. Thirty seconds
        // are counted from the last genuine movement, not from the last report.
        bool stalled = IsRunning && !string.IsNullOrEmpty(StallText) && DateTime.Now - lastProgress > TimeSpan.FromSeconds(30);
        StallPanel.Visibility = stalled ? Visibility.Visible : Visibility.Collapsed;
        StallTextBlock.Text = StallText ?? string.Empty;
        // RetryCommand has no change callback, so this visibility is only updated on the next
        // refresh or tick.
        RetryButton.Visibility = RetryCommand is null ? Visibility.Collapsed : Visibility.Visible;

        PreviewImage.Source = Preview;
        PreviewBorder.Visibility = Preview is null ? Visibility.Collapsed : Visibility.Visible;
        ActionsPresenter.Content = Actions;
        PreviewGrid.Visibility = Preview is null && Actions is null ? Visibility.Collapsed : Visibility.Visible;

        CompactFill.Width = Known ? CompactTrack.ActualWidth * shownFraction : 0;
        CompactPercentText.Text = Known ? percent : FormatElapsed(elapsed);
        // The compact form has no detail line, so the title and any estimate share one line.
        CompactDetailText.Text = string.Join(" · ", new[] { Title, IsRunning && Known ? Left(elapsed, shownFraction) : null }.Where(s => !string.IsNullOrEmpty(s)));
        CompactSpinnerEllipse.Visibility = IsRunning ? Visibility.Visible : Visibility.Hidden;
    }

    private void OnRetryClicked(object sender, RoutedEventArgs e)
    {
        // Moving the stall clock forward hides the stall line for another thirty seconds after a
        // retry.
        lastProgress = DateTime.Now; // give a discouraged API silence again rather than flashing the stall line

        // The command runs only when CanExecute allows it. With a null command, the
        // null-conditional skips it entirely.
        if (RetryCommand?.CanExecute(null) is true) RetryCommand.Execute(null);
    }
}
