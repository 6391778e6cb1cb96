/*
 * Builds one loudness-normalized audio mix for a plan and caches it on disk. Parts collects the
 * voice track and each scene subtitle's audio file as AudioPart entries. EnsureAsync hashes those
 * parts and the targets into a file name, and reuses an existing mix with its JSON sidecar or
 * calls NormalizeAsync. NormalizeAsync has ConcatAudioAsync delay, gain and combine the parts into
 * a raw file, runs an analysis pass, then renders and re-measures through MeasureAsync, adjusting
 * a correction until the loudness is within tolerance or attempts run out. Temporary files are
 * removed when normalization ends.
 */
using System.Text;
using System.Text.RegularExpressions;
using SelviVan.Media;
using SelviVan.Plan;
using Resources;
using Serilog;

namespace SelviVan.Render;

/// <summary>
/// EBU R128 loudness toolkit. Each part is gain-staged and delayed to its scene start, summed, then run
/// through a two-pass loudnorm so the mix lands on the target in LUFS with a true-peak ceiling.
/// </summary>
public static partial class AudioMixer
{
    /// <summary>
    /// Part of the cache key in EnsureAsync, so changing it gives every mix a new file name.
    /// </summary>
    public const int Version = 2;
    public const double TargetLufs = -14;
    public const double TargetTruePeak = -1.0;

    /// <summary>
    /// Allowed distance in LU between measured integrated loudness and TargetLufs before
    /// NormalizeAsync stops re-rendering.
    /// </summary>
    private const double LufsTolerance = 0.2;
    /// <summary>
    /// NormalizeAsync renders at most MaxAttempts + 1 times (attempts 0, 1 and 2) and keeps the
    /// last result even if it is still outside tolerance.
    /// </summary>
    private const int MaxAttempts = 2;

    /// <summary>
    /// Invariant culture with up to three decimals: -14 gives "-14.0" and 1.23456 gives "1.235", so
    /// cache keys and filter arguments never carry locale decimal commas.
    /// </summary>
    static string Format(double d) => d.ToString("0.0##", Inv);

    /// <summary>The non-silent mix inputs of a plan, with relative paths resolved against <paramref name="publicDir"/>.</summary>
    public static List<AudioPart> Parts(PlanDoc plan, string publicDir)
    {
        // Part order fixes the input indexes in ConcatAudioAsync; files missing on disk are
        // skipped rather than failing the mix.
        List<AudioPart> parts = [];
        // The voice track starts at 0 s with 0 dB gain and is the only part flagged true.
        if (plan.VoiceFile is { } voice && File.Exists(Path.Combine(publicDir, voice)))
            parts.Add(new AudioPart(Path.Combine(publicDir, voice), 0, 0, true));
        foreach (var obj in plan.Scenes)
            foreach (var sub in (obj[PlanDoc.K.Subtitles] as System.Text.Json.Nodes.JsonArray ?? [])
                     .OfType<System.Text.Json.Nodes.JsonObject>())
            {
                var rel = PlanDoc.Str(sub, PlanDoc.K.AudioFile);
                // Volume defaults to 1 and is clamped to 0.001..1 before conversion to dB: 0.5
                // gives about -6.02 dB, 0 or less gives -60 dB, and anything above 1 gives 0 dB.
                if (rel != null && File.Exists(Path.Combine(publicDir, rel)))
                    parts.Add(new AudioPart(Path.Combine(publicDir, rel),
                        PlanDoc.Num(sub, PlanDoc.K.StartInVideo),
                        20 * Math.Log10(Math.Clamp(PlanDoc.Num(sub, PlanDoc.K.AudioVolume, 1), 0.001, 1)),
                        false));
            }
        return parts;
    }

    public static async Task<(string Path, Loudness Loudness)> EnsureAsync(
        FfmpegTools tools, IReadOnlyList<AudioPart> parts, double total, string dir, CancellationToken ct)
    {
        // The key covers the version, total length and targets, plus each part's path, file stamp,
        // start, gain and voice flag, so any change yields a different mix file name.
        var key = Hashing.Short($"{StringTable.CachedText1998()}{Version}|{Format(total)}|{Format(TargetLufs)}|{Format(TargetTruePeak)}|"
                                + string.Join(";", parts.Select(p => $"{p.Path}|{Hashing.Stamp(p.Path)}|{Format(p.AtS)}|{Format(p.GainDb)}|{p.Voice}")));
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, $"mix-{key}{StringTable.CachedText1719()}");
        var sidecar = path + ".json";
        // Both the mix and its sidecar must exist; a mix without its loudness record is rendered
        // again.
        if (File.Exists(path) && File.Exists(sidecar))
        {
            try { return (path, PlanJson.Deserialize<Loudness>(File.ReadAllText(sidecar))!); }
            catch (Exception ex) when (ex is System.Text.Json.JsonException or InvalidDataException)
            { /* bad sidecar — fall through and re-mix, which rewrites both */ }
        }

