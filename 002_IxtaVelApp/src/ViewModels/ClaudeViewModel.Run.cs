using System.ComponentModel;
using System.IO;
using System.Text;
using IxtaVel.App.Resources;
using IxtaVel.App.Services;
using SelviVan.Engine;
using SelviVan.Processes;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;

namespace IxtaVel.App.ViewModels;

// The run of one Claude turn, and the agent state the main view shows.
public sealed partial class ClaudeViewModel : ObservableObject
{
    /// <summary>The pseudo console's size until the terminal view reports its own.</summary>
    private const short StartColumns = 120, StartRows = 30;

    /// <summary>The agent's state for the open episode, as the main view shows it.</summary>
    [ObservableProperty]
    private string _state = AppText.DK();

    /// <summary>The scene the user last handed to the agent; a new session records it.</summary>
    private string? currentScene;

    /// <summary>
    /// Runs one Claude turn from start to end: the session file and the transcript, Claude Code
    /// behind the pseudo console (or in a window of its own where there is none), the watchers, and
    /// the ending, which the done mark, the job's own check, an exit, the timeout or the user gives.
    /// A resumed turn continues the session of <paramref name="resumeSessionId"/>, with
    /// <paramref name="reason"/> as its prompt when one is given.
    /// </summary>
    public async Task<ClaudeEnd> RunAsync(ClaudeJob job, string? resumeSessionId = null, string? reason = null)
    {
        // One turn at a time: the panel, the console and the session belong to the running one.
        if (Running)
        {
            main.Say(BusyText, error: true);
            return ClaudeEnd.Huy;
        }

        current = job;
        ending = new TaskCompletionSource<ClaudeEnd>(TaskCreationOptions.RunContinuationsAsynchronously);
        exited = false;
        progressCount = 0;
        lastAskId = null;
        Timeline.Clear();
        Ask = null;
        Overlay = ClaudeOverlay.None;
        ShowDone = false;
        ShowStopped = false;
        Hint = null;
        Title = RunTitle(job.Buoc);
        Latest = EmptyText();
        lock (replayLock)
        {
            replay.Clear();
        }

        TerminalReset?.Invoke();
        started = DateTime.Now;
        Active = true;
        // A raw job (the sign-in) is worked in the terminal itself, so it opens expanded.
        Expanded = job.Raw is not null;
        Running = true;

        try
        {
            string command;
            if (job.Raw is null)
            {
                // A resumed turn keeps the progress written so far; a new one starts clean.
                ClaudeExchange.Begin(job.Folder, resumeSessionId is not null);
                runSession = new ClaudeSessionInfo(job.Buoc, resumeSessionId ?? Guid.NewGuid().ToString(), DateTime.Now,
                    ClaudeSessionInfo.Running, job.Line, currentScene);
                ClaudeExchange.WriteSession(job.Folder, runSession);
                command = CommandLine(runSession.Uuid, resumeSessionId is not null, reason ?? job.Line);
            }
            else
            {
                command = job.Raw;
            }

            OpenTranscript(job, job.Folder);
            PrepareConfig(job.Folder);

            watch = new ScreenWatch();
            watch.Asked += screen => dispatcher.BeginInvoke(() => ShowScreenAsk(screen));
            // The CLI's version goes with each screen the watch does not know; it is read once.
            _ = ClaudeDesk.ReadVersionAsync();

            if (!TerminalBroken && SelviVan.Processes.PseudoConsole.Supported())
            {
                InWindow = false;
                pseudoConsole = SelviVan.Processes.PseudoConsole.Start(command, job.Folder, new Dictionary<string, string>(), StartColumns, StartRows);
                pseudoConsole.Output += OnOutput;
                pseudoConsole.Exited += OnConsoleExited;
            }
            else
            {
                // Without a usable terminal the turn runs in a console window of its own; the
                // exchange files still carry its progress and its questions.
                InWindow = true;
                windowProcess = ClaudeDesk.StartMinimized(job.Folder, command, new Dictionary<string, string?>());
                windowProcess.EnableRaisingEvents = true;
                windowProcess.Exited += OnProcessExited;
                if (windowProcess.HasExited) OnProcessExited(windowProcess, EventArgs.Empty);
            }

            ticker.Start();
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or Win32Exception or InvalidOperationException or DllNotFoundException or EntryPointNotFoundException)
        {
            Log.Warning(error, "Claude turn {Step} did not start", job.Buoc);
            main.Say(FriendlyErrors.Explain(error), error: true);
            ending.TrySetResult(ClaudeEnd.Dung);
        }

        ClaudeEnd end;
        // The timeout is armed only while this turn's ending is pending.
        using (var timeout = new CancellationTokenSource(job.Timeout))
        using (timeout.Token.Register(() => dispatcher.BeginInvoke(OnTimeout)))
        {
            end = await ending.Task;
        }

        ticker.Stop();
        await FinishAsync(end);
        return end;
    }

