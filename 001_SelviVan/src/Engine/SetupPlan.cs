using System.Diagnostics;
using SelviVan.Hub;

namespace SelviVan.Engine;

/// <summary>
/// Setting up this machine: a check of the machine, the local model runner and its models, each
/// fetched once and remembered by a marker in the machine folder, so a run that stops resumes
/// where it stopped. Claude Code is installed by the user; its step only says whether it is there.
/// </summary>
public sealed class SetupPlan(EngineContext engine)
{
    public const string Probe = "probe";
    public const string Ollama = "ollama";
    public const string Embed = "embed";
    public const string Rerank = "rerank";
    public const string Llm = "llm";
    public const string Claude = "claude";
    /// <summary>Joining the render site, which can run once Remotion's runtime is installed.</summary>
    public const string Join = "join";
    const string BigModel = "big-model";
    const double Gb = 1024d * 1024 * 1024;

    static readonly HttpClient Http = new() { Timeout = Timeout.InfiniteTimeSpan };

    /// <summary>Minutes each download takes on an ordinary line, for the estimate.</summary>
    static readonly Dictionary<string, double> Minutes = new()
    {
        [Ollama] = 2, [Embed] = 3, [Rerank] = 1, [Llm] = 4,
    };

    public IReadOnlyList<SetupStep> Steps { get; } =
    [
        new(Probe, "Machine check", "Memory, disk and processor.", true),
        new(Ollama, "Ollama", "The local model runner.", true),
        new(Embed, "Embedding model", "Finds related passages.", true),
        new(Rerank, "Reranking model", "Orders what was found.", true),
        new(Llm, "Language model", "Writes on this machine.", true),
        new(Claude, "Claude Code", "Install it from https://claude.com/download and sign in.", false),
    ];

    string Marker(string key) => Path.Combine(engine.MachineDir, "setup", key + ".done");
    string ModelFile(string key) => Path.Combine(engine.MachineDir, "models", key);
    /// <summary>The setup files come from the maker's server, the hub.</summary>
    static string Url(string key) => $"{HubConfig.Current.BaseUrl.TrimEnd('/')}/setup/{key}";

    public bool StepDone(string key) => key switch
    {
        Claude => ClaudeFound(),
        Join => new SiteJoin(engine).RemotionVersion() is not null,
        _ => File.Exists(Marker(key)),
    };

    /// <summary>Every step but Claude's is done.</summary>
    public bool IsComplete() => Steps.Where(s => s.Key != Claude).All(s => StepDone(s.Key));

    public MachineCheck Check()
    {
        var ram = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / Gb;
        var root = Path.GetPathRoot(Path.GetFullPath(engine.MachineDir)) ?? "/";
        var free = new DriveInfo(root).AvailableFreeSpace / Gb;
        var minutes = Minutes.Where(m => !StepDone(m.Key)).Sum(m => m.Value);
        var warnings = new List<string>();
        if (ram < 8) warnings.Add("Less than 8 GB of memory: the local models will be slow.");
        if (free < 20) warnings.Add("Less than 20 GB free on the disk.");
        return new MachineCheck(Math.Round(ram, 1), Math.Round(free, 1), Environment.ProcessorCount, "", minutes, string.Join(" ", warnings));
    }

    public async Task RunAsync(string key, IProgress<SetupProgress> progress, CancellationToken ct)
    {
        switch (key)
        {
            case Probe:
                Check();
                break;
            case Claude:
                if (!ClaudeFound())
                    throw new InvalidOperationException("Claude Code is not installed: get it from https://claude.com/download, then sign in.");
                return;
            case Ollama or Embed or Rerank or Llm:
                await DownloadAsync(Url(key), ModelFile(key), (f, text) => progress.Report(new SetupProgress(key, f, text)), ct);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(key), key, null);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Marker(key))!);
        File.WriteAllText(Marker(key), DateTime.UtcNow.ToString(EngineSchema.Stamp));
        progress.Report(new SetupProgress(key, 1, ""));
    }

    /// <summary>The large model is fetched once, in the background, after setup.</summary>
    public Task FetchBigModelAsync(CancellationToken ct) =>
        File.Exists(ModelFile(BigModel)) ? Task.CompletedTask : DownloadAsync(Url(BigModel), ModelFile(BigModel), null, ct);

    /// <summary>
    /// Fetches <paramref name="url"/> into <paramref name="file"/> through a side file, so a broken
    /// download never leaves a file that looks whole. Progress gets the fraction and the speed.
    /// </summary>
    public static async Task DownloadAsync(string url, string file, Action<double, string>? progress, CancellationToken ct)
    {
        using var response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();
        var total = response.Content.Headers.ContentLength;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
        var part = file + ".part";
        var clock = Stopwatch.StartNew();
        var last = TimeSpan.Zero;
        await using (var from = await response.Content.ReadAsStreamAsync(ct))
        await using (var to = File.Create(part))
        {
            var buffer = new byte[81920];
            long done = 0;
            int n;
            while ((n = await from.ReadAsync(buffer, ct)) > 0)
            {
                await to.WriteAsync(buffer.AsMemory(0, n), ct);
                done += n;
                // Reported twice a second at most.
                if (progress is null || clock.Elapsed - last < TimeSpan.FromMilliseconds(500)) continue;
                last = clock.Elapsed;
                progress(total is > 0 ? (double)done / total.Value : 0, $"{done / 1e6 / clock.Elapsed.TotalSeconds:0.0} MB/s");
            }
        }
        File.Move(part, file, overwrite: true);
    }

    static bool ClaudeFound() =>
        (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .Any(dir => new[] { "claude.exe", "claude.cmd", "claude" }.Any(name => File.Exists(Path.Combine(dir.Trim('"'), name))));
}
