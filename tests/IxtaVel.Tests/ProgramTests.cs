/*
 * Runs commands through EngineSandbox.RunAsync in sandboxed folders and checks the files they
 * write, the exceptions they throw and their exit codes. The brief test builds templates and a
 * one-scene plan, then reads the request file whose path the command prints. The new-episode test
 * lets a stub node fail after the script and voice were copied into the render project. The
 * collection attribute keeps these tests from running alongside others in EngineSandbox's
 * collection.
 */
using System.Text.Json.Nodes;
using SelviVan.Plan;
using SelviVan.Store;
using P = Localization.StringTable;
using T = Resources.StringTable;

namespace IxtaVel.Tests;

/// <summary>Typed commands that no engine area's tests already run, through Program.RunCommandAsync.</summary>
[Collection(EngineSandbox.Collection)]
public sealed class ProgramTests
{
    [Fact]
    public async Task BriefCommandWritesTheStepsRequestFromTheTemplates()
    {
        using var box = new EngineSandbox(customer: false);
        var render = EngineSandbox.RenderProject(box.Root);
        var templates = Path.Combine(render, "docs", "claude", "templates");
        Directory.CreateDirectory(Path.Combine(templates, "logics"));
        Directory.CreateDirectory(Path.Combine(templates, "execution-cli"));
        File.WriteAllText(Path.Combine(templates, "logics", "lyrics-collab-template.md"), "lyrics for {lib}");
        File.WriteAllText(Path.Combine(templates, "execution-cli", "commands.json"), """{"lib":"shelf/{slug}"}""");
        var episode = new PlanPaths(Path.Combine(box.Root, "tap", "t1"));
        Directory.CreateDirectory(episode.Dir);
        File.WriteAllText(episode.Plan, new JsonObject
        {
            ["rev"] = 1,
            ["meta"] = new JsonObject { ["slug"] = "t1" },
            ["scenes"] = new JsonArray(new JsonObject { ["id"] = "1-1", ["start"] = 0, ["end"] = 2 }),
        }.ToJsonString());

        // The templates' command values are looked up from the working folder, as when the
        // program runs inside the render project.
        var cwd = Environment.CurrentDirectory;
        // The current directory is process-wide, so the finally restores it even when an assert
        // fails.
        Environment.CurrentDirectory = render;
        try
        {
            var run = await EngineSandbox.RunAsync(P.GetString67(), episode.Root);
            Assert.Null(run.Thrown);
            // Out holds the written file's path; Trim drops the whitespace around it.
            var file = run.Out.Trim();
            Assert.Equal(Path.Combine(episode.Dir, FileStore.RoleRequests, "brief-lines.md"), file);
            var text = File.ReadAllText(file);
            Assert.Contains("lyrics for shelf/t1", text);
            Assert.Contains("**1-1**", text);
        }
        finally { Environment.CurrentDirectory = cwd; }
    }

    [Fact]
    public async Task DevNewEpisodeCommandCopiesScriptAndVoiceThenStartsTheEpisodeTool()
    {
        using var box = new EngineSandbox(customer: false);
        var render = EngineSandbox.RenderProject(box.Root);
        var script = Path.Combine(box.Root, "script.md");
        var voice = Path.Combine(box.Root, "voice.wav");
        File.WriteAllText(script, "## KHỐI A\nXin chào.\n## KHỐI B\nghi chú");
        File.WriteAllText(voice, "wav");
        // The stub node prints its arguments and exits 1, so the failure message carries "t1"
        // while the copies already exist.
        using var node = new NodeOnPath(render, "console.log(process.argv.slice(2).join(' ')); process.exit(1)");

        var run = await EngineSandbox.RunAsync(P.GetString64(), "t1", P.GetString113(), script, P.GetString114(), voice);

        // The command surfaces the failure as the thrown exception, not as an exit code.
        var e = Assert.IsType<InvalidOperationException>(run.Thrown);
        Assert.StartsWith($"{T.ge()} failed (exit 1)", e.Message);
        Assert.Contains($"{T.CachedText1966()} t1", e.Message);
        var episode = Path.Combine(render, T.CachedText189(), T.CachedText190(), "t1", T.CachedText201());
        Assert.Equal(File.ReadAllText(script), File.ReadAllText(Path.Combine(episode, T.CachedText202())));
        Assert.Equal("wav", File.ReadAllText(Path.Combine(episode, T.CachedText203())));
        Assert.Equal("Xin chào." + T.CachedText70(), File.ReadAllText(Path.Combine(episode, T.CachedText236())));
    }

    [Fact]
    public async Task UnknownCommandIsAUsageError()
    {
        var run = await EngineSandbox.RunAsync(P.GetString146() + "?");
        // An unknown command is reported with exit code 2 and a usage text on stderr.
        Assert.Equal(2, run.Code);
        Assert.Contains(P.GetString140(), run.Err);
    }
}
