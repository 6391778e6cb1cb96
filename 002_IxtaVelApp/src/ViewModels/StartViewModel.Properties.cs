/*
 * Holds the observable state behind a step-by-step start wizard and a few commands that act on it.
 * The CommunityToolkit source generator turns each marked field into a notifying property.
 * Changing the step also raises changes for every Is* step flag, and changing Started also raises
 * HeroVisible and RoadVisible. The commands read files under main.Steps.CurrentRoot and hand their
 * text to main.Claude.ShowDocument. Busy mirrors itself into main.Steps as BeginWork/EndWork, and
 * PlayerPosition sends seeks to mediaPlayer unless updatingFromPlayer is set.
 */
namespace IxtaVel.App.ViewModels;

using IxtaVel.App.Resources;
using SelviVan.Engine;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

/// <summary>The happy path end to end.</summary>
public sealed partial class StartViewModel : ObservableObject
{
    /// <summary>
    /// Starts as an empty list rather than null, so bindings can enumerate it before any offers
    /// load.
    /// </summary>
    [ObservableProperty] private IReadOnlyList<OfferRow> _offers = [];

    [ObservableProperty] private string _offersNote = "";

    [ObservableProperty] private VoiceTemplate? _voiceChoice;

    /// <summary>Where the wizard is.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsClaude), nameof(IsLogin), nameof(IsGoi), nameof(IsKenh), nameof(IsNoiDung),
        nameof(IsGiong), nameof(IsPhanTich), nameof(IsDuyet), nameof(IsXuat))]
    private StartStep _step;

    /// <summary>Whether a run is going.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HeroVisible))]
    [NotifyPropertyChangedFor(nameof(RoadVisible))]
    private bool _started;

    [ObservableProperty] private bool _logOpen;

    [ObservableProperty] private string? _message;

    [ObservableProperty] private bool _messageError;

    [ObservableProperty] private bool _busy;

    [ObservableProperty] private string _claudeState = "";

    [ObservableProperty] private string _loginCode = "";

    [ObservableProperty] private bool _loginWaiting;

    [ObservableProperty] private bool _loginExpired;

    /// <summary>
    /// Starts true, so the trial option is offered until something clears it.
    /// </summary>
    [ObservableProperty] private bool _canTrial = true;

    [ObservableProperty] private string _planTitle = "";

    [ObservableProperty] private string _channelName = "";

    [ObservableProperty] private SampleCard? _sample;

    [ObservableProperty] private string _topic = "";

    /// <summary>A length in minutes.</summary>
    [ObservableProperty] private int _minutes = 8;

    /// <summary>Pasted script.</summary>
    [ObservableProperty] private string _pasted = "";

    [ObservableProperty] private bool _hasWritten;

    [ObservableProperty] private bool _cutOpen;

    [ObservableProperty] private string _cutSummary = "";
    [ObservableProperty] private string _cutRemoved = "";

    [ObservableProperty] private bool _voiceQuotaOut;

    [ObservableProperty] private bool _voiceCutOpen;

    [ObservableProperty] private string _voiceCutText = "";
    [ObservableProperty] private string _nextWork = "";

    [ObservableProperty] private string _nextWorkNote = "";

    [ObservableProperty] private string _roadText = "";

    [ObservableProperty] private bool _claudeNotSignedIn;

    [ObservableProperty] private bool _claudeChecking;

    [ObservableProperty] private bool _claudeMissing;

    [ObservableProperty] private bool _hasVoice;

    [ObservableProperty] private string? _voiceNote;

    [ObservableProperty] private string? _voiceError;

    [ObservableProperty] private bool _canRetryBuild;

    [ObservableProperty] private bool _playerOpen;

    [ObservableProperty] private string _playerLabel = "";
    /// <summary>Seconds.</summary>
    [ObservableProperty] private double _playerLength;

    /// <summary>Shown in the player.</summary>
    [ObservableProperty] private string _playerTime = "";

    /// <summary>Where play is, in seconds.</summary>
    [ObservableProperty]
    private double _playerPosition
        ;

    /// <summary>
    /// With no current root it does nothing. Otherwise it shows the first script file found, and
    /// nothing if neither exists.
    /// </summary>
    [RelayCommand]
    private void ShowEpisodeScript()
    {
        string? root = main.Steps.CurrentRoot;
        if (root is null)
        {
            return;
        }
        // ScriptFile is preferred. WrittenScript is only a fallback, and the check on the next
        // line covers the case where the fallback is missing too.
        string file = File.Exists(EpisodeSteps.ScriptFile(root)) ? EpisodeSteps.ScriptFile(root) : EpisodeSteps.WrittenScript(root);
        if (File.Exists(file))
        {
            main.Claude.ShowDocument(AppText.EpisodeScriptTitle(), File.ReadAllText(file));
        }
    }

    [RelayCommand]
    private void ShowGuideDocument()
    {
        string? root = main.Steps.CurrentRoot;
        if (root is null)
        {
            return;
        }
        // Resolves to root/GuideFolder/GuideFileName.
        string file = Path.Combine(root, AppText.GuideFolder(), AppText.GuideFileName());
        if (File.Exists(file))
        {
            main.Claude.ShowDocument(AppText.GuideTitle(), File.ReadAllText(file));
        }
    }

    /// <summary>
    /// The generator calls this after Busy has changed, so BeginWork and EndWork alternate with
    /// Busy's transitions.
    /// </summary>
    partial void OnBusyChanged(bool value)
    {
        if (value)
        {
            string? text = Message;
            // The current message becomes the work label only when it is non-empty and not an
            // error. Trailing '…' and '.' are trimmed, so "Saving…" becomes "Saving". An empty or
            // error message falls back to WorkingLabel.
            main.Steps.BeginWork(!string.IsNullOrEmpty(text) && !MessageError ? text.TrimEnd('…', '.') : AppText.WorkingLabel());
            return;
        }
        main.Steps.EndWork();
    }

    partial void OnPlayerPositionChanged(double value)
    {
        // While updatingFromPlayer is true, position changes are not sent back to the player as
        // seeks.
        if (updatingFromPlayer)
        {
            return;
        }
        // The bound value is in seconds, so it is converted to a TimeSpan before seeking. For
        // example, 90.5 becomes 1:30.5.
        mediaPlayer.Position = TimeSpan.FromSeconds(value);
    }
}
