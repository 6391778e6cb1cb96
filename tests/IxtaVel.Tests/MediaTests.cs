/*
 * Tests the media helpers against a real ffmpeg found on PATH. TestMedia links ffmpeg and ffprobe
 * under .exe names in a temp folder, once per run, and lets FfmpegLocator pick them up; it then
 * generates short clips from lavfi sources. TestEpisode writes a plan with the given scenes and
 * opens its store. MediaTests checks probing, how the locator pairs the two tools, and CacheFile's
 * part-file handling.
 */
using System.Diagnostics;
using SelviVan.Media;
using SelviVan.Plan;
using SelviVan.Store;

namespace IxtaVel.Tests;

/// <summary>Debian's ffmpeg behind the Windows names FfmpegLocator looks for, and small media made with it.</summary>
internal static class TestMedia
{
    /// <summary>
    /// Lazy, so the links are made once, by the first test that needs them; First throws if either
    /// tool is not on PATH.
    /// </summary>
    private static readonly Lazy<FfmpegTools> tools = new(() =>
    {
        var dir = Directory.CreateTempSubdirectory("ixv-ff").FullName;
        foreach (var name in new[] { "ffmpeg", "ffprobe" })
        {
            var real = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
                .Select(d => Path.Combine(d, name)).First(File.Exists);
            // Symbolic links keep the real binaries but give them the .exe names the locator looks
            // for.
            File.CreateSymbolicLink(Path.Combine(dir, name + ".exe"), real);
        }
        return FfmpegLocator.Find(Path.Combine(dir, "ffmpeg.exe"), dir, "", dir)!;
    });

    public static FfmpegTools Tools => tools.Value;

    /// <summary>Runs ffmpeg to make a test file from lavfi sources and returns its path.</summary>
    public static string Make(string file, params string[] args)
    {
        var psi = new ProcessStartInfo(Tools.Ffmpeg) { RedirectStandardError = true };
        // The quiet and overwrite flags come first and the output file last, because ffmpeg
        // expects options before the output they apply to.
        foreach (var a in (string[])["-v", "error", "-y", .. args, file]) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi)!;
        // stderr is read to the end before WaitForExit so a full pipe cannot stall the child; its
        // text becomes the failure message.
        var err = p.StandardError.ReadToEnd();
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, err);
        return file;
    }

    /// <summary>
    /// With audio, a second lavfi input adds a sine tone encoded as AAC; without it the spread is
    /// empty and the clip has video only.
    /// </summary>
    public static string Video(string file, int seconds = 1, string size = "320x180", int fps = 30, bool audio = true) =>
        Make(file, ["-f", "lavfi", "-i", $"testsrc=size={size}:rate={fps}:duration={seconds}",
            .. audio ? (string[])["-f", "lavfi", "-i", $"sine=duration={seconds}", "-c:a", "aac"] : [],
            "-c:v", "libx264", "-preset", "ultrafast", "-pix_fmt", "yuv420p"]);
}

/// <summary>A render folder with one episode whose plan has the given scenes (id, start, end) at 30 fps.</summary>
internal sealed class TestEpisode : IDisposable
{
    /// <summary>
    /// Each episode gets its own temp render folder, which Dispose removes.
    /// </summary>
    public string RenderDir { get; } = Directory.CreateTempSubdirectory("ixv-render").FullName;
    public PlanStore Store { get; }

    public TestEpisode(params (string Id, double Start, double End)[] scenes)
    {
        var episode = Path.Combine(RenderDir, "ep");
        var paths = new PlanPaths(episode);
        Directory.CreateDirectory(paths.Dir);
        // Scene ids and times are written as given; fps is fixed at 30 and the slug at ep.
        File.WriteAllText(paths.Plan, PlanJson.Write(new System.Text.Json.Nodes.JsonObject
        {
            ["rev"] = 1,
            ["meta"] = new System.Text.Json.Nodes.JsonObject { ["fps"] = 30, ["slug"] = "ep" },
            ["scenes"] = new System.Text.Json.Nodes.JsonArray([.. scenes.Select(s =>
                (System.Text.Json.Nodes.JsonNode)new System.Text.Json.Nodes.JsonObject { ["id"] = s.Id, ["start"] = s.Start, ["end"] = s.End })]),
        }));
        // The store is opened on the episode folder, with the render folder as its project.
        Store = PlanStore.Open(episode, null, RenderDir);
    }

