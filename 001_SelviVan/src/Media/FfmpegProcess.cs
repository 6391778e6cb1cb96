using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.ComponentModel;
using SelviVan.Processes;
using Serilog;

namespace SelviVan.Media;

/// <summary>
/// Spawns ffmpeg / ffprobe / gyroflow and reads them to completion. Two things
/// this consolidates that every inline copy got wrong:
/// <list type="bullet">
/// <item><description>Draining: ffmpeg fills the OS's small stdout/stderr pipe
/// buffers and blocks on write the moment encoding gets going. Any path that
/// awaits <c>WaitForExitAsync</c> without reading both at the same time will
/// stall - sometimes until a stall detector kills an ffmpeg that never actually
/// hung. This is the main reason the inline copies kept getting it wrong.</description></item>
/// <item><description>JobObject membership + NodeTool Job-Tracker registration, tracked in one
/// place instead of in whatever each caller remembers.</description></item>
/// </list>
/// </summary>
public static class FfmpegProcess
{
	// UTF-8 rather than the platform default: ffmpeg reports filenames as raw
	// UTF-8 bytes, and the platform default would mangle non-ASCII paths (CJK, etc.).
	private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false);

	/// <summary>
	/// Number of started tool processes that are still tracked and have not exited yet.
	/// </summary>
	public static int RunningCount => Tracked.Values.Count(static c =>
	{
		// HasExited throws InvalidOperationException when no process is associated; that counts as
		// not running.
		try { return !c.HasExited; }
		catch (InvalidOperationException) { return false; }
	});

	private static readonly ConcurrentDictionary<int, Process> Tracked = [];

	private static Process Start(string exe, IEnumerable<string> args, bool redirectStdin = false)
	{
		var psi = new ProcessStartInfo(exe)
		{
			UseShellExecute = false,
			CreateNoWindow = true,
			RedirectStandardInput = redirectStdin,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			StandardOutputEncoding = Utf8NoBom,
			StandardErrorEncoding = Utf8NoBom
		};
		// With stdin not redirected, -nostdin stops ffmpeg from reading the inherited stdin. It is
		// placed first so it applies globally.
		if (!redirectStdin && Path.GetFileNameWithoutExtension(exe).Equals("ffmpeg", StringComparison.OrdinalIgnoreCase))
			psi.ArgumentList.Add("-nostdin");
		foreach (var arg in args)
			psi.ArgumentList.Add(arg);
		var process = Process.Start(psi) ?? throw new InvalidOperationException($"Failed to start {Path.GetFileName(exe)}");
		// Joins the job object before tracking, so the child is tied to this process's lifetime as
		// early as possible.
		ChildJobs.Adopt(process, true);
		NodeTool.Tracker.Value?.Add(process.Id);
		// Keyed by PID; each run removes its own entry in finally.
		Tracked[process.Id] = process;
		return process;
	}

	/// <summary>
	/// Runs a tool whose output fits comfortably in a pipe buffer (ffprobe, gyroflow)
	/// to completion, draining stdout and stderr concurrently. Throws
	/// <see cref="OperationCanceledException"/> if <paramref name="ct"/> is signalled;
	/// if <paramref name="timeout"/> elapses, returns exit code -1. The process tree
	/// is killed in either case.
	/// </summary>
	public static async Task<(int Code, string Stdout, string Stderr)> RunToEndAsync(
		string exe, IEnumerable<string> args, TimeSpan timeout, CancellationToken ct)
	{
		using var proc = Start(exe, args);
		using var bounded = CancellationTokenSource.CreateLinkedTokenSource(ct);
		bounded.CancelAfter(timeout);

		// Only a timeout maps to -1. The filter lets caller cancellation propagate as
		// OperationCanceledException, and finally still kills the tree.
		try
		{
			// Both pipes are read before waiting for exit, so a full pipe buffer can't block the
			// child.
			var stdoutTask = proc.StandardOutput.ReadToEndAsync(bounded.Token);
			var stderrTask = proc.StandardError.ReadToEndAsync(bounded.Token);
			await proc.WaitForExitAsync(bounded.Token);
			// ExitCode is only valid after WaitForExitAsync completes.
			var code = proc.ExitCode;
			return (code, await stdoutTask, await stderrTask);
		}
		catch (OperationCanceledException) when (!ct.IsCancellationRequested)
		{
			return (-1, "", "killed: exceeded timeout");
		}
		finally
		{
			Kill(proc, "call ended");
			Tracked.TryRemove(proc.Id, out _);
		}
	}

	/// <summary>
	/// Runs a tool that must be fed its input on stdin (gyroflow) to completion,
	/// draining stdout and stderr concurrently while writing. Same timeout/kill/drain
	/// shape as <see cref="RunToEndAsync"/>, returning the exit code and stderr.
	/// </summary>
	public static async Task<(int Code, string Stderr)> RunWithInputAsync(
		string exe, IEnumerable<string> args, Func<Stream, CancellationToken, Task> writeInput,
		TimeSpan timeout, CancellationToken ct)
	{
		using var proc = Start(exe, args, redirectStdin: true);
		using var bounded = CancellationTokenSource.CreateLinkedTokenSource(ct);
		bounded.CancelAfter(timeout);

		try
		{
			var stdoutTask = proc.StandardOutput.ReadToEndAsync(bounded.Token);
			var stderrTask = proc.StandardError.ReadToEndAsync(bounded.Token);
			try
			{
				await writeInput(proc.StandardInput.BaseStream, bounded.Token);
			}
			catch (IOException) { /* process exited before consuming input - fall through to its exit code */ }
			finally
			{
				// Closing stdin sends EOF so the tool can finish. If it has already exited, the
				// close can throw IOException.
				try { proc.StandardInput.Close(); } catch (IOException) { }
			}
			await proc.WaitForExitAsync(bounded.Token);
			await stdoutTask;
			var stderr = await stderrTask;
			return (proc.ExitCode, stderr);
		}
		catch (OperationCanceledException) when (!ct.IsCancellationRequested)
		{
			return (-1, "killed: exceeded timeout");
		}
		finally
		{
			Kill(proc, "call ended");
			Tracked.TryRemove(proc.Id, out _);
		}
	}

	/// <summary>
	/// Parses one line of ffmpeg's <c>-progress</c> output (<c>out_time_us</c> /
	/// <c>out_time_ms</c> / <c>out_time</c>). Returns the reported write position
	/// in seconds, or null if the line isn't a progress line.
	/// </summary>
	public static double? ProgressSeconds(string line)
	{
		int eq = line.IndexOf('=');
		if (eq < 0)
			return null;
		var key = line.Substring(0, eq).Trim();
		var value = line.Substring(eq + 1).Trim();
		if ((key == "out_time_us" || key == "out_time_ms")
			&& long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var us)
			&& us >= 0)
		{
			// out_time_ms is misnamed: ffmpeg actually reports it in microseconds
			// too, same as out_time_us.
			return us / 1_000_000.0;
		}
		// The out_time form is like "00:00:02.500000", parsed invariantly to 2.5 s.
		if (key == "out_time" && TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out var ts) && ts >= TimeSpan.Zero)
			return ts.TotalSeconds;
		return null;
	}

	private sealed class RunState
	{
		public TimeSpan? Timeout;
		public CancellationTokenSource Cancellation = null!;
		public Stopwatch ProgressClock = null!;
		public TimeSpan StallLimit;
		public string? FailureReason;
		public Stopwatch RuntimeClock = null!;
		public Process Process = null!;
		public StringBuilder ErrorLog = null!;

		public async Task WatchAsync()
		{
			while (!Cancellation.IsCancellationRequested)
			{
				try { await Task.Delay(1000, Cancellation.Token); }
				catch (OperationCanceledException) { break; }
				// Stall is checked before the total runtime. Checks run about once a second, so a
				// kill can land up to a second after a limit passes.
				if (ProgressClock.Elapsed > StallLimit)
					FailureReason = $"no output for {StallLimit.TotalSeconds:F0}s (stalled)";
				else if (Timeout is { } timeout && RuntimeClock.Elapsed > timeout)
					FailureReason = $"no progress reported for {timeout.TotalMinutes:F0} min (hung)";
				if (FailureReason is not null)
				{
					Log.Warning("ffmpeg {Pid} aborted: {Reason}", Process.Id, FailureReason);
					Kill(Process, FailureReason);
					break;
				}
			}
		}

		public async Task PumpStderrAsync()
		{
			while (true)
			{
				var line = await Process.StandardError.ReadLineAsync(CancellationToken.None);
				if (line is null)
					break;   // ffmpeg's own stderr hit EOF
				lock (ErrorLog)
				{
					// Keeps roughly the last 8-16k chars; the tail is where ffmpeg's error
					// appears. For example, 16050 chars drops to 8050 before appending.
					if (ErrorLog.Length > 16000)
						ErrorLog.Remove(0, 8000);
					ErrorLog.AppendLine(line);
				}
			}
		}
	}

	public static readonly TimeSpan DefaultStall = TimeSpan.FromSeconds(90);

	/// <summary>
	/// Runs an ffmpeg encode, reading its <c>-progress</c> lines from stdout and
	/// reporting the written position to <paramref name="writtenSeconds"/>, while
	/// stderr is drained concurrently into a bounded diagnostics buffer.
	///
	/// Two watchdog conditions kill the process independently (first to trip
	/// wins): a stall (no stdout line for <paramref name="stall"/>, default
	/// <see cref="DefaultStall"/>) or the total run time exceeding
	/// <paramref name="timeout"/>. Returns ffmpeg's exit code along with its
	/// stderr, or -1 and the abort reason if the watchdog killed it.
	/// </summary>
	public static async Task<(int Code, string Stderr)> RunWithProgressAsync(
		string ffmpeg, IReadOnlyList<string> args,
		IProgress<double>? writtenSeconds,
		CancellationToken ct, TimeSpan? stall = null,
		TimeSpan? timeout = null)
	{
		using var proc = Start(ffmpeg, ["-hide_banner", "-progress", "pipe:1", .. args]);
		using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
		var state = new RunState
		{
			Timeout = timeout,
			Cancellation = linkedCts,
			StallLimit = stall ?? DefaultStall,
			RuntimeClock = Stopwatch.StartNew(),
			ProgressClock = Stopwatch.StartNew(),
			FailureReason = null,
			Process = proc
		};

		// CancellationToken.None makes the watchdog always start, so the await in finally cannot
		// fault with a cancellation before the task runs.
		var watchTask = Task.Run(state.WatchAsync, CancellationToken.None);

		// Must be assigned before the pump starts, because the pump locks on it.
		state.ErrorLog = new StringBuilder();
		var drainTask = Task.Run(state.PumpStderrAsync, CancellationToken.None);

		try
		{
			// Reads with the caller's token, not linkedCts. A watchdog kill ends this loop through
			// stdout EOF rather than through cancellation.
			while (await proc.StandardOutput.ReadLineAsync(ct) is { } line)
			{
				// Any stdout line resets the stall clock, including non-progress lines.
				state.ProgressClock.Restart();
				if (ProgressSeconds(line) is not { } written)
					continue;
				writtenSeconds?.Report(written);
			}
			await proc.WaitForExitAsync(ct);
			// Waits at most 2 s for the stderr pump after exit, in case a grandchild still holds
			// the pipe open. The ContinueWith swallows the timeout or a fault, so the result is
			// still returned.
			await drainTask.WaitAsync(TimeSpan.FromSeconds(2), CancellationToken.None).ContinueWith(static _ => { }, TaskScheduler.Default);
			// A watchdog kill outranks whatever exit code the killed ffmpeg produced.
			if (state.FailureReason is { } abortReason)
				return (-1, $"aborted: {abortReason}");
			lock (state.ErrorLog)
				return (proc.ExitCode, state.ErrorLog.ToString().Trim());
		}
		catch (OperationCanceledException)
		{
			Kill(proc, "media output ended");
			throw;
		}
		finally
		{
			// Cancel before awaiting the watchdog; otherwise the finally can sit up to a full 1 s
			// tick inside Task.Delay.
			linkedCts.Cancel();   // unblocks the watchdog's Delay immediately instead of waiting out its tick
			await watchTask;
			Kill(proc, "call ended");
			Tracked.TryRemove(proc.Id, out _);
		}
	}

	// Tears down `procTree` plus every process it spawned.
	// Best-effort: process may already have exited (nothing to kill/log is not an error).
	private static void Kill(Process procTree, string loggedReason)
	{
		try
		{
			if (procTree.HasExited)
				return;
			var pid = procTree.Id;
			// Kill(true) also ends children the tool spawned.
			procTree.Kill(entireProcessTree: true);
			// Bounded wait so teardown never blocks indefinitely on a tree that ignores the kill.
			procTree.WaitForExit(5000);
			Log.Information("{Name} {Pid} killed: {Reason}", Path.GetFileName(procTree.StartInfo.FileName), pid, loggedReason);
		}
		catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception)
		{
		}
	}

	/// <summary>Kills every ffmpeg/ffprobe this process started that is still running. Called on shutdown.</summary>
	public static void KillAll()
	{
		// Kill swallows its own errors, so one failed kill doesn't stop the loop; the dictionary
		// is cleared afterwards.
		foreach (var process in Tracked.Values)
			Kill(process, "SelviVan shutting down");
		Tracked.Clear();
	}

	/// <summary>Collapses a (possibly multi-line) ffmpeg stderr blob into one bounded line for log fields.</summary>
	public static string Short(string s, int max = 300)
	{
		s = s.Trim();
		// Keeps the tail, where the error is. For example, 500 chars with max 300 gives "…" plus
		// the last 300 chars.
		return s.Length > max ? "…" + s[^max..] : s;
	}

	/// <summary>
	/// ffmpeg filtergraph path-literal escaping: backslash -> forward slash (Windows
	/// paths), then characters that are special in filtergraph literals are replaced
	/// with fullwidth equivalents.
	/// </summary>
	public static string FilterPath(string path) =>
		path.Replace('\\', '/')
			.Replace("\\", "\uFF3C")
			.Replace("'", "\uFF07");
}
