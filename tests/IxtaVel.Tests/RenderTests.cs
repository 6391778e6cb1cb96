using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json.Nodes;
using Resources;
using SelviVan.Media;
using SelviVan.Plan;
using SelviVan.Render;
using P = Localization.StringTable;

namespace IxtaVel.Tests;

public class RenderTests
{
    private static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public async Task SeedingThumbsGrabsOnePosterPerMissingScene()
    {
        using var ep = new TestEpisode(("intro/a", 0, 1), ("b", 1, 4));
        var video = TestMedia.Video(Path.Combine(ep.RenderDir, "base.mp4"), seconds: 2);
        var plan = ep.Store.Load();

        // One poster per scene, 1.2 s in or at the middle of a shorter scene.
        var thumbs = Stills.Thumbs(ep.Store, plan).ToList();
        Assert.Equal([("intro/a", 15), ("b", 66)], thumbs.Select(t => (t.SceneId, t.Frame)));
        Assert.Equal(2, thumbs.Select(t => t.File).Distinct().Count());

        // A poster already on disk is kept; the grab of the other runs ffmpeg with arguments that are
        // hidden text, which the marker table turns into names ffmpeg refuses, reported as the code does.
        Directory.CreateDirectory(ep.Store.Paths.Thumbs);
        File.WriteAllText(thumbs[0].File, "poster");
        var e = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            new Stills(TestMedia.Tools, ep.RenderDir).SeedThumbsAsync(ep.Store, video, None));
        Assert.StartsWith(StringTable.CachedText2622(), e.Message);
        Assert.Equal([thumbs[0].File], Directory.GetFiles(ep.Store.Paths.Thumbs));
    }

    [Fact]
    public async Task ContactSheetTilesTheCachedFramesOfAScene()
    {
        using var ep = new TestEpisode(("a", 0, 1));
        var frames = ep.Store.Paths.Frames;
        Directory.CreateDirectory(frames);
        // Three cells over frames 0..29: 0, 14 and 29, each a cached tile, so no render is needed.
        foreach (var f in new[] { 0, 14, 29 })
            TestMedia.Make(Path.Combine(frames, $"f{f}_g1_tile.webp"), "-f", "lavfi", "-i", "testsrc=size=640x360", "-frames:v", "1");

        var sheet = await new Stills(TestMedia.Tools, ep.RenderDir).ContactSheetAsync(ep.Store, "a", 3, None);
        var info = await FfprobeReader.ProbeAsync(TestMedia.Tools.Ffprobe, sheet, None);
        Assert.Equal((1920, 360), (info.Width, info.Height));
    }

    [Fact]
    public async Task MixClearsOtherKeysAndLeavesNothingWhenFfmpegRefuses()
    {
        var dir = Directory.CreateTempSubdirectory("ixv-mix").FullName;
        var voice = TestMedia.Make(Path.Combine(dir, "voice.wav"), "-f", "lavfi", "-i", "sine=duration=2");
        var music = TestMedia.Make(Path.Combine(dir, "music.wav"), "-f", "lavfi", "-i", "sine=frequency=220:duration=1");
        var segments = Path.Combine(dir, "segments");
        Directory.CreateDirectory(segments);
        string[] stale = ["mix-old.wav", "mix-old.wav.json", "mix-old.part.wav"];
        foreach (var f in stale) File.WriteAllText(Path.Combine(segments, f), "x");
        File.WriteAllText(Path.Combine(segments, "scene-1.mp4"), "x");

        // The mix's ffmpeg arguments are hidden text: the run stops at ffmpeg, after the mixes and
        // parts of other keys were cleared, and leaves no raw mix, filter script or part behind.
        await Assert.ThrowsAsync<InvalidOperationException>(() => AudioMixer.EnsureAsync(TestMedia.Tools,
            [new AudioPart(voice, 0, 0, true), new AudioPart(music, 0.5, -6, false)], 2, segments, None));
        Assert.Equal([Path.Combine(segments, "scene-1.mp4")], Directory.GetFiles(segments));
    }

    [Fact]
    public async Task LoudnessIsReadFromTheEbur128Summary()
    {
        static async Task<string> Ebur128(string source)
        {
            var psi = new ProcessStartInfo(TestMedia.Tools.Ffmpeg) { RedirectStandardError = true };
            foreach (var a in new[] { "-nostats", "-f", "lavfi", "-i", source, "-af", "ebur128=peak=true", "-f", "null", "-" })
                psi.ArgumentList.Add(a);
            using var p = Process.Start(psi)!;
            var log = await p.StandardError.ReadToEndAsync();
            await p.WaitForExitAsync();
            return log;
        }

        // ffmpeg's sine is at 1/8 of full scale: -18 dBFS peak, about -21 LUFS at 1 kHz.
        var tone = AudioMixer.ParseEbur128(await Ebur128("sine=frequency=1000:duration=2"));
        Assert.Equal(-21.0, tone.Integrated, 0.5);
        Assert.Equal(-18.0, tone.TruePeak, 0.5);

        // Silence prints -inf for its peak; anything unreadable falls to the -70 floor.
        Assert.Equal(new Loudness(-70, -70, 0), AudioMixer.ParseEbur128(await Ebur128("anullsrc=d=1")));
        Assert.Equal(new Loudness(-70, -70, -70), AudioMixer.ParseEbur128("no summary"));
    }

    [Fact]
    public void AnAudioPartComesFromEachSubtitleWithASoundOnDisk()
    {
        var dir = Directory.CreateTempSubdirectory("ixv-parts").FullName;
        File.WriteAllText(Path.Combine(dir, "ding.wav"), "x");
        JsonObject Sub(string? file, double at) => new() { [PlanDoc.K.AudioFile] = file, [PlanDoc.K.StartInVideo] = at, [PlanDoc.K.AudioVolume] = 0.5 };
        File.WriteAllText(Path.Combine(dir, "plan.json"), new JsonObject
        {
            ["scenes"] = new JsonArray(new JsonObject { [PlanDoc.K.Subtitles] = new JsonArray(Sub("ding.wav", 1.5), Sub("gone.wav", 2), Sub(null, 3)) }),
        }.ToJsonString());

        var part = Assert.Single(AudioMixer.Parts(PlanDoc.Load(Path.Combine(dir, "plan.json")), dir));
        Assert.Equal((Path.Combine(dir, "ding.wav"), 1.5, false), (part.Path, part.AtS, part.Voice));
        Assert.Equal(-6.02, part.GainDb, 0.01);
    }

    [Fact]
    public async Task SegmentsCutAtSceneStartsAndAreKeyedByEachScenesHash()
    {
        using var ep = new TestEpisode(("a/1", 0, 1), ("b", 1, 2.5), ("c", 2.5, 3));
        var plan = ep.Store.Load();
        var segments = SceneRender.Segments(plan, ep.Store.Paths, "k1", 90);
        Assert.Equal([(0, 30), (30, 75), (75, 90)], segments.Select(s => (s.FromFrame, s.ToFrame)));
        Assert.StartsWith(Path.Combine(ep.Store.Paths.Segments, "a-1-"), segments[0].File);

        // Another build key renames every clip; an edited scene renames only its own.
        var rekeyed = SceneRender.Segments(plan, ep.Store.Paths, "k2", 90);
        Assert.DoesNotContain(segments.Zip(rekeyed), p => p.First.File == p.Second.File);
        plan.ScenesArray[1]!["title"] = "x";
        var edited = SceneRender.Segments(plan, ep.Store.Paths, "k1", 90);
        Assert.Equal([true, false, true], segments.Zip(edited).Select(p => p.First.File == p.Second.File));

        // A clip is up to date once its file exists, and its frames are counted from the stream.
        Assert.False(segments[0].UpToDate);
        Directory.CreateDirectory(ep.Store.Paths.Segments);
        TestMedia.Video(segments[0].File, audio: false);
        Assert.True(segments[0].UpToDate);
        Assert.Equal(30, await new SceneRender(TestMedia.Tools, ep.RenderDir).CountFramesAsync(segments[0].File, None));
    }
}

