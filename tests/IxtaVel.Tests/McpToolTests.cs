/*
 * Starts the tool server in-process through McpHost and calls its tools by name with anonymous
 * argument objects. Each test checks the text a tool returns and whether the tool flagged it as an
 * error. Each test builds a throwaway render project in an EngineSandbox, laid out by LayEpisode
 * and Write. It then adds only what that one tool reads: library JSON files, a loopback HTTP
 * server, prompt templates, or a node script put on PATH through NodeOnPath.
 */
using System.Net;
using System.Text.Json.Nodes;
using SelviVan.Plan;
using SelviVan.Store;
using P = Localization.StringTable;
using T = Resources.StringTable;

namespace IxtaVel.Tests;

/// <summary>The tool server's jobs, called through an MCP client as the Claude CLI calls them.</summary>
[Collection(EngineSandbox.Collection)]
public sealed class McpToolTests
{
    /// <summary>A render project with one episode whose plan is laid out by hand (rev 4, two scenes).</summary>
    static string LayEpisode(string root)
    {
        // The render project sits at the sandbox root under RenderLocator.Project, and the episode
        // lives beside it under tap/t1; the tools reach the project from the episode path alone.
        EngineSandbox.RenderProject(root);
        var episode = Path.Combine(root, "tap", "t1");
        var paths = new PlanPaths(episode);
        Directory.CreateDirectory(paths.Dir);
        // Scene 1-1 spans 0 to 2 s and 1-2 spans 2 to 4 s at 30 fps, and the plan is at rev 4,
        // which the apply test passes as the expected revision.
        File.WriteAllText(paths.Plan, new JsonObject
        {
            ["rev"] = 4,
            ["meta"] = new JsonObject { ["slug"] = "t1", ["fps"] = 30 },
            ["scenes"] = new JsonArray(
                new JsonObject { ["id"] = "1-1", ["start"] = 0, ["end"] = 2 },
                new JsonObject { ["id"] = "1-2", ["start"] = 2, ["end"] = 4 }),
        }.ToJsonString());
        return episode;
    }

    static void Write(string path, JsonNode doc)
    {
        // Creates any missing parent folders, so a library file can be written at any depth in one
        // call.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, doc.ToJsonString());
    }

    [Fact]
    public async Task ToolListHoldsEveryTool()
    {
        await using var mcp = await McpHost.StartAsync();
        // A set compared after ordering, so the test fails both on a missing tool and on an
        // unexpected extra one.
        var names = (await mcp.Client.ListToolsAsync()).Select(t => t.Name).ToHashSet();
        string[] expected =
        [
            "open_episode", "get_plan_summary", "get_scene", "diff_since", "validate", "propose_ops", "apply_ops",
            "proposal_status", "render_frame", "contact_sheet", "inbox_read", "inbox_ack", "list_fx2d", "list_acts",
            "list_gfx_kinds", "list_claims", "list_real_photos", "ops_help", "lay_vai", "bao_xong", "bao_tien_do",
            "cho_duyet_dan_y", "hoi_khach", "kiem_buoc", "nguon_trang", "tai_anh", "chup_the", "chup_pdf", "lap_plan",
        ];
        Assert.Equal(expected.Order(), names.Order());
    }

    [Fact]
    public async Task LookupsReadTheRenderFoldersLibraries()
    {
        using var box = new EngineSandbox(customer: false);
        var episode = LayEpisode(box.Root);
        // The libraries are read from the render project's content folder, not from the episode
        // folder.
        var content = Path.Combine(box.Root, RenderLocator.Project, "content");
        var library = Path.Combine(content, T.CachedText778());
        Write(Path.Combine(library, T.CachedText798()), new JsonObject { [T.CachedText799()] = new JsonArray(new JsonObject { [T.CachedText1171()] = "fx-zoom" }) });
        Write(Path.Combine(library, T.CachedText794()), new JsonObject { [T.CachedText795()] = new JsonArray(new JsonObject { [T.CachedText1171()] = "act-wave" }) });
        Write(Path.Combine(library, T.CachedText779()), new JsonObject { ["ELECTRONIC_DEVICE"] = new JsonArray(new JsonObject { [T.CachedText1859()] = "gfx-phone" }) });
        // Real photos are read per episode slug, here t1, from a PhotoMetaList.json inside a NEWS
        // folder.
        Write(Path.Combine(content, T.CachedText764(), "t1", "NEWS", "PhotoMetaList.json"),
            new JsonObject { [T.CachedText781()] = new JsonArray(new JsonObject { ["PictureName"] = "harbour.jpg" }) });

        await using var mcp = await McpHost.StartAsync();
        Assert.Contains("fx-zoom", (await mcp.CallAsync("list_fx2d", new { episode })).Text);
        Assert.Contains("act-wave", (await mcp.CallAsync("list_acts", new { episode })).Text);
        Assert.Contains("gfx-phone", (await mcp.CallAsync("list_gfx_kinds", new { episode })).Text);
        Assert.Contains("harbour.jpg", (await mcp.CallAsync("list_real_photos", new { episode })).Text);
    }

