using IxtaVel.App.Services;
using SelviVan.Engine;
using SelviVan.Hub;

namespace IxtaVel.App.ViewModels;

// Members the other parts name (in notifications, bindings and commands) but did not declare.
public sealed partial class MainViewModel
{
    public bool CanSendReport => !ReportSending;

    /// <summary>The tabs that edit the open episode: review, agent and export.</summary>
    public bool IsEditorTab => TabIndex is >= AppTabs.Review and <= AppTabs.Export;

    public string EpisodeDuration => HasEpisode ? TimeOf(TotalFrames) : "";

    public string WindowTitle => Title;

    /// <summary>The pending rail shows while a region with an area is picked.</summary>
    public bool PendingRailVisible => PendingRegion is { W: > 0 };

    /// <summary>Signs the account out of the hub session and refreshes what depends on it.</summary>
    private async Task SignOutAsync()
    {
        try
        {
            await LicenseSession.Current.SignOutAsync(cancelSource.Token);
        }
        catch (Exception ex) when (ex is HubException or HttpRequestException or IOException)
        {
            Say(FriendlyErrors.Explain(ex), true);
        }
    }

    /// <summary>
    /// Builds the error report of this machine and the open episode, keeps its path for
    /// RevealReport, and sends it with the user's note to the hub.
    /// </summary>
    private async Task SendReportAsync()
    {
        ReportSending = true;
        try
        {
            var engine = EngineContext.Current;
            var episode = Store?.Paths.Root;
            var zip = await Task.Run(() => ErrorReport.Build(engine, episode, Path.Combine(engine.MachineDir, "reports")));
            reportFile = zip;
            OnPropertyChanged(nameof(HasReportFile));
            await LicenseSession.Current.Client.ReportAsync(zip, ReportNote ?? "", cancelSource.Token);
            ReportNote = null;
        }
        catch (Exception ex) when (ex is HubException or HttpRequestException or IOException or InvalidOperationException)
        {
            Say(FriendlyErrors.Explain(ex), true);
        }
        finally
        {
            ReportSending = false;
        }
    }
}
