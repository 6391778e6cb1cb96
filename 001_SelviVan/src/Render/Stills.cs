/*
 * Produces still images from a project plan: a poster per scene, single frames at a chosen scale,
 * and a grid sheet of frames from one scene. Posters can be grabbed straight from the source video
 * with one ffmpeg call per scene, or rendered through the scene bundle. Every bundle render goes
 * through RenderManyAsync, which writes a plan file and a job list into the Frames folder and runs
 * one Node tool over all jobs. Output names carry the frame, plan revision and scale, or a
 * per-scene hash for posters, so a file that already exists counts as done and is skipped.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using SelviVan.Media;
using SelviVan.Plan;
using SelviVan.Processes;
using SelviVan.Store;
using Resources;

namespace SelviVan.Render;

/// <summary>Still-image pipeline: thumbnails, a single frame, a contact sheet.</summary>
public sealed class Stills
{
    /// <summary>Thumbnail width / height are the project canvas scaled by this.</summary>
    public const double ThumbScale = 0.25;

    private FfmpegTools _tools;
    private string _renderDir;
    private readonly SceneRender _scenes;

    public Stills(FfmpegTools tools, string renderDir)
    {
        _tools = tools;
        _renderDir = renderDir;
        // SceneRender gets the same tools and render folder; here it is used only to obtain the
        // bundle.
        _scenes = new(_tools, _renderDir);
    }

    /// <summary>
    /// Deterministic thumb file name for a scene at a revision. Scene ids may
    /// contain '/'; '_' is the stand-in.
    /// </summary>
    public static string ThumbFile(PlanPaths paths, string sceneId, string hash) =>
        Path.Combine(paths.Thumbs, sceneId.Replace('/', '_') + "_" + hash + ".webp");

    /// <summary>Absolute frame a scene's poster is taken at (1.2s in, or its middle).</summary>
    public static int ThumbFrame(PlanDoc plan, JsonObject scene)
    {
        var start = PlanDoc.Start(scene);
        // A scene from 10s to 20s gives 10 + min(1.2, 5) = 11.2s; a scene from 10s to 11s gives
        // its middle, 10.5s.
        var mid = start + Math.Min(1.2, (PlanDoc.End(scene) - start) / 2);

        return plan.FrameOf(mid);
    }

    /// <summary>One <c>(sceneId, absolute frame, file path)</c> per scene.</summary>
    public static IEnumerable<(string SceneId, int Frame, string File)> Thumbs(PlanStore store, PlanDoc plan)
    {
        // The list is materialized so each scene's index can go to PlanHash.ForScene, which means
        // the hash depends on the scene's position as well as on the scene.
        var scenes = plan.Scenes.ToList();
        for (var i = 0; i < scenes.Count; i++)
        {
            var id = PlanDoc.SceneId(scenes[i]);
            yield return (id, ThumbFrame(plan, scenes[i]), ThumbFile(store.Paths, id, PlanHash.ForScene(plan, i, StringTable.CachedText66())));
        }
    }

    /// <summary>
    /// Takes every missing scene poster straight from the source video, one
    /// ffmpeg grab per scene; concurrent requests for the same file share one attempt.
    /// </summary>
    public async Task SeedThumbsAsync(PlanStore store, string video, CancellationToken ct)
    {
        var plan = store.Load();
        Directory.CreateDirectory(store.Paths.Thumbs);
        foreach (var (_, frame, file) in Thumbs(store, plan))
        {
            // Existing posters are skipped before any ffmpeg work; one ffmpeg failure throws and
            // leaves the remaining scenes unseeded.
            if (File.Exists(file))
            {
                continue;
            }

            await CacheFile.EnsureAsync(file, async path =>
            {
                // Seek time in seconds is frame / Fps, e.g. frame 336 at 28 fps gives 12.
                // Invariant culture keeps the decimal separator a dot whatever the locale.
                var seek = ((double)frame / plan.Fps).ToString(StringTable.CachedText452(), CultureInfo.InvariantCulture);
                // ffmpeg writes to the path EnsureAsync passes in, with a 30-second limit per
                // grab.
                var (code, _, err) = await FfmpegProcess.RunToEndAsync(_tools.Ffmpeg,
                    ["-hide_banner", "-loglevel", "error", "-y", StringTable.CachedText2620(), seek, "-i", video, "-frames:v", "1", StringTable.CachedText2087(), StringTable.CachedText2621(), path],
                    TimeSpan.FromSeconds(30), ct);
                if (code != 0)
                {
                    throw new InvalidOperationException(StringTable.CachedText2622() + FfmpegProcess.Short(err, 200));
                }
            });
        }
    }

    /// <summary>
    /// Renders every missing scene poster, cache-checked.
    /// </summary>
    /// <returns>How many posters this pass produced.</returns>
    public async Task<int> EnsureThumbsAsync(PlanStore store, IProgress<RenderProgress>? progress, CancellationToken ct)
    {
        var plan = store.Load();
        // Each missing poster becomes a job at ThumbScale, so all of them share one runner
        // process.
        var missing = Thumbs(store, plan).Where(t => !File.Exists(t.File))
            .Select(t => (t.Frame, t.File, ThumbScale)).ToList();
        if (missing.Count == 0)
        {
            // Nothing is missing, so this returns before any bundle is built.
            return 0;
        }

        await RenderManyAsync(store, plan, missing, progress, ct);
        // The count is the number of jobs queued, not the number of "still" lines the tool
        // reported.
        return missing.Count;
    }

    /// <summary>Writes one poster at <paramref name="scale"/> of the project canvas.</summary>
    public async Task<string> RenderFrameAsync(PlanStore store, int frame, double scale, CancellationToken ct, PlanDoc? plan = null)
    {
        // Callers that already hold a loaded plan can pass it in and skip the reload.
        plan ??= store.Load();
        // Frame 120 at revision 7 and scale 0.5 gives f120_g7_50.webp; the percent is truncated,
        // so 1/3 becomes 33.
        var file = Path.Combine(store.Paths.Frames,
            $"f{frame}_g{plan.Rev}_{(int)(scale * 100)}.webp");
        if (!File.Exists(file))
        {
            await RenderManyAsync(store, plan, [(frame, file, scale)], null, ct);
        }

        return file;
    }

    /// <param name="n">Target number of cells, spread evenly over the scene.</param>
    public async Task<string> ContactSheetAsync(PlanStore store, string sceneId, int n, CancellationToken ct)
    {
        var plan = store.Load();
        var scene = plan.FindScene(sceneId) ?? throw new KeyNotFoundException($"no scene '{sceneId}'");
        var from = plan.FrameOf(PlanDoc.Start(scene));
        var to = plan.FrameOf(PlanDoc.End(scene));
        // Spreads n indices from `from` to `to - 1`: from 100, to 200, n 5 gives 100, 124, 149,
        // 174, 199. With n of 1 the divisor is clamped to 1 and only `from` is used.
        int Frame(int i) => from + ((to - from - 1) * i) / Math.Max(1, n - 1);

        // Short scenes can yield repeated frames, so the sheet may end up with fewer cells than n.
        var frames = Enumerable.Range(0, n).Select(Frame).Distinct().ToList();
        var sheet = Path.Combine(store.Paths.Frames,
            $"sheet_{sceneId.Replace('/', '_')}_g{plan.Rev}_{n}.webp");
        if (File.Exists(sheet))
        {
            return sheet;
        }

        // Tiles render at a third of the canvas under a shared "_tile" name per revision, so
        // sheets of the same revision reuse them.
        var jobs = frames.Select(f => (f, Path.Combine(store.Paths.Frames, $"f{f}_g{plan.Rev}_tile.webp"), 1.0 / 3))
            .Where(j => !File.Exists(j.Item2)).ToList();
        if (jobs.Count > 0)
        {
            await RenderManyAsync(store, plan, jobs, null, ct);
        }

        var cols = Math.Min(4, frames.Count);
        // Up to four columns; six frames give 4 columns and 2 rows.
        var rows = (int)Math.Ceiling(frames.Count / (double)cols);
        var inputs = frames.SelectMany(f => new[] { "-i", Path.Combine(store.Paths.Frames, $"f{f}_g{plan.Rev}_tile.webp") }).ToList();
        var tiles = string.Concat(Enumerable.Range(0, frames.Count).Select(i => $"[{i}:v]"));
        // Cell i sits at x = (i % cols) * 640 and y = (i / cols) * 360, so cell 5 with 4 columns
        // lands at 640_360.
        var filter = $"{tiles}xstack=inputs={frames.Count}:layout={string.Join("|", Enumerable.Range(0, frames.Count).Select(i => $"{i % cols * 640}_{i / cols * 360}"))}[out]";
        if (frames.Count == 1)
        {
            // A single input is passed straight through with copy instead of xstack.
            filter = "[0:v]copy[out]";
        }

        var (code, _, err) = await FfmpegProcess.RunToEndAsync(_tools.Ffmpeg,
            ["-hide_banner", "-loglevel", "error", "-y", ..inputs, "-filter_complex", filter, "-map", "[out]", "-frames:v", "1", sheet],
            TimeSpan.FromMinutes(1), ct);
        // The row count is used only in the error message.
        return code == 0
            ? sheet
            : throw new InvalidOperationException($"contact sheet failed ({rows}): " + FfmpegProcess.Short(err, 200));
    }

    /// <summary>
    /// Renders a set of stills through ONE bundle and one runner process.
    /// </summary>
    private async Task RenderManyAsync(PlanStore store, PlanDoc plan, IReadOnlyList<(int Frame, string File, double Scale)> jobs, IProgress<RenderProgress>? progress, CancellationToken ct)
    {
        // The first item of the bundle result is the build value handed to the runner.
        var build = (await _scenes.BundleAsync(ct)).Item1;
        Directory.CreateDirectory(store.Paths.Frames);
        // Eight hex characters of a new GUID give each call its own temp file names, so concurrent
        // renders don't overwrite each other's spec.
        var nonce = Guid.NewGuid().ToString("N")[..8];
        var spec = Path.Combine(store.Paths.Frames, "thumbs-" + nonce + ".json");
        var runner = Path.Combine(store.Paths.Frames, "thumbs-" + nonce + ".ts");
        var list = new JsonArray();
        foreach (var (frame, file, scale) in jobs)
            list.Add(new JsonObject { ["frame"] = frame, ["out"] = file, ["scale"] = scale });
        try
        {
            SafeFile.WriteAtomic(spec, plan.ToJson(false));
            // Despite its .ts extension, the runner file holds JSON that names the build, points
            // "bundle" at the plan spec, and lists the frame jobs.
            SafeFile.WriteAtomic(runner, PlanJson.Write(new JsonObject { ["build"] = build, ["bundle"] = spec, ["frames"] = list }, true));
            var rendered = 0;
            // Each stdout line beginning with "still " counts as one finished still; 3 of 12
            // reports 0.25.
            await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(_renderDir, "stills-many.ts", [runner]), line =>
            {
                if (!line.StartsWith("still ", StringComparison.Ordinal))
                {
                    return;
                }
                rendered++;
                progress?.Report(new($"Rendering thumbnails {rendered}/{jobs.Count}…", (double)rendered / jobs.Count));
            }, ct);
        }
        finally
        {
            // Both temp files are removed even after a failure or cancellation; an IOException
            // during deletion is ignored so it does not replace the original exception.
            foreach (var f in new[] { spec, runner })
            {
                try
                {
                    if (File.Exists(f))
                        File.Delete(f);
                }
                catch (IOException) { }
            }
        }
    }
}
