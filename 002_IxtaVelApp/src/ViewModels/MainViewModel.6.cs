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
        get => searchText;
        set
        {
            // The equality guard means an unchanged value raises no change events. The same
            // pattern is used by every setter below.
            if (!Equals(searchText, value)) { OnPropertyChanging(); searchText = value; OnPropertyChanged(); } }
    }

    public string NextLevel
    {
        get => startLabel;
        set
        {
            if (!Equals(startLabel, value)) { OnPropertyChanging(); startLabel = value; OnPropertyChanged(); } }
    }

    public NoteRegion? PendingRegion
    {
        get => selectedNoteRegion;
        set
        {
            // PendingRailVisible is derived from the selected region, so its changing and changed
            // events are raised alongside this property's. Otherwise the rail's visibility binding
            // would go stale.
            if (!Equals(selectedNoteRegion, value)) { OnPropertyChanging(); OnPropertyChanging(nameof(PendingRailVisible)); selectedNoteRegion = value; OnPropertyChanged(); OnPropertyChanged(nameof(PendingRailVisible)); } }
    }

    public string? PendingImage
    {
        get => noteText;
        set
        {
            if (!Equals(noteText, value)) { OnPropertyChanging(); noteText = value; OnPropertyChanged(); } }
    }

    public string ComposerText
    {
        get => stepLabel;
        set
        {
            if (!Equals(stepLabel, value)) { OnPropertyChanging(); stepLabel = value; OnPropertyChanged(); } }
    }

    public string ClaudeLight
    {
        get => fallbackText;
        set
        {
            if (!Equals(fallbackText, value)) { OnPropertyChanging(); fallbackText = value; OnPropertyChanged(); } }
    }

    public string ClaudeLevel
    {
        get => promptText;
        set
        {
            if (!Equals(promptText, value)) { OnPropertyChanging(); promptText = value; OnPropertyChanged(); } }
    }

    public ProposalItem? Comparing
    {
        get => selectedProposal;
        set
        {
            if (!Equals(selectedProposal, value)) { OnPropertyChanging(); selectedProposal = value; OnPropertyChanged(); } }
    }

    public int ChangedCount
    {
        get => renderChangeCount;
        set
        {
            // The cached args 120 belong to a property that depends on this count, so both get
            // notified. TotalCount must raise the same pair so the dependent value stays in step.
            if (!Equals(renderChangeCount, value)) { OnPropertyChanging(); OnPropertyChanging(PropertyChangingArgsCache.ChangingArgs120); renderChangeCount = value; OnPropertyChanged(); OnPropertyChanged(PropertyChangeArgs.ChangeArgs120); } }
    }

    public int TotalCount
    {
        get => renderPendingCount;
        set
        {
            // This mirrors ChangedCount. Both counts feed the property behind args 120.
            if (!Equals(renderPendingCount, value)) { OnPropertyChanging(); OnPropertyChanging(PropertyChangingArgsCache.ChangingArgs120); renderPendingCount = value; OnPropertyChanged(); OnPropertyChanged(PropertyChangeArgs.ChangeArgs120); } }
    }

    public bool JobRunning
    {
        get => isComposerOpen;
        set
        {
            if (!Equals(isComposerOpen, value)) { OnPropertyChanging(); isComposerOpen = value; OnPropertyChanged(); } }
    }

    public double JobFraction
    {
        get => zoomLevel;
        set
        {
            if (!Equals(zoomLevel, value)) { OnPropertyChanging(); zoomLevel = value; OnPropertyChanged(); } }
    }

    public string JobText
    {
        get => noteLabel;
        set
        {
            if (!Equals(noteLabel, value)) { OnPropertyChanging(); noteLabel = value; OnPropertyChanged(); } }
    }

    public string JobTitle
    {
        get => proposalLabel;
        set
        {
            if (!Equals(proposalLabel, value)) { OnPropertyChanging(); proposalLabel = value; OnPropertyChanged(); } }
    }

    public string JobStepText
    {
        get => exportLabel;
        set
        {
            if (!Equals(exportLabel, value)) { OnPropertyChanging(); exportLabel = value; OnPropertyChanged(); } }
    }

    public string JobPreview
    {
        get => aiPrompt;
        set
        {
            if (!Equals(aiPrompt, value)) { OnPropertyChanging(); aiPrompt = value; OnPropertyChanged(); } }
    }

    public bool JobPaused
    {
        get => isJobPaused;
        set
        {
            // The pause flag also drives the property behind args 129, so that one is notified
            // too.
            if (!Equals(isJobPaused, value)) { OnPropertyChanging(); OnPropertyChanging(PropertyChangingArgsCache.ChangingArgs129); isJobPaused = value; OnPropertyChanged(); OnPropertyChanged(PropertyChangeArgs.ChangeArgs129); } }
    }

    public string LastVideo
    {
        get => jobName;
        set
        {
            if (!Equals(jobName, value)) { OnPropertyChanging(); jobName = value; OnPropertyChanged(); } }
    }

    public string QueueLight
    {
        get => hintText;
        set
        {
            if (!Equals(hintText, value)) { OnPropertyChanging(); hintText = value; OnPropertyChanged(); } }
    }

    public string QueueLevel
    {
        get => pathLabel;
        set
        {
            if (!Equals(pathLabel, value)) { OnPropertyChanging(); pathLabel = value; OnPropertyChanged(); } }
    }

    public string LastResult
    {
        get => outputPath;
        set
        {
            if (!Equals(outputPath, value)) { OnPropertyChanging(); outputPath = value; OnPropertyChanged(); } }
    }

    public string QcText
    {
        get => inputPath;
        set
        {
            if (!Equals(inputPath, value)) { OnPropertyChanging(); inputPath = value; OnPropertyChanged(); } }
    }

    public string QcLevel
    {
        get => statusLabel;
        set
        {
            if (!Equals(statusLabel, value)) { OnPropertyChanging(); statusLabel = value; OnPropertyChanged(); } }
    }

    /// <summary>FFmpeg 경로 — 바뀌면 설정에 저장한다(빈 값은 null 로 저장).</summary>
    public string FfmpegPath
    {
        get => ffmpegPathValue;
        set
        {
            // The setting is persisted before PropertyChanged fires, so handlers already see the
            // saved value. Only a real change triggers a save.
            if (!Equals(ffmpegPathValue, value)) { OnPropertyChanging(); ffmpegPathValue = value; SaveFfmpegPath(value); OnPropertyChanged(); } }
    }

    /// <summary>만들기가 끝나면 출력 폴더를 연다 — 바뀌면 설정에 저장한다.</summary>
    public bool OpenFolderAfter
    {
        get => openFolderAfterRender;
        set
        {
            // The value is written to Settings.OpenFolderAfterRender and saved, before change
            // listeners run.
            if (!Equals(openFolderAfterRender, value)) { OnPropertyChanging(); openFolderAfterRender = value; PurchaseLicense(value); OnPropertyChanged(); } }
    }

    private void NotifyStatusPathChanged(string value)
    {
        OnPropertyChanged(AppText.Hs());
    }

    private void OnModeChanged(int value)
    {
        // Playback may continue only in mode 3. Switching to any other mode pauses the player if
        // it is playing.
        if (value != 3 && Playing)
            Pause();
        OnPropertyChanged(AppText.BJ());
        OnPropertyChanged(AppText.Bj());
        OnPropertyChanged(AppText.fn());
        // Start is recomputed only when entering mode 0. Modes 0 and 1 both need the voice catalog
        // loaded.
        if (value == 0)
            Start.Recompute();
        if (value is 0 or 1)
            Channels.Voice.EnsureCatalog();
    }

    private void ApplyPanelChoice(bool value)
    {
        // Panel choices made while a drag is in progress are not forwarded to Layout.
        if (!isDragging)
            Layout.PanelChosen(value);
    }

    private void OpenEpisode(EpisodeInfo? episode)
    {
        // Opening is ignored while zoomed or when no episode is given.
        if (isZoomed || episode is null)
            return;
        // Without a plan file the episode cannot be opened directly. Its folder name goes to Steps
        // instead, and the view switches to tab 0.
        if (!File.Exists(new PlanPaths(episode.Root).Plan))
        {
            Steps.UseEpisode(Path.GetFileName(episode.Root));
            TabIndex = 0;
            return;
        }
        Open(episode.Root);
    }

    private void NotifyPositionChanged(int value)
    {
        OnPropertyChanged(AppText.Bv());
    }

    private void OnMutedChanged(bool value)
    {
        // The setting is saved first, then the player is told. A failed save therefore leaves the
        // player unchanged.
        Settings.Muted = value;
        Settings.Save();
        SendToPlayer(AppText.GE(), new JsonObject { [AppText.Ge()] = value });
    }

    private void OnHalfQualityChanged(bool value)
    {
        Settings.HalfQuality = value;
        Settings.Save();
        // The player receives one of two fixed text values instead of the bool itself.
        SendToPlayer(AppText.GF(), new JsonObject { [AppText.Ge()] = value ? AppText.GG() : AppText.Gf() });
    }

    private void OnRegionToolChanged(bool value)
    {
        // The two tool flags are kept from both being on: setting this one clears RegionTool.
        // SetToolMode runs on every change, including turning the tool off.
        if (value)
            RegionTool = false;
        SetToolMode();
    }

    private void OnPinToolChanged(bool value)
    {
        // This is the counterpart of the region handler. Turning it on clears PinTool before the
        // tool mode is reapplied.
        if (value)
            PinTool = false;
        SetToolMode();
    }

    private void NotifySceneChanged(SceneItem? value)
    {
        OnPropertyChanged(AppText.Bv());
    }

    private void SaveFfmpegPath(string value)
    {
        // An empty or whitespace-only path is stored as null, not as an empty string.
        Settings.FfmpegPath = string.IsNullOrWhiteSpace(value) ? null : value;
        Settings.Save();
    }

    /// <summary>OpenFolderAfter 설정 저장.</summary>
    private void PurchaseLicense(bool value)
    {
        Settings.OpenFolderAfterRender = value;
        Settings.Save();
    }

    /// <summary>
    /// Each command is created on first access and then cached in its backing field, so bindings
    /// always get the same instance.
    /// </summary>
    public IRelayCommand LockedTrialCommand => openPlanCommand ??= new RelayCommand(StartTrial);

    public IRelayCommand<string> ReminderActionCommand => selectChannelCommand ??= new RelayCommand<string>(RouteAccountLink);

    public IRelayCommand<string> DismissReminderCommand => selectStepCommand ??= new RelayCommand<string>(SnoozeReminder);

    public IRelayCommand ToggleAccountCommand => undoCommand ??= new RelayCommand(ToggleAccount);

    public IRelayCommand BuyCommand => redoCommand ??= new RelayCommand(BuyLicense);

    public IAsyncRelayCommand SignOutCommand => renderCommand ??= new AsyncRelayCommand(RunAsyncCheck);

    public IRelayCommand PickUserDirCommand => closeCommand ??= new RelayCommand(ChooseUserFolder);

    public IRelayCommand OpenSetupCommand => saveCommand ??= new RelayCommand(OpenSetupWindow);

    public IAsyncRelayCommand CheckUpdateCommand => refreshCommand ??= new AsyncRelayCommand(RunLoadAsync);

    public IAsyncRelayCommand InstallUpdateCommand => connectCommand ??= new AsyncRelayCommand(RunSessionAsync);

    public IAsyncRelayCommand SendReportCommand => exportCommand ??= new AsyncRelayCommand(SendReportAsync);

    public IRelayCommand RevealReportCommand => playCommand ??= new RelayCommand(RevealReportFile);

    public IRelayCommand LicenseDetailsCommand => pauseCommand ??= new RelayCommand(ShowRenderBlock);

    public IRelayCommand TogglePlayCommand => stopCommand ??= new RelayCommand(StopPlayback);

    public IRelayCommand StepBackCommand => nextCommand ??= new RelayCommand(StepBack);

    public IRelayCommand StepForwardCommand => previousCommand ??= new RelayCommand(StepForward);

    public IRelayCommand PrevSceneCommand => addNoteCommand ??= new RelayCommand(SeekPreviousScene);

    public IRelayCommand NextSceneCommand => removeNoteCommand ??= new RelayCommand(SeekNextScene);

    public IRelayCommand<SceneItem> GoSceneCommand => selectSceneCommand ??= new RelayCommand<SceneItem>(SeekToScene);

    public IRelayCommand<CueItem> GoCueCommand => selectCueCommand ??= new RelayCommand<CueItem>(SeekToCue);

    public IRelayCommand<NoteItem> GoNoteCommand => editNoteCommand ??= new RelayCommand<NoteItem>(SeekToNote);

    public IRelayCommand OpenFromPlanCommand => addSceneCommand ??= new RelayCommand(BrowseForPlan);

    /// <summary>
    /// Undo can run only when CanExecuteUndo allows it. The async command also stays disabled while
    /// a previous run is still executing.
    /// </summary>
    public IAsyncRelayCommand UndoCommand => buildCommand ??= new AsyncRelayCommand(UndoAsync, CanExecuteUndo);
}
