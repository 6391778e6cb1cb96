using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxtaVel.App.Resources;
using IxtaVel.App.Services;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

#nullable enable
namespace IxtaVel.App.ViewModels;

public sealed partial class StartViewModel : ObservableObject
{
    private IAsyncRelayCommand? loadCommand;
    private IAsyncRelayCommand? saveCommand;
    private IRelayCommand? toggleCommand;
    private IRelayCommand? resetCommand;
    private IAsyncRelayCommand? refreshCommand;
    private IRelayCommand? openCommand;
    private IRelayCommand? closeCommand;
    private IAsyncRelayCommand? connectCommand;
    private IRelayCommand? disconnectCommand;
    private IRelayCommand<SampleCard>? playSampleCommand;
    private IAsyncRelayCommand? trialCommand;
    private IRelayCommand? selectCommand;
    private IAsyncRelayCommand? uploadCommand;
    private IAsyncRelayCommand? generateCommand;
    private IRelayCommand? skipCommand;
    private IRelayCommand? retryCommand;
    private IAsyncRelayCommand? buyCommand;
    private IRelayCommand? pauseCommand;
    private IAsyncRelayCommand? synthesizeCommand;
    private IAsyncRelayCommand? confirmCommand;
    private IAsyncRelayCommand? importCommand;
    private IRelayCommand? editCommand;
    private IAsyncRelayCommand? deleteCommand;
    private IRelayCommand? chooseVoiceCommand;
    private IAsyncRelayCommand? previewCommand;
    private IRelayCommand? copyCommand;
    private IRelayCommand? useExistingCommand;
    private IRelayCommand? readAgainCommand;
    private IRelayCommand? pickChannelCommand;
    private IRelayCommand<VoiceRow>? selectVoiceCommand;
    private IRelayCommand? removeVoiceCommand;
    private IAsyncRelayCommand<VoiceRow>? previewVoiceCommand;
    private IAsyncRelayCommand<VoiceRow>? useVoiceCommand;
    private IAsyncRelayCommand? startTrialCommand;
    private IAsyncRelayCommand? purchaseCommand;
    private IRelayCommand? openLogCommand;
    private IRelayCommand? closeLogCommand;
    private IRelayCommand? goHomeCommand;

    /// <summary>
    /// Each command is built on first access and then cached in its field, so bindings always get
    /// the same instance. The field names do not follow the property names; check the pairing
    /// before renaming either.
    /// </summary>
    public IAsyncRelayCommand CheckClaudeCommand => loadCommand ??= new AsyncRelayCommand(CreateEpisodeAsync);

    public IAsyncRelayCommand LoginClaudeCommand => saveCommand ??= new AsyncRelayCommand(ReadyAsync);

    public IRelayCommand OpenClaudeInstallCommand => toggleCommand ??= new RelayCommand(OpenDocs);

    public IRelayCommand OpenGuideCommand => resetCommand ??= new RelayCommand(ShowHelpWindow);

    public IAsyncRelayCommand SignInCommand => refreshCommand ??= new AsyncRelayCommand(RefreshLicenseAsync);

    public IRelayCommand ReopenPageCommand => openCommand ??= new RelayCommand(OpenHelpUrl);

    public IRelayCommand CancelSignInCommand => closeCommand ??= new RelayCommand(ResetLogin);

    public IAsyncRelayCommand TrialCommand => connectCommand ??= new AsyncRelayCommand(RefreshLicense);

    public IRelayCommand BuyCommand => disconnectCommand ??= new RelayCommand(BuyLicense);

    public IRelayCommand<SampleCard> PickSampleCommand => playSampleCommand ??= new RelayCommand<SampleCard>(PickSample);

    public IAsyncRelayCommand CreateChannelCommand => trialCommand ??= new AsyncRelayCommand(ImportAsync);

    public IRelayCommand CustomMascotCommand => selectCommand ??= new RelayCommand(GoToEpisodeTab);

