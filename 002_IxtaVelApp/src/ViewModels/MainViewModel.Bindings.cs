/*
 * Holds the main view model's bindable state and the command names the views bind to. Each
 * hand-written setter compares old and new values with Equals, raises PropertyChanging, stores the
 * field, then raises PropertyChanged. Some setters also notify dependent properties such as
 * RenderChangedText, PendingRailVisible, ComposerWhere and JobPauseText. Partial change hooks
 * react to generated properties: they pause playback, forward panel choices to Layout, open or
 * route episodes, persist settings and message the player. The command section maps binding names
 * onto existing commands, and it creates five async commands lazily and caches them.
 */
using IxtaVel.App.Resources;
using SelviVan.Inbox;
using SelviVan.Plan;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.IO;
using System.Text.Json.Nodes;

namespace IxtaVel.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    public string NextButton
    {
        get => nextButton;
        set
        {
            // Equals on strings compares by value, so assigning identical text raises no
            // notifications at all.
            if (!Equals(nextButton, value)) { OnPropertyChanging(); nextButton = value; OnPropertyChanged(); } }
    }

    public string NextLevel
    {
        get => nextLevel;
        set
        {
            if (!Equals(nextLevel, value)) { OnPropertyChanging(); nextLevel = value; OnPropertyChanged(); } }
    }

    public NoteRegion? PendingRegion
    {
        get => pendingRegion;
        set
        {
            // PendingRailVisible and ComposerWhere are re-announced as well, so bindings on them
            // re-read whenever the region changes, including when it is cleared to null.
            if (!Equals(pendingRegion, value)) { OnPropertyChanging(); OnPropertyChanging(nameof(PendingRailVisible)); pendingRegion = value; OnPropertyChanged(); OnPropertyChanged(nameof(PendingRailVisible)); OnPropertyChanged(nameof(ComposerWhere)); } }
    }

    public string? PendingImage
    {
        get => pendingImage;
        set
        {
            if (!Equals(pendingImage, value)) { OnPropertyChanging(); pendingImage = value; OnPropertyChanged(); } }
    }

    public string ComposerText
    {
        get => composerText;
        set
        {
            if (!Equals(composerText, value)) { OnPropertyChanging(); composerText = value; OnPropertyChanged(); } }
    }

    public string ClaudeLight
    {
        get => claudeLight;
        set
        {
            if (!Equals(claudeLight, value)) { OnPropertyChanging(); claudeLight = value; OnPropertyChanged(); } }
    }

    public string ClaudeLevel
    {
        get => claudeLevel;
        set
        {
            if (!Equals(claudeLevel, value)) { OnPropertyChanging(); claudeLevel = value; OnPropertyChanged(); } }
    }

    public ProposalItem? Comparing
    {
        get => comparedProposal;
        set
        {
            if (!Equals(comparedProposal, value)) { OnPropertyChanging(); comparedProposal = value; OnPropertyChanged(); } }
    }

    public int ChangedCount
    {
        get => changedCount;
        set
        {
            // RenderChangedText depends on this count, so both get notified. TotalCount must raise
            // the same pair so the dependent value stays in step.
            if (!Equals(changedCount, value)) { OnPropertyChanging(); OnPropertyChanging(nameof(RenderChangedText)); changedCount = value; OnPropertyChanged(); OnPropertyChanged(nameof(RenderChangedText)); } }
    }

    public int TotalCount
    {
        get => totalCount;
        set
        {
            // This mirrors ChangedCount. Both counts feed RenderChangedText.
            if (!Equals(totalCount, value)) { OnPropertyChanging(); OnPropertyChanging(nameof(RenderChangedText)); totalCount = value; OnPropertyChanged(); OnPropertyChanged(nameof(RenderChangedText)); } }
    }

    public bool JobRunning
    {
        get => jobRunning;
        set
        {
            if (!Equals(jobRunning, value)) { OnPropertyChanging(); jobRunning = value; OnPropertyChanged(); } }
    }

    /// <summary>
    /// Equals boxes both doubles, and double.Equals treats NaN as equal to NaN, so assigning NaN
    /// twice in a row notifies only once.
    /// </summary>
    public double JobFraction
    {
        get => jobFraction;
        set
        {
            if (!Equals(jobFraction, value)) { OnPropertyChanging(); jobFraction = value; OnPropertyChanged(); } }
    }

    public string JobText
    {
        get => jobText;
        set
        {
            if (!Equals(jobText, value)) { OnPropertyChanging(); jobText = value; OnPropertyChanged(); } }
    }

    public string JobTitle
    {
        get => jobTitle;
        set
        {
            if (!Equals(jobTitle, value)) { OnPropertyChanging(); jobTitle = value; OnPropertyChanged(); } }
    }

    public string JobStepText
    {
        get => jobStepText;
        set
        {
            if (!Equals(jobStepText, value)) { OnPropertyChanging(); jobStepText = value; OnPropertyChanged(); } }
    }

    public string JobPreview
    {
        get => jobPreview;
        set
        {
            if (!Equals(jobPreview, value)) { OnPropertyChanging(); jobPreview = value; OnPropertyChanged(); } }
    }

    public bool JobPaused
    {
        get => isJobPaused;
        set
        {
            // The pause flag also drives JobPauseText, so that one is notified too.
            if (!Equals(isJobPaused, value)) { OnPropertyChanging(); OnPropertyChanging(nameof(JobPauseText)); isJobPaused = value; OnPropertyChanged(); OnPropertyChanged(nameof(JobPauseText)); } }
    }

    public string LastVideo
    {
        get => lastVideo;
        set
        {
            if (!Equals(lastVideo, value)) { OnPropertyChanging(); lastVideo = value; OnPropertyChanged(); } }
    }

    public string QueueLight
    {
        get => queueLight;
        set
        {
            if (!Equals(queueLight, value)) { OnPropertyChanging(); queueLight = value; OnPropertyChanged(); } }
    }

    public string QueueLevel
    {
        get => queueLevel;
        set
        {
            if (!Equals(queueLevel, value)) { OnPropertyChanging(); queueLevel = value; OnPropertyChanged(); } }
    }

    public string LastResult
    {
        get => lastResult;
        set
        {
            if (!Equals(lastResult, value)) { OnPropertyChanging(); lastResult = value; OnPropertyChanged(); } }
    }

    public string QcText
    {
        get => qcText;
        set
        {
            if (!Equals(qcText, value)) { OnPropertyChanging(); qcText = value; OnPropertyChanged(); } }
    }

    public string QcLevel
    {
        get => qcLevel;
        set
        {
            if (!Equals(qcLevel, value)) { OnPropertyChanging(); qcLevel = value; OnPropertyChanged(); } }
    }

    /// <summary>FFmpeg 경로 — 바뀌면 설정에 저장한다(빈 값은 null 로 저장).</summary>
    public string FfmpegPath
    {
        get => ffmpegPathValue;
        set
        {
            // The new path is saved before PropertyChanged fires, so any handler already sees it
            // persisted; a whitespace-only path is treated like an empty one and stored as null.
            if (!Equals(ffmpegPathValue, value)) { OnPropertyChanging(); ffmpegPathValue = value; SaveFfmpegPath(value); OnPropertyChanged(); } }
    }

    /// <summary>만들기가 끝나면 출력 폴더를 연다 — 바뀌면 설정에 저장한다.</summary>
    public bool OpenFolderAfter
    {
        get => openFolderAfterRender;
        set
        {
            // As with FfmpegPath, saving happens before the change notification, and every real
            // change writes the settings file once.
            if (!Equals(openFolderAfterRender, value)) { OnPropertyChanging(); openFolderAfterRender = value; SaveOpenFolderAfter(value); OnPropertyChanged(); } }
    }

    private void NotifyStatusPathChanged(string value)
    {
        // Raises PropertyChanged for the property name returned by AppText.Hs().
        OnPropertyChanged(AppText.Hs());
    }

    partial void OnTabIndexChanged(int value)
    {
        // Leaving the Review tab pauses playback if it is playing; coming back to Review does not
        // resume it.
        if (value != AppTabs.Review && Playing)
            Pause();
        // These three names are re-announced on every tab change, whichever tab is selected.
        OnPropertyChanged(AppText.BJ());
        OnPropertyChanged(AppText.Bj());
        OnPropertyChanged(AppText.fn());
        // Start.Recompute runs each time the Start tab becomes current, not just the first time.
        if (value == AppTabs.Start)
            Start.Recompute();
        // Switching to either the Start or the Channels tab calls EnsureCatalog on every such
        // switch.
        if (value is AppTabs.Start or AppTabs.Channels)
            Channels.Voice.EnsureCatalog();
    }

    partial void OnPanelOpenChanged(bool value)
    {
        // Panel changes made by the layout default are not forwarded to Layout.
        if (!applyingPanelDefault)
            Layout.PanelChosen(value);
    }

    partial void OnEpisodeChanged(EpisodeInfo? episode)
    {
        // Opening is ignored while an episode is being selected in code or when no episode is given.
        if (selectingEpisode || episode is null)
            return;
        // An episode root with no plan file at PlanPaths(episode.Root).Plan is not opened; for a
        // root ending in ep01, Steps.UseEpisode receives "ep01" and the app moves to the Start
        // tab.
        if (!File.Exists(new PlanPaths(episode.Root).Plan))
        {
            Steps.UseEpisode(Path.GetFileName(episode.Root));
            // If the tab was not already Start, this assignment runs OnTabIndexChanged, which
            // recomputes Start and ensures the voice catalog.
            TabIndex = AppTabs.Start;
            return;
        }
        // Only episodes whose plan file exists reach Open.
        Open(episode.Root);
    }

    partial void OnCurrentFrameChanged(int value)
    {
        OnPropertyChanged(AppText.Bv());
    }

    partial void OnMutedChanged(bool value)
    {
        // Each toggle is written to disk first, then sent to the player under the key
        // AppText.Ge(), the same key the half-quality message uses.
        Settings.Muted = value;
        Settings.Save();
        SendToPlayer(AppText.GE(), new JsonObject { [AppText.Ge()] = value });
    }

    partial void OnHalfQualityChanged(bool value)
    {
        Settings.HalfQuality = value;
        Settings.Save();
        // The half-quality flag reaches the player as one of two AppText strings rather than as a
        // bool, while Settings keeps the bool.
        SendToPlayer(AppText.GF(), new JsonObject { [AppText.Ge()] = value ? AppText.GG() : AppText.Gf() });
    }

    partial void OnRegionToolChanged(bool value)
    {
        // The two tool flags are kept from both being on: setting this one clears PinTool.
        // SetToolMode runs on every change, including turning the tool off.
        if (value)
            PinTool = false;
        // When PinTool was on, clearing it has already run SetToolMode once through
        // OnPinToolChanged(false), so this call applies the final state.
        SetToolMode();
    }

    partial void OnPinToolChanged(bool value)
    {
        // This is the counterpart of the region handler. Turning it on clears RegionTool before
        // the tool mode is reapplied.
        if (value)
            RegionTool = false;
        // Likewise, clearing RegionTool may already have triggered SetToolMode once before this
        // call.
        SetToolMode();
    }

    partial void OnCurrentSceneChanged(SceneItem? value)
    {
        OnPropertyChanged(AppText.Bv());
    }

    private void SaveFfmpegPath(string value)
    {
        // Settings.Save runs on every call, so each distinct FfmpegPath assignment causes one
        // write.
        Settings.FfmpegPath = string.IsNullOrWhiteSpace(value) ? null : value;
        Settings.Save();
    }

    /// <summary>OpenFolderAfter 설정 저장.</summary>
    private void SaveOpenFolderAfter(bool value)
    {
        Settings.OpenFolderAfterRender = value;
        Settings.Save();
    }

    /// <summary>
    /// These fields stay null until the matching command property is first read.
    /// </summary>
    private IAsyncRelayCommand? signOutCommand, checkUpdateCommand, sendReportCommand, undoCommand, redoCommand;

    // The commands below are the names the views bind; most are the generated commands under
    // another name.
    public IRelayCommand LockedTrialCommand => StartTrialCommand;

    public IRelayCommand<string> ReminderActionCommand => RouteAccountLinkCommand;

    public IRelayCommand<string> DismissReminderCommand => SnoozeReminderCommand;

    public IRelayCommand BuyCommand => BuyLicenseCommand;

    /// <summary>
    /// The hand-written ones are created on first access and then cached in their backing field,
    /// so bindings always get the same instance.
    /// </summary>
    public IAsyncRelayCommand SignOutCommand => signOutCommand ??= new AsyncRelayCommand(SignOutAsync);

    public IRelayCommand PickUserDirCommand => ChooseUserFolderCommand;

    public IRelayCommand OpenSetupCommand => OpenSetupWindowCommand;

    /// <summary>
    /// The command is created once and then reused, so its running state persists between bindings.
    /// </summary>
    public IAsyncRelayCommand CheckUpdateCommand => checkUpdateCommand ??= new AsyncRelayCommand(CheckUpdateAsync);

    public IAsyncRelayCommand InstallUpdateCommand => UpdateCommand;

    public IAsyncRelayCommand SendReportCommand => sendReportCommand ??= new AsyncRelayCommand(SendReportAsync);

    public IRelayCommand RevealReportCommand => RevealReportFileCommand;

    public IRelayCommand LicenseDetailsCommand => ShowRenderBlockCommand;

    public IRelayCommand TogglePlayCommand => StopPlaybackCommand;

    public IRelayCommand PrevSceneCommand => SeekPreviousSceneCommand;

    public IRelayCommand NextSceneCommand => SeekNextSceneCommand;

    public IRelayCommand<SceneItem> GoSceneCommand => SeekToSceneCommand;

    public IRelayCommand<CueItem> GoCueCommand => SeekToCueCommand;

    public IRelayCommand<NoteItem> GoNoteCommand => SeekToNoteCommand;

    public IRelayCommand OpenFromPlanCommand => BrowseForPlanCommand;

    /// <summary>
    /// Undo goes through RunWithStore, and CanExecuteUndo is evaluated by AsyncRelayCommand when
    /// bound controls query it or after NotifyCanExecuteChanged is raised on this instance.
    /// </summary>
    public IAsyncRelayCommand UndoCommand => undoCommand ??= new AsyncRelayCommand(() => RunWithStore(UndoAsync), CanExecuteUndo);

    /// <summary>
    /// Unlike undo, redo passes RunRedoAsync directly rather than wrapping it in RunWithStore here;
    /// CanExecuteRedo gates it in the same way.
    /// </summary>
    public IAsyncRelayCommand RedoCommand => redoCommand ??= new AsyncRelayCommand(RunRedoAsync, CanExecuteRedo);
}
