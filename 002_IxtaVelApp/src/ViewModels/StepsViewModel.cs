/*
 * Drives the page for one episode of the active channel. It lists the channel's episode folders
 * and marks which steps are done and which comes next, reading both from EpisodeSteps. It starts
 * work either as Claude steps through the main view model's Claude runner, or as local jobs (voice
 * import, plan building) that share the Busy flag, the WorkProgress bar and one cancellation
 * source. Changing Episode rereads the steps and tells the main view model about the new folder.
 * Every log line goes through WriteLog on the UI thread; for customers, lines are first reduced by
 * a PlainLog into plain rows and progress.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using SelviVan.Check;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Media;
using SelviVan.Processes;
using SelviVan.Store;
using SelviVan.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using IxtaVel.App.Services;
using IxtaVel.App.Views;
using Microsoft.Win32;
using PlanPaths = SelviVan.Plan.PlanPaths;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// One episode and its steps: its script, its voice, the Claude steps
/// and the plan, with the log of the work below.
/// </summary>
public sealed partial class StepsViewModel : ObservableObject
{
    /// <summary>
    /// The owning view model; used for messages, the Claude runner, tab switching and opening
    /// episodes.
    /// </summary>
    private readonly MainViewModel _main;
    /// <summary>
    /// Captured once when the view model is built; the Channel lookup and the customer check in
    /// WriteLog both read through it.
    /// </summary>
    private readonly EngineContext _engine = EngineContext.Current;
    /// <summary>
    /// Replaced at the start of each voice or plan job, so Cancel only reaches the latest one;
    /// Claude steps are stopped through CancelClaude instead.
    /// </summary>
    private CancellationTokenSource? _cancel;
    private readonly ObservableCollection<string> _episodes = new();
    private readonly ObservableCollection<StepRow> _steps = new();
    private readonly ObservableCollection<LogRow> _log = new();
    private readonly WorkProgress _work = new();
    /// <summary>
    /// Replaced in BeginWork so each job starts with fresh plain-log state.
    /// </summary>
    private PlainLog _plainLog = new();
    /// <summary>
    /// The row whose text later lines of the same task rewrite in place; cleared when work begins,
    /// or when a line with no task reports a fraction of 1.
    /// </summary>
    private LogRow? _liveRow;

    /// <summary>Episode folders of the channel, newest written first.</summary>
    public ObservableCollection<string> Episodes => _episodes;

    public ObservableCollection<StepRow> Steps => _steps;

    public ObservableCollection<LogRow> Log => _log;

    public WorkProgress Work => _work;

    /// <summary>
    /// The generated setter also raises HasEpisode and CanWork and calls OnEpisodeChanged.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasEpisode))]
    [NotifyPropertyChangedFor(nameof(CanWork))]
    private string? _episode;

    [ObservableProperty]
    private string _newSlug = "";

    [ObservableProperty]
    private string _pasted = "";

    [ObservableProperty]
    private string _topic = "";

    [ObservableProperty]
    private string _nextText = "";

    [ObservableProperty]
    private bool _busy;

    [ObservableProperty]
    private bool _hasWrittenScript;

    [ObservableProperty]
    private bool _claudeRunning;

    [ObservableProperty]
    private string _claudeText = "";

    /// <summary>
    /// Holds the reason text from ClaudeReadyAsync when Claude is not ready, and is emptied by
    /// ClaudeReadyNow.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ClaudeNotSignedIn), nameof(ShowClaudeInstall))]
    private string _claudeBanner = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowClaudeInstall))]
    private bool _showClaudeHelp;

    /// <summary>
    /// True only while help is shown and the banner is not the not-signed-in text, so that banner
    /// never comes with the install link.
    /// </summary>
    public bool ShowClaudeInstall => ShowClaudeHelp && !ClaudeNotSignedIn;

    /// <summary>
    /// Whether the log under the page is shown. Your choice, kept for the
    /// session – folding it away is not repeated for every episode.
    /// </summary>
    [ObservableProperty]
    private bool _logOpen = true;

    public MainViewModel Main => _main;

    /// <summary>
    /// The step rows are built once, from the template folder under the temp path; Refresh later
    /// only updates their flags by Key and never adds or removes rows.
    /// </summary>
    public StepsViewModel(MainViewModel main)
    {
        _main = main;
        foreach (var state in EpisodeSteps.Read(Path.Combine(Path.GetTempPath(), Strings.StepsTemplateFolder)))
            Steps.Add(new StepRow(state.Key, state.Ten, state.GhiChu));
    }

    /// <summary>
    /// Refresh runs first so the step flags match the new episode; the calls to the main view model
    /// are skipped when there is no episode or no active channel.
    /// </summary>
    partial void OnEpisodeChanged(string? value)
    {
        Refresh();
        var root = Root;
        if (root is not null)
        {
            _main.ShowPending(root);
            _main.Claude.CheckStopped(root);
        }
    }

    public bool HasEpisode => Episode is not null;

    /// <summary>
    /// ClaudeOk lives on the start page, so ClaudeChanged must be called to raise CanWork when it
    /// changes there.
    /// </summary>
    public bool CanWork => HasEpisode && _main.Start.ClaudeOk;

    /// <summary>
    /// Setting Busy to true begins the shared progress with a fresh plain log, and setting it to
    /// false ends it.
    /// </summary>
    partial void OnBusyChanged(bool value)
    {
        if (value)
            BeginWork(Strings.StepsWorking);
        else
            EndWork();
    }

    public void ClaudeChanged() => OnPropertyChanged(nameof(CanWork));

    private Channel? Channel => ActiveChannel.Get(_engine);
    /// <summary>
    /// Null when no episode is chosen or no channel is active; each command returns early on null.
    /// </summary>
    private string? Root => Episode is null || Channel is null ? null : Channel.EpisodeDir(Episode);

    /// <summary>Get Claude signed in.</summary>
    [RelayCommand]
    private async Task LoginClaudeAsync() => await _main.Claude.LoginAsync();

    /// <summary>Have Claude signed in after all? Stop showing the installer.</summary>
    public void ClaudeReadyNow()
    {
        ClaudeBanner = "";
        ShowClaudeHelp = false;
        OnPropertyChanged(nameof(CanWork));
    }

    /// <summary>
    /// Is Claude good to go? Says where it stands when it is not.
    /// </summary>
    private async Task<bool> ClaudeReadyAsync()
    {
        // Any state other than the ready one counts as not ready; the reason becomes the banner,
        // turns on help and is also sent as a message.
        var (state, why) = await ClaudeDesk.StatusAsync();
        if (state == Strings.ClaudeStateReady)
        {
            _main.ClaudeBecameReady();
            return true;
        }

        ClaudeBanner = why;
        ShowClaudeHelp = true;
        _main.Say(why + Strings.ClaudeWarningSuffix);
        return false;
    }

    /// <summary>
    /// An exact text match against the not-signed-in banner.
    /// </summary>
    public bool ClaudeNotSignedIn => ClaudeBanner == Strings.ClaudeNotSignedInBanner;

    /// <summary>
    /// The previous choice is kept if its folder is still listed, otherwise the newest folder is
    /// chosen, or null when the list is empty or the episodes folder does not exist.
    /// </summary>
    public void Reload()
    {
        var keep = Episode;
        Episodes.Clear();
        if (Channel is { } channel && Directory.Exists(channel.EpisodesDir))
            foreach (var folder in Directory.EnumerateDirectories(channel.EpisodesDir)
                .OrderByDescending(Directory.GetLastWriteTime))
                Episodes.Add(Path.GetFileName(folder));
        // Example: with keep "a" and folders listed as b, a, the choice stays a; if a is gone, it
        // becomes b.
        Episode = Episodes.Contains(keep ?? "") ? keep : Episodes.FirstOrDefault();
        Refresh();
    }

    /// <summary>
    /// Which steps are done and which one is next, for the episode chosen.
    /// </summary>
    public void Refresh()
    {
        // With no root, every flag is cleared; otherwise the next step is the first one, in the
        // order Read returns, that is not Xong, and only that row gets LaTiepTheo.
        var root = Root;
        if (root is null)
        {
            foreach (var row in Steps)
            {
                row.Xong = false;
                row.LaTiepTheo = false;
            }
            NextText = Strings.StepsNextNoEpisode;
            return;
        }

        var states = EpisodeSteps.Read(root);
        var next = states.FirstOrDefault(state => !state.Xong);
        foreach (var row in Steps)
        {
            var state = states.First(s => s.Key == row.Key);
            row.Xong = state.Xong;
            row.LaTiepTheo = next?.Key == row.Key;
        }
        NextText = next is null
            ? Strings.StepsNextAllDone
            : Strings.StepsNextPrefix + next.Ten + Strings.StepsNextSeparator + next.GhiChu;
        // True only while Claude's written script exists and no script file has been saved yet.
        HasWrittenScript = File.Exists(EpisodeSteps.WrittenScript(root)) && !File.Exists(EpisodeSteps.ScriptFile(root));
    }

    /// <summary>
    /// Work the episode a folder path names, when it is a folder of the
    /// active channel.
    /// </summary>
    public void UseEpisodeAt(string folder)
    {
        // Trimming matters: for "…\ep1\" GetDirectoryName would return the ep1 folder itself,
        // while after trimming it returns the episodes folder and GetFileName gives "ep1".
        var path = Path.TrimEndingDirectorySeparator(folder);
        var home = Channel;
        if (home is null) return;
        var parent = Path.GetDirectoryName(path);
        // Only direct children of the channel's episodes folder are accepted, compared without
        // case; any other folder is ignored without a message.
        if (parent is null
            || !Path.TrimEndingDirectorySeparator(parent).Equals(
                Path.TrimEndingDirectorySeparator(home.EpisodesDir), StringComparison.OrdinalIgnoreCase))
            return;
        UseEpisode(Path.GetFileName(path));
    }

    /// <summary>
    /// Make an episode the one this page works on, and put it in its place
    /// in the list.
    /// </summary>
    public void UseEpisode(string slug)
    {
        // An unknown slug goes to the top, in keeping with the newest-first order; a known one
        // stays where it is.
        if (!Episodes.Contains(slug)) Episodes.Insert(0, slug);
        Episode = slug;
        // The Episode setter only calls OnEpisodeChanged when the value changes, so this call also
        // covers a slug that was already selected.
        Refresh();
    }

    public void BeginWork(string title)
    {
        _plainLog = new PlainLog();
        _liveRow = null;
        Work.Begin(title);
    }

    public void EndWork() => Work.End();

    /// <summary>Make a new episode folder from the name typed in.</summary>
    [RelayCommand]
    private void NewEpisode()
    {
        // A new episode needs Claude set up first; otherwise the user is sent to the start tab.
        if (!_main.Start.ClaudeOk)
        {
            _main.Say(Strings.StepsClaudeFirst);
            _main.TabIndex = AppTabs.Start;
            return;
        }

        var channel = Channel;
        if (channel is null)
        {
            _main.Say(Strings.StepsNoChannel);
            return;
        }

        var slug = ChannelStore.CodeOf(NewSlug);
        if (string.IsNullOrWhiteSpace(NewSlug))
        {
            _main.Say(Strings.StepsSlugEmpty);
            return;
        }

        Directory.CreateDirectory(channel.EpisodeDir(slug));
        NewSlug = "";
        Episodes.Insert(0, slug);
        // Setting Episode triggers OnEpisodeChanged, which rereads the steps.
        Episode = slug;
    }

    /// <summary>Keep the pasted text as the episode's script.</summary>
    [RelayCommand]
    private void UsePasted()
    {
        var root = Root;
        if (root is null) return;

        try
        {
            // Pasted is cleared only after SaveScript succeeds, so the text stays in the box when
            // one of the caught errors is thrown.
            EpisodeSteps.SaveScript(root, Pasted);
            Pasted = "";
            WriteLog(Strings.StepsScriptSaved);
            Refresh();
        }
        catch (Exception ex) when (ex is InvalidDataException or InvalidOperationException or IOException)
        {
            _main.Say(FriendlyErrors.Explain(ex));
        }
    }

    /// <summary>Load a script file into the paste box.</summary>
    [RelayCommand]
    private void PickScript()
    {
        var dialog = new OpenFileDialog { Title = Strings.StepsPickScriptTitle, Filter = Strings.ScriptFilter };
        if (dialog.ShowDialog() != true) return;

        try
        {
            // This only fills the paste box; nothing is saved until UsePasted runs.
            Pasted = EpisodeSteps.ReadScriptFile(dialog.FileName);
        }
        catch (Exception ex) when (ex is InvalidDataException or IOException)
        {
            _main.Say(Strings.StepsScriptReadFailed + FriendlyErrors.Explain(ex));
        }
    }

    /// <summary>Keep the script Claude wrote as the episode's script.</summary>
    [RelayCommand]
    private void UseWritten()
    {
        var root = Root;
        if (root is null) return;

        try
        {
            // Claude's written script is saved through the same SaveScript call as a pasted one.
            EpisodeSteps.SaveScript(root, File.ReadAllText(EpisodeSteps.WrittenScript(root)));
            WriteLog(Strings.StepsWrittenScriptUsed);
            Refresh();
        }
        catch (Exception ex) when (ex is InvalidDataException or InvalidOperationException or IOException)
        {
            _main.Say(FriendlyErrors.Explain(ex));
        }
    }

    public string? CurrentRoot => Root;

    public async Task WriteAsync(string root, string topic, int minutes)
    {
        // The minutes are stored for the episode before the write command runs, with the trimmed
        // topic passed as the extra argument.
        EpisodeOptions.SetMinutes(root, minutes);
        await RunClaudeAsync(Strings.RowWriteCommand, Strings.MessageStepTitleWriteCommand, topic.Trim());
    }

    /// <summary>
    /// First throws when no row has the key.
    /// </summary>
    public Task RunRowAsync(StepKey key) => RunStepAsync(Steps.First(row => row.Key == key));

    public Task MakePlanFromStartAsync() => MakePlanAsync();

    public Action<string> Logger => WriteLog;

    /// <summary>
    /// Have Claude write a script on the topic typed in.
    /// </summary>
    [RelayCommand]
    private async Task WriteWithClaudeAsync()
    {
        var root = Root;
        if (root is null) return;
        if (string.IsNullOrWhiteSpace(Topic))
        {
            _main.Say(Strings.StepsTopicEmpty);
            return;
        }
        // The button path always asks for 8 minutes.
        await WriteAsync(root, Topic, 8);
    }

    /// <summary>
    /// Run one Claude step on the episode, once Claude is ready, and say
    /// how it ended.
    /// </summary>
    private async Task RunClaudeAsync(string slug, string label, string extraPrompt = "")
    {
        // Nothing starts unless there is a root and ClaudeReadyAsync passes; in either case the
        // method returns without touching ClaudeRunning.
        var root = Root;
        if (root is null) return;
        if (!await ClaudeReadyAsync()) return;

        ClaudeRunning = true;
        ClaudeText = label + Strings.ClaudeRunningSuffix;
        try
        {
            // Built as prefix, slug, separator and root, plus a separator and the extra text only
            // when it is not empty; with "" there is no trailing separator.
            var prompt = $"{Strings.ClaudeCommandPrefix}{slug}{Strings.ClaudeArgSeparator}{root}{(extraPrompt.Length > 0 ? Strings.ClaudeArgSeparator + extraPrompt : "")}";
            // The job carries ClaudeSteps' done check for this slug, a four-hour limit and the
            // current tab index.
            var end = await _main.Claude.RunAsync(
                new ClaudeJob(root, slug, prompt, ClaudeSteps.DoneOf(slug, root), TimeSpan.FromHours(4), _main.TabIndex, null, true),
                null,
                null);
            // Any end other than Xong, Dung or HetGio gets the failed suffix; only Xong also posts
            // a message.
            ClaudeText = end switch
            {
                ClaudeEnd.Xong => label + Strings.ClaudeDoneSuffix,
                ClaudeEnd.Dung => label + Strings.ClaudeStoppedSuffix,
                ClaudeEnd.HetGio => label + Strings.ClaudeTimedOutSuffix,
                _ => label + Strings.ClaudeFailedSuffix,
            };
            if (end == ClaudeEnd.Xong)
                _main.Say(label + Strings.ClaudeDoneMessage, false);
        }
        finally
        {
            // In finally, so the running flag is cleared and the steps reread even if RunAsync
            // throws.
            ClaudeRunning = false;
            Refresh();
        }
    }

    /// <summary>
    /// Run the one row the reader asked for – on its own, whatever row
    /// comes before it.
    /// </summary>
    [RelayCommand]
    private async Task RunStepAsync(StepRow row)
    {
        // Only PhanTich, Nguon and Anh start a Claude command; any other key, or a null row, does
        // nothing.
        switch (row?.Key)
        {
            case StepKey.PhanTich:
                await RunClaudeAsync(Strings.RowWriteLongCommand, Strings.MessageStepTitleMergeCommand);
                break;
            case StepKey.Nguon:
                await RunClaudeAsync(Strings.RowEnglishCommand, Strings.MessageStepTitleEnglishCommand);
                break;
            case StepKey.Anh:
                await RunClaudeAsync(Strings.RowVoicePromptsCommand, Strings.MessageStepTitleVoicePromptsCommand);
                break;
        }
    }

    /// <summary>Have Claude run its step over the whole episode.</summary>
    [RelayCommand]
    private async Task RunDienAsync() => await RunClaudeAsync(Strings.RowWriteShortCommand, Strings.MessageStepTitleDienCommand, "");

    /// <summary>
    /// Imports a voice file. It needs a root, a channel and at least one mascot pose; the pose
    /// check runs only after a file is picked. The duration is read with ffprobe, the file is added
    /// to the voice library, and the episode is built from it. Cancelling logs a stop message, the
    /// caught errors are logged and shown, and Busy is always turned off.
    /// </summary>
    [RelayCommand]
    private async Task PickVoiceAsync()
    {
        var root = Root;
        var channel = Channel;
        if (root is null || channel is null) return;

        var dialog = new OpenFileDialog { Title = Strings.MessageVoicePickTitle, Filter = Strings.VideoAudioFilter };
        if (dialog.ShowDialog() != true) return;

        if (ChannelMascot.LoadPoses(channel).Count == 0)
        {
            _main.Say(Strings.MessageImagesEmpty);
            return;
        }

        Busy = true;
        _cancel = new CancellationTokenSource();
        try
        {
            var runtimeDir = ChannelRuntime.Ensure(_engine, channel);
            WriteLog(Strings.MessageVoicePrefix + Path.GetFileName(dialog.FileName) + Strings.MessageVoiceMeasuringSuffix);
            var info = await FfprobeReader.ProbeAsync(FfmpegLocator.FindOrThrow().Ffprobe, dialog.FileName,
                _cancel.Token);
            WriteLog(Strings.MessageVoicePrefix + Path.GetFileName(dialog.FileName) + Strings.MessageVoiceMeasuredSeparator
                + VoiceLibrary.Duration(info.Duration));

            VoiceLibrary.Add(root, dialog.FileName, Strings.EntryName, info.Duration,
                Path.GetFileName(dialog.FileName));

            var before = EpisodeSteps.VoiceFile(root);
            // Replacing is false when there is no earlier voice file or the new file hashes the
            // same, so picking the same file again skips Forget and keeps the built stages.
            var replacing = File.Exists(before) && BuildStages.Hash(before) != BuildStages.Hash(dialog.FileName);
            if (replacing) BuildStages.Forget(runtimeDir, root);
            await SelviVan.Store.NewEpisode.FromVoiceAsync(runtimeDir, root, dialog.FileName, WriteLog, _cancel.Token, replacing);
            _main.LoadEpisodes();
            WriteLog(Strings.MessageVoiceDone);
        }
        catch (OperationCanceledException) { WriteLog(Strings.MessageStopped); }
        catch (Exception ex) when (ex is InvalidOperationException or InvalidDataException or IOException or HubException or UnauthorizedAccessException)
        {
            WriteLog(FriendlyErrors.Explain(ex));
            _main.Say(FriendlyErrors.Explain(ex));
        }
        finally { Busy = false; Refresh(); }
    }

    /// <summary>
    /// Builds the plan. The script comes from PlanClient.SuKienAsync using the episode folder's
    /// name; an existing plan is replaced with a reason, or a new one is created with none. The
    /// store is disposed before the episodes are reloaded and the plan is opened. Hub errors get
    /// the main view model's hub action, and the other caught errors become a message.
    /// </summary>
    [RelayCommand]
    private async Task MakePlanAsync()
    {
        var root = Root;
        var channel = Channel;
        if (root is null || channel is null) return;

        Busy = true;
        _cancel = new CancellationTokenSource();
        try
        {
            var runtimeDir = ChannelRuntime.Ensure(_engine, channel);
            var script = await PlanClient.SuKienAsync(runtimeDir, channel, Path.GetFileName(root), WriteLog, _cancel.Token);

            using (var store = PlanStore.Open(root, null, runtimeDir))
            {
                if (store.Exists)
                    store.Replace(script, Strings.PlanSource, Strings.MessageReason);
                else
                    store.Create(script, Strings.PlanSource, null);
            }

            _main.LoadEpisodes();
            _main.Open(root);
            WriteLog(Strings.MessageDerivedAllSteps);
        }
        catch (OperationCanceledException) { WriteLog(Strings.MessageStopped); }
        catch (Exception ex) when (ex is InvalidOperationException or InvalidDataException or IOException or HubException or KeyNotFoundException or UnauthorizedAccessException)
        {
            WriteLog(FriendlyErrors.Explain(ex));
            if (ex is HubException hubError)
                _main.ShowHubAction(hubError);
            else
                _main.Say(FriendlyErrors.Explain(ex));
        }
        finally { Busy = false; Refresh(); }
    }

    /// <summary>Open Claude install page in browser.</summary>
    [RelayCommand]
    private void OpenClaudeInstall() => WebLink.Open(Strings.UrlClaudeInstall);

    /// <summary>Stop Claude mid-job.</summary>
    [RelayCommand]
    private void CancelClaude() => _main.Claude.StopCommand.Execute(null);

    /// <summary>Stop whatever the page is running.</summary>
    [RelayCommand]
    private void Cancel() => _cancel?.Cancel();

    /// <summary>Go to the plan page, with this episode's plan if it has one.</summary>
    [RelayCommand]
    private void GoReview()
    {
        var root = Root;
        if (root is not null && File.Exists(new PlanPaths(root).Plan))
            _main.Open(root);
        _main.TabIndex = AppTabs.Review;
    }

    [RelayCommand]
    private void ToggleLog() => LogOpen = !LogOpen;

    /// <summary>
    /// One line to the log file and to the log on the page, on the UI
    /// thread; customers see the plain form with its progress.
    /// </summary>
    private void WriteLog(string line)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            Serilog.Log.Information(Strings.MessageLog, line);
            if (!_engine.IsCustomer) { AddLog(new LogRow(line)); return; }

            var taken = _plainLog.Take(line);
            if (taken is null) return;
            // The current row's text overwrites the live row, so a running task updates one row
            // instead of adding many.
            if (taken.CurrentRow is { } currentText && _liveRow is not null) _liveRow.Text = currentText;
            if (taken.NewRow is { } fresh)
            {
                var row = new LogRow(fresh);
                AddLog(row);
                // A new row that belongs to a task becomes the live row for later updates.
                if (taken.Task is not null) _liveRow = row;
            }
            if (taken.Task is null && taken.Fraction == 1) _liveRow = null;
            // With no task, a new plain row ending in an ellipsis renames the running work, e.g.
            // "Saving…" becomes the title "Saving".
            if (taken.Task is null && _work.Running && taken.NewRow is { } plainLine && plainLine.EndsWith('…'))
                _work.Title = plainLine.TrimEnd('…');
            if (taken.Task is { } title)
            {
                // A task line starts the progress if nothing is running, then sets its title.
                if (!_work.Running) _work.Begin(title);
                _work.Title = title;
            }
            if (taken.Fraction is { } fraction) _work.Value = fraction;
            if (taken.StepText is { } text) _work.StepText = text;
        });
    }

    /// <summary>
    /// Oldest rows are removed from the front so at most 400 remain; adding the 401st removes the
    /// first.
    /// </summary>
    private void AddLog(LogRow row)
    {
        Log.Add(row);
        while (Log.Count > 400) Log.RemoveAt(0);
    }
}