    public IAsyncRelayCommand WriteWithClaudeCommand => uploadCommand ??= new AsyncRelayCommand(SaveEpisodeAsync);

    public IAsyncRelayCommand UseWrittenCommand => generateCommand ??= new AsyncRelayCommand(LoadWrittenScript);

    public IRelayCommand UsePastedCommand => skipCommand ??= new RelayCommand(ImportPasted);

    public IRelayCommand PickScriptCommand => retryCommand ??= new RelayCommand(BrowseScript);

    public IAsyncRelayCommand AgreeCutCommand => buyCommand ??= new AsyncRelayCommand(CutVoiceAsync);

    public IRelayCommand RefuseCutCommand => pauseCommand ??= new RelayCommand(CloseCut);

    public IAsyncRelayCommand ContentFromMp3Command => synthesizeCommand ??= new AsyncRelayCommand(RebuildAsync);

    public IAsyncRelayCommand SampleVoiceCommand => confirmCommand ??= new AsyncRelayCommand(PlayAsync);

    public IAsyncRelayCommand MyMp3Command => importCommand ??= new AsyncRelayCommand(RenderAsync);

    public IRelayCommand PlayTailCommand => editCommand ??= new RelayCommand(PlaySample);

    public IAsyncRelayCommand TakeCutCommand => deleteCommand ??= new AsyncRelayCommand(PlayVoiceAsync);

    public IRelayCommand DropCutCommand => chooseVoiceCommand ??= new RelayCommand(ResetVoice);

    public IAsyncRelayCommand RunNextCommand => previewCommand ??= new AsyncRelayCommand(ReadSampleAsync);

    public IRelayCommand GoReviewCommand => copyCommand ??= new RelayCommand(GoReview);

    public IRelayCommand ExportCommand => useExistingCommand ??= new RelayCommand(OpenEpisode);

    public IRelayCommand CancelCommand => readAgainCommand ??= new RelayCommand(CancelBusy);

    public IRelayCommand OpenExportsCommand => pickChannelCommand ??= new RelayCommand(Export);

    public IRelayCommand<VoiceRow> PlayVoiceCommand => selectVoiceCommand ??= new RelayCommand<VoiceRow>(PlayVoice);

    public IRelayCommand StopVoiceCommand => removeVoiceCommand ??= new RelayCommand(StopPlayer);

    public IAsyncRelayCommand<VoiceRow> UseVoiceCommand => previewVoiceCommand ??= new AsyncRelayCommand<VoiceRow>(UseVoiceAsync);

    public IAsyncRelayCommand<VoiceRow> DeleteVoiceCommand => useVoiceCommand ??= new AsyncRelayCommand<VoiceRow>(DeleteVoiceAsync);

    public IAsyncRelayCommand RetryBuildCommand => startTrialCommand ??= new AsyncRelayCommand(ReloadAsync);

    public IAsyncRelayCommand ReadAgainCommand => purchaseCommand ??= new AsyncRelayCommand(ApplyAsync);

    public IRelayCommand ReportProblemCommand => openLogCommand ??= new RelayCommand(GoToVoiceTab);

    public IRelayCommand ViewScriptCommand => closeLogCommand ??= new RelayCommand(ShowEpisodeScript);

    public IRelayCommand ViewOutlineCommand => goHomeCommand ??= new RelayCommand(ShowGuideDocument);

    private void ShowStatus(string text)
    {
        ShowMessage(text);
    }

    private void ShowNotice(string text)
    {
        ShowMessage(text);
    }

    /// <summary>
    /// The match is exact and case-sensitive against the localized default name.
    /// </summary>
    private static bool IsNotDefaultChannel(Channel channel) => channel.Ten != AppText.DefaultChannelName();

    private static bool IsCurrentTemplate(VoiceTemplate template) => template.Ma == AppText.CurrentTemplateCode();