/// <summary>The export's quality check on files made here: 1080p 30 fps with sound, 25 fps, and silent.</summary>
public class ExportQcTests : IClassFixture<ExportQcTests.Files>
{
    public sealed class Files
    {
        public string Dir { get; } = Directory.CreateTempSubdirectory("ixv-qc").FullName;
        public string Good => Path.Combine(Dir, "good.mp4");
        public string Fps25 => Path.Combine(Dir, "fps25.mp4");
        public string Silent => Path.Combine(Dir, "silent.mp4");

        public Files()
        {
            TestMedia.Video(Good, size: "1920x1080");
            TestMedia.Video(Fps25, size: "1920x1080", fps: 25);
            TestMedia.Video(Silent, size: "1920x1080", audio: false);
        }
    }

    private readonly Files files;

    public ExportQcTests(Files files) => this.files = files;

    private async Task<Dictionary<string, QcItem>> Qc(string file, double voiceSeconds = 1.0)
    {
        var report = await new Exporter(TestMedia.Tools, files.Dir).RunQcAsync(file, voiceSeconds, CancellationToken.None);
        return report.Items.ToDictionary(i => i.Name);
    }

    [Fact]
    public async Task QcPassesACorrectFile()
    {
        var qc = await Qc(files.Good);
        Assert.All(new[] { StringTable.tX(), StringTable.ty(), StringTable.tz() },
            name => Assert.True(qc[name].Pass, name + qc[name].Detail));
        Assert.EndsWith(StringTable.UC(), qc[StringTable.UB()].Detail);
        // The expected codec name and the loudness measure's stream map are hidden text: with the
        // marker table the codec item and the loudness item can't pass here.
        Assert.StartsWith("h264", qc[StringTable.UB()].Detail);
    }

