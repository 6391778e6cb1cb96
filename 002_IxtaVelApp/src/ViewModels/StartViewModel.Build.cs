/*
 * Builds an episode from a chosen voice recording and writes episode scripts from a topic.
 * BuildAsync first checks for a current episode root, an active channel and at least one mascot
 * pose. It then probes the clip's duration and records new recordings in the voice library. For
 * trial builds over 180 seconds, it finds a cut point, renders cut audio and a preview, opens the
 * cut prompt and stops; otherwise it runs the full build. Failures become user messages plus a
 * stored voice error, and Busy is always reset at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelviVan.Engine;
using SelviVan.Media;
using SelviVan.Processes;
using SelviVan.Store;
using Resources;

namespace IxtaVel.App.ViewModels;

public sealed partial class StartViewModel : ObservableObject
{
    /// <summary>
    /// Returns silently when there is no root or channel. When the channel has no poses, it shows
    /// an error before Busy is set.
    /// </summary>
    private async Task BuildAsync(string voicePath, string? voiceSource, string? voiceName)
    {
        string? root = this.main.Steps.CurrentRoot;
        if (root == null) return;
        global::SelviVan.Engine.Channel? channel = ActiveChannel.Get(this.engineContext);
        if (channel == null) return;
        if (ChannelMascot.LoadPoses(channel).Count == 0)
        {
            this.ShowMessage(StringTable.Ng(), true);
            return;
        }
        // Clears the previous attempt's error and retry state before any new work starts.
        VoiceError = null;
        CanRetryBuild = false;
        // A null voiceSource means an existing library entry, which is what RebuildPickedAsync
        // passes, so that case gets its own label.
        string voice = voiceSource == StringTable.NE()  ? StringTable.NI()
                    : voiceSource == null               ? StringTable.Nh()
                                                        : StringTable.NH() + (voiceName ?? Path.GetFileName(voicePath));
        VoiceNote = voice + StringTable.Dq();
        Busy = true;
        // A fresh source is created for each build. Its token reaches the probe and every tool
        // run, so cancelling ends in the OperationCanceledException handler.
        busyCancellation = new CancellationTokenSource();
        CancellationToken ctk = busyCancellation.Token;
        try
        {
            string outDir = ChannelRuntime.Ensure(engineContext, channel);
            string projectName = Path.GetFileName(root);

            FfmpegTools tools = FfmpegLocator.FindOrThrow();
            MediaInfo clip = await FfprobeReader.ProbeAsync(tools.Ffprobe, voicePath, ctk);
            VoiceNote = voice + StringTable.dA() + VoiceLibrary.Duration(clip.Duration);

            // Only new recordings are added to the library, so rebuilding an existing entry does
            // not duplicate it.
            if (voiceSource != null)
                VoiceLibrary.Add(root, voicePath, voiceSource, clip.Duration, voiceName);
            RefreshVoices();

            string finalVoice = EpisodeSteps.VoiceFile(root);
            // True only when a final voice file exists, the picked file is a different path (full
            // paths compared case-insensitively) and the hashes differ. The cached stages are then
            // forgotten. Re-picking identical content keeps them.
            bool replacing = File.Exists(finalVoice) && !Path.GetFullPath(voicePath).Equals(Path.GetFullPath(finalVoice), StringComparison.OrdinalIgnoreCase)
                          && BuildStages.Hash(voicePath) != BuildStages.Hash(finalVoice);
            if (replacing) BuildStages.Forget(outDir, root);

            // For example, a 200-second trial clip needs a cut, while a clip of exactly 180
            // seconds does not. A pending cut also reruns the node tool.
            bool needsCut = IsTrial && clip.Duration > 180d;
            if (needsCut || isCutPending)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(finalVoice)!);
                // Skips the copy when the source already is the final file, so it is never copied
                // onto itself.
                if (!Path.GetFullPath(voicePath).Equals(Path.GetFullPath(finalVoice), StringComparison.OrdinalIgnoreCase)) File.Copy(voicePath, finalVoice, true);
                ShowMessage(StringTable.Ni(), false);
                WriteLog(StringTable.NJ());
                await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(outDir, StringTable.Nj(), projectName),
                    this.ShowStatus, ctk);
                WriteLog(StringTable.NK());
            }
            if (needsCut)
            {
                // Reads the transcript produced by the node tool run above. If no cut point is
                // found, the exception raised here is reported by the handler below.
                IReadOnlyList<HeardWord> words = TrialCut.ReadWhisper(TranscriptFile(outDir, projectName));
                VoiceCut cut = TrialCut.FindVoiceCut(words, clip.Duration, 180d) ?? throw new InvalidOperationException(StringTable.Nk());
                // Kept on the view model so the cut prompt opened below can use the same cut and
                // files.
                activeCut = cut;
                cutAudio = Path.Combine(root, StringTable.cZ(), StringTable.NL());
                cutPreviewFrame = Path.Combine(root, StringTable.cZ(), StringTable.Nl());
                Directory.CreateDirectory(Path.GetDirectoryName(cutAudio)!);
                await RunToolAsync(tools.Ffmpeg,
                    [StringTable.NM(), StringTable.Nm(), StringTable.fC(), StringTable.NN(), finalVoice, StringTable.Nn(), Invariant(cut.At),
                    StringTable.NO(), $"{StringTable.No()}{Invariant(Math.Max(0, cut.At - 0.3))}{StringTable.NP()}{Invariant(0.3)}", StringTable.Np(), StringTable.NQ(), StringTable.Nq(), StringTable.NR(), cutAudio],
                    ctk);
                // The second ffmpeg run works on cutAudio with an offset of cut.At minus 15,
                // clamped at 0. A cut at 170 gives 155, and a cut at 10 gives 0.
                await RunToolAsync(tools.Ffmpeg,
                    [StringTable.NM(), StringTable.Nm(), StringTable.fC(), StringTable.Nr(), Invariant(Math.Max(0, cut.At - 15)), StringTable.NN(), cutAudio, StringTable.NS(), StringTable.DJ(), cutPreviewFrame],
                    ctk);
                VoiceCutText = $"{StringTable.Ns()}{clip.Duration.ToString(StringTable.Dx())}{StringTable.NT()}{cut.At.ToString(StringTable.Jw())}{(cut.OnSentence ? StringTable.Nt() : StringTable.DK())}{StringTable.NU()}";
                VoiceCutOpen = true;
                ShowMessage(StringTable.DK(), false);
                // Skips the full build; the finally block still clears Busy.
                return;
            }
            await RunFullBuildAsync(outDir, root, finalVoice, voicePath, ctk, replacing);
        }
        catch (OperationCanceledException)
        {
            // Cancelling is shown as a plain message and clears the voice error.
            ShowMessage(StringTable.LY(), false);
            SetVoiceError(root, null);
        }
        catch (SelviVan.Hub.HubException e)
        {
            ShowAction(e);
            SetVoiceError(root, IxtaVel.App.Services.FriendlyErrors.Explain(e));
        }
        catch (Exception e) when (e is InvalidOperationException or InvalidDataException or IOException or UnauthorizedAccessException or KeyNotFoundException)
        {
            // Only these exception types are handled; any others propagate after the finally block
            // runs.
            ShowMessage(IxtaVel.App.Services.FriendlyErrors.Explain(e), true);
            SetVoiceError(root, IxtaVel.App.Services.FriendlyErrors.Explain(e));
        }
        finally
        {
            Busy = false;
            RefreshVoices();
        }
    }

    [RelayCommand]
    private async Task RebuildPickedAsync(VoiceRow? voice)
    {
        // Ignored while a build is already running.
        if (voice == null || Busy) return;
        StopVoice();
        await this.BuildAsync(voice.Entry.File, null, null);
    }

    [RelayCommand]
    private async Task WriteAsync()
    {
        if (string.IsNullOrWhiteSpace(Topic))
        {
            ShowMessage(StringTable.Nu(), true);
            return;
        }
        try
        {
            string root = EpisodeFor(Topic);
            ShowMessage(StringTable.DK(), false);
            // Trial mode caps the length argument at 3 instead of Minutes.
            await main.Steps.WriteAsync(root, Topic, IsTrial ? 3 : Minutes);
            // Set from whether the script file exists afterwards, rather than assuming the write
            // succeeded.
            HasWritten = File.Exists(EpisodeSteps.WrittenScript(root));
        }
        catch (Exception e) when (e is InvalidOperationException or IOException)
        {
            ShowMessage(IxtaVel.App.Services.FriendlyErrors.Explain(e), true);
        }
    }
}