    /// <summary>
    /// A step counts as pending until its Xong flag is set.
    /// </summary>
    private static bool IsPending(StepState step) => !step.Xong;

    private static bool HasStepKey(StepState step) => analysisStepKeys.Contains(step.Key);

    /// <summary>
    /// The done or pending mark is put in front of the step name, with no separator added here.
    /// </summary>
    private static string StepLabel(StepState step) =>
        (step.Xong ? AppText.DoneMark() : AppText.PendingMark()) + step.Ten;

    private static void IgnoreTask(Task task)
    {
    }

    private static string TrimText(string text) => text.Trim();

    /// <summary>
    /// The prefix must match exactly and case-sensitively, while the exclusion text is matched in
    /// any case.
    /// </summary>
    private static bool IsSampleLine(string line) =>
        line.StartsWith(AppText.SampleLinePrefix(), StringComparison.Ordinal) &&
        !line.Contains(AppText.SampleLineExclusion(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Only a '#' in the very first character marks a comment. Indented lines count as content
    /// unless they are trimmed first.
    /// </summary>
    private static bool IsNotComment(string line) => !line.StartsWith('#');

    private static OfferRow ToOfferRow(PriceRow row, CultureInfo culture)
    {
        // USD is always formatted with the invariant culture, so its separators stay fixed
        // whatever the UI language. VND uses the culture passed in.
        var usd = AppText.UsdPrefix() + row.Usd.ToString(AppText.UsdFormat(), CultureInfo.InvariantCulture) + AppText.UsdSuffix();
        var vnd = row.Vnd.ToString(AppText.VndFormat(), culture) + AppText.VndSuffix();
        // The last column joins tickets, channels and machines into one display string with the
        // separators from AppText.
        return new OfferRow(row.Ten, usd, vnd,
            $"{row.Ve}{AppText.TicketsSeparator()}{row.Kenh}{AppText.ChannelsSeparator()}{row.May}{AppText.MachinesSuffix()}");
    }

    private async Task WatchTrialAsync(string initialInfo, CancellationToken token)
    {
        // Polls at most 360 times, 5 seconds apart, so the watch gives up after about 30 minutes.
        // Cancelling the token ends it early, but through the Task.Delay or refresh call throwing
        // OperationCanceledException, so callers must expect that exception.
        for (var i = 0; i < 360 && !token.IsCancellationRequested; i++)
        {
            await Task.Delay(TimeSpan.FromSeconds(5), token);
            await LicenseSession.Current.RefreshNowAsync(token);
            // Stops early only when roadBuilt is set and the licence stamp differs from the one
            // taken at the start. A changed licence alone does not end the loop while roadBuilt is
            // false.
            if (roadBuilt && LicenseStamp(LicenseSession.Current.Info) != initialInfo) break;
        }
    }

    /// <summary>
    /// Applies the kept part of the active script as the spoken part and saves it under the current
    /// step root. Without an active script or a current root it does nothing and shows no message.
    /// </summary>
    private async Task CutVoiceAsync()
    {
        if (activeScript == null || Main2.Steps.CurrentRoot is not { } root) return;
        try
        {
            // The save must come first: the step refresh and Recompute below read what was just
            // written.
            EpisodeSteps.SaveScript(root, TrialCut.WithSpoken(channelHint, NewEpisode.SpokenPart(channelHint), activeScript.Kept));
            CutOpen = false;
            Main2.Steps.Refresh();
            Recompute();
            // Playback runs only after the cut is saved and the view recomputed, so it uses the
            // new spoken part.
            if (isRefreshing) await PlayAsync();
        }
        catch (Exception ex) when (ex is InvalidDataException or InvalidOperationException or IOException)
        {
            ShowMessage(FriendlyErrors.Explain(ex), true);
        }
    }

    private async Task RecheckClaudeAsync()
    {
        // Only customers trigger the recheck; for anyone else this does nothing.
        if (engineContext.IsCustomer) await CreateEpisodeAsync();
    }
}
