/*
 * These are async command handlers and helpers for plan edits, app updates, note-image capture,
 * render status and player round-trips. Plan changes go through DoAsync or RunWithStore.
 * RunWithStore turns the listed exception types into a scene reload and an explained message. Each
 * player or page exchange stores a fresh TaskCompletionSource in a field before sending its
 * messages, then awaits that source with a timeout.
 */
using IxtaVel.App.Services;
using SelviVan.Media;
using SelviVan.Ops;
using SelviVan.Plan;
using SelviVan.Render;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;
using SelviVan.Inbox;
using SelviVan.Engine;
using CommunityToolkit.Mvvm.Input;
using System.IO;
using System.Text.Json.Nodes;
using System.Windows;
using StringTable = global::Resources.StringTable;

namespace IxtaVel.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    [RelayCommand]
    private async Task ApplySideConflictAsync()
    {
        // The conflict is copied before the property is cleared, so the op survives for the batch
        // built below.
        var op = SideConflict;
        if (op is null || currentPlan is null) return;

        // The property is cleared before any await, so a second invocation returns early instead
        // of applying the same conflict twice.
        SideConflict = null;

        var part = PlanDoc.PartOf(op.Args[StringTable.gR()]!.GetValue<string>());
        var scenes = currentPlan.Scenes.ToList();
        // The cuts are the start of the part's first scene and the start of the scene just after
        // its last one. For example, with five scenes and the part on scenes 1–2, the cuts are the
        // starts of scenes 1 and 3. If the part runs to scene 4, end is 5 and is dropped, leaving
        // only one cut.
        var first = scenes.FindIndex(s => PlanDoc.PartOf(PlanDoc.SceneId(s)) == part);
        // When no scene matches, end is set to -1 so the filter below drops it like first.
        var end = first < 0 ? -1 : scenes.FindLastIndex(s => PlanDoc.PartOf(PlanDoc.SceneId(s)) == part) + 1;
        var cuts = new[] { first, end }
            .Where(i => i >= 0 && i < scenes.Count)
            .Select(i => PlanDoc.Start(scenes[i]))
            .ToList();

        var ops = new List<Op>();
        foreach (var scene in scenes)
        {
            var cues = (scene[StringTable.hN()]?[StringTable.hR()] as JsonArray ?? new JsonArray())
                .OfType<JsonObject>()
                .ToList();

            // Walking backwards lists higher indices first, so removing a later cue does not shift
            // the indices of earlier ones when the ops are applied in order.
            for (var i = cues.Count - 1; i >= 0; i--)
            {
                // A cue gets an op only when its field differs from the fixed value and it lies
                // near one of the cuts.
                if (PlanDoc.Str(cues[i], StringTable.hq()) != StringTable.hr()
                    && cuts.Any(t => PlanDoc.Near(cues[i], t)))
                    ops.Add(Op.Of(StringTable.Mz(), new { SceneId = PlanDoc.SceneId(scene), I = i }));
            }
        }

        // The conflict op goes last, after every cue op collected above.
        ops.Add(op);
        await DoAsync(ops, StringTable.gc(), null);
    }

    private async Task RunWithStore(Func<PlanStore, Task> change)
    {
        try
        {
            // Store is assumed non-null here; callers such as RunRedoAsync check it first.
            await change(Store!);
        }
        catch (Exception ex) when (ex is OpBatchException or PlanCheckException or InvalidOperationException or IOException or TimeoutException)
        {
            // Reloading brings the shown scenes back in line with the store after a failed or
            // partial change.
            ReloadScenes();
            Say(FriendlyErrors.Explain(ex), true);
        }
    }

    [RelayCommand]
    private async Task UpdateAsync()
    {
        if (updateInfo is null) return;

        // An update is refused while a queued job is running.
        if (Queue?.Running is not null)
        {
            Say(StringTable.mA(), true);
            return;
        }

        try
        {
            UpdateRunning = true;
            UpdateFraction = 0;
            var installer = await Updater.DownloadAsync(EngineContext.Current, updateInfo, SetUpdateProgress, CancellationToken.None);
            // The flag is cleared before the installer starts, because the app shuts down right
            // after.
            UpdateRunning = false;
            Updater.RunInstaller(installer);
            Application.Current.Shutdown();
        }
        catch (Exception ex) when (ex is InvalidDataException or InvalidOperationException or IOException or HttpRequestException)
        {
            UpdateRunning = false;
            UpdateText = FriendlyErrors.Explain(ex);
        }
    }

    [RelayCommand]
    private async Task LoginAsync()
    {
        await Claude.LoginAsync();
    }

    public async Task CaptureNoteImageAsync(NoteRegion region)
    {
        // The panel state is set before the null check, so the notes tab opens even when no
        // capture can be made.
        PendingRegion = region;
        PanelOpen = true;
        PanelTab = PanelTabs.Notes;
        PendingImage = null;
        if (Store is null || CaptureCrop is null) return;
        Directory.CreateDirectory(Store.Paths.Frames);
        var path = Path.Combine(Store.Paths.Frames, StringTable.ma() + Guid.NewGuid().ToString(StringTable.KF()) + StringTable.mB());
        // PendingImage is set only when the crop succeeds; otherwise it stays null.
        if (await CaptureCrop(region, path)) PendingImage = path;
    }

    private async Task<JsonObject> RenderAsync(int frame, TimeSpan delay)
    {
        await SeekAndWaitAsync(frame);

        // The source is created before any message is sent, so a reply that arrives during the
        // delay still completes it. Running continuations asynchronously keeps the awaiting code
        // off the completing thread.
        jsonResultSource = new TaskCompletionSource<JsonObject>(TaskCreationOptions.RunContinuationsAsynchronously);
        SendToPlayer(StringTable.mb(), null);
        SendToPlayer(StringTable.Gr(), null);
        await Task.Delay(delay);
        SendToPlayer(StringTable.mC(), null);
        SendToPlayer(StringTable.GS(), null);

        // WaitAsync throws TimeoutException if no result arrives within 30 seconds.
        return await jsonResultSource.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    [RelayCommand]
    private async Task RunRedoAsync()
    {
        if (Store is null) return;
        await RunWithStore(RedoAsync);
    }

    private async Task RefreshRendersAsync()
    {
        if (Store is null || ffmpegTools is null) return;

        var store = Store;
        var module = store.Load();
        var tools = ffmpegTools;

        try
        {
            var render = new SceneRender(tools, RenderDir);
            // The engine key is computed once and then reused for later refreshes.
            engineKey ??= await render.EngineKeyAsync(CancellationToken.None);

            var frames = await render.TotalFramesAsync(module, CancellationToken.None);
            var key = engineKey;
            var segments = await Task.Run(() => SceneRender.Segments(module, store.Paths, key, frames));   // 버벅이지 않도록
            // If Store was replaced while this ran, the results belong to the old store and are
            // discarded.
            if (!ReferenceEquals(Store, store)) return;

            TotalCount = segments.Count;
            ChangedCount = segments.Count(s => !s.UpToDate);
            // TotalFrames is filled only when it is still unset.
            if (TotalFrames == 0) TotalFrames = frames;
            UpdateNextStep();
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or InvalidDataException or System.Text.Json.JsonException)
        {
            Serilog.Log.Warning(ex, StringTable.mc());
        }
    }

    private async Task WaitReadyAsync()
    {
        var (level, light) = await ClaudeDesk.StatusAsync();
        // ClaudeBecameReady runs only on the transition into the ready level. In that branch,
        // level and light are not assigned here.
        if (level == StringTable.DH() && ClaudeLevel != StringTable.DH())
        {
            ClaudeBecameReady();
        }
        else
        {
            ClaudeLevel = level;
            ClaudeLight = light;
        }
    }

    private async Task<long> WaitForByteCountAsync()
    {
        byteCountSource = new TaskCompletionSource<long>(TaskCreationOptions.RunContinuationsAsynchronously);
        PushPlanRoot();
        // This call throws TimeoutException if no byte count arrives within 60 seconds.
        return await byteCountSource.Task.WaitAsync(TimeSpan.FromSeconds(60));
    }
}