    public void Dispose()
    {
        Store.Dispose();
        // A folder that cannot be deleted is left behind rather than failing the test.
        try { Directory.Delete(RenderDir, true); } catch (IOException) { }
    }
}

public class MediaTests
{
    [Fact]
    public async Task ProbeGivesDurationSizeRateCodecAndAudio()
    {
        var dir = Directory.CreateTempSubdirectory("ixv-probe").FullName;
        var clip = await FfprobeReader.ProbeAsync(TestMedia.Tools.Ffprobe,
            TestMedia.Video(Path.Combine(dir, "a.mp4"), fps: 25), CancellationToken.None);
        // Duration is compared within 0.1 s; the other properties must match exactly.
        Assert.Equal(1.0, clip.Duration, 0.1);
        Assert.Equal((320, 180, 25.0, "h264", true), (clip.Width, clip.Height, clip.Fps, clip.VideoCodec, clip.HasAudio));

        // A voice file has no picture: its size and rate are zero.
        var voice = await FfprobeReader.ProbeAsync(TestMedia.Tools.Ffprobe,
            TestMedia.Make(Path.Combine(dir, "v.wav"), "-f", "lavfi", "-i", "sine=duration=2"), CancellationToken.None);
        Assert.Equal((2.0, 0, 0.0, true), (Math.Round(voice.Duration, 1), voice.Width, voice.Fps, voice.HasAudio));

        // A file that is not media makes ProbeAsync throw InvalidDataException.
        File.WriteAllText(Path.Combine(dir, "x.mp4"), "not a video");
        await Assert.ThrowsAsync<InvalidDataException>(() =>
            FfprobeReader.ProbeAsync(TestMedia.Tools.Ffprobe, Path.Combine(dir, "x.mp4"), CancellationToken.None));
    }

    [Fact]
    public void LocatorPairsFfmpegWithTheFfprobeBesideIt()
    {
        var dir = Path.GetDirectoryName(TestMedia.Tools.Ffmpeg)!;
        var lone = Directory.CreateTempSubdirectory("ixv-lone").FullName;
        // A folder holding only an ffmpeg link and no ffprobe.
        File.CreateSymbolicLink(Path.Combine(lone, "ffmpeg.exe"), TestMedia.Tools.Ffmpeg);
        // An ffmpeg without its ffprobe is passed over for the next candidate, here the one on PATH.
        var found = FfmpegLocator.Find(Path.Combine(lone, "ffmpeg.exe"), lone, dir, lone)!;
        // The PATH candidate is reported with the source path, paired with the ffprobe in its own
        // folder.
        Assert.Equal(("path", Path.Combine(dir, "ffprobe.exe")), (found.Source, found.Ffprobe));
        // With every candidate lacking an ffprobe, Find returns null.
        Assert.Null(FfmpegLocator.Find(Path.Combine(lone, "ffmpeg.exe"), lone, lone, lone));
    }

    [Fact]
    public async Task CacheFileMovesOnlyAWrittenPartIntoPlace()
    {
        var dir = Directory.CreateTempSubdirectory("ixv-cache").FullName;
        var final = Path.Combine(dir, "clip.mp4");
        // The part name keeps the extension last: clip.mp4 becomes clip.part.mp4.
        Assert.Equal(Path.Combine(dir, "clip.part.mp4"), CacheFile.PartOf(final));

        // Writing nothing is a failure and leaves neither the final file nor a part behind.
        await Assert.ThrowsAsync<IOException>(() => CacheFile.EnsureAsync(final, p => File.WriteAllTextAsync(p, "")));
        Assert.Empty(Directory.GetFiles(dir));

        // A written part is moved into place and EnsureAsync returns true. Once the final file
        // exists, a second call returns false, and the exception in its writer does not escape.
        Assert.True(await CacheFile.EnsureAsync(final, p => File.WriteAllTextAsync(p, "x")));
        Assert.False(await CacheFile.EnsureAsync(final, _ => throw new InvalidOperationException()));
        Assert.Equal([final], Directory.GetFiles(dir));
    }
}