    [Fact]
    public async Task GetSceneListsACastTypeOnceWhenTwoCharactersShareIt()
    {
        using var box = new EngineSandbox(customer: false);
        var episode = LayEpisode(box.Root);
        var plan = new PlanPaths(episode).Plan;
        var doc = JsonNode.Parse(File.ReadAllText(plan))!;
        // Two characters share the type ba; the scene's cast choices are keyed by type, so ba must
        // appear exactly once.
        doc["scenes"]![0]!["chars"] = new JsonArray(new JsonObject { ["type"] = "ba" }, new JsonObject { ["type"] = "ba" });
        File.WriteAllText(plan, doc.ToJsonString());

        await using var mcp = await McpHost.StartAsync();
        var scene = await mcp.CallAsync("get_scene", new { episode, scene_id = "1-1" });
        // The tool's text is the assertion message, so a failure shows the server's reason.
        Assert.False(scene.Error, scene.Text);
        Assert.Equal(["ba"], JsonNode.Parse(scene.Text)!["choices"]!["cast"]!.AsObject().Select(p => p.Key));
    }

    [Fact]
    public async Task ApplyOpsIsRefusedWhileTheEpisodeDisallowsDirectEdits()
    {
        using var box = new EngineSandbox(customer: false);
        var episode = LayEpisode(box.Root);
        // A set-kind op at the plan's current rev 4, so the refusal cannot come from the revision.
        // No settings file is written, so direct edits stay off.
        var ops = new JsonArray(new JsonObject { ["op"] = T.CachedText1191(), ["args"] = new JsonObject() });

        await using var mcp = await McpHost.StartAsync();
        var off = await mcp.CallAsync("apply_ops", new { episode, ops, expected_rev = 4 });
        Assert.True(off.Error);
        // The refusal text names the tool that was refused.
        Assert.Contains("apply_ops", off.Text);
    }

    [Fact]
    public async Task TaiAnhSavesAnImageAndRefusesAnythingElse()
    {
        using var box = new EngineSandbox(customer: false);
        // The episode only needs its assets folder; Parent gives back the t1 folder that holds it.
        var episode = Directory.CreateDirectory(Path.Combine(box.Root, "t1", Layout.Dir.Assets)).Parent!.FullName;
        // Just enough header for the tool to read a 3 by 2 size, which the test checks below; no
        // pixel data follows.
        byte[] png = [0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 3, 0, 0, 0, 2, 8, 2, 0, 0, 0];
        var port = EngineSandbox.FreePort();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        // A loopback listener on a free port serves these bytes for any path ending in .png and a
        // small HTML page for anything else. Its loop runs in a discarded task for the life of the
        // listener.
        _ = Task.Run(async () =>
        {
            while (http.IsListening)
            {
                var ctx = await http.GetContextAsync();
                var body = ctx.Request.Url!.AbsolutePath.EndsWith(".png") ? png : "<html>no</html>"u8.ToArray();
                await ctx.Response.OutputStream.WriteAsync(body);
                ctx.Response.Close();
            }
        });

        await using var mcp = await McpHost.StartAsync();
        // The tool takes tap, url and ten, and replies with JSON holding w, h and the saved path
        // under duongDan.
        var saved = await mcp.CallAsync("tai_anh", new { tap = episode, url = $"http://127.0.0.1:{port}/a.png", ten = "c01-cang" });
        var info = JsonNode.Parse(saved.Text)!;
        Assert.Equal((3, 2), (info["w"]!.GetValue<int>(), info["h"]!.GetValue<int>()));
        // The saved file holds the downloaded bytes unchanged.
        Assert.Equal(png, File.ReadAllBytes(info["duongDan"]!.GetValue<string>()));

        var page = await mcp.CallAsync("tai_anh", new { tap = episode, url = $"http://127.0.0.1:{port}/a.html", ten = "c02" });
        Assert.True(page.Error);
        Assert.Contains(Msg.Say.PhotoNotImage, page.Text);
        // The refused HTML download leaves no file behind: only the first image is in the download
        // folder.
        Assert.Single(Directory.GetFiles(PhotoDownload.Dir(episode)));
    }

