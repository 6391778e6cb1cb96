/*
 * Event handlers and small helpers for the main view model. The timer handlers stop their timer
 * before acting, so each timer runs its action once per start. Progress reports and render-job
 * updates are queued onto the UI dispatcher. Undo and redo run the store call on a background
 * thread, then reload scenes and report the result.
 */
using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using SelviVan.Render;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxtaVel.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    // ----- таймеры -----

    private void HideToast(object? sender, EventArgs e) => ClearToast();

    private void OnDebounceTick(object? sender, EventArgs e)
    {
        // Stopping first means a burst of restarts before the tick produces only one refresh.
        debounceTimer.Stop();
        RefreshIfChanged();
    }

    private void OnThumbTick(object? sender, EventArgs e)
    {
        thumbTimer.Stop();
        EnqueueSceneRender();
    }

    // ----- эпизоды -----

    private void OpenEpisode(string root)
    {
        // Switch episodes only when the root differs, ignoring case; a null current root always
        // switches.
        if (Steps.CurrentRoot == null || !Steps.CurrentRoot.Equals(root, StringComparison.OrdinalIgnoreCase))
            Steps.UseEpisodeAt(root);
        Start.UseWrittenCommand.Execute(null);
    }

    private void AfterClaudeStep(string step, string folder)
    {
        Steps.Refresh();
        Start.Recompute();
    }

    private bool IsCurrentEpisode(EpisodeInfo e) =>
        e.Root.Equals(Episode.Root, StringComparison.OrdinalIgnoreCase);

    private bool IsStorePathsEpisode(EpisodeInfo e) =>
        e.Root.Equals(Store.Paths.Root, StringComparison.OrdinalIgnoreCase);

    private bool IsStoreRootEpisode(EpisodeInfo e) =>
        e.Root.Equals(Store.Paths.Root, StringComparison.OrdinalIgnoreCase);

    // ----- сообщения и фоновые события -----

    private void SetUpdateProgress(double fraction, string detail) => uiDispatcher.BeginInvoke(new Action(() =>
    {
        // This lambda runs later on the UI thread through BeginInvoke, so a background caller
        // never blocks on the UI.
        UpdateFraction = fraction;
        UpdateDetail = global::Resources.StringTable.lM() + detail;
    }));

    private void QueueRenderJobUpdate(RenderJob job) => uiDispatcher.BeginInvoke(new Action(() => UpdateRenderStatus(job)));

    // ----- правка плана -----

    private async Task UndoAsync(PlanStore store)
    {
        // The store call runs on the thread pool; the code after the await continues on the
        // caller's context, where scenes are reloaded.
        var r = await Task.Run(() => store.Undo(global::Resources.StringTable.gc()));
        ReloadScenes();
        Say(global::Resources.StringTable.MN() + r.Text, false);
    }

    private async Task RedoAsync(PlanStore store)
    {
        var r = await Task.Run(() => store.Redo(global::Resources.StringTable.gc()));
        ReloadScenes();
        Say(global::Resources.StringTable.Mm() + r.Text, false);
    }

    internal static JsonObject CloneWithoutKey(JsonObject source)
    {
        // DeepClone lets the key be removed without changing the source object.
        var copy = source.DeepClone().AsObject();
        copy.Remove(global::Resources.StringTable.GQ());
        return copy;
    }

    // ----- вспомогательные -----

    private void ShowProposalsPanel()
    {
        TabIndex = AppTabs.Review;
        PanelOpen = true;
        PanelTab = PanelTabs.Proposals;
    }

    private void RunRenderChanged() => RenderChanged();

    private void RunRenderFull() => RenderFull();

    /// <summary>
    /// Command predicates simply mirror the current undo and redo flags.
    /// </summary>
    private bool CanExecuteUndo() => CanUndo;

    private bool CanExecuteRedo() => CanRedo;
}