        // Removes other mix files in dir that match the part-file pattern, sparing any whose path
        // starts with the current mix path; IOException from a locked file is ignored.
        foreach (var stale in Directory.EnumerateFiles(dir, $"mix-*{CacheFile.PartGlob}")
                     .Where(f => !f.StartsWith(path, StringComparison.OrdinalIgnoreCase)))
            try { File.Delete(stale); } catch (IOException) { }

        // The sidecar is written only after NormalizeAsync has moved the finished mix into place,
        // so a failed render leaves no sidecar.
        var loudness = await NormalizeAsync(tools, parts, total, path, ct);
        File.WriteAllText(sidecar, PlanJson.Serialize(loudness, true));
        return (path, loudness);
    }

    private static async Task<Loudness> NormalizeAsync(
        FfmpegTools tools, IReadOnlyList<AudioPart> parts, double total, string output, CancellationToken ct)
    {
        var dir = Path.GetDirectoryName(output)!;
        // Eight hex characters of a fresh GUID make the raw mix and filter script names unique to
        // this call.
        var tag = Guid.NewGuid().ToString("N")[..8];
        var raw = Path.Combine(dir, $"mixraw-{tag}{StringTable.CachedText1719()}");
        var filter = Path.Combine(dir, $"mixflt-{tag}.txt");
        var part = CacheFile.PartOf(output);
        try
        {
            // With no parts, a lavfi source of length total is rendered directly, and fixed
            // -70/-70/0 loudness is returned without measuring.
            if (parts.Count == 0)
            {
                await RunFfmpegAsync(tools, [
                    StringTable.CachedText2009(), "-hide_banner", StringTable.CachedText2010(), StringTable.CachedText2011(),
                    "-f", "lavfi", "-t", Format(total), "-i", StringTable.CachedText2031(),
                    StringTable.CachedText2024(), StringTable.CachedText2025(), part,
                ], StringTable.CachedText2032(), ct);
                File.Move(part, output, overwrite: true);
                return new Loudness(-70, -70, 0);
            }

            await ConcatAudioAsync(tools, parts, total, raw, filter, ct);

            // This peak value is used in both loudnorm passes. Lowered by 0.3 dB, it is also
            // converted to a linear factor in the final chain: -1.8 dB gives about 0.813.
            var peak = -1.5;
            var firstPass = $"{StringTable.CachedText2033()}{Format(TargetLufs)}{StringTable.CachedText2034()}{Format(peak)}{StringTable.CachedText2035()}";
            // Analysis-only pass: output goes to the null muxer, and the measurements are read
            // from stderr.
            var (code, _, stderr) = await FfmpegProcess.RunToEndAsync(tools.Ffmpeg, [
                "-hide_banner", "-i", raw, "-af", firstPass, "-f", "null", "-",
            ], TimeSpan.FromMinutes(10), ct);
            if (code != 0)
                throw new InvalidOperationException(StringTable.CachedText2036() + FfmpegProcess.Short(stderr, 200));

            // ExtractJson takes the text between the last '{' and the last '}' of stderr and
            // returns null when that text does not parse.
            var measured = ExtractJson(stderr);
            var inputLoudness = measured?[StringTable.CachedText2037()]?.ToString();
            // With usable measurements, the measured values are fed into the second pass;
            // otherwise the first-pass filter is reused with one substitution.
            var secondPass = measured != null && inputLoudness != null && inputLoudness != StringTable.CachedText2038()
                ? $"{StringTable.CachedText2033()}{Format(TargetLufs)}{StringTable.CachedText2034()}{Format(peak)}"
                  + $"{StringTable.CachedText2039()}{measured[StringTable.CachedText2037()]}"
                  + $"{StringTable.CachedText2040()}{measured[StringTable.CachedText2041()]}"
                  + $"{StringTable.CachedText2042()}{measured[StringTable.CachedText2043()]}"
                  + $"{StringTable.CachedText2044()}{measured[StringTable.CachedText2045()]}"
                  + $"{StringTable.CachedText2046()}{measured[StringTable.CachedText2047()]}{StringTable.CachedText2048()}"
                : firstPass.Replace(StringTable.CachedText2049(), StringTable.CachedText66(), StringComparison.Ordinal);

            // The fade is a quarter of the total, capped at 1 s: a 2 s total fades from 1.5 s for
            // 0.5 s, and a 10 s total fades from 9 s for 1 s.
            var fade = Math.Min(1.0, total / 4);
            double correction = 0;
            // Each attempt renders again from raw with the accumulated correction, then measures
            // the rendered part file.
            for (var attempt = 0; ; attempt++)
            {
                var chain = $"{secondPass}{StringTable.CachedText2050()}{Format(correction)}"
                            + $"{StringTable.CachedText2051()}{Format(Math.Pow(10, (peak - 0.3) / 20))}"
                            + $"{StringTable.CachedText2052()}{Format(Math.Max(0, total - fade))}"
                            + $"{StringTable.CachedText2053()}{Format(fade)}"
                            + $"{StringTable.CachedText2054()}{Format(total)}{StringTable.CachedText2017()}{Format(total)}";
                await RunFfmpegAsync(tools, [
                    StringTable.CachedText2009(), "-hide_banner", StringTable.CachedText2010(), StringTable.CachedText2011(),
                    "-i", raw, "-af", chain,
                    StringTable.CachedText2021(), StringTable.CachedText2022(), StringTable.CachedText2023(), StringTable.CachedText529(),
                    StringTable.CachedText2024(), StringTable.CachedText2025(), part,
                ], StringTable.CachedText2055(), ct);
                var loudness = await MeasureAsync(tools.Ffmpeg, part, ct);
                // A positive offset means the mix is too quiet: a measured -14.5 gives an offset
                // of 0.5, beyond the 0.2 tolerance, so the correction becomes 0.5 and the render
                // is retried.
                var off = TargetLufs - loudness.Integrated;
                if (Math.Abs(off) <= LufsTolerance || attempt >= MaxAttempts)
                {
                    // Only the accepted render is moved to the final path, so an interrupted run
                    // leaves nothing under the cached name.
                    File.Move(part, output, overwrite: true);
                    Log.Information("Mixed {Out}: {Text} across {Parts} parts", Path.GetFileName(output), loudness.Text, parts.Count);
                    return loudness;
                }
                correction += off;
            }
        }
        finally
        {
            // Runs on success and on failure; after a successful move the part file no longer
            // exists, and the Exists check skips it.
            foreach (var t in new[] { raw, filter, part })
                try { if (File.Exists(t)) File.Delete(t); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Writes an ffmpeg filter graph to scriptPath and renders all parts into one raw file of total
    /// seconds; index i in the graph matches the i-th -i argument.
    /// </summary>
    private static async Task ConcatAudioAsync(
        FfmpegTools tools, IReadOnlyList<AudioPart> parts, double total, string output, string scriptPath, CancellationToken ct)
    {
        List<string> args = [StringTable.CachedText2009(), "-hide_banner", StringTable.CachedText2010(), StringTable.CachedText2011()];
        var graph = new StringBuilder();
        var duration = Format(total);
        for (var i = 0; i < parts.Count; i++)
        {
            var p = parts[i];
            args.AddRange(["-i", p.Path]);
            // Start time is rounded to whole milliseconds (AtS 2.5 gives 2500) and written twice,
            // separated by '|'.
            var delayMs = (long)Math.Round(p.AtS * 1000);
            graph.Append($"{StringTable.CachedText877()}{i}{StringTable.CachedText2012()}{Format(p.GainDb)}{StringTable.CachedText2013()}{delayMs}|{delayMs}{StringTable.CachedText1997()}{i}{StringTable.CachedText2014()}");
        }
        // With several parts, all input labels are joined and combined with the part count as a
        // parameter; a single part skips that step and gets only the duration settings. Both
        // branches end at the [out] label mapped below.
        graph.Append(parts.Count != 1
            ? $"{string.Concat(Enumerable.Range(0, parts.Count).Select(n => $"{StringTable.CachedText1997()}{n}{StringTable.CachedText878()}"))}"
              + $"{StringTable.CachedText2015()}{parts.Count}{StringTable.CachedText2016()}{duration}{StringTable.CachedText2017()}{duration}[out]"
            : $"{StringTable.CachedText2019()}{duration}{StringTable.CachedText2017()}{duration}[out]");
        // Written as UTF-8 without a byte-order mark, so no BOM bytes come before the first filter
        // in the script.
        await File.WriteAllTextAsync(scriptPath, graph.ToString(), new UTF8Encoding(false), ct);
        args.AddRange([
            StringTable.CachedText2020(), scriptPath, "-map", "[out]",
            StringTable.CachedText2021(), StringTable.CachedText2022(), StringTable.CachedText2023(), StringTable.CachedText529(),
            StringTable.CachedText2024(), StringTable.CachedText2025(), output,
        ]);
        await RunFfmpegAsync(tools, args, StringTable.CachedText2026(), ct);
    }

    /// <summary><c>ffmpeg ebur128</c> prints the file's integrated loudness, true peak (<c>peak=true</c>) and
    /// loudness range on completion.</summary>
    public static async Task<Loudness> MeasureAsync(string ffmpeg, string file, CancellationToken ct)
    {
        // The exit code is discarded; a failed run prints no summary, and ParseEbur128 then
        // returns -70 defaults.
        var (result, _, stderr) = await FfmpegProcess.RunToEndAsync(ffmpeg, [
            "-hide_banner", "-nostats", "-i", file,
            "-map", StringTable.CachedText2005(),
            "-af", "ebur128=peak=true",
            "-f", "null", "-",
        ], TimeSpan.FromMinutes(10), ct);
        return ParseEbur128(stderr);
    }

    /// <summary>Reads the three central numbers <c>ffmpeg ebur128</c> prints at the end of its summary:
    /// <c>I: -16.0 LUFS</c>, <c>Peak: -1.5 dBFS</c>, <c>LRA: 11.4 LU</c>. Absent/old outputs degrade to
    /// <c>-70</c> defaults rather than throwing.</summary>
    public static Loudness ParseEbur128(string log)
    {
        // Only the text after the last "Summary:" is searched, so per-frame lines earlier in the
        // log cannot match; without that marker the whole log is searched.
        var tail = log.LastIndexOf("Summary:", StringComparison.Ordinal);
        var summary = tail >= 0 ? log[tail..] : log;
        return new(ExtractValue(summary, Integrated()), ExtractValue(summary, Peak()), ExtractValue(summary, Range()));
    }

    private static System.Text.Json.Nodes.JsonObject? ExtractJson(string text)
    {
        // The last '{' and the last '}' bound the final JSON object; a '}' that comes before the
        // last '{' yields null.
        var open = text.LastIndexOf('{');
        var close = text.LastIndexOf('}');
        if (open < 0 || close <= open) return null;
        try { return System.Text.Json.Nodes.JsonNode.Parse(text[open..(close + 1)]) as System.Text.Json.Nodes.JsonObject; }
        catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>Group 1 also captures <c>-inf</c> for an all-silent file, which <c>double.TryParse</c> rejects;
    /// <see cref="MeasureAsync"/> depends on these never throwing.</summary>
    [GeneratedRegex(@"I:\s+(-?[\d.]+|-inf) LUFS")] private static partial Regex Integrated();
    /// <summary>
    /// Same shape as Integrated, for the true-peak line in dBFS.
    /// </summary>
    [GeneratedRegex(@"Peak:\s+(-?[\d.]+|-inf) dBFS")] private static partial Regex Peak();
    /// <summary>
    /// Unlike the two patterns above, LRA has no -inf alternative.
    /// </summary>
    [GeneratedRegex(@"LRA:\s+(-?[\d.]+) LU")] private static partial Regex Range();

    /// <summary>
    /// Shared by Format and ExtractValue, so numbers are written and read with '.' decimals.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    internal static double ExtractValue(string text, System.Text.RegularExpressions.Regex pattern)
    {
        // No match, or a capture that does not parse, yields -70 instead of an exception.
        var m = pattern.Match(text);
        return m is { Success: true } && double.TryParse(m.Groups[1].Value, System.Globalization.NumberStyles.Float, Inv, out var value) ? value : -70;
    }

    private static async Task RunFfmpegAsync(FfmpegTools tools, List<string> args, string label, CancellationToken ct)
    {
        // Rendering runs get 15 minutes, against 10 for the analysis and measuring runs; a
        // non-zero exit code throws with the label and shortened stderr.
        var (code, _, stderr) = await FfmpegProcess.RunToEndAsync(tools.Ffmpeg, args, TimeSpan.FromMinutes(15), ct);
        if (code != 0)
            throw new InvalidOperationException($"ffmpeg mix {label} failed: {FfmpegProcess.Short(stderr, 400)}");
    }
}
