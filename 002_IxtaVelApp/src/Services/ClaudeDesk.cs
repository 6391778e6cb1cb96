/*
 * Runs the CLI that AppText.Kf() names as hidden child processes to read its sign-in state,
 * version and login, and to register an MCP executable. It also launches visible CLI windows, one
 * of them minimized and tracked by a unique title. Every hidden run strips the same inherited
 * variables and reads stderr alongside stdout under a timeout. Failures map to fixed fallback
 * values instead of exceptions. Version, login and MCP registration are each remembered, in a
 * property, a static field and a marker file.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using IxtaVel.App.Resources;
using SelviVan.Engine;

namespace IxtaVel.App.Services;

/// <summary>
/// Backend for the Claude Code surface: detects the install and sign-in, ensures the
/// MCP server is registered, and launches Claude Code sessions in console windows.
/// </summary>
public static class ClaudeDesk
{
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint FindWindow(string? cls, string? title);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(nint hWnd, int n);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(nint hWnd);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(nint hWnd, nint ins, int x, int y, int cx, int cy, uint flags);

    /// <summary>
    /// Null means the CLI has not been asked yet in this process; after the first call it always
    /// holds the answer.
    /// </summary>
    private static bool? cachedAuthLogin;
    // ShowWindow nCmdShow/SetWindowPos uFlags — named so the activation path reads as
    // what it does rather than as magic numerals.
    private const int SwShowMinNoActive = 7; // SW_SHOWMINNOACTIVE: minimized, without activating
    private const uint SwpNoActivate = 4u; // SWP_NOACTIVATE
    private const uint SwpNoSize = 16u; // SWP_NOSIZE

    private static void RemoveInheritedVariables(ProcessStartInfo info)
    {
        // The ToList snapshot is needed because removing keys while enumerating the live
        // environment dictionary would throw. The match is case-insensitive: one exact name plus
        // every name with the given prefix.
        foreach (var key in info.Environment.Keys.Where(k =>
            k.Equals(AppText.nQ(), StringComparison.OrdinalIgnoreCase)
            || k.StartsWith(AppText.nq(), StringComparison.OrdinalIgnoreCase)).ToList())
        {
            info.Environment.Remove(key);
        }
    }

    /// <summary>Reads the CLI's sign-in status and maps it to a state and a detail text.</summary>
    public static async Task<(string State, string Detail)> StatusAsync(System.Threading.CancellationToken ct = default)
    {
        try
        {
            var psi = new ProcessStartInfo(AppText.Kf(), AppText.nv())
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            RemoveInheritedVariables(psi);
            using var proc = Process.Start(psi) ?? throw new InvalidOperationException();
            // The linked source ends the run on the caller's cancellation or after 20 seconds,
            // whichever comes first.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(System.TimeSpan.FromSeconds(20));
            // Stderr is drained concurrently so a full stderr pipe cannot block the child while
            // stdout is awaited.
            var errTask = proc.StandardError.ReadToEndAsync(cts.Token);
            var output = await proc.StandardOutput.ReadToEndAsync(cts.Token);
            await proc.WaitForExitAsync(cts.Token);
            await errTask;
            // Parsing starts at the first brace, so any text printed before the JSON is skipped.
            // Malformed or trailing content throws JsonException and falls to the catch.
            var brace = output.IndexOf('{');
            if (brace >= 0 && JsonNode.Parse(output.Substring(brace)) is JsonObject obj
                && (obj[AppText.nW()]?.GetValue<bool>() ?? false))
            {
                return (AppText.DH(), AppText.fb());
            }

            // Not signed in: exit code 9009 or empty output selects one detail text, and any other
            // output selects the other.
            return (AppText.fC(), proc.ExitCode == 9009 || output.Length == 0 ? AppText.nw() : AppText.jn());
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException or JsonException or System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            return (AppText.fC(), AppText.nX());
        }
    }

    /// <summary>The CLI's version as last read by <see cref="ReadVersionAsync"/>.</summary>
    public static string LastVersion { get; private set; } = AppText.KK();

    /// <summary>
    /// Reads the CLI's own version string into <see cref="LastVersion"/> once; every
    /// failure leaves the default in place.
    /// </summary>
    public static async Task ReadVersionAsync()
    {
        // Any value other than the default means an earlier read succeeded, so the CLI is run at
        // most once successfully.
        if (LastVersion != AppText.KK()) return;
        try
        {
            var info = new ProcessStartInfo(AppText.Kf(), AppText.nu())
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            RemoveInheritedVariables(info);
            using var proc = Process.Start(info) ?? throw new InvalidOperationException();
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
            var errTask = proc.StandardError.ReadToEndAsync(cts.Token);
            var output = await proc.StandardOutput.ReadToEndAsync(cts.Token);
            await proc.WaitForExitAsync(cts.Token);
            await errTask;
            // Keeps the first space-separated token. For example, "1.2.3 (x)\n" yields "1.2.3".
            // Empty output yields an empty token, so the default stays.
            var version = output.Trim().Split(' ')[0];
            if (version.Length > 0) LastVersion = version;
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException or System.ComponentModel.Win32Exception or InvalidOperationException) { }
    }

    public static string Program()
    {
        return AppText.KE();
    }

    public static async Task EnsureMcpAsync(EngineContext engine, string mcpExe, CancellationToken ct = default)
    {
        // Registration is skipped when the first variable is set and the second is unset.
        if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable(AppText.nR()))
            && string.IsNullOrEmpty(Environment.GetEnvironmentVariable(AppText.nr())))
        {
            return;
        }

        var mark = Path.Combine(engine.MachineDir, AppText.nS());
        // The marker holds the executable path last registered. A different path, or no marker,
        // forces registration again.
        if (File.Exists(mark) && File.ReadAllText(mark).Trim() == mcpExe)
        {
            return; // only a recorded registration of this same executable may skip
        }

        // The first command's exit code is ignored; only the second decides success.
        _ = await RunCliAsync(AppText.ns(), ct);
        // On a non-zero exit, or -1 from a caught failure, no marker is written, so the next call
        // tries again.
        if (await RunCliAsync(AppText.nT() + mcpExe + AppText.KJ(), ct) != 0)
        {
            return;
        }
        // Creating the directory first lets the marker write succeed on a fresh machine directory.
        Directory.CreateDirectory(engine.MachineDir);
        await File.WriteAllTextAsync(mark, mcpExe, ct);
    }

    private static async Task<int> RunCliAsync(string arguments, CancellationToken ct)
    {
        try
        {
            var psi = new ProcessStartInfo(AppText.Kf(), arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            RemoveInheritedVariables(psi);
            using var proc = Process.Start(psi) ?? throw new InvalidOperationException();
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(System.TimeSpan.FromSeconds(30));
            var readerErr = proc.StandardError.ReadToEndAsync(cts.Token);
            _ = await proc.StandardOutput.ReadToEndAsync(cts.Token);
            await proc.WaitForExitAsync(cts.Token);
            await readerErr;
            // The CLI's own exit code is returned. -1 is reserved here for failures to start, read
            // or finish within 30 seconds.
            return proc.ExitCode;
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException or System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            Serilog.Log.Warning(ex, AppText.nV());
            return -1;
        }
    }

    /// <summary>
    /// Sign-in detection. Cached: the CLI is asked once per host process.
    /// </summary>
    public static async Task<bool> HasAuthLoginAsync()
    {
        // Concurrent first callers are not serialized; each may run the CLI, and the last write
        // wins.
        if (cachedAuthLogin is { } cached)
        {
            return cached;
        }

        try
        {
            var psi = new ProcessStartInfo(AppText.Kf(), AppText.nt())
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            RemoveInheritedVariables(psi);
            using var proc = Process.Start(psi) ?? throw new InvalidOperationException();
            using var cts = new CancellationTokenSource(System.TimeSpan.FromSeconds(15));
            var errTask = proc.StandardError.ReadToEndAsync(cts.Token);
            var output = await proc.StandardOutput.ReadToEndAsync(cts.Token);
            await proc.WaitForExitAsync(cts.Token);
            await errTask;
            // Only the presence of the marker text, case-insensitive, counts; the exit code is not
            // consulted.
            cachedAuthLogin = output.Contains(AppText.nU(), StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException or System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            cachedAuthLogin = false; // every detection failure is still a decided fact
        }

        return cachedAuthLogin.Value;
    }

    public static System.Diagnostics.Process StartMinimized(string workingDirectory, string arguments,
        IReadOnlyDictionary<string, string?> environment)
    {
        // Eight characters of a fresh GUID make the title unique, so FindWindow in
        // WatchWindowAsync can match only this window.
        var windowTitle = AppText.Ke() + Guid.NewGuid().ToString(AppText.KF()).Substring(0, 8);
        var info = new ProcessStartInfo(AppText.Kf())
        {
            WorkingDirectory = workingDirectory, UseShellExecute = false, CreateNoWindow = false,
            WindowStyle = ProcessWindowStyle.Minimized, Arguments = AppText.KG() + windowTitle + AppText.Kg() + arguments,
        };
        // A null value removes an inherited variable; any other value sets or overwrites it.
        foreach (var (k, v) in environment)
        {
            if (v is null) info.Environment.Remove(k);
            else info.Environment[k] = v;
        }

        // Set after the caller's entries, so this variable always wins over the same key in the
        // dictionary.
        info.Environment[AppText.KH()] = AppText.Kh();
        var proc = Process.Start(info);
        if (proc is null) throw new System.InvalidOperationException(AppText.KI());
        SelviVan.Processes.ChildJobs.Adopt(proc, false);
        // The watcher is fire-and-forget, so the caller receives the process without waiting for
        // its window.
        _ = Task.Run(() => WatchWindowAsync(windowTitle));
        return proc;
    }

    /// <summary>
    /// Opens an interactive Claude Code window in the working directory with the opening
    /// line passed as its argument.
    /// </summary>
    public static void OpenWindow(string workingDirectory, string openingLine)
    {
        // Each occurrence of KJ in the line becomes Kj, so the text cannot end the argument that
        // KJ closes.
        var enc = openingLine.Replace(AppText.KJ(), AppText.Kj());
        var info = new ProcessStartInfo(AppText.Kf(), AppText.Ki() + enc + AppText.KJ())
        {
            WorkingDirectory = workingDirectory, UseShellExecute = false, CreateNoWindow = false,
        };
        RemoveInheritedVariables(info);
        // Only the handle is released; the launched window keeps running.
        Process.Start(info)?.Dispose();
    }

    /// <summary>
    /// Waits for the launched window with the given title to appear, shows it minimized
    /// without activating it and, if it is not iconic, moves it to the lower-right corner
    /// of the work area without taking focus.
    /// </summary>
    private static async Task WatchWindowAsync(string windowTitle)
    {
        // The loop polls 40 times at 150 ms each, giving about six seconds for the window to
        // appear.
        for (var i = 0; i < 40; i++)
        {
            await Task.Delay(150);
            var w = FindWindow(null, windowTitle);
            if (w == System.IntPtr.Zero)
            {
                continue;
            }

            ShowWindow(w, SwShowMinNoActive); // minimized, not focused
            // The pause gives the minimize request time to take effect before the iconic state is
            // checked.
            await Task.Delay(300);
            if (IsIconic(w))
            {
                Serilog.Log.Information(AppText.nx());
                return;
            }

            var work = System.Windows.SystemParameters.WorkArea;
            // SWP_NOSIZE makes the 500x300 size ignored, so only the position applies. For a
            // 1920x1040 work area the top-left corner lands at (1400, 720). A zero insert-after
            // handle without SWP_NOZORDER raises the window to the top of the Z-order.
            SetWindowPos(w, System.IntPtr.Zero, (int)(work.Right - 520), (int)(work.Bottom - 320), 500, 300, SwpNoActivate | SwpNoSize);
            Serilog.Log.Information(AppText.nY());
            return;
        }

        // Reached only when no window with the title appeared within the polling window.
        Serilog.Log.Warning(AppText.ny(), windowTitle);
    }
}
