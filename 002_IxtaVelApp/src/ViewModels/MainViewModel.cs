/*
 * Central view model for a WPF window, exposing change-notifying properties that CommunityToolkit
 * generates from the fields marked ObservableProperty. The constructor loads settings, builds
 * layout state from them, copies player and render options, attaches the timer handlers, loads
 * episodes and starts a Claude refresh without awaiting it. The child view models are created
 * lazily on first access, and each receives this instance. When the Claude view model reports it
 * is ready, status fields change, a matching error toast is cleared and any child view models
 * already created are notified.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using SelviVan.Check;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Inbox;
using SelviVan.Media;
using SelviVan.Ops;
using SelviVan.Plan;
using SelviVan.Render;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;
using IxtaVel.App.Services;
using Resources;

namespace IxtaVel.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Read during field initialization, so constructing this class needs a running WPF
    /// Application; if Application.Current is null this throws NullReferenceException.
    /// </summary>
    private readonly Dispatcher uiDispatcher = Application.Current.Dispatcher;
    private NodePlanTool planChecker;
    /// <summary>
    /// HideToast is attached in the constructor; a started timer ticks six seconds later and keeps
    /// repeating until stopped.
    /// </summary>
    private readonly DispatcherTimer toastTimer = new() { Interval = TimeSpan.FromSeconds(6) };
    private FileSystemWatcher planWatcher;
    private FfmpegTools ffmpegTools;
    private RenderQueue renderQueue;
    private RenderWork renderWork;
    private PlanDoc currentPlan, basePlan;
    private string engineKey;
    /// <summary>
    /// A DispatcherTimer repeats at this interval until stopped, so OnDebounceTick first runs 300
    /// ms after the timer is started.
    /// </summary>
    private readonly DispatcherTimer debounceTimer = new() { Interval = TimeSpan.FromMilliseconds(300) };

    /// <summary>
    /// A TaskCompletionSource accepts only one completion, so each awaited request needs a fresh
    /// instance in these fields.
    /// </summary>
    private TaskCompletionSource<int> markedFrameSource;
    private TaskCompletionSource<long> byteCountSource;
    private TaskCompletionSource<JsonObject> jsonResultSource;
    private readonly AppSettings appSettings;
    private readonly LayoutState layoutState;
    private PlanStore planStore;
    private string activeRenderDir;
    private ChannelsViewModel channels;
    private StartViewModel startViewModel;
    private ClaudeViewModel claudeViewModel;
    private StepsViewModel steps;
    private Action channelChangedHandlers;
    private Action<Channel, string, string, string> rigEditorHandlers;

    /// <summary>
    /// The generated StatusLine property raises PropertyChanged; writing the field directly skips
    /// that notification.
    /// </summary>
    [ObservableProperty]
    private string statusLine;
    private bool hubTooNew;
    [ObservableProperty]
    private bool hasChanges;
    private bool isJoinDialogOpen;
    [ObservableProperty]
    private bool isRendering;
    private UpdateInfo updateInfo;
    [ObservableProperty]
    private bool isUpdateAvailable;
    [ObservableProperty]
    private double progressValue;
    [ObservableProperty]
    private string progressLabel;
    private string reportFile;
    [ObservableProperty]
    private int episodeIndex;
    [ObservableProperty]
    private string episodeTitle;
    [ObservableProperty]
    private bool isEpisodeLoaded;
    [ObservableProperty]
    private bool showSceneList;
    [ObservableProperty]
    private bool showCueList;
    private Action<JsonObject> postToPlayer;
    private Func<NoteRegion, string, Task<bool>> cropCapturer;
    private bool playerReady;
    private bool playerLoaded;
    private TaskCompletionSource playerLoadSource;
    private (double, double, double, double, double) playerRect;
    private bool applyingPanelDefault;
    private bool selectingEpisode;
    private bool isBusy;
    private Op sideConflict;
    private const double snapDistance = 15d;
    private string nextButton;
    private Action nextAction;
    private NoteRegion pendingRegion;
    private string pendingImage;
    private ProposalItem comparedProposal;
    private int changedCount;
    private int totalCount;
    private bool jobRunning;
    private double jobFraction;
    private string jobPreview;
    private bool isJobPaused;
    private string lastVideo;
    private Action attentionHandler;
    private string lastResult;
    private string qcText;
    private string ffmpegPathValue;
    private bool openFolderAfterRender;

    /// <summary>
    /// The thumbnail timer drives OnThumbTick every four seconds once started. The auto-refresh timer
    /// is not subscribed to in the constructor.
    /// </summary>
    private readonly DispatcherTimer thumbTimer = new() { Interval = TimeSpan.FromSeconds(4) }, autoRefreshTimer = new() { Interval = TimeSpan.FromMinutes(5) };
    private readonly List<int> markedFrames = new();
    private readonly ReferralViewModel referralViewModel = new();

    [ObservableProperty]
    private string channelName = StringTable.DK();
    [ObservableProperty]
    private string channelAlias = StringTable.DK();
    [ObservableProperty]
    private string channelNote = StringTable.DK();
    private readonly ObservableCollection<Reminder> reminderItems = new();
    [ObservableProperty]
    private string episodeLabel = StringTable.DK();
    [ObservableProperty]
    private string episodeSummary = StringTable.DK();
    [ObservableProperty]
    private string episodeNotes = StringTable.DK();
    /// <summary>
    /// Being readonly, this one source serves the object's whole lifetime, and once cancelled it
    /// cannot be reset.
    /// </summary>
    private readonly CancellationTokenSource cancelSource = new();
    [ObservableProperty]
    private string sceneLabel = StringTable.DK();
    [ObservableProperty]
    private string cueLabel = StringTable.DK();

    /// <summary>
    /// These collections are readonly, so bindings keep the same instances, and content changes
    /// surface only through CollectionChanged.
    /// </summary>
    private readonly ObservableCollection<EpisodeInfo> episodeItems = new();
    private readonly ObservableCollection<SceneItem> sceneItems = new();
    private readonly ObservableCollection<CueItem> cueItems = new();
    private readonly ObservableCollection<NoteItem> noteItems = new();
    private readonly ObservableCollection<LogItem> logEntries = new();
    private readonly ObservableCollection<ProposalItem> proposalItems = new();
    private readonly ObservableCollection<InboxRow> inboxItems = new();
    private readonly ObservableCollection<ExportRow> exportItems = new();

    /// <summary>
    /// The sidebar starts visible until something sets IsSidebarVisible to false.
    /// </summary>
    [ObservableProperty]
    private bool isSidebarVisible = true;
    [ObservableProperty]
    private string modelName = StringTable.FZ();
    [ObservableProperty]
    private string modelVersion = StringTable.Fz();
    [ObservableProperty]
    private string claudeModel = StringTable.fA();
    private string nextLevel = StringTable.DK();
    private string composerText = StringTable.DK();
    private string claudeLight = StringTable.fa();
    private string claudeLevel = StringTable.DK();
    private string jobText = StringTable.DK();
    private string jobTitle = StringTable.DK();
    private string jobStepText = StringTable.DK();
    private string queueLight = StringTable.fB();
    private string queueLevel = StringTable.DK();
    private string qcLevel = StringTable.DK();

    /// <summary>
    /// The order matters here because Settings only returns appSettings, so the load must finish
    /// before LayoutState and the player options read it.
    /// </summary>
    public MainViewModel()
    {
        appSettings = AppSettings.Load();
        // If this ran before the load above, LayoutState would receive null from Settings.
        layoutState = new LayoutState(Settings);
        // The handler is attached before the player and render options are copied from Settings.
        Layout.PanelDefaultChanged += OnPanelDefault;
        // The player settings go through their properties, whose change hooks save them and tell
        // the player; the other backing fields are assigned directly, so they raise nothing.
        Muted = Settings.Muted;
        HalfQuality = Settings.HalfQuality;
        ffmpegPathValue = Settings.FfmpegPath;
        openFolderAfterRender = Settings.OpenFolderAfterRender;
        toastTimer.Tick += HideToast;
        debounceTimer.Tick += OnDebounceTick;
        thumbTimer.Tick += OnThumbTick;
        LoadEpisodes();
        // This call is not awaited, so the constructor returns while the refresh may still be
        // running, and its exceptions are not observed here.
        RefreshClaudeAsync();
    }

    public AppSettings Settings => appSettings;
    public LayoutState Layout => layoutState;
    public PlanStore Store { get => planStore; private set => planStore = value; }
    public PlanDoc Plan => currentPlan;
    public RenderQueue Queue => renderQueue;
    public RenderWork Work => renderWork;
    /// <summary>
    /// The ??= caches the first successful result; if FindOrThrow throws, the field stays null and
    /// the next read tries again.
    /// </summary>
    public string RenderDir => activeRenderDir ??= RenderLocator.FindOrThrow(null);
    public bool IsCustomer => EngineContext.Current.IsCustomer;
    /// <summary>
    /// These child view models are created on first read and each gets this instance; code that
    /// uses ?. on the backing fields skips any child not yet created.
    /// </summary>
    public ChannelsViewModel Channels => channels ??= new ChannelsViewModel(this);
    public StepsViewModel Steps => steps ??= new StepsViewModel(this);
    public StartViewModel Start => startViewModel ??= new StartViewModel(this);
    public ReferralViewModel Referral => referralViewModel;
    public ClaudeViewModel Claude => claudeViewModel ??= CreateClaude();

    /// <summary>
    /// Delegates are set in the initializer and Ready is subscribed before the instance is
    /// returned, so no readiness event raised after creation is missed.
    /// </summary>
    private ClaudeViewModel CreateClaude()
    {
        var claude = new ClaudeViewModel(this)
        {
            DoneOf = ClaudeSteps.DoneOf,
            UseScript = OpenEpisode,
            AfterStep = AfterClaudeStep,
        };
        claude.Ready += ClaudeBecameReady;
        return claude;
    }

    /// <summary>
    /// Called when the Claude view model raises Ready. Only steps and channels use ?., so they are
    /// notified only if already created, while reading Start creates a StartViewModel if none
    /// exists. Its async call is not awaited.
    /// </summary>
    public void ClaudeBecameReady()
    {
        ClaudeLevel = StringTable.DH();
        ClaudeLight = StringTable.fb();
        if (ToastIsError)
        {
            string toast = Toast;
            // The null check guards Contains. The comparison ignores case, so an error toast that
            // matches with any casing is cleared, while other error toasts stay.
            if (toast != null && toast.Contains(StringTable.Fl(), StringComparison.OrdinalIgnoreCase))
                ClearToast();
        }
        steps?.ClaudeReadyNow();
        channels?.Voice.ClaudeReadyNow();
        Start.ClaudeReadyNowAsync();
    }

    /// <summary>
    /// The explicit accessors combine handlers into channelChangedHandlers; removing a handler that
    /// was added twice takes off only its last occurrence, and the field becomes null once every
    /// handler is gone.
    /// </summary>
    public event Action ChannelChanged
    {
        add => channelChangedHandlers += value;
        remove => channelChangedHandlers -= value;
    }
}
