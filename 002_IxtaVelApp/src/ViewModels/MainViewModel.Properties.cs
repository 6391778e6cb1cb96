/*
 * Holds the main window's bindable state: license, account, update and report status, tabs, the
 * open episode, playback, the current scene and undo/redo availability. Several properties raise
 * change notifications for derived display properties or refresh command availability, so bindings
 * stay current without manual calls. The methods list MP4 exports newest first and reveal or open
 * them. They also copy existing thumbnail files onto scenes by position, and queue a thumbnail
 * render only when some scene still lacks one. Other methods show toasts on a restarting timer,
 * send value messages to the player, and save settings and release helpers on disposal.
 */
using System.IO;
using System.Text.Json.Nodes;
using IxtaVel.App.Services;
using SelviVan.Check;
using SelviVan.Processes;
using SelviVan.Render;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Loc = IxtaVel.App.Services.Loc;

namespace IxtaVel.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    [ObservableProperty]
    public partial string LicenseText { get; set; } = null!;
    [ObservableProperty]
    public partial string LicenseShort { get; set; } = null!;
    [ObservableProperty]
    public partial string LicenseLevel { get; set; } = null!;

    [ObservableProperty]
    public partial string? AccountNext { get; set; }
    [ObservableProperty]
    public partial string AccountEmail { get; set; } = null!;
    [ObservableProperty]
    public partial string AccountPlan { get; set; } = null!;
    [ObservableProperty]
    public partial string AccountUse { get; set; } = null!;
    [ObservableProperty]
    public partial bool AccountOpen { get; set; }

    [ObservableProperty]
    public partial string UpdateText { get; set; } = null!;
    [ObservableProperty]
    public partial bool HasUpdate { get; set; }
    [ObservableProperty]
    public partial bool UpdateRunning { get; set; }
    [ObservableProperty]
    public partial double UpdateFraction { get; set; }
    [ObservableProperty]
    public partial string UpdateDetail { get; set; } = null!;

    /// <summary>
    /// Starting or finishing a send also notifies CanSendReport and ReportIdle, so controls bound
    /// to those derived values update together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSendReport))]
    [NotifyPropertyChangedFor(nameof(ReportIdle))]
    public partial bool ReportSending { get; set; }
    [ObservableProperty]
    public partial string? ReportNote { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditorTab))]
    [NotifyPropertyChangedFor(nameof(IsReviewTab))]
    public partial int TabIndex { get; set; }
    [ObservableProperty]
    public partial int PanelTab { get; set; }
    [ObservableProperty]
    public partial bool PanelOpen { get; set; }

    /// <summary>
    /// Replacing the episode notifies seven dependent properties, including the window title and
    /// the empty-state and next-strip visibility flags.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasEpisode))]
    [NotifyPropertyChangedFor(nameof(EpisodeTitle))]
    [NotifyPropertyChangedFor(nameof(EpisodeDuration))]
    [NotifyPropertyChangedFor(nameof(WindowTitle))]
    [NotifyPropertyChangedFor(nameof(Title))]
    [NotifyPropertyChangedFor(nameof(ShowNoEpisode))]
    [NotifyPropertyChangedFor(nameof(ShowNextStrip))]
    public partial EpisodeInfo? Episode { get; set; }

    [ObservableProperty]
    public partial string? Toast { get; set; }
    [ObservableProperty]
    public partial bool ToastIsError { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TimeText))]
    public partial int CurrentFrame { get; set; }
    /// <summary>
    /// The frame count feeds both the time text and the episode duration, so changing it notifies
    /// both.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TimeText))]
    [NotifyPropertyChangedFor(nameof(EpisodeDuration))]
    public partial int TotalFrames { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PlaySymbol))]
    [NotifyPropertyChangedFor(nameof(PlayText))]
    public partial bool Playing { get; set; }
    [ObservableProperty]
    public partial bool Muted { get; set; }
    [ObservableProperty]
    public partial bool HalfQuality { get; set; }
    [ObservableProperty]
    public partial bool PinTool { get; set; }
    [ObservableProperty]
    public partial bool RegionTool { get; set; }

    [ObservableProperty]
    public partial SceneItem? CurrentScene { get; set; }
    [ObservableProperty]
    public partial SceneDetail? Detail { get; set; }

    /// <summary>
    /// Setting CanUndo tells UndoCommand to re-query whether it can run, which enables or disables
    /// bound buttons; CanRedo does the same for RedoCommand.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UndoCommand))]
    public partial bool CanUndo { get; set; }
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RedoCommand))]
    public partial bool CanRedo { get; set; }
    [ObservableProperty]
    public partial string UndoText { get; set; } = null!;
    [ObservableProperty]
    public partial string RedoText { get; set; } = null!;
    [ObservableProperty]
    public partial int OpenInboxCount { get; set; }
    [ObservableProperty]
    public partial string NextText { get; set; } = null!;

    public void RefreshExports()
    {
        // The list is cleared first so a rescan never duplicates rows; with no store or no exports
        // folder it stays empty.
        Exports.Clear();
        if (Store is null || !Directory.Exists(Store.Paths.Exports)) return;
        // Only .mp4 files are listed, newest write time first, so the first row is the latest
        // export; sizes are in mebibytes with one decimal, e.g. 5,242,880 bytes gives "5.0 MB".
        foreach (var fi in new DirectoryInfo(Store.Paths.Exports)
                     .EnumerateFiles("*.mp4").OrderByDescending(f => f.LastWriteTime))
            Exports.Add(new ExportRow(fi.FullName, fi.Name,
                fi.LastWriteTime.ToString("yyyy-MM-dd HH:mm"), $"{fi.Length / 1024.0 / 1024.0:F1} MB"));
    }

    [RelayCommand] private void RevealLatestExport()
    {
        if (Store is null) return;
        // Creating the folder guarantees the final fallback below has an existing folder to
        // reveal.
        Directory.CreateDirectory(Store.Paths.Exports);
        // The recorded last video wins if it still exists on disk; otherwise the first row of
        // Exports is used, then the folder itself.
        var mp4 = LastVideo;
        if (mp4 is not null && File.Exists(mp4)) { FileShow.Reveal(mp4); return; }
        var first = Exports.FirstOrDefault();
        if (first is not null) FileShow.Reveal(first.File);
        else FileShow.Reveal(Store.Paths.Exports);
    }

    // 내보내기 패널 행 조작.
    [RelayCommand] private void RevealExport(ExportRow? r) { if (r != null) FileShow.Reveal(r.File); }
    [RelayCommand] private void OpenExport(ExportRow? r) { if (r != null) FileShow.Open(r.File); }

    private void ApplyThumbnails()
    {
        if (Store is null || currentPlan is null) return;
        // Zip pairs thumbnails with scenes by position and stops at the shorter list; a scene is
        // updated only if its file exists, otherwise it keeps its current Thumb.
        foreach (var (t, s) in Stills.Thumbs(Store, currentPlan).Zip(Scenes))
            if (File.Exists(t.Item3)) s.Thumb = t.Item3;
    }

    /// <summary>썸네일이 없는 장면이 있으면 스틸 렌더를 큐에 넣는다.</summary>
    private void EnqueueSceneRender()
    {
        if (Store is null || renderQueue is null) return;
        // All returns true for an empty scene list, so nothing is queued when there are no scenes.
        if (Scenes.All(s => s.Thumb != null)) return;
        // With no current plan an empty slug is passed.
        renderQueue.Enqueue(RenderJobKind.Thumbs, Store, currentPlan?.Slug ?? "");
    }

    /// <summary>썸네일이 없는 장면만 다시 렌더한다.</summary>
    [RelayCommand] private void RenderPendingScenes()
    {
        if (Store is null) return;
        // The same check as EnqueueSceneRender is repeated here so the user gets a message instead
        // of a silent no-op.
        if (Scenes.All(s => s.Thumb != null))
        {
            Say(Loc.Format("reset.empty"), false);
            return;
        }
        Say(Loc.Get("reset.on"));
        EnqueueSceneRender();
    }

    public void Say(string text, bool error = false)
    {
        Toast = text;
        ToastIsError = error;
        // Stopping before starting restarts the timer, so each new message gets its own full
        // display time.
        toastTimer.Stop();
        toastTimer.Start();
        Log.Information("Toast: {Text}", text);
    }

    [RelayCommand] private void ClearToast()
    {
        // Stopping the timer after clearing keeps a pending tick from acting on an already
        // dismissed toast.
        Toast = null;
        toastTimer.Stop();
    }

    /// <summary>
    /// The plan tool is created on first use and cached in planChecker, which Dispose later
    /// releases.
    /// </summary>
    public IPlanTool ToolForTest() => planChecker ??= new NodePlanTool(RenderDir);

    /// <summary>
    /// Each of these sends a named message to the player with a payload of the form {"value": ...}.
    /// </summary>
    public void SetTool(string tool) => SendToPlayer("setTool", new JsonObject { ["value"] = tool });

    public void Native(bool on) => SendToPlayer("native", new JsonObject { ["value"] = on });

    public void ShowMarks(bool on) => SendToPlayer("showMarks", new JsonObject { ["value"] = on });

    public void Dispose()
    {
        // Settings are saved first, then the watcher and checker are disposed if they were
        // created.
        Settings.Save();
        planWatcher?.Dispose();
        planChecker?.Dispose();
    }

    public void OnPanelDefault(bool open)
    {
        // applyingPanelDefault is held true only while PanelOpen is assigned, so change handlers that
        // read it can tell this default-driven change apart from a user action.
        applyingPanelDefault = true;
        PanelOpen = open;
        applyingPanelDefault = false;
    }
}
