/*
 * Drives the plan store, the tool methods and the CLI against a PlanBench. The bench is a temp
 * render project with an SRT and a three-scene plan file, plus an episode folder laid out by hand.
 * That folder holds plan.json and the op log, with proposals, an inbox or settings added as each
 * test needs. Jobs that write are followed only up to their first atomic save through
 * FirstSave.Reached. The tests then confirm what was read, which files exist, and that the laid
 * files were left as written.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using IxtaVel.Mcp;
using ModelContextProtocol;
using SelviVan.Inbox;
using SelviVan.Ops;
using SelviVan.Plan;
using SelviVan.Store;
using P = Localization.StringTable;
using T = Resources.StringTable;

namespace IxtaVel.Tests;

/// <summary>
/// A render project (code/package.json, a public SRT) with a three-scene plan beside it, and the
/// folder of an episode of it, laid out by hand as the store leaves one.
/// </summary>
internal sealed class PlanBench : IDisposable
{
    public PlanBench()
    {
        Root = Directory.CreateTempSubdirectory("ixtavel-plan-").FullName;
        RenderDir = Path.Combine(Root, "code");
        Directory.CreateDirectory(Path.Combine(RenderDir, Layout.Public));
        File.WriteAllText(Path.Combine(RenderDir, RenderLocator.Package), "{}");
        // Cue 2 starts at 1.95 s, 0.05 s before scene 1-2, and a malformed block sits between cues
        // 2 and 3.
        File.WriteAllText(Path.Combine(RenderDir, Layout.Public, "t1.srt"),
            "1\r\n00:00:00,500 --> 00:00:01,500\r\nmot\r\n\r\n2\r\n00:00:01,950 --> 00:00:03,000\r\nhai\r\nba\r\n\r\nx\r\nnot a cue\r\n\r\n3\r\n00:00:04,000 --> 00:00:05,000\r\nbon\r\n");
        // The plan file sits beside the render folder with a null rev; Lay writes the same plan
        // into the episode at a chosen rev.
        PlanFile = Path.Combine(Root, "t1.v6.json");
        File.WriteAllText(PlanFile, Plan(null).ToJsonString());
        Episode = Path.Combine(Root, "tap", "t1");
        Paths = new PlanPaths(Episode);
    }

    public string Root { get; }
    public string RenderDir { get; }
    public string PlanFile { get; }
    public string Episode { get; }
    public PlanPaths Paths { get; }

    private static JsonObject Plan(long? rev) => new()
    {
        ["rev"] = rev,
        ["meta"] = new JsonObject { ["slug"] = "t1", ["fps"] = 30 },
        [Layout.PublicKeys] = new JsonObject { ["srt"] = "t1.srt" },
        ["scenes"] = new JsonArray(Scene("1-1", 0, 2), Scene("1-2", 2, 4), Scene("2-1", 4, 6)),
    };

    private static JsonObject Scene(string id, double start, double end) =>
        new() { ["id"] = id, ["start"] = start, ["end"] = end };

    /// <summary>The episode at <paramref name="rev"/>: its plan.json and the op log's lines.</summary>
    public void Lay(long rev, params JsonObject[] log)
    {
        Directory.CreateDirectory(Paths.Dir);
        File.WriteAllText(Paths.Plan, Plan(rev).ToJsonString());
        // One JSON object per line, each ending in a newline, as a log reader going line by line
        // expects.
        File.WriteAllText(Paths.OpLog, string.Concat(log.Select(e => e.ToJsonString() + "\n")));
    }

    public PlanStore Open() => PlanStore.Open(Episode, null, RenderDir);

    /// <summary>An op log line as the store writes it.</summary>
    public static JsonObject Entry(long rev, Op op, Op? inverse = null, long? undoOf = null) => new()
    {
        ["rev"] = rev, ["seq"] = 0, ["actor"] = "human", ["ts"] = "2025-01-01T00:00:00Z",
        ["op"] = op.Name, ["args"] = op.Args, ["inverse"] = inverse is null ? null : JsonSerializer.SerializeToNode(inverse, PlanJson.Options),
        ["text"] = "r" + rev, ["undoOf"] = undoOf,
    };

    /// <summary>Revision 1, the plan as it was imported.</summary>
    public static JsonObject Created => Entry(1, new Op(L.create_plan, new JsonObject()));

    /// <summary>Revision 2 sets the kind of scene 1-2; its inverse restores the scene as it was.</summary>
    public static JsonObject KindSet => Entry(2, SetKind("1-2"), Restore);

    /// <summary>
    /// Restore carries scene 1-2 as it was laid, from 2 to 4 s; it is KindSet's inverse and the
    /// undo entry at rev 3.
    /// </summary>
    public static Op Restore => new(PlanOps.Restore.Name, new JsonObject
    {
        [T.CachedText850()] = new JsonArray(new JsonObject { [T.CachedText322()] = "1-2", [T.CachedText922()] = Scene("1-2", 2, 4) }),
    });

    /// <summary>Sets a scene's kind: an op that needs no outside tool.</summary>
    public static Op SetKind(string scene, string? kind = null) => new(T.CachedText1191(), new JsonObject
    {
        [T.CachedText323()] = scene, [T.CachedText975()] = kind ?? T.CachedText1062(),
    });

    /// <summary>
    /// Reads the kind field of the scene found by id.
    /// </summary>
    public static string? KindOf(PlanDoc plan, string scene) => PlanDoc.Str(plan.FindScene(scene), T.CachedText438());

    /// <summary>
    /// Removes the whole temp tree, both the render project and the episode.
    /// </summary>
    public void Dispose() => Directory.Delete(Root, true);
}

/// <summary>
/// SafeFile.WriteAtomic names its temp file with a Guid formatted by a hidden text, which the test
/// table's one-character marker is not, so every atomic save throws there: jobs are tested up to it.
/// </summary>
internal static class FirstSave
{
    /// <summary>
    /// Passes only when the exception is a FormatException whose stack goes through
    /// SafeFile.WriteAtomic, showing the job got as far as saving.
    /// </summary>
    public static void Reached(Exception? thrown) =>
        Assert.Contains($"{typeof(SafeFile).FullName}.{nameof(SafeFile.WriteAtomic)}(", Assert.IsType<FormatException>(thrown).StackTrace);
}

public class PlanTests
{
    [Fact]
    public async Task Import_command_finds_the_render_project_and_stops_at_the_first_save()
    {
        using var bench = new PlanBench();

        // The import command takes the plan file and the episode folder; ExceptionAsync records
        // the failure instead of letting it fail the test.
        var ex = await Record.ExceptionAsync(() => App.Cli.Program.RunCommandAsync([P.GetString51(), bench.PlanFile, P.GetString73(), bench.Episode]));

        FirstSave.Reached(ex);
        // Only the lock file exists: the job took the lock, and nothing else was written before
        // the save threw.
        Assert.Equal([bench.Paths.Lock], Directory.GetFiles(bench.Paths.Dir));
    }

    [Fact]
    public void Tools_read_summary_scene_and_diff()
    {
        using var bench = new PlanBench();
        // Rev 2, with the import entry and the entry that set the kind of 1-2.
        bench.Lay(2, PlanBench.Created, PlanBench.KindSet);
        using var server = new IxtaVelServer();

        var summary = JsonNode.Parse(IxtaVelTools.GetPlanSummary(server, bench.Episode))!;
        Assert.Equal(2, summary["rev"]!.GetValue<long>());
        Assert.Equal(["1-1", "1-2", "2-1"], summary["scenes"]!.AsArray().Select(s => s!["id"]!.GetValue<string>()));
        // A cue up to 0.06 s ahead of the cut is the scene's first line.
        Assert.Equal("hai\nba", summary["scenes"]![1]!["firstCue"]!.GetValue<string>());

        var scene = JsonNode.Parse(IxtaVelTools.GetScene(server, bench.Episode, "1-2"))!;
        // Scene 1-2 runs from 2 to 4 s at 30 fps, so frames 60 to 120, and its one cue is cue 2.
        Assert.Equal((60, 120), (scene["firstFrame"]!.GetValue<int>(), scene["lastFrame"]!.GetValue<int>()));
        Assert.Equal(2, Assert.Single(scene["cues"]!.AsArray())!["order"]!.GetValue<int>());
        // An unknown scene id is an MCP error.
        Assert.Throws<McpException>(() => IxtaVelTools.GetScene(server, bench.Episode, "9-9"));

        var diff = JsonNode.Parse(IxtaVelTools.DiffSince(server, bench.Episode, 1))!;
        Assert.Equal(2, diff["toRev"]!.GetValue<long>());
        // Only rev 2 comes after rev 1; its log text r2, by the human actor, is shown as you.
        Assert.Equal("[r2] you: r2", Assert.Single(diff["lines"]!.AsArray())!.GetValue<string>());
    }

    [Fact]
    public void Apply_undo_and_redo_follow_the_log_up_to_the_save()
    {
        using var bench = new PlanBench();
        bench.Lay(2, PlanBench.Created, PlanBench.KindSet);
        using var store = bench.Open();

        // Applying at the current rev 2 reaches the save, and the failed save leaves the history
        // as it was, with rev 2 still undoable.
        FirstSave.Reached(Record.Exception(() => store.Apply([PlanBench.SetKind("2-1")], "human", 2)));
        Assert.Equal([2L], store.History().Undo);
        FirstSave.Reached(Record.Exception(() => store.Undo("human")));

        // Relaying rev 3 as an undo of rev 2 moves 2 from the undo list to the redo list; the
        // already open store sees it, so History reads the log on each call.
        bench.Lay(3, PlanBench.Created, PlanBench.KindSet, PlanBench.Entry(3, PlanBench.Restore, undoOf: 2));
        Assert.Empty(store.History().Undo);
        Assert.Equal([2L], store.History().Redo);
        FirstSave.Reached(Record.Exception(() => store.Redo("human")));
        // Nothing is left to undo, so Undo throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => store.Undo("human"));

        // No temp or stray files remain after the three failed saves.
        Assert.Equal([bench.Paths.Lock, bench.Paths.OpLog, bench.Paths.Plan], Directory.GetFiles(bench.Paths.Dir).Order());
    }

    [Fact]
    public void Stale_expected_revision_is_refused_with_the_diff()
    {
        using var bench = new PlanBench();
        bench.Lay(2, PlanBench.Created, PlanBench.KindSet);
        // Settings that allow direct agent edits, so ApplyOps gets as far as the revision check.
        File.WriteAllText(bench.Paths.Settings, """{"agentDirect":true}""");
        using var store = bench.Open();
        using var server = new IxtaVelServer();
        var ops = JsonSerializer.SerializeToElement(new[] { PlanBench.SetKind("2-1") }, PlanJson.Options);

        // Expected rev 1 against the current rev 2 is stale, and the MCP error carries the diff
        // line for rev 2.
        var ex = Assert.Throws<McpException>(() => IxtaVelTools.ApplyOps(server, bench.Episode, ops, 1));

        Assert.Contains("[r2] you: r2", ex.Message);
        var stale = Assert.Throws<StaleRevException>(() => store.Apply([PlanBench.SetKind("2-1")], "human", 1));
        // The store's own exception gives expected 1, current 2, and a diff up to rev 2.
        Assert.Equal((1L, 2L, 2L), (stale.Expected, stale.Current, stale.Diff.ToRev));
    }

    [Fact]
    public void Proposal_status_is_read_and_staging_or_accepting_stops_at_the_save()
    {
        using var bench = new PlanBench();
        bench.Lay(1, PlanBench.Created);
        Directory.CreateDirectory(bench.Paths.Proposals);
        // Writes a proposal file the way the store stores one, with the status as its enum number.
        void Staged(string id, ProposalStatus status, long? appliedRev, string created) =>
            File.WriteAllText(Path.Combine(bench.Paths.Proposals, id + ".json"), new JsonObject
            {
                ["id"] = id, ["baseRev"] = 1, ["ops"] = JsonSerializer.SerializeToNode(new[] { PlanBench.SetKind("1-1") }, PlanJson.Options),
                ["why"] = "why", ["texts"] = new JsonArray("t"), ["status"] = (int)status, ["appliedRev"] = appliedRev, ["created"] = created,
            }.ToJsonString());
        Staged("p1", ProposalStatus.Pending, null, "2025-01-01T00:00:00Z");
        Staged("p2", ProposalStatus.Partial, 2, "2025-01-02T00:00:00Z");
        using var store = bench.Open();
        using var server = new IxtaVelServer();

        // The status comes back as the enum name, and appliedRev is missing or null for the
        // pending proposal.
        var status = JsonNode.Parse(IxtaVelTools.ProposalStatus(server, bench.Episode))!.AsArray();
        Assert.Equal([("p1", "Pending", null), ("p2", "Partial", 2L)],
            status.Select(p => (p!["id"]!.GetValue<string>(), p["status"]!.GetValue<string>(), p["appliedRev"]?.GetValue<long>())));

        var ops = JsonSerializer.SerializeToElement(new[] { PlanBench.SetKind("2-1") }, PlanJson.Options);
        // Staging a proposal at base rev 1 and accepting the pending p1 both reach the save.
        FirstSave.Reached(Record.Exception(() => IxtaVelTools.ProposeOps(server, bench.Episode, ops, " why ", 1)));
        FirstSave.Reached(Record.Exception(() => Proposals.Accept(store, "p1")));
        // A partial proposal cannot be rejected.
        Assert.Throws<InvalidOperationException>(() => Proposals.Reject(store, "p2"));

        Assert.Equal(["p1", "p2"], Proposals.List(bench.Paths, false).Select(p => p.Id));
        // The failed accept leaves p1 pending.
        Assert.Equal(ProposalStatus.Pending, Proposals.Get(bench.Paths, "p1").Status);
    }

    [Fact]
    public void Notes_are_read_and_an_answer_stops_at_the_save()
    {
        using var bench = new PlanBench();
        bench.Lay(1, PlanBench.Created);
        // Two notes, one JSON object per line: n1 open, on scene 1-2 at frame 70 with an image,
        // and n2 already answered. The raw string ends the last line with a newline.
        var inbox = $$"""
            {"id":"n1","ts":"2025-01-01T00:00:00Z","sceneId":"1-2","frame":70,"text":"sua","image":"crop.png","status":{{(int)InboxStatus.Open}}}
            {"id":"n2","ts":"2025-01-02T00:00:00Z","text":"xong","status":{{(int)InboxStatus.Answered}},"reply":"ok"}

            """;
        File.WriteAllText(bench.Paths.Inbox, inbox);
        using var server = new IxtaVelServer();

        // By default only open notes are read, so n1 is the single result; passing true reads both
        // notes.
        var unread = Assert.Single(JsonNode.Parse(IxtaVelTools.InboxRead(server, bench.Episode))!.AsArray())!;
        Assert.Equal(("n1", "1-2", 70, "sua"), (unread["id"]!.GetValue<string>(), unread["scene"]!.GetValue<string>(), unread["frame"]!.GetValue<int>(), unread["text"]!.GetValue<string>()));
        // The image path is resolved against the episode folder.
        Assert.Equal(Path.Combine(bench.Paths.Dir, "crop.png"), unread["image"]!.GetValue<string>());
        Assert.Equal(2, JsonNode.Parse(IxtaVelTools.InboxRead(server, bench.Episode, true))!.AsArray().Count);

        // Acknowledging an existing note reaches the save, an unknown id is an MCP error, and the
        // inbox file stays exactly as written.
        FirstSave.Reached(Record.Exception(() => IxtaVelTools.InboxAck(server, bench.Episode, "n1", " ok ")));
        Assert.Throws<McpException>(() => IxtaVelTools.InboxAck(server, bench.Episode, "n9", "ok"));
        Assert.Equal(inbox, File.ReadAllText(bench.Paths.Inbox));
    }

    [Fact]
    public async Task Op_guide_lists_every_public_op()
    {
        using var bench = new PlanBench();
        var file = Path.Combine(bench.Root, "ops.md");

        // The guide command writes the op guide to the given file and exits with 0.
        Assert.Equal(0, await App.Cli.Program.RunCommandAsync([P.GetString49(), file]));

        var guide = File.ReadAllText(file);
        // Every public op appears in the guide, wrapped in the two table strings. Public holds one
        // op fewer than All, and the guide leaves out Restore.
        Assert.All(OpRegistry.Public, d => Assert.Contains(T.CachedText944() + d.Name + T.CachedText945(), guide));
        Assert.DoesNotContain(T.CachedText944() + PlanOps.Restore.Name + T.CachedText945(), guide);
        Assert.Equal(OpRegistry.All.Count - 1, OpRegistry.Public.Count());
    }

    [Fact]
    public void Claims_are_listed_from_the_render_folder()
    {
        using var bench = new PlanBench();
        bench.Lay(1, PlanBench.Created);
        using var server = new IxtaVelServer();
        // Claims are read from the render folder's content, under a table-named folder for the
        // slug t1.
        var pictures = Path.Combine(bench.RenderDir, "content", T.CachedText764(), "t1");
        Directory.CreateDirectory(pictures);
        // A claim array whose one entry has an id, a scene, a date and a Content list with one
        // photo.
        File.WriteAllText(Path.Combine(pictures, T.CachedText218()), new JsonArray(new JsonObject
        {
            [T.CachedText322()] = "c1", [T.CachedText787()] = "1-2", ["date"] = "2024",
            ["Content"] = new JsonArray(new JsonObject { ["Photo"] = "p.png" }),
        }).ToJsonString());

        var claim = Assert.Single(JsonNode.Parse(IxtaVelTools.ListClaims(server, bench.Episode))!["claims"]!.AsArray())!;

        // The tool lifts the photo out of Content into a flat photo field.
        Assert.Equal(("c1", "1-2", "p.png"), (claim["id"]!.GetValue<string>(), claim["scene"]!.GetValue<string>(), claim["photo"]!.GetValue<string>()));
        // The file has no status field, so the tool supplies this status text itself.
        Assert.Equal("支持證明", claim["status"]!.GetValue<string>());
    }
}
