/*
 * Builds and runs node child processes for the render tools. CreateToolStartInfo and Remotion pick
 * the script path according to whether the current engine context is a customer build.
 * BuildStartInfo then adds the node executable, redirected UTF-8 streams and environment
 * variables. RunAsync starts the process, merges stdout and stderr into one log, and kills the
 * whole tree on cancellation. A nonzero exit becomes an exception that carries a trimmed log.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using SelviVan.Text;
using Resources;
using Serilog;

namespace SelviVan.Processes;

/// <summary>
/// Runs the node-based renderers and tools.
/// </summary>
public static class NodeTool
{
    /// <summary>
    /// Resolved once by the static initializer, so PATH changes made after first use are not picked
    /// up.
    /// </summary>
    private static readonly string _node = FindNodeExe();

    public static string NodeExe => _node;

    /// <summary>Where the render site serves a channel's pose pictures from; a pose file name follows.</summary>
    public const string PoseIcon = "mascot/poses/";
    /// <summary>Process ids the current async scope watches (null = no tracking).</summary>
    public static readonly AsyncLocal<ConcurrentBag<int>?> Tracker = new();

    /// <summary>
    /// Splits PATH on ';' and strips quotes from each entry, then returns the first directory that
    /// holds node.exe; if PATH is unset, the listed directories are searched instead. It then tries
    /// Program Files\nodejs and finally falls back to the bare name node.exe.
    /// </summary>
    private static string FindNodeExe()
    {
        foreach (var dir in (Environment.GetEnvironmentVariable("PATH")
                             ?? "/usr/local/bin;/opt/homebrew/bin;/usr/bin").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var c = Path.Combine(dir.Trim('"'), "node.exe");
            if (File.Exists(c))
                return c;
        }

        var std = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "nodejs", "node.exe");
        return File.Exists(std) ? std : "node.exe";
    }

    /// <summary>node &lt;entry&gt; &lt;script&gt; &lt;args&gt; with <paramref name="renderDir"/> as working directory.
    /// For customers the script is resolved as a <c>.mjs</c> file under the tools directory.</summary>
    public static System.Diagnostics.ProcessStartInfo CreateToolStartInfo(string renderDir, string script, params string[] args)
    {
        var ctx = Engine.EngineContext.Current;
        // Non-customer builds pass an entry script, followed by the caller's script name and args,
        // to node unchanged.
        if (!ctx.IsCustomer)
            return BuildStartInfo(renderDir, [StringTable.ge(), script, .. args]);

        // For example, script "Remotion/render.mjs" becomes <ToolsDir>\Remotion\render.mjs, and a
        // script "x.js" becomes x.mjs under ToolsDir.
        var path = Path.Combine(ctx.ToolsDir, Path.ChangeExtension(script, ".mjs").Replace('/', '\\'));
        if (!File.Exists(path))
            throw new FileNotFoundException($"Tool '{script}' is not bundled with this build and could not be extracted — download it from the store.");

        return BuildStartInfo(renderDir, [path, .. args]);
    }

    public static System.Diagnostics.ProcessStartInfo Remotion(string renderDir, params string[] args)
    {
        // Customer builds go through the bundled Remotion/render.mjs tool path, while other builds
        // run a separate entry with the args directly.
        if (!Engine.EngineContext.Current.IsCustomer)
            return BuildStartInfo(renderDir, [StringTable.gg(), .. args]);
        return CreateToolStartInfo(renderDir, "Remotion/render.mjs", args);
    }

    private static System.Diagnostics.ProcessStartInfo BuildStartInfo(string renderDir, IEnumerable<string> args)
    {
        // All three streams are redirected, and stdin is UTF-8 without a byte order mark so the
        // child reads no BOM bytes. ArgumentList passes each argument as a separate item, so no
        // manual quoting is needed.
        var psi = new System.Diagnostics.ProcessStartInfo(NodeExe)
        {
            WorkingDirectory = renderDir,
            UseShellExecute = false, CreateNoWindow = true,
            RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true,
            StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8,
            StandardInputEncoding = new UTF8Encoding(false),
        };
        foreach (var a in args)
            psi.ArgumentList.Add(a);
        psi.Environment[StringTable.gh()] = "--no-warnings";
        psi.Environment["SELVIVAN_REMOTION_BASE"] = StringTable.GP();
        var ctx = SelviVan.Engine.EngineContext.Current;
        // Customer builds also point the tool at the model, whisper and runtime directories, and
        // paths relative to renderDir are made absolute.
        if (ctx.IsCustomer)
        {
            psi.Environment["HF_KIT_MODELS"] = ctx.NodeModules;
            psi.Environment["HF_WHISPER_DIR"] = ctx.WhisperDir;
            psi.Environment["HF_KIT_PAYLOAD"] = ctx.RuntimeDir;
            psi.Environment[StringTable.gK()] = Path.Combine(ctx.RuntimeDir, StringTable.gk());
            psi.Environment[StringTable.gL()] = Path.GetFullPath(Path.Combine(renderDir, StringTable.CachedText189(), StringTable.gl(), StringTable.gM()));
            psi.Environment[StringTable.gm()] = Path.GetFullPath(Path.Combine(renderDir, StringTable.CachedText189(), StringTable.gl(), StringTable.gN()));
            // When ffmpeg is found, its directory is put ahead of the inherited PATH so the child
            // resolves that copy first.
            var ff = SelviVan.Media.FfmpegLocator.Find(null, null, null, null);
            if (ff is not null)
                psi.Environment["PATH"] = Path.GetDirectoryName(ff.Ffmpeg) + StringTable.gn() + psi.Environment["PATH"];
        }
        return psi;
    }

    public static async Task<string> RunAsync(System.Diagnostics.ProcessStartInfo psi, Action<string>? onLine = null, CancellationToken ct = default)
    {
        // Start can return null, and that case is turned into an exception.
        using var proc = System.Diagnostics.Process.Start(psi) ?? throw new InvalidOperationException(StringTable.uw());
        ChildJobs.Adopt(proc, true);
        // The pid is recorded only when the current async flow has set a tracker bag.
        NodeTool.Tracker.Value?.Add(proc.Id);
        proc.StandardInput.Close();     // EOF: readers must not block on console input
        var captured = new StringBuilder();
        // Both handlers append to one builder under a lock because they fire on separate threads.
        // onLine runs outside the lock, so it may see stdout and stderr lines interleaved. A null
        // Data marks end of stream and is ignored.
        proc.OutputDataReceived += (_, d) => { if (d.Data is null) return; lock (captured) captured.AppendLine(d.Data); onLine?.Invoke(d.Data); };
        proc.ErrorDataReceived  += (_, d) => { if (d.Data is null) return; lock (captured) captured.AppendLine(d.Data); onLine?.Invoke(d.Data); };
        proc.BeginOutputReadLine(); proc.BeginErrorReadLine();

        await using var reg = ct.Register(() =>   // hard-kill node AND its children (grandchildren may hold open pipes)
        {
            try { if (!proc.HasExited) proc.Kill(entireProcessTree: true); } catch (Exception g) when (g is InvalidOperationException or System.ComponentModel.Win32Exception) { }
        });
        // Waits without the token, so that after a cancel-kill the process has really exited
        // before the cancellation exception is thrown.
        await proc.WaitForExitAsync(CancellationToken.None);
        ct.ThrowIfCancellationRequested();
        if (proc.ExitCode != 0)
        {
            // The name is the file name of the first argument, usually the script, e.g.
            // render.mjs.
            var name = Path.GetFileName(psi.ArgumentList.FirstOrDefault() ?? StringTable.qt());
            string full; lock (captured) full = captured.ToString();
            var all = full.Split('\n');
            // Drop noise frames from the log; anything still too long is elided in the middle.
            var tidy = string.Join('\n', all.Select(static l => l.TrimEnd('\r'))
                .Where(static l => !l.TrimStart().StartsWith(StringTable.sR(), StringComparison.Ordinal)
                                   && !(l.Length > 300 && l.Contains(StringTable.sQ(), StringComparison.Ordinal))));
            // Carriage returns are trimmed, and lines are dropped if they start with one marker or
            // are over 300 chars and contain another. A log over 20000 chars keeps its first and
            // last 10000 chars with a separator between them.
            Log.Warning(StringTable.uX(), name, proc.ExitCode,
                tidy.Length > 20000 ? tidy[..10000] + StringTable.ux() + tidy[^10000..] : tidy);
            // The exception summary is built from the unfiltered lines, not from the tidied log.
            throw new InvalidOperationException($"{name} failed (exit {proc.ExitCode}){SelviVan.Text.ToolFindings.Summary(all, 6, 4, 900)}");
        }
        // On success the merged stdout and stderr text is returned.
        string result; lock (captured) result = captured.ToString();
        return result;
    }
}
