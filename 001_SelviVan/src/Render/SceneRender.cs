using System.Diagnostics;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Media;
using SelviVan.Plan;
using SelviVan.Processes;
using SelviVan.Store;
using Resources;

namespace SelviVan.Render;

/// <summary>
/// The scene-by-scene render: each scene's clip is cached under its plan hash. Missing scenes render one
/// by one, or - when many are missing - the whole episode renders once and is split at the cuts.
/// Every clip's frame count is checked, then the clips are joined with -c copy into ONE mp4.
/// </summary>
public sealed partial class SceneRender(FfmpegTools tools, string renderDir)
{
    private readonly FfmpegTools _tools = tools;
    private readonly string _renderDir = renderDir;

    public const string Composition = "IxtaVelReview";

    /// <summary>
    /// Above this share of missing scenes, one full render is cheaper than rendering the scenes one by one.
    /// </summary>
    private const double PartialThreshold = 0.35;

    private static readonly string[] Flags =
    [
        StringTable.CachedText524(), StringTable.CachedText525(), StringTable.CachedText526(),
        StringTable.CachedText527(), StringTable.CachedText528(), StringTable.CachedText529(),
        StringTable.CachedText530(),
    ];

    /// <summary>
    /// Every character that is not a word character, dot or dash becomes '-', so scene ids are
    /// always usable in file names.
    /// </summary>
    private static string Slug(string id) => FileSlug().Replace(id, "-");

