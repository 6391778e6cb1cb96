/*
 * Drives the start page as a guided sequence of steps. Recompute asks ResolveStep which step comes
 * next, based on the Claude check, the licence session, the active channel and the episode's step
 * files. It then marks each chip as done or current and refreshes the texts bound to the page.
 * Before resolving, SelectDefaultChannel may replace a default-named channel with a real one and
 * reload the channel and step view models, so the step is computed on the new channel.
 * LicenseChanged reruns the same path after sign-in or a plan change.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Threading;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// Trang Bắt đầu — TRƯỜNG QUAY theo kênh rồi dẫn chạy.
/// </summary>
public sealed partial class StartViewModel : ObservableObject
{
    private readonly MainViewModel main;
    /// <summary>
    /// Captured once at construction; every licence, channel and join check below runs against this
    /// same context.
    /// </summary>
    private readonly EngineContext engineContext = EngineContext.Current;

    public StartViewModel(MainViewModel main)
    {
        this.main = main;

        // Nine chips in the order the start path runs; Recompute compares each chip's step with
        // the resolved one to mark it done or current.
        stepChips =
        [
            new StepChip(Resources.AppText.Jd(), StartStep.Claude),
            new StepChip(Resources.AppText.JE(), StartStep.DangNhap),
            new StepChip(Resources.AppText.Je(), StartStep.Goi),
            new StepChip(Resources.AppText.JF(), StartStep.Kenh),
            new StepChip(Resources.AppText.Jf(), StartStep.NoiDung),
            new StepChip(Resources.AppText.JG(), StartStep.Giong),
            new StepChip(Resources.AppText.eX(), StartStep.PhanTich),
            new StepChip(Resources.AppText.Jg(), StartStep.Duyet),
            new StepChip(Resources.AppText.JH(), StartStep.Xuat),
        ];

        // Hàng các chú mẫu — chỉ dành cho khách.
        if (engineContext.IsCustomer)
            foreach (var (top, bot, hinh) in ChannelMascot.Samples(engineContext))
                Samples.Add(new SampleCard(top, bot, hinh));
    }

    private readonly MediaPlayer mediaPlayer = new();
    public IReadOnlyList<StepChip> Chips => stepChips;
    /// <summary>
    /// Field initializers run before the constructor body, so sampleCards already exists when the
    /// constructor fills Samples, even though it is declared further down.
    /// </summary>
    public ObservableCollection<SampleCard> Samples => sampleCards;

    public MainViewModel Main => main;

    #region Các chú đi theo tôi

    private readonly ObservableCollection<SampleCard> sampleCards = [];

    [ObservableProperty] private string heroTitle = Resources.AppText.DK();

    private readonly IReadOnlyList<int> minuteOptions = [3, 5, 8, 10, 12, 15, 20];
    public IReadOnlyList<int> MinuteChoices => minuteOptions;

    public string SampleNote => Resources.AppText.gP();

    [ObservableProperty] private bool isFirstRun = true;

    [ObservableProperty] private string heroSubtitle = Resources.AppText.DK();
    [ObservableProperty] private string heroButtonText = Resources.AppText.DK();
    private string signInUrl = Resources.AppText.DK();
    [ObservableProperty] private string roadTitle = Resources.AppText.DK();
    [ObservableProperty] private string roadSubtitle = Resources.AppText.DK();
    [ObservableProperty] private string roadNote = Resources.AppText.DK();
    [ObservableProperty] private string sampleTitle = Resources.AppText.DK();
    [ObservableProperty] private string sampleSubtitle = Resources.AppText.DK();
    [ObservableProperty] private string sampleFootnote = Resources.AppText.DK();
    private string channelHint = Resources.AppText.DK();


    #endregion

    #region Giọng


    /// <summary>
    /// Falls back to an empty list while the voice catalog is null, so HasVoiceChoices is false and
    /// Recompute leaves VoiceChoice null.
    /// </summary>
    public IReadOnlyList<VoiceTemplate> VoiceChoices =>
        main.Channels.Voice.Catalog?.Templates ?? [];

    public bool HasVoiceChoices => VoiceChoices.Count > 0;

    /// <summary>Giọng kênh này giữ.</summary>
    public string VoiceLine => $"{Resources.AppText.Jh()}{main.Channels.Voice.TemplateOf(ActiveChannel.Get(engineContext))}";

    /// <summary>
    /// Moves the channels page to its voice section and the main tab to Channels, then hands the
    /// current Topic to the voice view model.
    /// </summary>
    [RelayCommand]
    private void SuggestVoiceTopic()
    {
        main.Channels.Section = ChannelsViewModel.VoiceSection;
        main.TabIndex = AppTabs.Channels;
        main.Channels.Voice.SuggestTopic(Topic);
    }

    [ObservableProperty] private string voiceHint = Resources.AppText.DK();
    private readonly ObservableCollection<VoiceRow> voiceRows = [];
    private readonly DispatcherTimer playerTimer = new() { Interval = TimeSpan.FromMilliseconds(250) };
    private VoiceCut? activeCut;
    private bool isCutPending;

    /// <summary>
    /// Changing this raises change notifications for ShowFirstVoice, ShowReadAgain and
    /// ShowUseExisting, which bindings then re-read.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowFirstVoice), nameof(ShowReadAgain), nameof(ShowUseExisting))]
    private bool isFirstVoice;

    [ObservableProperty] private string? voiceName;
    [ObservableProperty] private string? voiceStatus;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowUseExisting))]
    private bool hasExistingVoice;

    private bool updatingFromPlayer;
    private VoiceRow? playingRow;
    [ObservableProperty] private bool isVoiceSelected;
    [ObservableProperty] private string statusHint = Resources.AppText.DK();
    [ObservableProperty] private double playbackRate = 1;
    [ObservableProperty] private string noteText = Resources.AppText.DK();

    #endregion

    #region Bước làm

    private readonly IReadOnlyList<StepChip> stepChips;
    private CancellationTokenSource? signInCancel, busyCancellation, licenseCancellation;

    /// <summary>
    /// Only the private setter changes it; while it is false ResolveStep stops at the Claude step
    /// without looking at the licence.
    /// </summary>
    bool claudeReady;
    public bool ClaudeOk { get => claudeReady; private set => claudeReady = value; }

    [ObservableProperty] private string? outputNote;
    [ObservableProperty] private bool isLoading;
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private bool isListening;
    [ObservableProperty] private bool isReady;
    [ObservableProperty] private bool isPaused;
    [ObservableProperty] private bool isCompleted;
    [ObservableProperty] private bool isSelected;

    private ScriptCut? activeScript;
    private bool readAfterCut;
    private string? cutAudio;
    private string? cutPreviewFrame;


    private StepKey? nextStepKey;
    /// <summary>
    /// Next-step keys that keep the page on the analysis step; ResolveStep sends any other
    /// unfinished key, apart from script and voice, to review.
    /// </summary>
    private static readonly IReadOnlyList<StepKey> analysisStepKeys = [StepKey.PhanTich, StepKey.Nguon, StepKey.Anh, StepKey.LapPlan];
    private const int sampleLimitSeconds = 30;
    private bool offersLoading;
    [ObservableProperty] private bool isAuthorized;
    [ObservableProperty] private bool isSubmitted;
    [ObservableProperty] private bool isRunning;
    private bool roadBuilt;
    [ObservableProperty] private double progressPercent;

    public bool IsClaude => Step == StartStep.Claude;
    public bool IsLogin => Step == StartStep.DangNhap;
    public bool IsGoi => Step == StartStep.Goi;
    public bool IsKenh => Step == StartStep.Kenh;
    public bool IsNoiDung => Step == StartStep.NoiDung;
    public bool IsGiong => Step == StartStep.Giong;
    public bool IsPhanTich => Step == StartStep.PhanTich;
    public bool IsDuyet => Step == StartStep.Duyet;
    public bool IsXuat => Step == StartStep.Xuat;

    /// <summary>
    /// Hidden once the run has started, on the Claude step, or for a returning user with a plan;
    /// RoadVisible is always its opposite, so exactly one of the two panels shows.
    /// </summary>
    public bool HeroVisible => !Started && !IsClaude && !ComesBack;
    public bool RoadVisible => !HeroVisible;

    /// <summary>Người vào app là người quay lại có gói.</summary>
    bool ComesBack =>
        LicenseSession.Current.Info is { CoGoi: true } || LicenseSession.Current.Info?.DaTungCoGoi == true
            ? ChannelStore.List(engineContext).Any(k => k.HoaHong == HuyHieuDep.TrongHoa)
            : false;

    #endregion

    #region Mẫu và giọng thử

    [RelayCommand] private void ToggleLog() => LogOpen = !LogOpen;

    [RelayCommand]
    private void StartNewEpisode() => GoNewEpisode();

    /// <summary>
    /// False when no licence info is loaded, which makes IsPaid true in that case.
    /// </summary>
    public bool IsTrial => LicenseSession.Current.Info?.DungThu ?? false;
    public bool IsPaid => !IsTrial;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSampleVoice))]
    private bool isSampleVoiceShown;

    [ObservableProperty] private bool isVoiceReady;

    public bool ShowSampleVoice => IsTrial && !VoiceQuotaOut;

    /// <summary>Kênh đang chọn còn dùng chú mẫu.</summary>
    public bool UsesSample => ActiveChannel.Get(engineContext) is { } ch && ChannelMascot.UsesSample(ch);

    #endregion

    #region Dẫn theo bước

    /// <summary>Bước tiếp, tính trên tệp thật — xong bước nào là sang bước sau bước đó.</summary>
    StartStep ResolveStep()
    {
        // Checks run in a fixed order, so an earlier gate hides later ones: a licence that is
        // unknown, failed to verify, signed out or missing its info always leads to sign-in.
        if (!ClaudeOk) return StartStep.Claude;
        var s = LicenseSession.Current;
        if (s.State is LicenseState.Unknown or LicenseState.VerifyFailed or LicenseState.ChuaDangNhap || s.Info == null)
            return StartStep.DangNhap;
        if (s.State is LicenseState.ChuaCoGoi or LicenseState.AttemptsExceeded)
            return StartStep.Goi;

        var root = main.Steps.CurrentRoot;
        var ch = ActiveChannel.Get(engineContext);
        // A missing or default-named channel leads to channel choice, and a channel without an
        // episode root leads to content; in both cases a plan with zero tickets left diverts to
        // the plan step instead. For example, CoGoi true, VeConLai 0 and no root gives Goi rather
        // than NoiDung.
        if (ch is null || ch.Name == Resources.AppText.JI())
            return HasRemainingQuota() ? StartStep.Goi : StartStep.Kenh;
        if (root == null) return HasRemainingQuota() ? StartStep.Goi : StartStep.NoiDung;

        var next = EpisodeSteps.Next(root);
        if (next == null) return StartStep.Xuat;                 // cả hành trình đã xong
        if (next.Key == StepKey.KichBan) return HasRemainingQuota() ? StartStep.Goi : StartStep.NoiDung;   // chưa nói ý tưởng
        if (next.Key == StepKey.Giong) return StartStep.Giong;   // còn giọng + bản mẫu

        // Bước phân tích thì chạy tiếp, còn lại thì duyệt.
        return analysisStepKeys.Contains(next.Key) ? StartStep.PhanTich : StartStep.Duyet;
    }

    /// <summary>Có gói mà hết lượt — mời mua gói mới.</summary>
    static bool HasRemainingQuota() => LicenseSession.Current.Info is { CoGoi: true, VeConLai: 0 };

    /// <summary>
    /// Kênh đang chọn là kênh mặc định mà đã có gói: đưa kênh đầu tiên thực sự vào khung.
    /// </summary>
    void SelectDefaultChannel()
    {
        // Acts only when the active channel has the default name and the licence has a plan;
        // otherwise it returns without changing anything.
        var cur = ActiveChannel.Get(engineContext);
        if (cur is null || cur.Name != Resources.AppText.JI()) return;
        if (LicenseSession.Current.Info is not { CoGoi: true }) return;
        // Takes the first stored channel whose HoaHong is TrongHoa, the same test ComesBack uses;
        // if there is none, the default channel stays selected.
        var channel = ChannelStore.List(engineContext).FirstOrDefault(ch => ch.HoaHong == HuyHieuDep.TrongHoa);
        if (channel is null) return;
        // The active channel is set before the reloads so the channel and step view models read
        // the new one, and ResolveStep then sees its episode root.
        ActiveChannel.Set(engineContext, channel);
        main.UseChannel(channel);
        main.Channels.Reload();
        main.Steps.Reload();
    }

    /// <summary>Dẫn bước kế tiếp và đổ nội dung.</summary>
    public void Recompute()
    {
        // Must run first, because it can change the active channel and reload Steps, and
        // ResolveStep reads both.
        SelectDefaultChannel();
        Step = ResolveStep();
        for (var i = 0; i < Chips.Count; i++)
        {
            // Compares the enum's integer values, so a chip is done when its step's value is below
            // the resolved one. If the values rise in chip order and Step is Kenh, the first three
            // chips are done, Kenh is current and the rest are neither.
            Chips[i].Done = (int)Chips[i].Step < (int)Step;
            Chips[i].Current = Chips[i].Step == Step;
        }

        var info = LicenseSession.Current.Info;
        // A trial is offered only when licence info exists, has no plan and allows a trial.
        CanTrial = info is { CoGoi: false, DuocDungThu: true };
        // Exceeded attempts take priority. Otherwise a plan with zero tickets left picks a trial
        // or paid title, and any other case gets the default title. The null-forgiving info holds
        // because HasRemainingQuota is only true when Info is non-null.
        PlanTitle = LicenseSession.Current.State == LicenseState.AttemptsExceeded
            ? Resources.AppText.JK()
            : HasRemainingQuota() ? info!.DungThu ? Resources.AppText.Jj() : Resources.AppText.JJ() : Resources.AppText.Ji();

        // Offers load only on the plan step; the call is not awaited, so Recompute continues at
        // once.
        if (Step == StartStep.Goi) LoadOffersAsync();

        // Raises change notifications for nine property names taken from the text resources, so
        // bound views re-read values derived from the new step.
        OnPropertyChanged(Resources.AppText.Jk()); OnPropertyChanged(Resources.AppText.JL()); OnPropertyChanged(Resources.AppText.Cr());
        OnPropertyChanged(Resources.AppText.CH()); OnPropertyChanged(Resources.AppText.Ch()); OnPropertyChanged(Resources.AppText.Jl());
        OnPropertyChanged(Resources.AppText.JM()); OnPropertyChanged(Resources.AppText.Jm()); OnPropertyChanged(Resources.AppText.JN());

        // Keeps an existing choice; otherwise prefers the catalog's default template, then the
        // first template, and stays null when the catalog has none.
        VoiceChoice ??=
            VoiceChoices.FirstOrDefault(t => t.Ma == VoiceCatalog.DefaultTemplate)
            ?? VoiceChoices.FirstOrDefault();

        if (Step == StartStep.PhanTich)
        {
            var dir = main.Steps.CurrentRoot;
            if (dir != null)
            {
                // Takes the first unfinished step from the root's list into nextStepKey. NextWork
                // uses a dedicated text when that step is Dung, and RoadText lists each finished
                // step with a check mark, joined by the resource separator.
                var steps = EpisodeSteps.Read(dir);
                var upTo = steps.First(s => !s.Xong);
                nextStepKey = upTo.Key;
                NextWork = upTo.Key == StepKey.Dung
                    ? Resources.AppText.Jo()
                    : $"{Resources.AppText.Jn()}{upTo.Ten}{Resources.AppText.JO()}";
                NextWorkNote = upTo.GhiChu;
                RoadText = string.Join(Resources.AppText.JP(), steps.Where(s => s.Xong).Select(s => $"✓ {s.Ten}"));
            }
        }

        // Outside the plan step, any pending watch is cancelled unless the wait began outside the
        // plan step.
        if (Step != StartStep.Goi && !roadBuilt) CancelPurchase();
        // Voice rows are refreshed only when the page lands on the voice step.
        if (Step == StartStep.Giong) RefreshVoices();
    }

    /// <summary>Đăng nhập hoặc đổi gói — tính lại bước, cần thì mời vào lại.</summary>
    public void LicenseChanged()
    {
        Recompute();
        // The join prompt is shown only to customers whose engine host needs joining, and only
        // while nothing is busy; otherwise the step is just recomputed.
        if (engineContext.IsCustomer && EngineHost.NeedsJoin(engineContext) && !Busy) main.JoinNeeded();
    }

    #endregion
}
