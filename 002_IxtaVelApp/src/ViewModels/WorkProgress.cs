using System.Windows;
using System.Windows.Threading;
using IxtaVel.App.Resources;
using SelviVan.Hub;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// The shared progress strip for long-running work - a title, a bar, a count and a detail line,
/// plus a note and a retry button while the server holds the app off. <see cref="Begin"/> resets
/// the bar and the numbers.
/// </summary>
public sealed partial class WorkProgress : ObservableObject
{
    public WorkProgress()
    {
        // The timer only refreshes the note; Update decides when it starts and stops.
        timer.Tick += RefreshNote;
        // This is a static event, and nothing here unsubscribes, so the hub client keeps this
        // instance alive.
        HubClient.Waiting += OnWaiting;
    }

    /// <summary>Passes a hub wait on to the UI thread.</summary>
    private void OnWaiting(HubWait wait)
    {
        // Waits can be raised off the UI thread. With no Application running, the wait is dropped.
        Application.Current?.Dispatcher.BeginInvoke(() => Update(wait));
    }

    /// <summary>Starts, or ends, the count-down - and shows or hides the <see cref="HubWaiting"/> button, too.</summary>
    private void Update(HubWait wait)
    {
        // A finished wait is cleared, so the timer tick stops changing the note even before the
        // timer stops.
        this.wait = wait.IsOver ? null : wait;
        HubWaiting = !wait.IsOver;
        Note = wait.IsOver ? AppText.DK() : wait.Text(DateTime.Now);
        if (wait.IsOver)
        {
            timer.Stop();
        }
        else
        {
            timer.Start();
        }
    }

    /// <summary>Asks the hub client to retry right away.</summary>
    [RelayCommand] private void RetryNow() => HubClient.RetryNow();

    /// <summary>The hub call currently being waited on, `null` once it is over.</summary>
    private HubWait wait;

    /// <summary>Ticks once a second while a wait runs, refreshing the note.</summary>
    private readonly DispatcherTimer timer = new() { Interval = TimeSpan.FromSeconds(1) };
    private void RefreshNote(object sender, EventArgs e)
    {
        // This guards against a tick that is already queued when the wait ends.
        if (wait is { IsOver: false } w)
        {
            Note = w.Text(DateTime.Now);
        }
    }

    /// <summary>The card's heading over the strip - which step this is for.</summary>
    [ObservableProperty] private string title = AppText.DK();

    /// <summary>The strip's fill; `NaN` while there is no count yet.</summary>
    [ObservableProperty] private double value = double.NaN;

    /// <summary>The count under the bar, blank until the first one.</summary>
    [ObservableProperty] private string stepText = AppText.DK();

    /// <summary>The line under the count.</summary>
    [ObservableProperty] private string detail = AppText.DK();

    /// <summary>Whether the strip shows at all.</summary>
    [ObservableProperty] private bool running;

    /// <summary>The wait's count-down text, or blank.</summary>
    [ObservableProperty] private string note = AppText.DK();

    /// <summary>true while the server is holding this app off - the strip's retry button then shows.</summary>
    [ObservableProperty] private bool hubWaiting;

    /// <summary>Shows a fresh bar with empty numbers - each step's run opens with this.</summary>
    public void Begin(string title)
    {
        Title = title;
        // NaN marks the bar as having no count yet, as opposed to a real 0.
        Value = double.NaN;
        StepText = AppText.DK();
        Detail = AppText.DK();
        Running = true;
    }

    /// <summary>Hides the bar once the step's work is over.</summary>
    public void End()
    {
        // Only the visibility changes; the numbers stay until the next Begin.
        Running = false;
    }
}