    public async Task<(string VoiceFile, string BuildKey)> BundleAsync(CancellationToken ct)
    {
        var ctx = EngineContext.Current;
        if (ctx.IsCustomer)
            return (EngineHost.Server(_renderDir).SiteUrl, ctx.BuildKey);

        var json = await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(_renderDir, "scripts/pack.ts"), null, ct);
        // The script can print log lines first, so only the last line that starts with '{' is read
        // as the result.
        var line = json.Split('\n').Last(l => l.TrimStart().StartsWith('{'));
        var o = PlanJson.ParseObject(line);
        return (PlanDoc.Str(o, "voiceFile"), PlanDoc.Str(o, "key"));
    }

    /// <summary>
    /// This build's key, as the pack script prints it. A <b>customer</b> build takes the key it was issued.
    /// </summary>
    public async Task<string> EngineKeyAsync(CancellationToken ct)
    {
        if (EngineContext.Current.IsCustomer)
            return EngineContext.Current.BuildKey;

        var json = await NodeTool.RunAsync(
            NodeTool.CreateToolStartInfo(_renderDir, "scripts/pack.ts", "--print-brand"), null, ct);
        return PlanDoc.Str(PlanJson.ParseObject(
            json.Split('\n').Last(l => l.TrimStart().StartsWith('{'))), "key");
    }

    public async Task<int> TotalFramesAsync(PlanDoc plan, CancellationToken ct)
    {
        var wav = Path.Combine(_renderDir, StringTable.CachedText308(), plan.VoiceFile ?? throw new InvalidDataException("đường dẫn giọng cần nhưng plan.json không có"));
        var clip = await FfprobeReader.ProbeAsync(_tools.Ffprobe, wav, ct);

        var trim = PlanJson.AsDouble(plan.Root["meta"]?["volumeTrim"]);
        // The trim can only shorten the voice, never lengthen it. For example, a 12.34 s voice at
        // 30 fps with volumeTrim 10 gives ceil(10 × 30) = 300 frames. Without a trim it gives
        // ceil(370.2) = 371.
        return (int)Math.Ceiling((trim is { } n ? Math.Min(clip.Duration, n) : clip.Duration) * plan.Fps);
    }

    /// <summary>
    /// Scene boundaries in FRAMES, and each scene's clip. The file name carries the hash, so the cache can
    /// never be mistaken for the plan that made it - a changed scene is a miss, and never deletes the
    /// clips of the scenes that stayed the same.
    /// </summary>
    public static IReadOnlyList<Segment> Segments(
        PlanDoc plan, PlanPaths paths, string engineKey, int totalFrames)
    {
        var cuts = plan.Boundaries(totalFrames);
        var list = new List<Segment>();
        var scenes = plan.Scenes.ToList();
        for (var i = 0; i < scenes.Count; i++)
        {
            var id = PlanDoc.SceneId(scenes[i]);
            var hash = PlanHash.ForScene(plan, i, engineKey);
            // Boundaries must return one more entry than there are scenes, since scene i runs from
            // cuts[i] up to cuts[i + 1].
            list.Add(new Segment(i, id, cuts[i], cuts[i + 1],
                hash, Path.Combine(paths.Segments, Slug(id) + "-" + hash + ".mp4")));
        }
        return list;
    }

    /// <summary>
    /// How many scenes have no cached clip for the current build key, out of all scenes.
    /// </summary>
    public async Task<(int Missing, int Total)> CountChangedAsync(PlanStore store, CancellationToken ct)
    {
        var plan = store.Load();
        var (_, key) = await BundleAsync(ct);
        if (EngineContext.Current.IsCustomer
            && TicketGate.Read(plan, HubConfig.Current) is { DungThu: true, Sample: false })
            key += EngineContext.WatermarkSalt;
        key += HostKey(store);
        var segs = Segments(plan, store.Paths, key, await TotalFramesAsync(plan, ct));
        return (segs.Count(s => !File.Exists(s.File)), segs.Count);
    }

    /// <summary>
    /// A customer build's first job: the licence must be good, and this episode must belong to the ticket.
    /// Returns whether the ticket is a trial one, whose clips carry the watermark.
    /// </summary>
    private static bool TicketWatermark(PlanStore store, PlanDoc plan)
    {
        if (!EngineContext.Current.IsCustomer) return false;
        var refusal = LicenseSession.Current.WhyNoRender();
        if (refusal is not null) throw new InvalidOperationException(refusal);
        var ticket = TicketGate.Read(plan, HubConfig.Current)
                     ?? throw new InvalidOperationException(Loc.Vi.CustomerNeedsTicket);
        var mine = TicketGate.EpisodeId(
            ChannelStore.OfEpisode(store.Paths.Root)?.Code ?? "",
            plan.Slug, store.Cues.Select(c => c.Text));
        // The episode id is derived from the channel code, the plan slug and the cue texts, so
        // editing any of them makes the ticket stop matching.
        if (mine != ticket.TapId) throw new InvalidOperationException(Loc.Vi.CustomerNeedsTicketHint);
        return ticket.DungThu && !ticket.Sample;
    }

    private static Channel? Channel(PlanStore store)
        => EngineContext.Current.IsCustomer ? ChannelStore.OfEpisode(store.Paths.Root) : null;

    /// <summary>
    /// The host part of the build key: a hash of the channel's branding overrides, or nothing without a channel.
    /// </summary>
    private static string HostKey(PlanStore store)
    {
        var ch = Channel(store);
        // Without a channel the key gets nothing added, so non-customer builds share cache names
        // regardless of theme.
        return ch is null ? ""
            : EngineContext.HostTag
              + Hashing.Short(Theme.Overrides(ch).ToJsonString());
    }

    /// <summary>
    /// Writes the plan the render reads as its props, with the watermark flag and the channel's theme.
    /// </summary>
    private static string StagedPath(PlanStore store, PlanDoc plan, bool watermark = false)
    {
        Directory.CreateDirectory(store.Paths.Segments);
        var path = Path.Combine(store.Paths.Segments,
            $"{StringTable.CachedText520()}{plan.Rev}{StringTable.CachedText153()}");
        // The plan is cloned so that the watermark and theme edits stay out of the loaded plan.
        var root = plan.Root.DeepClone().AsObject();
        if (root["meta"] is JsonObject meta)
        {
            if (watermark)
                meta[StringTable.CachedText521()] = true;
            else
                meta.Remove(StringTable.CachedText521());
            var ch = Channel(store);
            if (ch is not null)
                meta[StringTable.CachedText522()] = Theme.PlanMeta(ch);
        }
        // The props file is named by plan revision and deleted after the render in BuildAsync.
        SafeFile.WriteAtomic(path, PlanJson.Write(new JsonObject { [StringTable.CachedText523()] = root }, false), null);
        return path;
    }

    /// <summary>
    /// A scene whose clip is not in the cache yet.
    /// </summary>
    private static bool Missing(Segment s) => !File.Exists(s.File);

    public async Task<BuildResult> BuildAsync(PlanStore store, bool full,
        IProgress<RenderProgress>? progress, CancellationToken ct)
    {
        var sw = Stopwatch.StartNew();

        var plan = store.Load();

        // The licence is refreshed first so that WhyNoRender judges its current state.
        if (EngineContext.Current.IsCustomer)
            await LicenseSession.Current.RefreshAsync(ct);

        // The licence and ticket are checked before any packing or rendering, so a refused build
        // does no work.
        var watermark = TicketWatermark(store, plan);
        progress?.Report(new RenderProgress(Loc.Vi.PackingVoice, 0));
        var (voiceFile, buildKey) = await BundleAsync(ct);
        // The salt is added only when the ticket is a trial and not a sample, matching
        // TicketWatermark's result.
        if (watermark) buildKey += EngineContext.WatermarkSalt;    // never cache a clean clip's file name
        buildKey += HostKey(store);                                // nor a branded one with a clean clip's

        var totalFrames = await TotalFramesAsync(plan, ct);
        var segments = Segments(plan, store.Paths, buildKey, totalFrames);
        Directory.CreateDirectory(store.Paths.Segments);

        var miss = segments.Where(Missing).ToList();
        var temp = StagedPath(store, plan, watermark);
        try
        {
            // With 10 scenes, 4 missing scenes is more than 3.5, so the whole episode renders.
            // With 3 missing, only those three render. A full render rewrites every clip, cached
            // or not.
            if (full || miss.Count > PartialThreshold * segments.Count)
                await FullRenderAsync(store, voiceFile, temp, segments, totalFrames, plan.Fps, progress, ct);
            else
                await PartialRenderAsync(voiceFile, temp, miss, progress, ct);
        }
        finally
        {
            // Deleting the props file can fail without failing a build that otherwise succeeded.
            try { File.Delete(temp); } catch (IOException) { }
        }

        progress?.Report(new RenderProgress(Loc.Vi.Playable, 0.97));
        var episode = await AssembleAsync(store.Paths, segments, plan.Rev, totalFrames, ct);
        PruneSegments(store.Paths, segments, episode);

        // This repeats the branch condition above and must stay identical to it, or the rendered
        // and reused counts will not match what actually ran.
        var rendered = full || miss.Count > PartialThreshold * segments.Count
            ? segments.Count : miss.Count;
        return new BuildResult(episode, rendered, segments.Count - rendered, sw.Elapsed, rendered == segments.Count);
    }

    /// <summary>
    /// Renders the missing scenes one after another, each straight into its cache file, and checks each
    /// clip's frame count before the next one starts.
    /// </summary>
    private async Task PartialRenderAsync(string voiceFile, string propsFile, IReadOnlyList<Segment> missing,
        IProgress<RenderProgress>? progress, CancellationToken ct)
    {
        // Max(1) keeps the progress fraction from dividing by zero when no missing scene has any
        // frames.
        var total = Math.Max(1, missing.Sum(s => s.Frames));
        var done = 0;
        var sw = Stopwatch.StartNew();
        foreach (var segment in missing)
        {
            await CacheFile.EnsureAsync(segment.File, part =>
            {
                var args = new List<string>
                {
                    StringTable.CachedText890(), voiceFile, StringTable.CachedText2105(), part,
                    $"{StringTable.CachedText2106()}{segment.FromFrame}{StringTable.CachedText432()}{segment.ToFrame - 1}",
                    StringTable.CachedText2107() + propsFile,
                };
                args.AddRange(Flags);
                return NodeTool.RunAsync(NodeTool.Remotion(_renderDir, args.ToArray()), line =>
                {
                    if (ParseProgress(line) is not { } p) return;
                    // done counts the frames of the scenes already finished, so the fraction runs
                    // across all missing scenes, not just this one. The 0.95 factor leaves the
                    // rest of the bar for joining.
                    var fraction = (double)(done + p.Done) / total;
                    progress?.Report(new RenderProgress(
                        $"{StringTable.CachedText2108()}{done + p.Done}{StringTable.CachedText2109()}{total}",
                        fraction * 0.95, EtaOf(sw.Elapsed, fraction),
                        segment.FromFrame + p.Done, done + p.Done, total));
                }, ct);
            });
            await VerifySegmentAsync(segment, ct);
            // This only advances after the clip has passed its frame check, so progress never
            // counts a clip that was deleted.
            done += segment.Frames;
        }
    }

    /// <summary>
    /// Renders the whole episode once, splits it at the scene cuts and moves every piece into its cache file.
    /// </summary>
    private async Task FullRenderAsync(PlanStore store, string voiceFile, string propsFile,
        IReadOnlyList<Segment> segments, int totalFrames, int fps, IProgress<RenderProgress>? progress, CancellationToken ct)
    {
        var dir = store.Paths.Segments;
        var video = Path.Combine(dir,
            $"{StringTable.CachedText2132()}{Guid.NewGuid().ToString(StringTable.CachedText244())}.mp4");
        var startsFile = Path.Combine(dir,
            $"{StringTable.CachedText2133()}{Guid.NewGuid().ToString(StringTable.CachedText244())}{StringTable.CachedText1723()}");
        var splitDir = Path.Combine(dir,
            StringTable.CachedText2134() + Guid.NewGuid().ToString(StringTable.CachedText244()));
        var sw = Stopwatch.StartNew();
        try
        {
            // Each start is the scene's first frame less a quarter frame, in seconds. For example,
            // at 30 fps frame 90 gives 89.75 / 30 ≈ 2.9917 s, which lands just before the cut rather
            // than on its edge.
            var starts = segments.Skip(1).Select(s =>
                ((s.FromFrame - 0.25) / fps).ToString(StringTable.CachedText2102(), CultureInfo.InvariantCulture));
            await File.WriteAllTextAsync(startsFile, string.Join(StringTable.CachedText875(), starts), ct);

            var args = new List<string>
            {
                StringTable.CachedText890(), voiceFile, StringTable.CachedText2105(), video,
                StringTable.CachedText2107() + propsFile,
            };
            args.AddRange(Flags);
            var psi = NodeTool.Remotion(_renderDir, args.ToArray());
            psi.Environment[StringTable.CachedText2135()] = startsFile;
            await NodeTool.RunAsync(psi, line =>
            {
                if (ParseProgress(line) is not { } p) return;
                // Progress stops at 0.93 here, leaving room for the split and join steps that
                // follow.
                var fraction = (double)p.Done / Math.Max(1, p.Total);
                progress?.Report(new RenderProgress(
                    $"{StringTable.CachedText2108()}{p.Done}{StringTable.CachedText2109()}{p.Total}",
                    fraction * 0.93, EtaOf(sw.Elapsed, fraction), p.Done, p.Done, p.Total));
            }, ct);

            progress?.Report(new RenderProgress(StringTable.CachedText2136(), 0.94));
            Directory.CreateDirectory(splitDir);
            var cuts = string.Join(StringTable.CachedText875(),
                segments.Skip(1).Select(s => s.FromFrame.ToString(CultureInfo.InvariantCulture)));
            var (code, _, err) = await FfmpegProcess.RunToEndAsync(_tools.Ffmpeg,
                ["-y", StringTable.CachedText2001(), StringTable.CachedText2010(), "error", "-i", video,
                 StringTable.CachedText2004(), StringTable.CachedText2064(), "-c", "copy", "-f",
                 StringTable.CachedText2138(), StringTable.CachedText2139(), cuts,
                 StringTable.CachedText2140(), StringTable.CachedText654(),
                 StringTable.CachedText2141(), StringTable.CachedText2142(),
                 Path.Combine(splitDir, StringTable.CachedText2143())],
                TimeSpan.FromMinutes(10), ct);
            // A failed split stops the build before any piece is moved into the cache.
            if (code != 0) throw new InvalidOperationException(StringTable.CachedText2144() + FfmpegProcess.Short(err, 300));

            foreach (var segment in segments)
            {
                // Pieces are looked up by scene index, so the split must write one file per cut in
                // scene order.
                var piece = Path.Combine(splitDir, segment.Index.ToString(StringTable.CachedText2145()) + ".mp4");
                if (!File.Exists(piece))
                    throw new InvalidOperationException(
                        StringTable.CachedText2146() + segment.SceneId + StringTable.CachedText168());
                // Overwrite is needed because a full render may run while some of these cache
                // files already exist.
                File.Move(piece, segment.File, overwrite: true);
                await VerifySegmentAsync(segment, ct);
            }
        }
        finally
        {
            // The partial file next to the full video is removed too, in case the render stopped
            // halfway.
            foreach (var file in new[] { video, startsFile, CacheFile.PartOf(video) })
            {
                try { if (File.Exists(file)) File.Delete(file); } catch (IOException) { }
            }
            // Cleanup errors are swallowed so they can never hide the exception that caused the
            // failure.
            try { if (Directory.Exists(splitDir)) Directory.Delete(splitDir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// A clip with the wrong number of frames is not a clip: it would land on the wrong spot in the timeline.
    /// </summary>
    private async Task VerifySegmentAsync(Segment segment, CancellationToken ct)
    {
        var frames = await CountFramesAsync(segment.File, ct);
        if (frames == segment.Frames) return;
        // The bad clip is removed so the next build sees a miss and renders it again, instead of
        // reusing a wrong clip.
        try { File.Delete(segment.File); } catch (IOException) { }
        throw new InvalidOperationException(
            $"{StringTable.CachedText2115()}{segment.SceneId}{StringTable.CachedText2116()}{frames} frame, cần {segment.Frames} - bỏ");
    }

    /// <summary>
    /// Joins every scene's clip into the episode file, cached under the scenes' hashes, and checks its frame
    /// count against the timeline.
    /// </summary>
    private async Task<string> AssembleAsync(PlanPaths paths,
        IReadOnlyList<Segment> segments, long rev, int total, CancellationToken ct)
    {
        var list = Path.Combine(paths.Segments, $"{StringTable.CachedText2119()}{rev}{StringTable.CachedText1723()}");

        // The episode file name hashes every scene hash in order, so an unchanged set of scenes
        // reuses the joined episode, and any scene change gives a new name.
        var target = Path.Combine(paths.Segments, StringTable.CachedText2120()
            + Hashing.Short(string.Join(StringTable.CachedText1996(), segments.Select(s => s.Hash))) + ".mp4");

        await File.WriteAllLinesAsync(list,
            segments.Select(s => "file '" + s.File.Replace('\\', '/').Replace("'", "'\\''") + "'"),
            ct);
        try
        {
            await CacheFile.EnsureAsync(target, async part =>
            {
                var (code, _, err) = await FfmpegProcess.RunToEndAsync(_tools.Ffmpeg,
                    ["-y", StringTable.CachedText2001(), StringTable.CachedText2010(), "error",
                     "-f", "concat", "-safe", "0", "-i", list, "-c", "copy", part], TimeSpan.FromMinutes(10), ct);

                if (code != 0) throw new InvalidOperationException("Nối các cảnh thất bại:\n" + FfmpegProcess.Short(err, 300));
            });
        }
        finally { try { File.Delete(list); } catch (IOException) { } }

        // The check runs on cached episodes too, so a stale or truncated file is deleted and
        // reported instead of returned.
        var frames = await CountFramesAsync(target, ct);
        if (frames != total)
        {
            try { File.Delete(target); } catch (IOException) { }
            throw new InvalidOperationException(
                $"{StringTable.CachedText2121()}{frames} frame, cần {total}{StringTable.CachedText168()}");
        }
        return target;
    }

    /// <summary>
    /// Deletes every file in the segment folder that is neither a current scene clip nor the episode.
    /// </summary>
    private static void PruneSegments(PlanPaths paths, IReadOnlyList<Segment> segments, string episode)
    {
        // The comparison ignores case, so a path that differs from the current clip paths only in
        // case is kept rather than deleted.
        var keep = segments.Select(s => s.File).Append(episode).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var file in Directory.EnumerateFiles(paths.Segments, StringTable.CachedText207())
                     .Where(f => !keep.Contains(f)))
        {
            try { File.Delete(file); } catch (IOException) { }
        }
    }

    public async Task<int> CountFramesAsync(string file, CancellationToken ct)
    {
        var (code, output, err) = await FfmpegProcess.RunToEndAsync(_tools.Ffprobe, [
            "-v", "error", "-select_streams", "v:0",
            "-count_packets", "-show_entries", "stream=nb_read_packets", "-of", "csv=p=0", file
        ], TimeSpan.FromMinutes(2), ct);
        if (code != 0) throw new InvalidOperationException("ffprobe thất bại:\n" + FfmpegProcess.Short(err, 200));
        // Output that does not parse gives -1, which never matches an expected count, so the clip
        // or episode fails its check.
        return int.TryParse(output.Trim().TrimEnd(','), out var n) ? n : -1;
    }

    /// <summary>
    /// Remotion's "Rendered done/total" progress line, as numbers.
    /// </summary>
    private static (int Done, int Total)? ParseProgress(string line)
    {
        var m = RenderedRegex().Match(line);
        return m.Success
            ? (int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
               int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture))
            : null;
    }

    private static TimeSpan? EtaOf(TimeSpan elapsed, double fraction)
        => fraction > 0.01 ? TimeSpan.FromSeconds(elapsed.TotalSeconds * (1 - fraction) / fraction) : null;

    [GeneratedRegex(@"Rendered\s+(\d+)/(\d+)")]
    private static partial Regex RenderedRegex();

    [GeneratedRegex(@"[^\w.-]")]
    private static partial Regex FileSlug();
}
