/*
 * Handles the review side of the main view model: proposals, inbox notes, the note composer, the
 * next-step banner, the agent desk and render job status. RefreshProposals and RefreshInbox
 * rebuild ProposalItems and InboxRows from the store and set scene flags and counts.
 * UpdateNextStep reads those counts in priority order and stores a single action that RunNextStep
 * later invokes. Notes go from the composer fields through BuildNoteJson into Inbox.Add or
 * Flow.Submit, followed by ResetComposer and RefreshInbox. Render jobs report through
 * UpdateRenderStatus, which hands any job whose status is Done, Failed or Cancelled to
 * HandleRenderFinished.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using IxtaVel.App.Services;
using SelviVan.Engine;
using SelviVan.Inbox;
using SelviVan.Media;
using SelviVan.Ops;
using SelviVan.Plan;
using SelviVan.Processes;
using SelviVan.Render;
using SelviVan.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;

using System.Text.Json.Nodes;

namespace IxtaVel.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    private void RefreshProposals()
    {
        // Without a store nothing is cleared, so the previous list and scene markers stay as they
        // were.
        if (Store is null) return;
        ProposalItems.Clear();
        // Every flag is reset first because the loop below only ever sets flags to true; otherwise
        // a scene whose proposal is gone would keep its marker.
        foreach (var s in Scenes) s.HasProposal = false;
        foreach (var pr in Proposals.List(Store.Paths, true))
        {
            // Each op text keeps its position as Index, which CompareProposal uses to pick the
            // ticked ops.
            var ops = new ObservableCollection<ProposalOpItem>(
                pr.Texts.Select((text, index) => new ProposalOpItem { Text = text, Index = index }));
            // Null scene ids are dropped and repeats removed, so two ops on scene s1 list s1 once
            // in Meta.
            var ids = pr.Ops.Select(o => o.SceneId).Where(id => id is not null).Distinct().ToList();
            foreach (var s in Scenes.Where(sc => ids.Contains(sc.Id))) s.HasProposal = true;
            // Meta example: 2 ops on scenes s1 and s2 at base rev 7 gives "2", the ops suffix, the
            // scenes prefix, "s1", separator, "s2", the base rev label, then "7"; with no scene
            // ids the scenes part is empty.
            ProposalItems.Add(new()
            {
                Id = pr.Id, Why = pr.Why,
                Meta = $"{pr.Ops.Count}{Strings.ProposalOpsSuffix}{(ids.Count > 0 ? Strings.ProposalScenesPrefix + string.Join(Strings.ListSeparator, ids) : "")}{Strings.ProposalBaseRev}{pr.BaseRev}",
                FirstScene = ids.FirstOrDefault(), Ops = ops, Source = pr,
            });
        }
        // PendingCount is computed from the list, so it needs an explicit change notice after the
        // rebuild.
        OnPropertyChanged(nameof(PendingCount));
    }

    public int PendingCount => ProposalItems.Count;

    private void RefreshInbox()
    {
        if (Store is null) return;
        InboxRows.Clear();
        // Rows are added in the reverse of the order Inbox.Read returns them.
        foreach (var i in Inbox.Read(Store.Paths).AsEnumerable().Reverse())
        {
            // Any status not listed, including a new one, falls to the Open label and level.
            var (label, level) = i.Status switch
            {
                InboxStatus.Answered   => (Strings.Answered, SelviVan.Text.NoticeLevels.Ok),
                InboxStatus.Done       => (Strings.InboxDone, SelviVan.Text.NoticeLevels.Warn),
                InboxStatus.Cancelled  => (Strings.InboxHandled, SelviVan.Text.NoticeLevels.Idle),
                _                      => (Strings.Open, SelviVan.Text.NoticeLevels.Open),
            };
            // A note without a frame shows the time of frame 0, while the row still keeps the null
            // Frame; the image path is resolved against the store paths.
            InboxRows.Add(new(i.Id, Strings.AtScene(i.SceneId, TimeOf(i.Frame ?? 0)), i.Text,
                i.Image is null ? null : Store.Paths.Resolve(i.Image), label, level, i.Reply, i.Frame));
        }
        // Open notes are counted by the displayed label, so this depends on Open being the label
        // chosen in the default arm above.
        OpenInboxCount = InboxRows.Count(row => row.StatusText == Strings.Open);
    }

    /// <summary>
    /// Only the first matching case sets the banner: waiting proposals, then open notes, then a
    /// partial render, then a full render, else exports.
    /// </summary>
    private void UpdateNextStep()
    {
        if (Store is null) return;
        if (ProposalItems.Count > 0)
        {
            SetNextStep(Strings.ProposalWaiting(ProposalItems.Count), Strings.CheckProposal, SelviVan.Text.NoticeLevels.Warn, ShowProposalsPanel);
            return;
        }
        if (OpenInboxCount > 0)
        {
            SetNextStep(Strings.OpenNotesWaiting(OpenInboxCount), Strings.ArchiveForClaude, SelviVan.Text.NoticeLevels.Ok, OpenClaudeDesk);
            return;
        }
        // Example: 3 changed of 10 offers rendering the 3; 10 of 10 goes to the next case; 0
        // changed falls through to the exports banner.
        if (ChangedCount > 0 && ChangedCount < TotalCount)
        {
            SetNextStep(Strings.RenderDelta(ChangedCount), Strings.RenderDeltaButton(ChangedCount), SelviVan.Text.NoticeLevels.Ok, RunRenderChanged);
            return;
        }
        // The TotalCount check keeps an empty scene list, where 0 equals 0, from offering a full
        // render.
        if (ChangedCount == TotalCount && TotalCount > 0)
        {
            SetNextStep(Strings.AllNeedRender, Strings.RenderAll, "", RunRenderFull);
            return;
        }
        SetNextStep(Exports.Count > 0 ? Strings.FileRendered + Exports[0].Name : Strings.RenderAndCheck, Strings.OpenRenderArea, SelviVan.Text.NoticeLevels.Idle, ShowExportsTab);
    }

    /// <summary>
    /// Only records the banner and its action; nothing runs until RunNextStep is invoked.
    /// </summary>
    private void SetNextStep(string text, string button, string level, Action action)
    {
        NextText = text;
        NextButton = button;
        NextLevel = level;
        nextAction = action;
    }

    /// <summary>
    /// Before any banner has been set nextAction is null, and the command does nothing.
    /// </summary>
    [RelayCommand] private void RunNextStep() => nextAction?.Invoke();

    [RelayCommand]
    private void ShowExportsTab() => TabIndex = AppTabs.Export;

    [RelayCommand]
    private void ShowChannelsTab() => TabIndex = AppTabs.Channels;

    public string SampleMascotNote => Strings.SampleMascot;

    public bool UsesSampleMascot
        => IsCustomer && ActiveChannel.Get(EngineContext.Current) is { } channel && ChannelMascot.UsesSample(channel);

    public string ComposerWhere
    {
        get
        {
            var where = CurrentScene is null ? Strings.NoteWholeMovie : Strings.AtScene(CurrentScene.Id, TimeOf(CurrentFrame));
            var r = PendingRegion;
            // A region with width above 0 reads as a marked region; a zero-width region counts as
            // a point; no pending region adds nothing.
            return where + (r is { W: > 0 } ? Strings.MarkingRegion : PendingRegion is not null ? Strings.MarkingPoint : "");
        }
    }

    public Task MarkAsync(NoteRegion region)
    {
        PendingRegion = region;
        // While a proposal overlay is shown, the player is jumped to the current scene again
        // before the capture.
        if (Comparing is not null && CurrentScene is not null) JumpScene(CurrentScene);
        // Opens the notes panel and takes the marked part of the picture as the note's image.
        return CaptureNoteImageAsync(region);
    }

    /// <summary>
    /// The note carries a null scene id when no scene is current, which is the whole-movie case.
    /// </summary>
    private JsonObject BuildNoteJson()
    {
        var note = new JsonObject
        {
            ["sceneId"] = CurrentScene?.Id,
            ["frame"]   = CurrentFrame,
            ["text"]    = ComposerText.Trim(),
        };
        // Coordinates are rounded to 4 decimals, so an x of 0.123456 is stored as 0.1235.
        if (PendingRegion is { } r) note["region"] = new JsonObject
        {
            ["x"] = Math.Round(r.X, 4), ["y"] = Math.Round(r.Y, 4),
            ["w"] = Math.Round(r.W, 4), ["h"] = Math.Round(r.H, 4),
        };
        if (PendingImage is { } img && Store is not null)
            note["image"] = Store.Paths.Relative(img);
        return note;
    }

    private void ResetComposer()
    {
        ComposerText  = "";
        PendingRegion = null;
        PendingImage  = null;
    }

    [RelayCommand]
    public async Task SaveNoteAsync()
    {
        // Blank or whitespace-only text returns silently without saving.
        if (Store is null || string.IsNullOrWhiteSpace(ComposerText)) return;
        try
        {
            Note? blocked = null;
            // The inbox write and the wall check run off the UI thread; blocked is set inside the
            // closure and read after the await.
            await Task.Run(() =>
            {
                var item = Inbox.Add(Store.Paths, BuildNoteJson());
                // Only the note just added is looked up by its id; if the wall marks it Blocked,
                // the first blocker's reason is shown as a proposal instead of the saved message.
                if (InboxWall.Check(Store.Paths).FirstOrDefault(n => n.Id == item.Id) is { } n && n.Status == NoteStatus.Blocked)
                    blocked = n;
            });
            // The composer is cleared only after the save succeeds, so an IOException leaves the
            // text in place for another try.
            ResetComposer();
            RefreshInbox();
            if (blocked is not null)
                ShowProposal(new Aiven.Proposal(
                    Strings.PointMovedForProposal, "", [], [blocked.Blockers[0].Why], null));
            else
                Say(Strings.Registered, false);
        }
        catch (IOException ex) { Say(Strings.Cantsave + ex.Message, true); }
    }

    [RelayCommand]
    public async Task SendToClaudeAsync()
    {
        // Unlike SaveNoteAsync, empty composer text is not checked here.
        if (Store is null) return;
        try
        {
            Flow.Saved = null;
            await Task.Run(() => Flow.Submit(Store, BuildNoteJson(), Array.Empty<string>()));
            ResetComposer();
            RefreshInbox();
            Claude.SetCurrent(CurrentScene);
            // The status refresh is started without awaiting, so the saved message shows at once.
            _ = Claude.RefreshStatusAsync();
            Say(Strings.SavedToClaude, false);
        }
        catch (IOException ex) { Say(Strings.Cantsave + ex.Message, true); }
    }

    [RelayCommand]
    private void OpenPanel()
    {
        PanelOpen = true;
        PanelTab  = PanelTabs.Notes;
    }

    [RelayCommand]
    private void ClearComposer() => ResetComposer();

    [RelayCommand] private async Task HandleNoteAsync(NoteItem n)
    { await ReplyAsync(n); _ = CloseInboxAsync(n); }

    public Task RefreshClaudeAsync()
    {
        // RenderDir is read on the calling thread before the background work starts.
        var dir = RenderDir;
        return Task.Run(() =>
        {
            // Failures other than out-of-memory and cancellation yield null, which the
            // continuation turns into the cannot-read text.
            try { return Claude.StateLine(Claude.LastSession(Scenes.Select(s => s.Id).ToList(), dir)); }
            catch (Exception e) when (e is not (OutOfMemoryException or OperationCanceledException)) { return null; }
        }).ContinueWith(t => Claude.State = t.Result ?? Strings.CannotReadAgentState, TaskScheduler.FromCurrentSynchronizationContext());
    }

    [RelayCommand]
    private void OpenClaudeDesk()
    {
        var slug = currentPlan?.Slug ?? "";
        // A customer with a store gets an agent job with a two-hour limit; everyone else, or a
        // customer without a store, gets a desk window.
        if (IsCustomer)
        {
            var root = Store?.Paths.Root;
            if (root is not null)
            {
                Claude.RunAsync(new ClaudeJob(root, Strings.AgentDeskTitle, Strings.AgentDeskSeed + root, () => false,
                    TimeSpan.FromHours(2), TabIndex, null, true), null, null);
                return;
            }
        }
        try
        {
            // Customers use the agent workspace under the app folder, others the parent of
            // RenderDir; without a store the prompt uses the plan slug, or an empty string when no
            // plan is loaded.
            ClaudeDesk.OpenWindow(
                IsCustomer
                    ? Workspace.Ensure(EngineContext.Current, Path.Combine(AppContext.BaseDirectory, "agent"))
                    : Path.GetFullPath(Path.Combine(RenderDir, "..")),
                IsCustomer
                    ? Strings.AgentDeskSeed + (Store?.Paths.Root ?? slug)
                    : Strings.ClaudePrompt + (Store?.Paths.Root ?? slug) + Strings.ClaudeLifecycleTail);
            Say(Strings.EpisodeFolderInClaude, false);
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            Say(Strings.AgentCouldNotOpen + FriendlyErrors.Explain(ex), true);
        }
    }

    public bool AgentDirect
    {
        // Settings are loaded on every read, and the value is false while no store is open.
        get => Store is not null && EpisodeSettings.Load(Store.Paths).AgentDirect;
        set
        {
            if (Store is null) return;
            new EpisodeSettings { AgentDirect = value }.Save(Store.Paths);
            OnPropertyChanged(nameof(AgentDirect));
        }
    }

    [RelayCommand] private void RejectProposal(ProposalItem p)
    {
        if (p is null || Store is null) return;
        // The overlay is dropped before rejecting, so the player never shows a proposal that no
        // longer exists.
        StopCompare();
        Proposals.Reject(Store, p.Id);
        RefreshProposals();
        UpdateNextStep();
        Say(Strings.Rejected, false);
    }

    [RelayCommand]
    public void CompareProposal(ProposalItem p)
    {
        if (p is null || Store is null || currentPlan is null) return;
        // Choosing the proposal already being compared switches the overlay off.
        if (Comparing == p) { StopCompare(); return; }
        try
        {
            // Only ticked ops are previewed; ticking the first and third gives indexes 0 and 2.
            var pick = p.Ops.Where(o => o.Chosen).Select(o => o.Index).ToList();
            var after = Proposals.Preview(Store, p.Source, pick);
            // The overlay opens at the thumb frame of the proposal's first scene, or at the
            // current frame when there is none.
            var at = Scenes.FirstOrDefault(s => s.Id == p.FirstScene)?.ThumbFrame ?? CurrentFrame;
            // Comparing is set only after Preview succeeds, so an OpBatchException leaves the
            // previous state unchanged.
            Comparing = p;
            SendToPlayer(Strings.OverlaidProposal, new()
            {
                ["before"] = currentPlan.Root.DeepClone(),
                ["after"]  = after.Root.DeepClone(),
                ["frame"]  = at,
            });
        }
        catch (OpBatchException e) { Say(Strings.CantOverlay + e.Reason, true); }
    }

    public void StopCompare()
    {
        if (Comparing is null) return;
        Comparing = null;
        SendToPlayer(Strings.ProposalReleased, null);
    }

    /// <summary>
    /// Example: 0 changed reads as all same; 10 of 10 as all different; 3 of 10 names the count.
    /// </summary>
    public string RenderChangedText => ChangedCount == 0 ? Strings.RenderAllSame : ChangedCount == TotalCount ? Strings.RenderAllDifferent : Strings.RenderSomeChanged(ChangedCount);

    public string JobPauseText => JobPaused ? Strings.Resume : Strings.Pause;

    public event Action? Attention
    {
        // The public event wraps attentionHandler, which HandleRenderFinished invokes after a
        // successful export.
        add => attentionHandler += value;
        remove => attentionHandler -= value;
    }

    public string FfmpegStatus => ffmpegTools is { } t ? $"{t.Ffmpeg} ({t.Source})" : Strings.FfmpegLoading;

    [RelayCommand]
    public void RenderChanged() => Enqueue(RenderJobKind.Changed);

    [RelayCommand]
    public void RenderFull() => Enqueue(RenderJobKind.Full);

    public RenderJob? Enqueue(RenderJobKind kind)
    {
        // Returns null and shows a warning when no store or render queue exists; without a plan
        // the slug is empty.
        if (Store is null || renderQueue is null)
        {
            Say(Strings.RenderNotReady, true);
            return null;
        }
        return renderQueue.Enqueue(kind, Store, currentPlan?.Slug ?? "");
    }

    [RelayCommand]
    private void TogglePause()
    {
        // Only the job that is running can be paused or resumed.
        if (renderQueue?.Running is { } job) ToggleJobPause(job);
    }

    private void ToggleJobPause(RenderJob job)
    {
        // The flag flips first, then the job's process tree is suspended or resumed and the number
        // of processes affected is logged.
        job.Paused = !job.Paused;
        var count = job.Paused ? ProcessTree.Suspend(job.Pids) : ProcessTree.Resume(job.Pids);
        Log.Information(Strings.RenderPauseLog, job.Id, job.Paused ? Strings.PauseLogSuspended : Strings.PauseLogResumed, count);
        JobPaused = job.Paused;
        JobTitle = job.Paused ? Strings.PausedTitle : job.Stage;
    }

    [RelayCommand]
    private void OpenLastVideo()
    {
        if (LastVideo is { } video) FileShow.Open(video);
    }

    [RelayCommand]
    private void RevealLastVideo()
    {
        if (LastVideo is { } video) FileShow.Reveal(video);
    }

    private void UpdateRenderStatus(RenderJob job)
    {
        // JobRunning stays true if any queued job is running, even when this job has stopped.
        JobRunning = job.Status == RenderJobStatus.Running
                  || (renderQueue?.Jobs.Any(j => j.Status == RenderJobStatus.Running) ?? false);
        JobFraction = job.Fraction;
        // Example: 90 seconds left is 1.5 minutes and shows in minutes; 45 seconds shows in
        // seconds.
        JobText = job.Remaining is { } left
            ? job.Stage + Strings.RemainingSeparator + (left.TotalMinutes >= 1
                ? left.TotalMinutes.ToString(Strings.RemainingFormat) + Strings.MinutesSuffix
                : left.TotalSeconds.ToString(Strings.RemainingFormat) + Strings.SecondsSuffix)
            : job.Stage;
        JobTitle = job.Paused ? Strings.PausedTitle : job.Stage;
        JobStepText = job.Kind == RenderJobKind.Full ? Strings.StepFull
                    : job.Kind == RenderJobKind.Changed ? Strings.StepChanged
                    : Strings.StepThumbs;
        // The preview comes from the last scene in list order whose FromFrame is at or before the
        // job's frame: with scenes from 0, 100 and 200, frame 150 picks the one from 100.
        if (job.Frame is { } frame && Scenes.LastOrDefault(s => s.FromFrame <= frame)?.Thumb is { } thumb)
            JobPreview = thumb;
        // While a render runs, the open and reveal commands do nothing, because the previous video
        // is cleared.
        if (job.Status == RenderJobStatus.Running) LastVideo = null;
        var queued = renderQueue?.Jobs.Count(j => j.Status == RenderJobStatus.Waiting) ?? 0;
        // Example: running with 2 waiting jobs appends the separator, 2 and the queued suffix.
        QueueLight = !JobRunning
            ? Strings.QueueIdle
            : Strings.QueueRunning + (queued <= 0 ? "" : $"{Strings.ListSeparator}{queued}{Strings.QueuedSuffix}");
        QueueLevel = JobRunning ? SelviVan.Text.NoticeLevels.Ok : "";
        if (job.Status is RenderJobStatus.Done or RenderJobStatus.Failed or RenderJobStatus.Cancelled)
            HandleRenderFinished(job);
    }

    private void HandleRenderFinished(RenderJob job)
    {
        // A thumbnail job applies thumbnails only when Done, and returns before the status resets
        // and the Start notice below.
        if (job.Kind == RenderJobKind.Thumbs)
        {
            if (job.Status == RenderJobStatus.Done) ApplyThumbnails();
            return;
        }
        // A Done job without a result skips every message but still goes through the resets below.
        if (job.Status == RenderJobStatus.Done && job.Result is { } result)
        {
            Log.Information(Strings.RenderExportLog, result.File, result.Loudness.Text, result.Qc.Text);
            LastResult = $"{Path.GetFileName(result.File)}{Strings.ResultRendered}{result.Build.Rendered}{Strings.ResultReused}{result.Build.Reused}{Strings.ResultElapsed}{PlainLog.Duration(result.Elapsed)}";
            // A QC failure lists the names of each failing item.
            QcText = result.Qc.Pass
                ? Strings.QcPassed
                : Strings.QcFailedPrefix + string.Join(Strings.ListSeparator, result.Qc.Items.Where(i => !i.Pass).Select(i => i.Name)) + Strings.QcFailedSuffix;
            QcLevel = result.Qc.Pass ? SelviVan.Text.NoticeLevels.Idle : SelviVan.Text.NoticeLevels.Bad;
            Say(result.Qc.Pass ? Strings.RenderDone + PlainLog.Duration(result.Elapsed) + Strings.RenderDoneTail : Strings.RenderQcFailed, !result.Qc.Pass);
            RefreshExports();
            LastVideo = result.File;
            attentionHandler?.Invoke();
            // The export folder is revealed only when the open-after option is on.
            if (OpenFolderAfter && Store is not null) RevealLatestExport();
        }
        else if (job.Status == RenderJobStatus.Failed)
        {
            Say(Strings.RenderFailed + FriendlyErrors.ExplainRender(job.Error), true);
        }
        else if (job.Status == RenderJobStatus.Cancelled)
        {
            Say(Strings.RenderCanceled, false);
        }
        // The pause state and preview are reset for any non-thumbnail job that ends.
        JobPaused = false;
        JobPreview = null;
        Start.RenderEnded(job.Status, job.Error);
        _ = RefreshRendersAsync();
    }
}
