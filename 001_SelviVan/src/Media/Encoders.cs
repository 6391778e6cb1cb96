using System.Collections.Concurrent;

namespace SelviVan.Media;

/// <summary>
/// Encoder selection and the exact argument preset — shared by video export and
/// preview rendering. NVENC h264 when usable → libx264.
/// </summary>
public static class Encoders
{
    // Concurrent: probes may run from several tasks at once.
    private static readonly ConcurrentDictionary<string, bool> NvencUsableCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Is the GPU H.264 encoder usable? Renders one frame to null with h264_nvenc — failure = libx264 fallback.
    /// The result is cached per ffmpeg path.</summary>
    public static async Task<bool> NvencUsableAsync(string ffmpeg, CancellationToken ct = default)
    {
        // Both outcomes are cached, so a failed probe (including a timeout) keeps this ffmpeg path
        // on libx264 until the process restarts.
        if (NvencUsableCache.TryGetValue(ffmpeg, out var cached))
            return cached;

        // A 1920x1080 frame is probed, not a tiny one, because NVENC can reject very small sizes,
        // which would give a false negative for real footage.
        var (code, _, stderr) = await FfmpegProcess.RunToEndAsync(
            ffmpeg,
            [
                "-hide_banner",
                "-f",
                "lavfi",
                "-i",
                "color=c=black:s=1920x1080:d=0.1:r=60",
                "-frames:v",
                "1",
                "-vf",
                "format=yuv420p",
                "-c:v",
                "h264_nvenc",
                "-f",
                "null",
                "-",
            ],
            TimeSpan.FromSeconds(30), ct);

        var ok = code == 0;
        if (!ok) Serilog.Log.Information("Encoders.NvencUsableAsync: h264_nvenc unavailable or errored: {diagnostic}", FfmpegProcess.Short(stderr, 160));

        // Concurrent first calls may each run the probe; the last result stored wins, which is
        // harmless because the probes are identical.
        NvencUsableCache[ffmpeg] = ok;
        return ok;
    }

    /// <summary>GPU allowed = NVENC H.264 when usable → libx264; GPU not allowed = libx264.</summary>
    public static async Task<string> PickAsync(string ffmpeg, bool allowGpu, CancellationToken ct)
    {
        if (!allowGpu) return "libx264";
        return await NvencUsableAsync(ffmpeg, ct) ? "h264_nvenc" : "libx264";
    }

    /// <summary>The one argument preset shared by preview and export, per encoder family.</summary>
    public static IReadOnlyList<string> Args(string encoder, bool preview, int fps)
    {
        // The encoder must match exactly; any other value, including "libx264", gets the libx264
        // preset.
        if (encoder == "h264_nvenc")
            return preview
                ? ["-c:v", "h264_nvenc", "-preset", "p1", "-rc", "vbr", "-cq", "1",
                   "-b:v", "16M", "-maxrate", "16M", "-bufsize", "0",
                   "-g", $"{fps * 2}", "-bf", "0"]
                : ["-c:v", "h264_nvenc", "-preset", "p5", "-rc", "vbr", "-cq", "18",
                   "-b:v", "0", "-maxrate", "50M", "-bufsize", "100M",
                   "-g", $"{fps * 2}", "-bf", "3"];

        // The export preset leaves B-frames at the libx264 default, while preview forces them to
        // 0.
        return preview
            ? ["-c:v", "libx264", "-preset", "ultrafast", "-crf", "1", "-g", $"{fps * 2}", "-bf", "0"]
            : ["-c:v", "libx264", "-preset", "veryslow", "-crf", "14", "-g", $"{fps * 2}"];
    }
}
