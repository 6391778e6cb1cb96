/*
 * Opens or imports episodes into a PlanStore and turns the loaded plan into the scene, cue, note
 * and log lists, keeping them in step with the playback frame and with files changing on disk.
 * Open sets up the store and lazily created helpers, then ReloadScenes rebuilds everything derived
 * from the plan and pushes the plan root and entry list to the player through SendToPlayer. Seek
 * and the step commands never change CurrentFrame themselves; they only send a clamped frame to
 * the player, while ApplyFrame sets CurrentFrame and marks the current scene and cue. Watched file
 * changes restart debounceTimer, and RefreshIfChanged does a full reload only when the stored
 * revision differs from the loaded plan's.
 */
using System.IO;
using System.Text.Json.Nodes;
using System.Windows;
using SelviVan.Check;
using SelviVan.Engine;
using SelviVan.Media;
using SelviVan.Ops;
using SelviVan.Plan;
using SelviVan.Render;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Resources;

namespace IxtaVel.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    private void ApplyFrame(int frame)
    {
        CurrentFrame = frame;
        // The last scene whose [FromFrame, ToFrame) range holds the frame wins, and the first
        // scene is the fallback. With scenes [0,30) and [30,60), frame 45 picks the second, while
        // frame 100 matches none and falls back to the first.
        var scene = Scenes.LastOrDefault(s => frame >= s.FromFrame && frame < s.ToFrame) ?? Scenes.FirstOrDefault();
        if (!ReferenceEquals(scene, CurrentScene))
        {
            if (CurrentScene != null) CurrentScene.IsCurrent = false;
            CurrentScene = scene;
            if (scene != null) scene.IsCurrent = true;
            ReloadCues();
            // During playback the detail panel is left alone, so frequent frame updates do not
            // rebuild it.
            if (!Playing) RefreshDetail();
        }
        // The current cue is the last one at or before the frame. With cues at 30, 40 and 50,
        // frame 45 marks the cue at 40. A frame before the first cue leaves none marked.
        var current = Cues.LastOrDefault(c => frame >= c.Frame);
        foreach (var cue in Cues) cue.IsCurrent = ReferenceEquals(cue, current);
    }
    private void PushPlanRoot()
    {
        if (currentPlan == null || !PlayerReady) return;
        SendToPlayer(StringTable.Gn(),
            new JsonObject { [StringTable.Gn()] = currentPlan.Root.DeepClone(), [StringTable.GH()] = currentPlan.Rev });
    }
    private void PushSceneList()
    {
        var list = new JsonArray();
        foreach (var (sceneId, entry) in EnumerateSceneEntries())
        {
            var item = new JsonObject
            {
                [StringTable.GO()] = entry[StringTable.GO()]?.DeepClone(),
                [StringTable.fz()] = entry[StringTable.fz()]?.DeepClone(),
                [StringTable.Go()] = sceneId,
                [StringTable.GN()] = entry[StringTable.GN()]?.DeepClone(),
                [StringTable.GP()] = entry[StringTable.GP()]?.DeepClone(),
                [StringTable.Gp()] = entry[StringTable.Gp()]?.DeepClone()
            };
            // The region is copied only when it is a JSON object. Otherwise the key is left out of
            // the item entirely.
            if (entry[StringTable.Gb()] is JsonObject region) item[StringTable.Gb()] = region.DeepClone();
            list.Add(item);
        }
        SendToPlayer(StringTable.GQ(), new JsonObject { [StringTable.GQ()] = list });
    }
    private IEnumerable<(string, JsonObject)> EnumerateSceneEntries() =>
        currentPlan == null ? [] : currentPlan.Scenes.SelectMany(scene =>
            scene["cues"] is JsonArray entries ? entries.OfType<JsonObject>().Select(entry => (scene[StringTable.FE()]!.GetValue<string>(), entry)) : []);
    public void Seek(int frame)
    {
        // Math.Max keeps the upper bound at 0 when TotalFrames is 0. With 100 frames, 150 becomes
        // 99 and -1 becomes 0. The step commands therefore cannot leave the range.
        SendToPlayer(StringTable.Gq(), new JsonObject { [StringTable.fz()] = Math.Clamp(frame, 0, Math.Max(0, TotalFrames - 1)) });
    }
    [RelayCommand]
    private void StopPlayback() => SendToPlayer(StringTable.GR(), null);
    public void PlayAt() => SendToPlayer(StringTable.Gr(), null);
    public void Pause() => SendToPlayer(StringTable.GS(), null);
    [RelayCommand]
    private void StepBack() => Seek(CurrentFrame - 1);
    [RelayCommand]
    private void StepForward() => Seek(CurrentFrame + 1);
    [RelayCommand]
    private void SeekPreviousScene()
    {
        if (CurrentScene == null) return;
        // Past the first eight frames of a scene, this goes back to that scene's start; otherwise
        // it goes to the previous scene. For a scene starting at 120, frame 130 seeks 120 and
        // frame 125 seeks the previous scene. Index is used as a position in Scenes, which
        // ReloadScenes guarantees by setting Index = i.
        var target = CurrentFrame > CurrentScene.FromFrame + 8 || CurrentScene.Index == 0
            ? CurrentScene
            : Scenes[CurrentScene.Index - 1];
        Seek(target.FromFrame);
    }
    [RelayCommand]
    private void SeekNextScene()
    {
        // On the last scene this does nothing.
        if (CurrentScene != null && CurrentScene.Index + 1 < Scenes.Count)
            Seek(Scenes[CurrentScene.Index + 1].FromFrame);
    }
    [RelayCommand]
    private void SeekToScene(SceneItem scene)
    {
        if (scene == null) return;
        Seek(scene.FromFrame);
    }
    [RelayCommand]
    private void SeekToCue(CueItem cue)
    {
        if (cue == null) return;
        Seek(cue.Frame);
    }
    [RelayCommand]
    private void SeekToNote(NoteItem note)
    {
        if (note == null) return;
        // Switches to the Review tab before seeking, so the note is shown where it is reviewed.
        TabIndex = AppTabs.Review;
        Seek(note.Frame);
    }
    private void SetToolMode() => SendToPlayer(StringTable.Gs(),
        new JsonObject { [StringTable.Ge()] = PinTool ? StringTable.GD() : RegionTool ? StringTable.Gb() : StringTable.GT() });
    public void LoadEpisodes()
    {
        // The root is chosen from the selected episode, then the open store, then the steps
        // helper, and is captured before the list is cleared.
        string? root = Episode?.Root ?? Store?.Paths.Root ?? steps?.CurrentRoot;
        // selectingEpisode is held true while Episode is changed programmatically, and the finally
        // block always resets it, even on an early return.
        selectingEpisode = true;
        try
        {
            EpisodeList.Clear();
            // For a customer with no active channel, the list stays empty.
            if (IsCustomer && ActiveChannel.Get(EngineContext.Current) == null) return;
            foreach (var episode in Episodes.List(RenderDir)) EpisodeList.Add(episode);
            // Only a root that exists and sits directly in the samples folder is selected.
            // Trailing backslashes are trimmed so GetDirectoryName returns the parent: "A\B\ep\"
            // becomes "A\B\ep", whose parent is "A\B".
            if (root == null || !Directory.Exists(root) ||
                !string.Equals(Path.GetDirectoryName(Path.GetFullPath(root).TrimEnd('\\')),
                    Episodes.SamplesDir(RenderDir).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)) return;
            var found = EpisodeList.FirstOrDefault(e => e.Root.Equals(root, StringComparison.OrdinalIgnoreCase));
            // An episode not yet listed is inserted at the top with revision 0 and the current
            // time.
            if (found == null) EpisodeList.Insert(0, found = new EpisodeInfo(root, SelviVan.Store.EpisodeTitle.Of(root), 0, DateTime.Now));
            Episode = found;
        }
        finally
        {
            selectingEpisode = false;
        }
    }
    /// <summary>plan.json のまだ無いエピソードを一覧に入れて選ぶ。</summary>
    public void ShowPending(string root)
    {
        // Nothing is done when the plan file already exists or the root is the episode already
        // open in Store.
        if (File.Exists(new PlanPaths(root).Plan) ||
            (Store?.Paths.Root.Equals(root, StringComparison.OrdinalIgnoreCase) ?? false)) return;
        var found = EpisodeList.FirstOrDefault(e => e.Root.Equals(root, StringComparison.OrdinalIgnoreCase));
        if (found == null) EpisodeList.Insert(0, found = new EpisodeInfo(root, SelviVan.Store.EpisodeTitle.Of(root), 0, DateTime.Now));
        // Unlike LoadEpisodes, no try/finally guards the flag here.
        selectingEpisode = true;
        Episode = found;
        selectingEpisode = false;
    }
    /// <summary>エピソードを開く。</summary>
    public void Open(string root)
    {
        try
        {
            if (IsCustomer)
            {
                // For customers, opening an episode that belongs to a different channel first
                // switches the active channel and reloads the channel list.
                var channel = ChannelStore.OfEpisode(root);
                if (channel != null && !channel.Dir.Equals(ActiveChannel.Get(EngineContext.Current)?.Dir, StringComparison.OrdinalIgnoreCase))
                {
                    ActiveChannel.Set(EngineContext.Current, channel);
                    UseChannel(channel);
                    channels?.Reload();
                }
            }
            planChecker ??= new NodePlanTool(RenderDir);
            Store = PlanStore.Open(root, planChecker, RenderDir);
            // FileNotFoundException is an IOException, so this is reported through the catch below
            // instead of escaping.
            if (!Store.Exists) throw new FileNotFoundException(StringTable.Gt() + Store.Paths.Dir + StringTable.Dq());
            ffmpegTools ??= FfmpegLocator.Find(Settings.FfmpegPath);
            // The renderWork check makes the render queue and its Changed subscription be created
            // only once across repeated opens.
            if (ffmpegTools != null && renderWork == null)
            {
                renderWork = new RenderWork(ffmpegTools);
                renderQueue = new RenderQueue(renderWork);
                renderQueue.Changed += QueueRenderJobUpdate;
            }
            // basePlan holds the source plan and is what IsEditedScene compares against. It is
            // null when the store has no source plan file on disk.
            basePlan = Store.Source?.Plan != null && File.Exists(Store.Source.Plan)
                ? PlanDoc.Load(Store.Source.Plan) : null;
            engineKey = null;
            selectingEpisode = true;
            Episode = EpisodeList.FirstOrDefault(IsStorePathsEpisode);
            // When the store is not in the list, the list is reloaded and searched again. Failing
            // that, an entry is built from the store's root and its current revision.
            if (Episode == null)
            {
                LoadEpisodes();
                Episode = EpisodeList.FirstOrDefault(IsStoreRootEpisode)
                          ?? new EpisodeInfo(Store.Paths.Root, SelviVan.Store.EpisodeTitle.Of(Store.Paths.Root), Store.CurrentRev(), DateTime.Now);
            }
            selectingEpisode = false;
            // The steps helper is repointed only when its root differs from the store's, ignoring
            // case and trailing backslashes.
            if (IsCustomer && steps != null && !string.Equals(steps.CurrentRoot?.TrimEnd('\\'), Store.Paths.Root.TrimEnd('\\'),
                    StringComparison.OrdinalIgnoreCase))
            {
                steps.UseEpisodeAt(Store.Paths.Root);
                Start.Recompute();
            }
            Settings.LastEpisode = Store.Paths.Root;
            Settings.Save();
            WatchStore();
            ReloadScenes();
            RefreshExports();
            RunWorkAsync();
            RefreshRendersAsync();
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or System.Text.Json.JsonException or InvalidOperationException)
        {
            Say(StringTable.GU() + IxtaVel.App.Services.FriendlyErrors.Explain(ex), true);
        }
    }
    /// <summary>直近の台本で開く（なければ一覧の先頭）。</summary>
    public void OpenLast()
    {
        string? root = Settings.LastEpisode;
        // The last episode is reopened only if its folder and plan file still exist; otherwise the
        // first listed episode is opened. An empty list opens nothing.
        if (root != null && Directory.Exists(root) && File.Exists(new PlanPaths(root).Plan)) Open(root);
        else if (EpisodeList.Count > 0) Open(EpisodeList[0].Root);
    }
    /// <summary>plan.json を選び、続いて元動画を選ぶ（元動画はキャンセル可）。</summary>
    [RelayCommand]
    private void BrowseForPlan()
    {
        var planDialog = new OpenFileDialog
        {
            Title = StringTable.Gu(),
            Filter = StringTable.GV(),
            InitialDirectory = Path.Combine(RenderDir, StringTable.Gv(), StringTable.GW())
        };
        // Cancelling the plan dialog stops here, but cancelling the video dialog still imports
        // with a null video.
        if (planDialog.ShowDialog() != true) return;
        var videoDialog = new OpenFileDialog
        {
            Title = StringTable.Gw(),
            Filter = StringTable.GX(),
            InitialDirectory = Path.Combine(RenderDir, StringTable.Gx())
        };
        string? video = videoDialog.ShowDialog() == true ? videoDialog.FileName : null;
        OpenPlan(planDialog.FileName, video);
    }
    /// <summary>台本（＋元動画）から新しいエピソードを取り込んで開く。</summary>
    /// <param name="planFile">plan.json のパス。</param>
    /// <param name="baseVideo">元動画のパス。</param>
    public void OpenPlan(string planFile, string? baseVideo)
    {
        try
        {
            planChecker ??= new NodePlanTool(RenderDir);
            var store = Episodes.Import(planFile, planChecker, RenderDir, baseVideo);
            // The list is reloaded so the imported episode can be found by Open. Open reports its
            // own failures, so the tab switch below still runs after a failed open.
            LoadEpisodes();
            Open(store.Paths.Root);
            TabIndex = AppTabs.Review;
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or System.Text.Json.JsonException
            or InvalidOperationException)
        {
            Say(StringTable.GY() + IxtaVel.App.Services.FriendlyErrors.Explain(ex), true);
        }
    }
    private void WatchStore()
    {
        planWatcher?.Dispose();
        planWatcher = null;
        if (Store == null) return;
        // Watches the whole store folder recursively for file name, size and write changes.
        planWatcher = new FileSystemWatcher(Store.Paths.Dir)
        {
            IncludeSubdirectories = true,
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite
        };
        // FileSystemWatcher raises events on pool threads, so the timer is touched on the UI
        // dispatcher. Stop then Start restarts the countdown, so a burst of events produces one
        // tick after the last event.
        FileSystemEventHandler onChange = (sender, e) => Application.Current.Dispatcher.InvokeAsync(() => { debounceTimer.Stop(); debounceTimer.Start(); });
        planWatcher.Changed += onChange;
        planWatcher.Created += onChange;
        planWatcher.Renamed += (sender, e) => Application.Current.Dispatcher.InvokeAsync(() => { debounceTimer.Stop(); debounceTimer.Start(); });
        planWatcher.EnableRaisingEvents = true;
    }
    private void RefreshIfChanged()
    {
        if (Store == null) return;
        try
        {
            // A full reload happens only when the stored revision differs from the loaded plan's.
            // Otherwise only proposals, inbox and next step are refreshed.
            if (Store.CurrentRev() != currentPlan?.Rev) ReloadScenes();
            else
            {
                RefreshProposals();
                RefreshInbox();
                UpdateNextStep();
            }
        }
        catch (IOException)
        {
            // An IOException, such as a file still being written, restarts the timer so the check
            // runs again later.
            debounceTimer.Start();
        }
    }
    public bool Busy
    {
        get => isBusy;
        private set => isBusy = value;
    }
    public Op? SideConflict
    {
        get => sideConflict;
        private set => sideConflict = value;
    }
    private void ReloadScenes()
    {
        if (Store == null) return;
        // The current scene's id is kept so the same scene can be reselected after reloading.
        var sceneId = CurrentScene?.Id;
        currentPlan = Store.Load();
        var cues = Store.Cues;
        var scenes = new List<JsonObject>(currentPlan.Scenes);
        // When TotalFrames is not yet known, the frame of the last scene's end is used; a plan
        // with no scenes uses 0.
        int total = TotalFrames > 0 ? TotalFrames : scenes.Count > 0 ? currentPlan.FrameOf(PlanDoc.End(scenes[^1])) : 0;
        // bounds must hold one more entry than there are scenes, because scene i spans bounds[i]
        // up to bounds[i + 1]. thumbs is indexed per scene the same way.
        var bounds = currentPlan.Boundaries(total);
        var thumbs = Stills.Thumbs(Store, currentPlan).ToList();
        var items = new List<SceneItem>(scenes.Count);
        for (int i = 0; i < scenes.Count; i++)
        {
            var scene = scenes[i];
            double start = PlanDoc.Start(scene);
            double end = PlanDoc.End(scene);
            items.Add(new SceneItem
            {
                Id = PlanDoc.SceneId(scene),
                Index = i,
                FromFrame = bounds[i],
                ToFrame = bounds[i + 1],
                Sentence = cues.FirstOrDefault(c => c.Start >= start - 1e-6 && c.Start < end - 1e-6)?.Text
                           ?? PlanDoc.Str(scene[StringTable.Gy()], StringTable.GN()) ?? StringTable.DK(),
                TimeText = TimeOf(bounds[i]),
                ThumbFrame = thumbs[i].Item2,
                Thumb = File.Exists(thumbs[i].Item3) ? thumbs[i].Item3 : null,
                HasCast = scene[StringTable.GZ()] is JsonArray cast && cast.Count > 0,
                HasTag = scene[StringTable.Gz()] is JsonArray tags && tags.Count > 0,
                HasNotes = scene[StringTable.GQ()] is JsonArray notes && notes.Count > 0,
                Edited = IsEditedScene(scene)
            });
        }
        // With the same count, items are replaced in place instead of clearing the whole
        // collection.
        if (Scenes.Count == items.Count)
        {
            for (int i = 0; i < items.Count; i++)
                Scenes[i] = items[i];
        }
        else
        {
            Scenes.Clear();
            foreach (var item in items) Scenes.Add(item);
        }
        // Reselection tries the saved id, then the last scene starting at or before CurrentFrame,
        // then the first scene.
        CurrentScene = Scenes.FirstOrDefault(s => s.Id == sceneId)
                       ?? Scenes.LastOrDefault(s => s.FromFrame <= CurrentFrame)
                       ?? Scenes.FirstOrDefault();
        if (CurrentScene != null) CurrentScene.IsCurrent = true;
        ReloadCues();
        RefreshDetail();
        PushPlanRoot();
        PushSceneList();
        ReloadLog();
        ReloadNotes();
        RefreshProposals();
        RefreshInbox();
        UpdateNextStep();
        RefreshRendersAsync();
        if (Scenes.Any(s => s.Thumb == null))
        {
            // The thumbnail timer is restarted only when eight or fewer thumbnails are missing.
            if (Scenes.Count(s => s.Thumb == null) <= 8)
            {
                thumbTimer.Stop();
                thumbTimer.Start();
            }
        }
        OnPropertyChanged(StringTable.ac());
    }
    private bool IsEditedScene(JsonObject scene)
    {
        var original = basePlan?.FindScene(PlanDoc.SceneId(scene));
        if (original == null) return false;
        // Scenes missing from the base plan, or any scene when there is no base plan, count as
        // unedited. Otherwise both are compared after CloneWithoutKey.
        return !JsonNode.DeepEquals(CloneWithoutKey(original), CloneWithoutKey(scene));
    }
    private void ReloadCues()
    {
        Cues.Clear();
        if (Store == null || currentPlan == null || CurrentScene == null) return;
        if (currentPlan.FindScene(CurrentScene.Id) is not { } s) return;
        double st = PlanDoc.Start(s), en = PlanDoc.End(s);
        // The 1e-3 tolerance is looser than the one in ReloadScenes. A cue slightly before the
        // scene's start time is included, and its frame is raised to FromFrame if FrameOf gives an
        // earlier frame.
        foreach (var item in Store.Cues.Where(x => x.Start >= st - 1e-3 && x.Start < en - 1e-3))
            Cues.Add(new CueItem { Index = item.Index, Frame = Math.Max(CurrentScene.FromFrame, currentPlan.FrameOf(item.Start)), Text = item.Text });
    }
    private void RefreshDetail()
    {
        if (Store == null || currentPlan == null || CurrentScene == null ||
            currentPlan.FindScene(CurrentScene.Id) is not { } s) { Detail = null; return; }
        Detail = new SceneDetail(this, Store, currentPlan, s, Store.Cues);
    }
    private void ReloadLog()
    {
        if (Store == null) return;
        var batches = Store.Batches();
        LogEntries.Clear();
        // Batches are shown newest first, at most 200. The actor is kept only when it equals one
        // fixed value; otherwise it is null.
        foreach (var b in batches.AsEnumerable().Reverse().Take(200))
            LogEntries.Add(new LogItem(b.Rev, b.Text, b.Ts.ToLocalTime().ToString(StringTable.gA()),
                string.Join(StringTable.en(), b.Scenes), b.Actor == StringTable.Fk() ? StringTable.Fk() : null));
        CanUndo = Store.CanUndo;
        CanRedo = Store.CanRedo;
        var undo = Store.NextUndo;
        UndoText = undo != null ? StringTable.gB() + undo.Text : StringTable.ga();
        var redo = Store.NextRedo;
        RedoText = redo != null ? StringTable.gC() + redo.Text : StringTable.gb();
    }
    private void ReloadNotes()
    {
        Notes.Clear();
        // The pairs are reversed, so the last entry in plan order is listed first.
        foreach (var (sceneId, s) in EnumerateSceneEntries().Reverse())
        {
            // The frame number defaults to 0 and is truncated by the cast, so 12.7 becomes 12. The
            // image path is resolved through the store and is null when there is no store.
            Notes.Add(new NoteItem(PlanDoc.Str(s, StringTable.GO()), sceneId, (int)PlanDoc.Num(s, StringTable.fz(), 0),
                PlanDoc.Str(s, StringTable.GN()) ?? StringTable.DK(),
                PlanDoc.Str(s, StringTable.GP()) ?? StringTable.gc(),
                PlanDoc.Str(s, StringTable.Gp()) ?? StringTable.FK(),
                PlanDoc.Str(s, StringTable.gD()) is { } im ? Store?.Paths.Resolve(im) : null));
        }
    }
}
