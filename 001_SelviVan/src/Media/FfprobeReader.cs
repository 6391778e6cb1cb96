using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelviVan.Media;

/// <summary>What ffprobe reports about a media file. A file without a video stream has zero size and rate.</summary>
public sealed record MediaInfo(double Duration, int Width, int Height, double Fps, string VideoCodec, bool HasAudio);

public static class FfprobeReader
{
    /// <summary>Reads the container duration and the first video stream's size, rate and codec.</summary>
    public static async Task<MediaInfo> ProbeAsync(string ffprobeExe, string file, CancellationToken ct)
    {
        var (code, stdout, stderr) = await FfmpegProcess.RunToEndAsync(ffprobeExe,
            ["-v", "error", "-show_entries", "format=duration:stream=codec_type,codec_name,width,height,r_frame_rate",
             "-of", "json", file],
            TimeSpan.FromMinutes(1), ct);
        if (code != 0)
            throw new InvalidDataException($"ffprobe could not read {Path.GetFileName(file)}: {FfmpegProcess.Short(stderr, 200)}");

        JsonObject root;
        try { root = JsonNode.Parse(stdout) as JsonObject ?? throw new InvalidDataException("ffprobe printed no JSON object"); }
        catch (JsonException e) { throw new InvalidDataException("ffprobe printed unreadable JSON", e); }

        var streams = (root["streams"] as JsonArray ?? []).OfType<JsonObject>().ToList();
        var video = streams.FirstOrDefault(s => (string?)s["codec_type"] == "video");
        return new MediaInfo(
            Number((string?)root["format"]?["duration"]),
            (int?)video?["width"] ?? 0,
            (int?)video?["height"] ?? 0,
            Rate((string?)video?["r_frame_rate"]),
            (string?)video?["codec_name"] ?? "",
            streams.Any(s => (string?)s["codec_type"] == "audio"));
    }

    private static double Number(string? s) =>
        double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

    // ffprobe gives rates as a fraction, e.g. "30000/1001".
    private static double Rate(string? s)
    {
        var parts = (s ?? "").Split('/');
        if (parts.Length != 2) return Number(s);
        var den = Number(parts[1]);
        return den == 0 ? 0 : Number(parts[0]) / den;
    }
}
