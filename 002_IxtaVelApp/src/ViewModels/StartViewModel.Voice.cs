/*
 * Handles the voice and sign-in actions of the start screen. A sample voice is requested from the
 * hub, polled until a link is ready, downloaded into the episode's voice library and passed to
 * BuildAsync. An existing voice file can also be rebuilt, the next pipeline step run, a browser
 * sign-in code polled, or a trimmed cut adopted as the episode voice. RunNextAsync,
 * RequestSampleVoiceAsync and TakeCutAsync set Busy and clear it in a finally block. The two voice
 * requests each replace busyCancellation with a fresh token for their run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IxtaVel.App.Resources;
using IxtaVel.App.Services;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxtaVel.App.ViewModels;

public sealed partial class StartViewModel : ObservableObject
{
    private async Task ReadAgainAsync()
    {
        if (Busy)
            return;

        // Declining the confirmation returns before any hub request, so the current voice stays as
        // it is.
        if (!await ConfirmAsync(AppText.ev(), AppText.NC(), AppText.ev(), AppText.Mg()))
            return;

        await RequestSampleVoiceAsync();
    }

    private async Task RetryBuildAsync()
    {
        string? root = main.Steps.CurrentRoot;
        // Rebuilding needs an open episode with a voice file already on disk, and is skipped while
        // another operation holds Busy.
        if (root == null || !File.Exists(EpisodeSteps.VoiceFile(root)) || Busy)
            return;

        StopVoice();
        await BuildAsync(EpisodeSteps.VoiceFile(root), null, null);
    }

    private async Task RunNextAsync()
    {
        // Nothing runs unless a next step has been computed.
        if (nextStepKey is not { } key)
            return;

        Busy = true;
        try
        {
            // The plan step goes through its own entry point; every other key is run as a row of
            // the step table.
            if (key == StepKey.LapPlan)
                await main.Steps.MakePlanFromStartAsync();
            else
                await main.Steps.RunRowAsync(key);
        }
        finally
        {
            // Busy is cleared and the screen state recomputed even when the step throws, and
            // reaching the review step then moves the view there.
            Busy = false;
            Recompute();
            if (Step == StartStep.Duyet)
                GoReview();
        }
    }

    private async Task RequestSampleVoiceAsync()
    {
        string? root = main.Steps.CurrentRoot;
        if (root == null)
            return;

        string spoken = NewEpisode.SpokenPart(File.ReadAllText(EpisodeSteps.ScriptFile(root)));
        // A script whose spoken part exceeds 4200 characters, say 5000, is first passed to
        // SaveScriptText with that limit; if this leaves CutOpen set, the request stops so the cut
        // can be handled first.
        if (spoken.Length > 4200)
        {
            SaveScriptText(root, File.ReadAllText(EpisodeSteps.ScriptFile(root)), 3d, 4200, true);
            if (CutOpen)
                return;
        }

        Busy = true;
        busyCancellation = new CancellationTokenSource();
        try
        {
            ShowMessage(AppText.Nc(), false);
            HubClient client = LicenseSession.Current.Client;
            VoiceStart start = await client.StartVoiceAsync(spoken, Path.GetFileName(root), busyCancellation.Token);

            string? link = null;
            // Polls at most 120 times, waiting the hub's suggested interval but at least one
            // second; with an interval of 5 seconds that is about ten minutes before giving up.
            for (int attempt = 0; attempt < 120 && link == null; attempt++)
            {
                await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, start.HoiLaiSau)), busyCancellation.Token);
                link = await client.CheckVoiceAsync(start.Ma, busyCancellation.Token);
            }

            // Running out of attempts is turned into a HubException with status 0 so it reaches
            // the same handler as other hub errors.
            if (link == null)
                throw new HubException(AppText.ND(), AppText.Nd(), 0);

            Directory.CreateDirectory(VoiceLibrary.Dir(root));
            string voicePath = Path.Combine(
                VoiceLibrary.Dir(root),
                AppText.NE() + AppText.Js() + DateTime.Now.ToString(AppText.Ne()) + AppText.NF());

            bool linkExpired = false;
            try
            {
                await client.DownloadVoiceAsync(link, voicePath, busyCancellation.Token);
            }
            catch (HubException ex) when (ex.Status == 404)
            {
                linkExpired = true;
            }

            // After an expiry the link is asked for once more and the download retried once; a
            // second failure propagates to the handlers below.
            if (linkExpired)
            {
                link = await client.CheckVoiceAsync(start.Ma, busyCancellation.Token)
                       ?? throw new HubException(AppText.ND(), AppText.Nd(), 0);
                await client.DownloadVoiceAsync(link, voicePath, busyCancellation.Token);
            }

            ShowMessage(AppText.DK(), false);
            // Busy is cleared before loading so BuildAsync is not blocked by the busy state;
            // the finally block clears it again on every path.
            Busy = false;
            await BuildAsync(voicePath, AppText.NE(), null);
        }
        catch (OperationCanceledException)
        {
            // Cancelling during the delay, polling or download only shows a message; no voice is
            // loaded.
            ShowMessage(AppText.LY(), false);
        }
        catch (HubException ex)
        {
            LicenseSession.Current.ApplyHubError(ex);
            ShowAction(ex);
        }
        finally
        {
            Busy = false;
        }
    }

    private async Task LoginLinkAsync()
    {
        // Any earlier sign-in poll is cancelled first, so only the newest code is being checked.
        signInCancel?.Cancel();
        signInCancel = new CancellationTokenSource();
        CancellationToken token = signInCancel.Token;
        LoginExpired = false;
        ShowMessage(AppText.DK(), false);

        try
        {
            LinkStart link = await LicenseSession.Current.StartLinkAsync(token);
            LoginCode = link.Ma;
            signInUrl = link.Url;
            LoginWaiting = true;
            OpenWeb(link.Url);

            // Polling stops at the code's expiry, measured in UTC from the hub's HetHanSau
            // seconds.
            DateTime deadline = DateTime.UtcNow.AddSeconds(link.HetHanSau);
            int retryDelay = Math.Max(1, link.HoiLaiSau);
            while (DateTime.UtcNow < deadline)
            {
                await Task.Delay(TimeSpan.FromSeconds(retryDelay), token);
                try
                {
                    if (await LicenseSession.Current.CheckLinkAsync(link.Ma, token))
                    {
                        LoginWaiting = false;
                        LoginCode = AppText.DK();
                        main.OpenedFromWeb();
                        Recompute();
                        return;
                    }
                }
                catch (HubException ex) when (ex.Code == AppText.Nf())
                {
                    // For this error code the wait doubles up to 30 seconds, for example 2, 4, 8,
                    // 16, 30; any other hub error leaves the loop for the outer handler.
                    retryDelay = Math.Min(retryDelay * 2, 30);
                }
            }

            // Reaching the deadline without a successful check marks the code as expired.
            LoginExpired = true;
            LoginWaiting = false;
            ShowMessage(HubErrors.Sentence(AppText.NG()), true);
        }
        catch (OperationCanceledException)
        {
            LoginWaiting = false;
        }
        catch (HubException ex)
        {
            LoginWaiting = false;
            // Only this error code counts as expiry; for other errors the displayed code is reset.
            LoginExpired = ex.Code == AppText.NG();
            if (!LoginExpired)
                LoginCode = AppText.DK();
            ShowMessage(FriendlyErrors.Explain(ex), true);
            if (ex.Action == HubAction.SignIn)
                main.TabIndex = AppTabs.Settings;
        }
    }

    private async Task TakeCutAsync()
    {
        // Playback is stopped and closed before the guards, so it ends even when no cut is taken.
        mediaPlayer.Stop();
        mediaPlayer.Close();

        if (activeCut is null || cutAudio == null)
            return;

        string? root = main.Steps.CurrentRoot;
        if (root == null)
            return;

        Channel? channel = ActiveChannel.Get(engineContext);
        if (channel is null)
            return;

        Busy = true;
        busyCancellation = new CancellationTokenSource();
        try
        {
            VoiceCutOpen = false;
            string runtime = ChannelRuntime.Ensure(engineContext, channel);
            string name = Path.GetFileName(root);
            // The cut audio overwrites the episode voice file, and the cut position is saved
            // beside the channel's episode folder.
            File.Copy(cutAudio, EpisodeSteps.VoiceFile(root), true);
            SaveCutPoint(EpisodeDir(runtime, name), activeCut.At);
            BuildStages.Heard(root);

            if (File.Exists(EpisodeSteps.ScriptFile(root)))
            {
                string script = File.ReadAllText(EpisodeSteps.ScriptFile(root));
                string spoken = NewEpisode.SpokenPart(script);
                ScriptCut cut = TrialCut.CutScriptToWords(spoken, activeCut.KeptWords);
                // The script is rewritten only when its spoken part must be trimmed to the words
                // the cut kept.
                if (cut.NeedsCut)
                    EpisodeSteps.SaveScript(root, TrialCut.WithSpoken(script, spoken, cut.Kept));
            }

            // The full build is given the new voice file as both of its voice inputs.
            await RunFullBuildAsync(runtime, root, EpisodeSteps.VoiceFile(root), EpisodeSteps.VoiceFile(root), busyCancellation.Token, false);
        }
        catch (OperationCanceledException)
        {
            ShowMessage(AppText.LY(), false);
            SetVoiceError(root, null);
        }
        catch (HubException ex)
        {
            ShowAction(ex);
            SetVoiceError(root, FriendlyErrors.Explain(ex));
        }
        catch (Exception ex) when (ex is InvalidOperationException
                                       or InvalidDataException
                                       or IOException
                                       or UnauthorizedAccessException
                                       or KeyNotFoundException)
        {
            ShowMessage(FriendlyErrors.Explain(ex), true);
            SetVoiceError(root, FriendlyErrors.Explain(ex));
        }
        finally
        {
            Busy = false;
            // The voice list is refreshed on every path so it reflects the file copied above.
            RefreshVoices();
        }
    }
}