    /// <summary>
    /// The console's output, on its reader thread: kept for the terminal's replay, fed to the screen
    /// watch, written to the transcript, and handed to the terminal view.
    /// </summary>
    private void OnOutput(string text)
    {
        lock (replayLock)
        {
            replay.Append(text);
            // Past the limit only the newer half is kept, so the replay never grows without end.
            if (replay.Length > ReplayLimit)
            {
                replay.Remove(0, replay.Length - ReplayLimit / 2);
            }
        }

        watch?.Feed(text);
        TerminalOutput?.Invoke(text);
    }

    /// <summary>Claude Code's command line: a new session under its id, or the old one resumed, with the prompt.</summary>
    private static string CommandLine(string sessionId, bool resume, string prompt) =>
        ClaudeDesk.Program() + (resume ? " --resume " : " --session-id ") + sessionId + " " + QuoteArgument(prompt);

    /// <summary>One argument quoted the way the Windows C runtime splits a command line.</summary>
    private static string QuoteArgument(string text)
    {
        var quoted = new StringBuilder("\"");
        var slashes = 0;
        foreach (var c in text)
        {
            if (c == '\\')
            {
                slashes++;
                continue;
            }

            // Backslashes double only in front of a quote, which gets one more of its own.
            quoted.Append('\\', c == '"' ? slashes * 2 + 1 : slashes).Append(c);
            slashes = 0;
        }

        return quoted.Append('\\', slashes * 2).Append('"').ToString();
    }

    /// <summary>Remembers the scene the user handed to the agent.</summary>
    public void SetCurrent(SceneItem? scene) => currentScene = scene?.Id;

    /// <summary>
    /// The agent's last session for the open work: the running job's folder, else the workspace
    /// beside the render folder (where the desk opens). A session recorded for a scene that is not
    /// among <paramref name="sceneIds"/> any more is dropped as stale.
    /// </summary>
    public ClaudeSessionInfo? LastSession(List<string> sceneIds, string renderDir)
    {
        var folder = current?.Folder ?? Path.GetFullPath(Path.Combine(renderDir, ".."));
        var session = ClaudeExchange.ReadSession(folder);
        return session?.Extra is { } scene && sceneIds.Count > 0 && !sceneIds.Contains(scene) ? null : session;
    }

    /// <summary>The state line of a session: its step while it runs, its step's title once done, and the stopped title otherwise.</summary>
    public string StateLine(ClaudeSessionInfo? session)
    {
        if (session is null)
        {
            return EmptyText();
        }

        if (session.TrangThai == AppText.ey())
        {
            return StepTitle(session.Buoc);
        }

        return session.TrangThai == AppText.eY()
            ? AppText.eZ() + AppText.Bullet() + StepTitle(session.Buoc)
            : RunTitle(session.Buoc);
    }

    /// <summary>
    /// Reads Claude Code's sign-in status: when it is ready the agent state is read again,
    /// otherwise the state says why it is not.
    /// </summary>
    public async Task RefreshStatusAsync()
    {
        var (state, detail) = await ClaudeDesk.StatusAsync();
        if (state == AppText.DH())
        {
            await main.RefreshClaudeAsync();
        }
        else
        {
            State = detail;
        }
    }
}
