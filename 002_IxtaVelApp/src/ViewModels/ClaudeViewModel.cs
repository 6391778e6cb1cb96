/*
 * Runs one Claude job at a time inside a pseudo console and shows its progress in a panel that
 * stays alive across tabs. A 500 ms ticker updates the clock, scans the console for question
 * screens and reads progress, question and done files from the job folder. Each way a run can end
 * (done file, process exit, timeout, Stop, a stop button on a question screen, or the login poll)
 * competes to set the shared `ending` source, and only the first result counts. FinishAsync then
 * records the session state, tears down the processes and chooses which panel or overlay to show
 * next.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Threading;
using IxtaVel.App.Resources;
using IxtaVel.App.Services;
using SelviVan.Engine;
using SelviVan.Processes;
using SelviVan.Store;
using SelviVan.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using MessageBox = Wpf.Ui.Controls.MessageBox;
using MessageBoxResult = Wpf.Ui.Controls.MessageBoxResult;

namespace IxtaVel.App.ViewModels;

/// <summary>Turn kết thúc bằng đường nào — XONG là đường duy nhất ghi "Done" đáng tin.</summary>
public enum ClaudeEnd
{
    /// <summary>
    /// Set when the job's done file appears, when the process exits and the done check passes, or
    /// when the login poll sees a logged-in status.
    /// </summary>
    Xong,
    /// <summary>
    /// Set by the stop-key button on a question screen, or when the process exits and no done check
    /// passes.
    /// </summary>
    Dung,
    /// <summary>
    /// Set only by OnTimeout.
    /// </summary>
    HetGio,
    /// <summary>
    /// Set only by Stop, after the user confirms.
    /// </summary>
    Huy,
}

/// <summary>Panel tương tác với Claude — sống xuyên tab.
/// <list type="bullet">
/// <item>Tự động: câu hỏi và trả lời đi qua file trong thư mục của lượt; màn hỏi của
/// PTY hiện thành nút bấm.</item>
/// <item>Chính tay: gõ vào ô nhập hoặc dán — chữ đi thẳng vào PTY.</item>
/// </list></summary>
public sealed partial class ClaudeViewModel : ObservableObject
{
    /// <summary>
    /// Wires the ticker once here. Subscribing again anywhere else would make OnTick run twice per
    /// beat.
    /// </summary>
    public ClaudeViewModel(MainViewModel main)
    {
        this.main = main;

        ticker.Tick += OnTick;
    }

    private readonly MainViewModel main;
    /// <summary>
    /// Captured at construction, so the object must be built while an Application exists. Exit
    /// callbacks from other threads are marshalled through this dispatcher.
    /// </summary>
    private readonly Dispatcher dispatcher = Application.Current.Dispatcher;
    /// <summary>
    /// Half a second sets both the clock granularity and how often files and console screens are
    /// polled.
    /// </summary>
    private readonly DispatcherTimer ticker = new() { Interval = TimeSpan.FromMilliseconds(500) };
    /// <summary>
    /// Shared with other threads, so every access goes through replayLock. Replay returns a string
    /// snapshot taken under that lock.
    /// </summary>
    private readonly StringBuilder replay = new();
    private readonly object replayLock = new();
    private const int ReplayLimit = 600_000;
    private SelviVan.Processes.PseudoConsole? pseudoConsole;
    private Process? windowProcess;
    private ClaudeJob? current;
    /// <summary>
    /// A record replaced with `with` on each status change. It is written back to the job folder by
    /// FinishAsync and Shutdown.
    /// </summary>
    private ClaudeSessionInfo? runSession;
    /// <summary>
    /// Only the first TrySetResult takes effect. Later attempts from other end paths return false
    /// and change nothing.
    /// </summary>
    private TaskCompletionSource<ClaudeEnd>? ending;
    private DateTime started;
    /// <summary>
    /// The number of progress lines already shown. The timeline is rebuilt only when the file's
    /// line count differs from this.
    /// </summary>
    private int progressCount;

    /// <summary>Bản ghi của lượt đang chạy: dòng mở đầu kèm giờ và bước, rồi mỗi màn
    /// hỏi gặp phải.</summary>
    private StreamWriter? transcript;

    private ScreenWatch? watch;
    /// <summary>
    /// Set by OnExited and polled by LoginAsync's loop.
    /// </summary>
    private bool exited;
    /// <summary>
    /// The folder that Continue and Restart resume from.
    /// </summary>
    private string? stoppedFolder;
    private string? askFolder;
    /// <summary>
    /// Cleared after an answer is written, so a second click on the same question writes nothing.
    /// </summary>
    private string? askId;
    /// <summary>
    /// The folder whose written script is on screen, used by UseThisScript and AskFix.
    /// </summary>
    private string? scriptFolder;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Idle))]
    private bool _running;

    [ObservableProperty]
    private bool _active;

    [ObservableProperty]
    private bool _expanded;

    [ObservableProperty]
    private string _title = AppText.DK();

    [ObservableProperty]
    private string _latest = AppText.DK();

    [ObservableProperty]
    private string _clock = AppText.Es();

    [ObservableProperty]
    private string? _hint;

    [ObservableProperty]
    private bool _showDone;

    [ObservableProperty]
    private bool _showStopped;

    [ObservableProperty]
    private string _stoppedTitle = AppText.DK();

    [ObservableProperty]
    private bool _inWindow;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAsk))]
    private AskScreen? _ask;

    /// <summary>
    /// A single enum value, so at most one overlay is visible at a time.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasOverlay), nameof(IsDanY), nameof(IsHoi), nameof(IsKichBan), nameof(IsXem))]
    private ClaudeOverlay _overlay;

    [ObservableProperty]
    private string _overlayTitle = AppText.DK();

    [ObservableProperty]
    private string _overlayHtml = AppText.DK();

    [ObservableProperty]
    private string _question = AppText.DK();

    [ObservableProperty]
    private IReadOnlyList<string> _choices = Array.Empty<string>();

    [ObservableProperty]
    private string _feedback = AppText.DK();

    [ObservableProperty]
    private string _answerText = AppText.DK();

    [ObservableProperty]
    private string _fixText = AppText.DK();

    /// <summary>
    /// Raises one extra change notification, under a name taken from AppText, whenever Choices is
    /// replaced.
    /// </summary>
    partial void OnChoicesChanged(IReadOnlyList<string> value) => OnPropertyChanged(AppText.Fi());

    public ObservableCollection<ProgressRow> Timeline { get; } = new();

    public bool Idle => !Running;

    public string BusyText => AppText.ET() + Clock + AppText.Et();

    public bool TerminalBroken { get; set; }

    public event Action<string>? TerminalOutput;

    public event Action? TerminalReset;

    public event Action? Attention;

    public event Action? Ready;

    public bool HasAsk => Ask is not null;

    /// <summary>
    /// Zero while there is no screen watcher.
    /// </summary>
    public int AskCount => watch?.Count ?? 0;

    public bool HasOverlay => Overlay != ClaudeOverlay.None;

    public bool IsDanY => Overlay == ClaudeOverlay.DanY;

    public bool IsHoi => Overlay == ClaudeOverlay.Hoi;

    public bool IsKichBan => Overlay == ClaudeOverlay.KichBan;

    public bool IsXem => Overlay == ClaudeOverlay.Xem;

    public bool HasChoices => Choices.Count > 0;

    /// <summary>
    /// Given a step and a folder, returns the predicate that decides whether that step is finished.
    /// When it is null, Continue and Restart fall back to a predicate that is never true.
    /// </summary>
    public Func<string, string, Func<bool>>? DoneOf { get; set; }

    /// <summary>Gọi sau khi chạy tiếp hoặc chạy lại một bước; rỗng thì bỏ qua.</summary>
    public Action<string, string>? AfterStep { get; set; }

    public Action<string>? UseScript { get; set; }

    /// <summary>Hỏi xác nhận rồi hủy lượt đang chạy.</summary>
    [RelayCommand]
    private async Task Stop()
    {
        // Stop does nothing when no run is active. If the run ends while the dialog is open,
        // setting Huy has no effect.
        if (!Running)
        {
            return;
        }

        if (await ConfirmAsync(AppText.ML(), AppText.Ml(), AppText.fx(), AppText.MM()))
        {
            ending?.TrySetResult(ClaudeEnd.Huy);
        }
    }

    /// <summary>Đóng bảng dùng xong — tiến trình còn chạy thì bảng còn nguyên.</summary>
    [RelayCommand]
    private void Close()
    {
        // While a run is active the panel cannot be dismissed.
        if (Running)
        {
            return; // Claude còn chạy: giữ bảng
        }

        Active = false;
        ShowDone = false;
        ShowStopped = false;
        Expanded = false;
    }

    [RelayCommand]
    private void Paste()
    {
        if (Clipboard.ContainsText())
        {
            // Newlines are turned into carriage returns, which the console treats as Enter. The
            // whole paste is sent as one write and is not split into key beats.
            Input(Clipboard.GetText().Replace(AppText.EU(), AppText.Eu()).Replace('\n', '\r'));
        }
    }

    [RelayCommand]
    private void ToggleExpand() => Expanded = !Expanded;

    /// <summary>
    /// Maps a step name to a run title. Null and unknown steps fall through to the final default.
    /// </summary>
    private static string RunTitle(string? buoc)
    {
        if (buoc == AppText.cZ())
        {
            return AppText.Ey();
        }

        if (buoc == AppText.EW())
        {
            return AppText.EZ();
        }

        if (buoc == AppText.Ex())
        {
            return AppText.Ez();
        }

        if (buoc == AppText.EV())
        {
            return AppText.eA();
        }

        if (buoc == AppText.EY())
        {
            return AppText.ea();
        }

        if (buoc == AppText.Ew())
        {
            return AppText.eB();
        }

        if (buoc == AppText.Ev())
        {
            return AppText.eb();
        }

        if (buoc == AppText.cz())
        {
            return AppText.eC();
        }

        if (buoc == AppText.EX())
        {
            return AppText.ec();
        }

        return AppText.eD();
    }

    /// <summary>
    /// Used for the panel title when a step finishes or is shown as stopped. Unknown or null steps
    /// get the last default.
    /// </summary>
    private static string StepTitle(string? buoc)
    {
        if (buoc == AppText.cZ())
        {
            return AppText.ed();
        }

        if (buoc == AppText.EW())
        {
            return AppText.eE();
        }

        if (buoc == AppText.Ex())
        {
            return AppText.ee();
        }

        if (buoc == AppText.EV())
        {
            return AppText.eF();
        }

        if (buoc == AppText.EY())
        {
            return AppText.ef();
        }

        if (buoc == AppText.Ew())
        {
            return AppText.eG();
        }

        if (buoc == AppText.Ev())
        {
            return AppText.eg();
        }

        if (buoc == AppText.cz())
        {
            return AppText.eH();
        }

        return AppText.eh();
    }

    /// <summary>
    /// Several step names share one label. The argument must not be null. Unknown names are shown
    /// with the first letter upper-cased and dashes turned into spaces, so "make-draft" becomes
    /// "Make draft".
    /// </summary>
    private static string StepLabel(string buoc)
    {
        if (buoc.Length == 0)
        {
            return AppText.DK();
        }

        if (buoc == AppText.ep())
        {
            return AppText.eU();
        }

        if (buoc == AppText.Ex() || buoc == AppText.eQ())
        {
            return AppText.eu();
        }

        if (buoc == AppText.eR())
        {
            return AppText.eV();
        }

        if (buoc == AppText.eS())
        {
            return AppText.ev();
        }

        if (buoc == AppText.er() || buoc == AppText.es())
        {
            return AppText.eW();
        }

        if (buoc == AppText.et() || buoc == AppText.EV())
        {
            return AppText.ew();
        }

        if (buoc == AppText.eq() || buoc == AppText.EW() || buoc == AppText.eT())
        {
            return AppText.eX();
        }

        return char.ToUpper(buoc[0]) + buoc.Substring(1).Replace('-', ' ');
    }

    private static bool DebugMode() => false;

    private static string EmptyText() => AppText.DK();

    private void OpenTranscript(ClaudeJob job, string root)
    {
        try
        {
            // Ordinary jobs log into the exchange directory of their folder. Raw jobs, which have
            // no such folder, log under a subdirectory of root.
            var dir = job.Raw is null ? ClaudeExchange.DirOf(job.Folder) : Path.Combine(root, AppText.eI());
            Directory.CreateDirectory(dir);

            transcript?.Dispose();
            // Any earlier writer is disposed first. The file is opened for append as UTF-8 without
            // a BOM, and AutoFlush keeps lines on disk even if the app dies mid-run.
            transcript = new StreamWriter(Path.Combine(dir, AppText.ei()), true, new UTF8Encoding(false)) { AutoFlush = true };
            transcript.Write(AppText.eJ() + DateTime.Now.ToString(AppText.ej()) + AppText.eK() + job.Buoc + AppText.ek());
        }
        catch (IOException)
        {
            // If the file cannot be opened, the run goes on without a transcript. Every later
            // write is guarded by `?.`.
            transcript = null;
        }
    }

    private static void PrepareConfig(string dir)
    {
        try
        {
            // Only the entries that were actually changed are logged. Failures caused by I/O or
            // permissions become a warning and do not stop the run.
            var changed = ClaudeConfig.Prepare(dir, null);
            if (changed.Count > 0)
            {
                Log.Information(AppText.eN(), string.Join(AppText.en(), changed));
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            Log.Warning(error, AppText.eO());
        }
    }

    /// <summary>Mỗi nhịp: cập nhật đồng hồ, quét màn hỏi của PTY, rồi đọc tiến độ và câu
    /// hỏi từ file của lượt đang chạy.</summary>
    private void OnTick(object? _, EventArgs __)
    {
        var elapsed = DateTime.Now - started;
        // The format switches at one hour, so 75 minutes is shown in the longer format with hours.
        Clock = elapsed.TotalHours >= 1 ? elapsed.ToString(AppText.Dv()) : elapsed.ToString(AppText.DV());

        OnPropertyChanged(AppText.eo());

        // The console screen is checked before any file reading, so raw jobs get screen checks
        // too.
        CheckWindow();

        var job = current;
        // Raw jobs have no exchange files. They end through process exit or the login loop.
        if (job?.Raw is not null)
        {
            return;
        }

        if (job is not null)
        {
            ReadProgressFile(job.Folder);

            // On the same tick, a done file takes priority over any pending question.
            if (ClaudeExchange.IsDone(job.Folder))
            {
                ending?.TrySetResult(ClaudeEnd.Xong);
            }
            else
            {
                // Câu hỏi giữa turn: hiện một lần cho mỗi id chưa có trả lời.
                var ask = ClaudeExchange.PendingAsk(job.Folder);
                // Each question id opens an overlay at most once, even if the user closes it
                // unanswered. Ids that already have an answer file are skipped.
                if (ask is not null && ask.Id != lastAskId && !ClaudeExchange.HasAnswer(job.Folder, ask.Id))
                {
                    lastAskId = ask.Id;
                    ShowAsk(job, ask);
                }
            }
        }
    }

    private string? lastAskId;

    private void CheckWindow()
    {
        // Screen scanning applies only to a run inside the embedded console, not to one in a
        // separate window.
        if (!Running || InWindow || pseudoConsole is null || watch is null)
        {
            return;
        }

        // Passes whether an overlay is open. When the watcher no longer sees a question screen,
        // the buttons for it are removed.
        watch.Check(Overlay != ClaudeOverlay.None);

        if (watch.Current is null && Ask is not null)
        {
            Ask = null;
        }
    }

    private void ShowScreenAsk(AskScreen screen)
    {
        Ask = screen;

        // Expands the panel so the question buttons are visible.
        if (!Expanded)
        {
            Expanded = true;
        }

        if (screen.Known)
        {
            Log.Information(AppText.el(), current?.Buoc, screen.Id);
        }
        else
        {
            // Unrecognised screens are logged with the tool version and a text excerpt, so their
            // layout can be studied later.
            Log.Warning(AppText.eM(), current?.Buoc, ClaudeDesk.LastVersion, screen.Excerpt);
        }

        try
        {
            // FinishAsync may already have disposed the writer. Write errors are ignored so a log
            // line never breaks the UI.
            transcript?.Write(AppText.em() + screen.Id + AppText.EU());
        }
        catch (Exception error) when (error is IOException or ObjectDisposedException)
        {
        }
    }

    [RelayCommand]
    private async Task PressAsk(AskButton? button)
    {
        if (button is null)
        {
            return;
        }

        // The watcher and Ask are cleared before any keys are sent, so the same screen is not
        // offered again while it is being answered.
        watch?.Clear();
        Ask = null;

        // This special key string does not type anything. It ends the run as Dung.
        if (button.Keys == AppText.MF())
        {
            ending?.TrySetResult(ClaudeEnd.Dung);
            return;
        }

        foreach (var keys in SplitKeys(button.Keys))
        {
            Input(keys);
            // Keys are sent in separate beats 120 ms apart, so the console handles each escape
            // sequence and Enter on its own.
            await Task.Delay(120);
        }
    }

    /// <summary>Tách chuỗi phím thành từng nhịp: mỗi chuỗi ESC, mỗi Enter, và từng đoạn
    /// chữ nằm giữa chúng.</summary>
    private static IEnumerable<string> SplitKeys(string text)
    {
        // An ESC followed by '[' and at least one more character takes three characters (for
        // example ESC [ B). An ESC without that takes one. For example "ab\rESC[B\r" yields "ab",
        // "\r", "ESC[B", "\r". Text with no ESC or CR comes back whole, and an empty string yields
        // nothing.
        var index = 0;
        while (index < text.Length)
        {
            int length;
            if (text[index] == '\u001B')
            {
                length = index + 2 < text.Length && text[index + 1] == '[' ? 3 : 1;
            }
            else if (text[index] == '\r')
            {
                length = 1;
            }
            else
            {
                var next = text.IndexOfAny(new[] { '\r', '\u001B' }, index);
                length = (next < 0 ? text.Length : next) - index;
            }

            yield return text.Substring(index, length);
            index += length;
        }
    }

    private void OnExited()
    {
        // Set before the guards, so LoginAsync sees the exit even for raw jobs.
        exited = true;

        if (ending is null || current is null)
        {
            return;
        }

        // Raw jobs are ended by LoginAsync's loop, not here.
        if (current.Raw is not null)
        {
            return;
        }

        // An exit counts as Xong if either the done file exists or the job's own predicate passes.
        // Otherwise it counts as Dung.
        ending.TrySetResult(ClaudeExchange.IsDone(current.Folder) || current.Done() ? ClaudeEnd.Xong : ClaudeEnd.Dung);
    }

    private void ReadProgressFile(string folder)
    {
        var lines = ClaudeExchange.ReadProgress(folder);
        if (lines.Count == progressCount)
        {
            return;
        }

        // New progress after the first line means Claude has moved on, so a question screen still
        // shown is stale and is dismissed.
        if (progressCount > 0 && Ask is not null)
        {
            watch?.Clear();
            Ask = null;
        }

        progressCount = lines.Count;

        Timeline.Clear();
        // Only the newest eight lines are shown. Latest takes the message of the very last line.
        foreach (var line in lines.TakeLast(8))
        {
            Timeline.Add(new ProgressRow(line.Timestamp.ToString(AppText.eP()), StepLabel(line.Buoc), line.ThongDiep));
        }

        if (lines.Count > 0)
        {
            Latest = lines[lines.Count - 1].ThongDiep;
        }
    }

    private async Task FinishAsync(ClaudeEnd end)
    {
        // Requires a current job. Only ordinary jobs with a session get a status written.
        var job = current!;

        // Chỉ đường Xong ghi trạng thái xong vào phiên; mọi đường khác ghi là đã dừng.
        if (job.Raw is null && runSession is not null)
        {
            runSession = runSession with { TrangThai = end == ClaudeEnd.Xong ? AppText.ey() : AppText.eY() };

            ClaudeExchange.WriteSession(job.Folder, runSession);
        }

        // Giữ bảng báo xong thêm một nhịp trước khi gỡ tiến trình.
        if (end == ClaudeEnd.Xong)
        {
            Title = StepTitle(job.Buoc);
            Latest = AppText.lR();
            ShowDone = true;
            // The done banner stays for three seconds before the process is torn down.
            await Task.Delay(TimeSpan.FromSeconds(3));
        }

        Terminate();

        Running = false;

        transcript?.Dispose();

        transcript = null;

        if (end == ClaudeEnd.Xong && job.Raw is null)
        {
            Hint = null;
            // After a further two seconds the panel collapses. For the script step, the written
            // script then opens for review.
            await Task.Delay(TimeSpan.FromSeconds(2));

            Expanded = false;

            if (job.Buoc == AppText.cZ())
            {
                ShowWrittenScript(job.Folder);
            }

            Attention?.Invoke();
        }
        else if (job.Raw is null && job.CanResume)
        {
            Overlay = ClaudeOverlay.None;
            ShowStoppedFor(job.Folder, job.Buoc);
        }
        else if (job.Raw is null)
        {
            Active = false;
        }

        if (job.Raw is not null)
        {
            Active = false;
        }
    }

    private void Terminate()
    {
        try
        {
            var pty = pseudoConsole;
            if (pty is not null)
            {
                // Output is unsubscribed before the kill, so no output event arrives for a console
                // that is already disposed.
                pty.Output -= OnOutput;
                if (!pty.HasExited)
                {
                    pty.Kill();
                }

                pty.Dispose();
            }

            var process = windowProcess;
            if (process is not null && !process.HasExited)
            {
                // Kill(true) also ends the child processes of the separate window.
                process.Kill(true);
            }

            windowProcess?.Dispose();
        }
        catch (Exception error) when (error is InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            Log.Warning(error, AppText.ex());
        }

        // Both fields are cleared even if killing failed, so a later Terminate does not touch the
        // same handles again.
        pseudoConsole = null;
        windowProcess = null;
    }

    public void Shutdown()
    {
        var job = current;
        // A run that is still active when the app closes is recorded as stopped, so CheckStopped
        // can offer it again later.
        if (job is not null && job.Raw is null && runSession is not null && Running)
        {
            ClaudeExchange.WriteSession(job.Folder, runSession with { TrangThai = AppText.eY() });
        }

        Terminate();
    }

    public void CheckStopped(string folder)
    {
        // Does nothing while a run is active or when the folder is missing.
        if (Running || folder is null || !Directory.Exists(folder))
        {
            return;
        }

        var session = ClaudeExchange.ReadSession(folder);
        // A folder whose session is missing, finished, or from the login step has nothing to
        // resume. Its stopped panel is closed only if the panel belongs to this folder.
        if (session is null || session.TrangThai == AppText.ey() || session.Buoc == AppText.EX())
        {
            if (ShowStopped && stoppedFolder == folder)
            {
                Close();
            }

            return;
        }

        ShowStoppedFor(folder, session.Buoc);
    }

    private void ShowStoppedFor(string folder, string buoc)
    {
        stoppedFolder = folder;

        Title = StepTitle(buoc);

        StoppedTitle = AppText.eZ();
        Latest = AppText.ez();

        ShowStopped = true;
        ShowDone = false;
        Active = true;
        Expanded = false;

        // Fills the timeline and latest message from the folder's progress file.
        ReadProgressFile(folder);
    }

    [RelayCommand]
    private async Task Continue()
    {
        var folder = stoppedFolder;
        if (folder is null)
        {
            return;
        }

        var session = ClaudeExchange.ReadSession(folder);
        if (session is null)
        {
            return;
        }

        Func<bool> done = DoneOf?.Invoke(session.Buoc, folder)
                       ?? (() => false);

        // Continue passes the saved session Uuid to RunAsync and Restart does not; both allow four
        // hours. AfterStep runs only after RunAsync returns.
        await RunAsync(new(folder, session.Buoc, session.Lenh, done, TimeSpan.FromHours(4), main.TabIndex, null, true), session.Uuid);
        AfterStep?.Invoke(session.Buoc, folder);
    }

    [RelayCommand]
    private async Task Restart()
    {
        var folder = stoppedFolder;
        if (folder is null)
        {
            return;
        }

        var session = ClaudeExchange.ReadSession(folder);
        if (session is null)
        {
            return;
        }

        // Restart asks for confirmation first, then runs the same step without the old session id.
        if (!await ConfirmAsync(AppText.Mf(), AppText.MG(), AppText.Fz(), AppText.Mg()))
        {
            return;
        }

        Func<bool> done = DoneOf?.Invoke(session.Buoc, folder)
                       ?? (() => false);

        await RunAsync(new(folder, session.Buoc, session.Lenh, done, TimeSpan.FromHours(4), main.TabIndex, null, true));
        AfterStep?.Invoke(session.Buoc, folder);
    }

    public void ShowDocument(string title, string markdown)
    {
        OverlayTitle = title;
        // Renders the markdown into the view overlay, replacing any overlay already shown.
        OverlayHtml = MarkdownHtml.Page(markdown, title);
        Overlay = ClaudeOverlay.Xem;
    }

    private void ShowAsk(ClaudeJob job, ClaudeAsk ask)
    {
        // Remembers where and for which id an answer must be written, for Answer.
        askFolder = job.Folder;
        askId = ask.Id;

        if (ask.Loai == AppText.ep())
        {
            var file = Path.Combine(job.Folder, AppText.cZ(), AppText.FA());

            OverlayTitle = AppText.Fa();
            // For this question type, the review file from the step's subfolder is shown, or
            // fallback text if the file does not exist yet.
            OverlayHtml = MarkdownHtml.Page(File.Exists(file) ? File.ReadAllText(file) : AppText.FB(), AppText.eU());

            Feedback = AppText.DK();
            Overlay = ClaudeOverlay.DanY;
            Latest = AppText.Fb();
        }
        else
        {
            OverlayTitle = AppText.FC();

            Question = ask.Question ?? AppText.DK();

            Choices = ask.LuaChon;
            AnswerText = AppText.DK();
            Overlay = ClaudeOverlay.Hoi;
            Latest = AppText.Fc();
        }

        // Hộp nổi thay chỗ khung terminal — thu gọn để hai thứ không chồng nhau.
        Expanded = false;

        // Switches back to the tab the job was started from, so the user sees the question.
        main.TabIndex = job.OriginTab;

        Attention?.Invoke();
    }

    private void Answer(JsonObject body, string line)
    {
        if (askFolder is null || askId is null)
        {
            return;
        }

        // Nothing is written when no question is pending, for example after a second click.
        ClaudeExchange.Answer(askFolder, askId, body);

        askId = null; // đã trả lời: bấm lại không ghi lần hai
        Overlay = ClaudeOverlay.None;
        Latest = line;
    }

    [RelayCommand]
    private void Write() => Answer(new() { [AppText.FD()] = AppText.eR() }, AppText.Fd());

    [RelayCommand]
    private void SendFeedback()
    {
        // Blank feedback is refused with an error message and nothing is written.
        if (string.IsNullOrWhiteSpace(Feedback))
        {
            main.Say(AppText.FE(), error: true);
            return;
        }

        Answer(new() { [AppText.FD()] = AppText.Fe(), [AppText.FF()] = Feedback.Trim() }, AppText.Ff());
    }

    [RelayCommand]
    private void Choose(string? option)
    {
        if (string.IsNullOrWhiteSpace(option))
        {
            return;
        }

        // A blank option is ignored without any message.
        Answer(new() { [AppText.FG()] = option }, AppText.Fg());
    }

    [RelayCommand]
    private void SendAnswer()
    {
        if (string.IsNullOrWhiteSpace(AnswerText))
        {
            main.Say(AppText.FH(), error: true);
            return;
        }

        Answer(new() { [AppText.FG()] = AnswerText.Trim() }, AppText.Fg());
    }

    /// <summary>Mở kịch bản vừa viết trong khung xem; chưa có file thì thôi.</summary>
    private void ShowWrittenScript(string folder)
    {
        var file = EpisodeSteps.WrittenScript(folder);
        // If the script file does not exist, no overlay is opened.
        if (!File.Exists(file))
        {
            return;
        }

        scriptFolder = folder;
        OverlayTitle = AppText.Fh();
        OverlayHtml = MarkdownHtml.Page(File.ReadAllText(file), AppText.FI());

        FixText = AppText.DK();

        Overlay = ClaudeOverlay.KichBan;
    }

    /// <summary>Dùng ngay kịch bản đang xem: đóng bảng rồi giao thư mục cho nơi dùng.</summary>
    [RelayCommand]
    private void UseThisScript()
    {
        var folder = scriptFolder;
        if (folder is null)
        {
            return;
        }

        Overlay = ClaudeOverlay.None;

        // Close does nothing while a run is active. The callback still receives the folder.
        Close();

        UseScript?.Invoke(folder);
    }

    /// <summary>Bấm "Yêu cầu chỉnh sửa": chạy tiếp phiên cũ với lời yêu cầu, và coi là
    /// xong khi kịch bản được ghi lại.</summary>
    [RelayCommand]
    private async Task AskFix()
    {
        // Needs a shown script and a readable session. Blank fix text is refused.
        var folder = scriptFolder;
        var session = folder is null ? null : ClaudeExchange.ReadSession(folder);
        if (session is null)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(FixText))
        {
            main.Say(AppText.Ma(), error: true);
            return;
        }

        var note = FixText.Trim();
        Overlay = ClaudeOverlay.None;

        // Chỉ file ghi SAU mốc này mới được nhận là xong.
        var md = EpisodeSteps.WrittenScript(folder!);
        // The job counts as done only when the script's write time moves past this baseline. If
        // the file is missing, .NET returns a fixed early placeholder time, so any later write
        // also counts.
        var baseline = File.GetLastWriteTimeUtc(md);
        var job = new ClaudeJob(folder!, AppText.cZ(), session.Lenh, () => File.GetLastWriteTimeUtc(md) > baseline, TimeSpan.FromHours(2), main.TabIndex, null, true);

        // The fix request and the script path are joined into the instruction that RunAsync
        // receives along with the old session Uuid.
        var reason = AppText.MB() + note + AppText.Mb() + md + AppText.MC();
        await RunAsync(job, session.Uuid, reason);
    }

    public async Task<bool> LoginAsync()
    {
        // Refuses to start while another run is active.
        if (Running)
        {
            main.Say(BusyText, error: true);

            return false;
        }

        var loggedIn = await ClaudeDesk.HasAuthLoginAsync();
        var program = ClaudeDesk.Program();
        var folder = SelviVan.Engine.Workspace.Ensure(SelviVan.Engine.EngineContext.Current, Path.Combine(AppContext.BaseDirectory, AppText.gs()));

        // The task is kept unawaited so the loop below can poll the login status alongside it.
        // When already logged in, extra arguments are added to the program; five minutes is the
        // limit.
        var run = RunAsync(new ClaudeJob(folder, AppText.EX(), AppText.DK(), () => false, TimeSpan.FromMinutes(5), main.TabIndex, loggedIn ? program + AppText.Mc() : program, true));

        Latest = AppText.MD();
        if (!loggedIn)
        {
            Hint = AppText.Md();
        }

        // Hỏi trạng thái đăng nhập mỗi ba giây cho tới khi xong hoặc tiến trình thoát.
        var ok = false;
        while (!run.IsCompleted)
        {
            // Wakes when the run ends or after three seconds, whichever comes first.
            await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(3)));
            if (run.IsCompleted)
            {
                break;
            }

            if ((await ClaudeDesk.StatusAsync(CancellationToken.None)).Item1 == AppText.DH())
            {
                ok = true;
                ending?.TrySetResult(ClaudeEnd.Xong);
                break;
            }

            // If the process has exited, the status is checked one last time to decide between
            // Xong and Dung.
            if (exited)
            {
                ok = (await ClaudeDesk.StatusAsync(CancellationToken.None)).Item1 == AppText.DH();
                ending?.TrySetResult(ok ? ClaudeEnd.Xong : ClaudeEnd.Dung);
                break;
            }
        }

        // Awaited only after the loop, so FinishAsync completes before the result is reported.
        await run;

        if (ok)
        {
            main.Say(AppText.ME(), error: false);
            Ready?.Invoke();
        }
        else
        {
            main.Say(AppText.Me(), error: true);
        }

        return ok;
    }

    [RelayCommand]
    private void CloseOverlay() => Overlay = ClaudeOverlay.None;

    /// <summary>Chữ PTY đã nhận tới giờ.</summary>
    public string Replay()
    {
        lock (replayLock)
        {
            return replay.ToString();
        }
    }

    /// <summary>Gửi phím/văn bản vào PTY — ô nhập và Dán đều gọi vào đây.</summary>
    public void Input(string text)
    {
        // Keys are dropped silently when there is no console or it has already exited.
        var pty = pseudoConsole;
        if (pty is not null && !pty.HasExited)
        {
            pty.Write(text);
        }
    }

    /// <summary>
    /// Sizes are clamped to 20–500 columns and 5–200 rows, so 10×300 becomes 20×200.
    /// </summary>
    public void Resize(int cols, int rows) =>
        pseudoConsole?.Resize((short)Math.Clamp(cols, 20, 500), (short)Math.Clamp(rows, 5, 200));

    /// <summary>
    /// Both exit callbacks queue OnExited on the UI thread without blocking the caller.
    /// </summary>
    private void OnConsoleExited(int code) => dispatcher.BeginInvoke(() => OnExited());

    private void OnProcessExited(object? sender, EventArgs e) => dispatcher.BeginInvoke(() => OnExited());

    /// <summary>
    /// Assumes `ending` has already been set by the time the timeout fires.
    /// </summary>
    private void OnTimeout() => ending!.TrySetResult(ClaudeEnd.HetGio);

    private void DismissAsk()
    {
        if (Ask is not null)
        {
            watch?.Clear();
            Ask = null;
        }
    }

    private static async Task<bool> ConfirmAsync(string title, string message, string yes, string no)
    {
        var box = new MessageBox { Title = title };
        box.Content = message;

        box.PrimaryButtonText = yes;
        box.CloseButtonText = no;

        // Only the primary button returns true. Closing the dialog or pressing the other button
        // returns false.
        return await box.ShowDialogAsync() == MessageBoxResult.Primary;
    }
}