    [Fact]
    public async Task LayVaiInDevModeJoinsTheStepsTemplates()
    {
        using var box = new EngineSandbox(customer: false);
        var episode = LayEpisode(box.Root);
        // In dev mode the step templates are read from the render project's docs/claude/templates
        // folder.
        var templates = Path.Combine(box.Root, RenderLocator.Project, "docs", "claude", "templates");
        Directory.CreateDirectory(Path.Combine(templates, "logics"));
        File.WriteAllText(Path.Combine(templates, "logics", "bgm-prompt-template.md"), "music");
        File.WriteAllText(Path.Combine(templates, "logics", "gfx-focus-prompt-template.md"), "focus");

        await using var mcp = await McpHost.StartAsync();
        var brief = await mcp.CallAsync("lay_vai", new { buoc = "brief-music", tap = episode });
        Assert.False(brief.Error, brief.Text);
        // The brief-music step joins its two templates in order with a blank line, a --- rule and
        // another blank line between them.
        Assert.Equal("music\n\n---\n\nfocus", brief.Text);
    }

    [Fact]
    public async Task ValidateReportsAPlanCheckerThatDoesNotStart()
    {
        using var box = new EngineSandbox(customer: false);
        var episode = LayEpisode(box.Root);
        // The node script here only prints a line, and validate reports a checker that did not
        // start, with that printed line in its message.
        using var node = new NodeOnPath(Path.Combine(box.Root, RenderLocator.Project), "console.log('starting')");

        await using var mcp = await McpHost.StartAsync();
        var result = await mcp.CallAsync("validate", new { episode });
        Assert.True(result.Error);
        Assert.Contains(T.CachedText2534() + "starting", result.Text);
    }

    [Fact]
    public async Task KiemBuocReturnsTheChecksFindingsAsItsAnswer()
    {
        using var box = new EngineSandbox(customer: false);
        var episode = LayEpisode(box.Root);
        // The script echoes its arguments with a finding, writes a stack line to stderr and exits
        // with 1, yet kiem_buoc must still answer without an error flag.
        using var node = new NodeOnPath(Path.Combine(box.Root, RenderLocator.Project),
            "console.log(process.argv.slice(2).join(' ') + ': thiếu nguồn'); console.error('    at main (check.ts:3:1)'); process.exit(1)");

        await using var mcp = await McpHost.StartAsync();
        var result = await mcp.CallAsync("kiem_buoc", new { buoc = "nguon", tap = episode });
        Assert.False(result.Error, result.Text);
        // The answer ends with the echoed arguments' last word, t1, and the finding; the stack
        // line written to stderr does not appear in it.
        Assert.Equal($"{P.GetString184()}{P.GetString181()} t1: thiếu nguồn", result.Text);
    }

    [Fact]
    public async Task LapPlanIsRefusedOutsideAnInstall()
    {
        using var box = new EngineSandbox(customer: false);
        var episode = LayEpisode(box.Root);

        await using var mcp = await McpHost.StartAsync();
        // An episode laid out by hand is not inside an install, so lap_plan is refused with that
        // message.
        var result = await mcp.CallAsync("lap_plan", new { tap = episode });
        Assert.True(result.Error);
        Assert.Contains(P.GetString185(), result.Text);
    }
}
