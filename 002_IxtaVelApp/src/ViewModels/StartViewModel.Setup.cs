/*
 * Handles the setup actions of the start screen: building episodes from a voice or MP3, checking
 * and marking Claude readiness, creating a channel, deleting voices, running external tools and
 * loading price offers. The isCutPending flag is set when content starts from an MP3, and
 * BuildVoiceAsync reads it and then clears it. After these actions the view model calls Recompute,
 * and most of them also refresh the main view model's steps.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Store;
using IxtaVel.App.Resources;
using IxtaVel.App.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Wpf.Ui.Controls;

namespace IxtaVel.App.ViewModels;

public sealed partial class StartViewModel : ObservableObject
{
    /// <summary>
    /// Builds the next episode from a voice, in the render folder. When a trial cut is still
    /// pending and the script is not on disk yet, the script is first made from the whisper words.
    /// </summary>
    private async Task BuildVoiceAsync(
        string episodeRoot, string renderDir, string voice, CancellationToken ct, bool replaceVoice)
    {
        // A script is generated only when a trial cut is pending and no script file exists yet, so
        // an existing script is never overwritten. The transcript path comes from the render
        // folder and the episode folder's name.
        if (isCutPending && !File.Exists(EpisodeSteps.ScriptFile(episodeRoot)))
        {
            var script = TrialCut.ScriptFromWords(
                TrialCut.ReadWhisper(TranscriptFile(renderDir, Path.GetFileName(episodeRoot))));
            EpisodeSteps.SaveScript(episodeRoot, script);
            WriteLog(AppText.ms());
        }
        // The flag is cleared before the awaited build, so a failed or cancelled build does not
        // leave the cut pending for a later build.
        isCutPending = false;
        ShowMessage(AppText.mT(), false);

        await NewEpisode.FromVoiceAsync(renderDir, episodeRoot, voice, ShowNotice, ct, replaceVoice);
        VoiceNote = null;
        // The episode list and steps are reloaded only after FromVoiceAsync completes, so the new
        // episode shows up in them.
        main.LoadEpisodes();
        main.Steps.Refresh();
        ShowMessage(AppText.DK(), false);
        Recompute();
    }

    /// <summary>
    /// The CommunityToolkit generator turns this method into a bindable async command.
    /// </summary>
    [RelayCommand]
    private async Task CheckClaudeAsync()
    {
        ClaudeState = AppText.mt();
        ClaudeChecking = true;

        var (code, detail) = await ClaudeDesk.StatusAsync();
        ClaudeChecking = false;
        // Claude counts as ready only when the status code equals one expected value. MCP
        // registration is attempted only in that case.
        ClaudeOk = code == AppText.DH();
        if (ClaudeOk)
            await ClaudeDesk.EnsureMcpAsync(engineContext,
                Path.Combine(AppContext.BaseDirectory, AppText.gs()));

        ClaudeState = detail;
        // This gives three states: ready, not signed in (the detail matches one specific text),
        // and missing, which covers any other failure detail.
        ClaudeNotSignedIn = detail == AppText.jn();
        ClaudeMissing = !ClaudeOk && !ClaudeNotSignedIn;
        if (ClaudeOk) main.ClaudeBecameReady();
        // The main view model hears of readiness only on success, but the steps are told of every
        // change.
        main.Steps.ClaudeChanged();
        Recompute();
    }

    public async Task ClaudeReadyNowAsync()
    {
        ClaudeNotSignedIn = false;
        ClaudeMissing = false;
        // An error message is cleared only if it contains a particular text, compared
        // case-insensitively. Any other error stays visible.
        if (MessageError && Message is { } text
            && text.Contains(AppText.Fl(), StringComparison.OrdinalIgnoreCase))
            ShowMessage(AppText.DK(), false);
        // Once Claude is already ready, this returns after clearing the flags, so MCP setup does
        // not run again.
        if (ClaudeOk) return;

        ClaudeOk = true;                    // read by a Binding, so it needs the setter
        ClaudeState = AppText.mU();
        await ClaudeDesk.EnsureMcpAsync(engineContext,
            Path.Combine(AppContext.BaseDirectory, AppText.gs()));
        main.Steps.ClaudeChanged();
        Recompute();
    }

    private static async Task<bool> ConfirmAsync(
        string title, string body, string primaryText, string closeText)
    {
        var box = new Wpf.Ui.Controls.MessageBox
        {
            Title = title,
            Content = body,
            PrimaryButtonText = primaryText,
            CloseButtonText = closeText,
        };
        // Only the primary button returns true. Closing the box in any other way counts as a
        // refusal.
        return await box.ShowDialogAsync(true) == MessageBoxResult.Primary;
    }

    [RelayCommand]
    private async Task ContentFromMp3Async()
    {
        var dialog = new OpenFileDialog { Title = AppText.mu(), Filter = AppText.DU() };
        // ShowDialog returns a nullable bool, so both cancel and null end the command here.
        if (dialog.ShowDialog() != true) return;

        try
        {
            SuggestChannelName(Path.GetFileNameWithoutExtension(dialog.FileName));
            // The flag must be set before BuildAsync so that the script can later be made from the
            // whisper words.
            isCutPending = true;
            await BuildAsync(dialog.FileName, AppText.mV(), Path.GetFileName(dialog.FileName));
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException)
        {
            ShowMessage(FriendlyErrors.Explain(ex), true);
        }
    }

    [RelayCommand]
    private async Task CreateChannelAsync()
    {
        // Checks run in order: name, then sample, then quota. The quota is refreshed before
        // CanCreate is read.
        if (string.IsNullOrWhiteSpace(ChannelName))
        {
            ShowMessage(AppText.mv(), true);
            return;
        }
        if (Sample is null)
        {
            ShowMessage(AppText.mW(), true);
            return;
        }
        main.Channels.RefreshQuota();
        if (!main.Channels.CanCreate)
        {
            ShowMessage(main.Channels.QuotaText ?? AppText.DK(), true);
            return;
        }

        Busy = true;
        ShowMessage(AppText.mw(), false);
        // Each creation gets a new token source, and its token is passed to QuickAsync. The voice
        // choice is optional.
        busyCancellation = new CancellationTokenSource();
        try
        {
            await main.Channels.QuickAsync(ChannelName, Sample.Ma, busyCancellation.Token, VoiceChoice?.Ma);
            main.ChannelSwitched();
            ShowMessage(AppText.DK(), false);
            Recompute();
        }
        catch (Exception ex) when (ex is InvalidOperationException or InvalidDataException or IOException)
        {
            ShowMessage(FriendlyErrors.Explain(ex), true);
        }
        finally { Busy = false; }
    }

    [RelayCommand]
    private async Task DeleteVoiceAsync(VoiceRow? voice)
    {
        if (voice is null) return;
        var root = main.Steps.CurrentRoot;
        if (root is null) return;

        if (!await ConfirmAsync(AppText.mX(), AppText.mx() + voice.Label + AppText.mY(),
                AppText.my(), AppText.Mg()))
            return;

        // Playback is stopped if the row being deleted is the one playing, matched by its file.
        if (playingRow?.Entry.File == voice.Entry.File)
            StopVoice();
        try
        {
            VoiceLibrary.Remove(root, voice.Entry);
            VoiceNote = AppText.mZ();
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException or UnauthorizedAccessException)
        {
            VoiceError = FriendlyErrors.Explain(ex);
        }
        // The voice list is refreshed whether the removal succeeded or failed.
        RefreshVoices();
    }

    private static async Task RunToolAsync(
        string executablePath, IEnumerable<string> arguments, CancellationToken ct)
    {
        // The tool runs without a shell or window. Each argument goes through ArgumentList, so it
        // is passed as a separate argument.
        var info = new ProcessStartInfo(executablePath)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardError = true,
        };
        foreach (var argument in arguments)
            info.ArgumentList.Add(argument);

        using var process = Process.Start(info)
            ?? throw new InvalidOperationException(AppText.mz());
        // Standard error is read to the end before waiting for exit, so a full error pipe cannot
        // stall the process.
        var errorOutput = await process.StandardError.ReadToEndAsync(ct);
        await process.WaitForExitAsync(ct);
        // A nonzero exit code throws, with the captured error output appended to the message.
        if (process.ExitCode != 0)
            throw new InvalidOperationException(AppText.NA() + errorOutput);
    }

    private async Task LoadOffersAsync()
    {
        // This guard drops overlapping calls, and the finally block reopens it.
        if (offersLoading) return;
        offersLoading = true;
        try
        {
            var cachePath = Path.Combine(engineContext.MachineDir, AppText.Na());
            // Set through the callback when the price list is too new for this version; the
            // update request and the empty-prices note both depend on it.
            var tooOld = false;
            // The fetch is given CancellationToken.None, so it cannot be cancelled.
            var prices = await PriceCache.GetAsync(cachePath,
                LicenseSession.Current.Client.PriceJsonAsync, DateTime.UtcNow,
                CancellationToken.None, () => tooOld = true);
            if (tooOld)
                main.HubAsksForUpdate();
            // Without prices the offer list is emptied. The note depends on whether the price list
            // was too new.
            if (prices is null)
            {
                Offers = Array.Empty<OfferRow>();
                OffersNote = tooOld ? HubErrors.Sentence(AppText.KO()) : AppText.NB();
                return;
            }

            var culture = CultureInfo.GetCultureInfo(AppText.Nb());
            // Each price row is mapped to an offer row using the fixed culture from the line
            // above.
            Offers = prices.Goi.Select(row => ToOfferRow(row, culture)).ToList();
            OffersNote = prices.YeuCau;
        }
        finally { offersLoading = false; }
    }

    [RelayCommand]
    private async Task LoginClaudeAsync()
    {
        await main.Claude.LoginAsync();
    }

    [RelayCommand]
    private async Task MyMp3Async()
    {
        var dialog = new OpenFileDialog { Title = AppText.mu(), Filter = AppText.DU() };
        if (dialog.ShowDialog() != true) return;

        // Unlike ContentFromMp3Async, this does not set the cut flag, suggest a channel name, or
        // catch exceptions from BuildAsync.
        await BuildAsync(dialog.FileName, AppText.mV(), Path.GetFileName(dialog.FileName));
    }
}
