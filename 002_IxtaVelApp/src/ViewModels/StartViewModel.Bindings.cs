/*
 * Supplies the commands the start screen binds to, either as aliases of existing commands or
 * created lazily around async handlers, plus small helpers that filter and format channels,
 * templates, steps, text lines and price rows. WatchTrialAsync polls the license session until its
 * summary changes. AgreeCutAsync saves an accepted cut script and refreshes the step state before
 * it optionally requests a voice sample.
 */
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
    private IAsyncRelayCommand? signInCommand;
    private IAsyncRelayCommand? agreeCutCommand;
    private IAsyncRelayCommand? sampleVoiceCommand;
    private IAsyncRelayCommand? takeCutCommand;
    private IAsyncRelayCommand? runNextCommand;
    private IAsyncRelayCommand? retryBuildCommand;
    private IAsyncRelayCommand? readAgainCommand;

    // Commands the views bind under another name than the generated command of their method.
    public IAsyncRelayCommand WriteWithClaudeCommand => WriteCommand;

    public IAsyncRelayCommand<VoiceRow?> UseVoiceCommand => RebuildPickedCommand;

    public IRelayCommand ViewScriptCommand => ShowEpisodeScriptCommand;

    public IRelayCommand ViewOutlineCommand => ShowGuideDocumentCommand;

    /// <summary>
    /// Each command is built on first access and then cached in its field, so bindings always get
    /// the same instance.
    /// </summary>
    public IAsyncRelayCommand SignInCommand => signInCommand ??= new AsyncRelayCommand(LoginLinkAsync);

    public IAsyncRelayCommand AgreeCutCommand => agreeCutCommand ??= new AsyncRelayCommand(AgreeCutAsync);

    public IAsyncRelayCommand SampleVoiceCommand => sampleVoiceCommand ??= new AsyncRelayCommand(RequestSampleVoiceAsync);

    public IAsyncRelayCommand TakeCutCommand => takeCutCommand ??= new AsyncRelayCommand(TakeCutAsync);

    public IAsyncRelayCommand RunNextCommand => runNextCommand ??= new AsyncRelayCommand(RunNextAsync);

    public IAsyncRelayCommand RetryBuildCommand => retryBuildCommand ??= new AsyncRelayCommand(RetryBuildAsync);

    public IAsyncRelayCommand ReadAgainCommand => readAgainCommand ??= new AsyncRelayCommand(ReadAgainAsync);

    private void ShowStatus(string text)
    {
        ShowMessage(text);
    }

    private void ShowNotice(string text)
    {
        ShowMessage(text);
    }

    private static bool IsNotDefaultChannel(Channel channel) => channel.Name != AppText.DefaultChannelName();

    private static bool IsCurrentTemplate(VoiceTemplate template) => template.Ma == AppText.CurrentTemplateCode();

    private static bool IsPending(StepState step) => !step.Xong;

    private static bool HasStepKey(StepState step) => analysisStepKeys.Contains(step.Key);

    /// <summary>
    /// The done or pending mark is chosen from Xong and put before Ten.
    /// </summary>
    private static string StepLabel(StepState step) =>
        (step.Xong ? AppText.DoneMark() : AppText.PendingMark()) + step.Ten;

    private static void IgnoreTask(Task task)
    {
    }

    private static string TrimText(string text) => text.Trim();

    /// <summary>
    /// The prefix test is case-sensitive, but the exclusion text is matched in any case.
    /// </summary>
    private static bool IsSampleLine(string line) =>
        line.StartsWith(AppText.SampleLinePrefix(), StringComparison.Ordinal) &&
        !line.Contains(AppText.SampleLineExclusion(), StringComparison.OrdinalIgnoreCase);

    private static bool IsNotComment(string line) => !line.StartsWith('#');

    private static OfferRow ToOfferRow(PriceRow row, CultureInfo culture)
    {
        // USD always uses invariant formatting, while VND uses the caller's culture.
        var usd = AppText.UsdPrefix() + row.Usd.ToString(AppText.UsdFormat(), CultureInfo.InvariantCulture) + AppText.UsdSuffix();
        var vnd = row.Vnd.ToString(AppText.VndFormat(), culture) + AppText.VndSuffix();
        return new OfferRow(row.Ten, usd, vnd,
            $"{row.Ve}{AppText.TicketsSeparator()}{row.Kenh}{AppText.ChannelsSeparator()}{row.May}{AppText.MachinesSuffix()}");
    }

    private async Task WatchTrialAsync(string initialInfo, CancellationToken token)
    {
        // At most 360 rounds of 5 seconds, so polling lasts up to about 30 minutes. Cancelling the
        // token during the delay throws instead of ending the loop quietly.
        for (var i = 0; i < 360 && !token.IsCancellationRequested; i++)
        {
            await Task.Delay(TimeSpan.FromSeconds(5), token);
            await LicenseSession.Current.RefreshNowAsync(token);
            // The loop stops early only when roadBuilt is set and the license summary differs from
            // the one captured at start.
            if (roadBuilt && LicenseSummary(LicenseSession.Current.Info) != initialInfo) break;
        }
    }

    private async Task AgreeCutAsync()
    {
        // Nothing happens unless there is both an active script and a current root.
        if (activeScript == null || main.Steps.CurrentRoot is not { } root) return;
        try
        {
            // The kept text is combined with the spoken part for channelHint before it is saved
            // under the current root.
            EpisodeSteps.SaveScript(root, TrialCut.WithSpoken(channelHint, NewEpisode.SpokenPart(channelHint), activeScript.Kept));
            CutOpen = false;
            // The step list is refreshed after the save, so Recompute runs against the updated
            // steps.
            main.Steps.Refresh();
            Recompute();
            if (readAfterCut) await RequestSampleVoiceAsync();
        }
        catch (Exception ex) when (ex is InvalidDataException or InvalidOperationException or IOException)
        {
            // Only these three exception types are shown to the user as a message; any other
            // exception propagates to the caller.
            ShowMessage(FriendlyErrors.Explain(ex), true);
        }
    }

    private async Task RecheckClaudeAsync()
    {
        // Claude is checked again only for customer contexts.
        if (engineContext.IsCustomer) await CheckClaudeAsync();
    }
}