    [Fact]
    public async Task QcFailsAWrongFrameRateAMissingSoundOrALength()
    {
        Assert.False((await Qc(files.Fps25))[StringTable.tz()].Pass);

        var silent = (await Qc(files.Silent))[StringTable.UB()];
        Assert.False(silent.Pass);
        Assert.EndsWith(StringTable.Ub(), silent.Detail);

        Assert.False((await Qc(files.Good, voiceSeconds: 1.2))[StringTable.tX()].Pass);
    }
}

/// <summary>A render as the app's queue or the direct render command hands it to the engine.</summary>
[Collection(EngineSandbox.Collection)]
public class RenderStartTests
{
    [Fact]
    public async Task RenderWithoutNodeOrRenderProjectFailsAsTheCodeReportsIt()
    {
        using var ep = new TestEpisode(("a", 0, 1));
        var work = new RenderWork(TestMedia.Tools);
        var job = new RenderJob { Kind = RenderJobKind.Full, Store = ep.Store };
        var progress = new Progress<RenderProgress>();

        // No node.exe anywhere: the pack script can't start.
        await Assert.ThrowsAsync<Win32Exception>(() => work.RunAsync(job, progress, CancellationToken.None));

        // node.exe found, but the render folder has no project: node fails and the error names the runner.
        using (new NodeOnPath())
        {
            var e = await Assert.ThrowsAsync<InvalidOperationException>(() => work.RunAsync(job, progress, CancellationToken.None));
            Assert.StartsWith($"{StringTable.ge()} failed (exit 1)", e.Message);
        }
        Assert.Null(job.Output);
    }

    [Fact]
    public async Task DirectRenderCommandWritesThePlanIntoThePropsFileBeforeRemotionStarts()
    {
        using var box = new EngineSandbox(customer: false);
        var render = EngineSandbox.RenderProject(box.Root);
        var episode = new PlanPaths(Path.Combine(box.Root, "tap", "t1"));
        Directory.CreateDirectory(episode.Dir);
        File.WriteAllText(episode.Plan, """{"rev":3,"meta":{"slug":"t1"},"scenes":[{"id":"1-1","start":0,"end":2}]}""");
        // The runner answers the pack script; Remotion's entry is not in the render folder.
        using var node = new NodeOnPath(render, """console.log('{"voiceFile":"bundle","key":"k"}')""");
        // ffmpeg is looked for on PATH too; node's dispose puts PATH back.
        Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(TestMedia.Tools.Ffmpeg) + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        var props = Path.Combine(Path.GetTempPath(), $"{P.GetString121()}{Environment.ProcessId}{P.GetString122()}");
        try
        {
            var run = await EngineSandbox.RunAsync(P.GetString62(), episode.Root);

            var e = Assert.IsType<InvalidOperationException>(run.Thrown);
            Assert.StartsWith($"{StringTable.gg()} failed (exit 1)", e.Message);
            Assert.True(JsonNode.DeepEquals(JsonNode.Parse(File.ReadAllText(episode.Plan)), JsonNode.Parse(File.ReadAllText(props))![P.GetString123()]));
        }
        finally { File.Delete(props); }
    }
}
