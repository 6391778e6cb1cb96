using System.Text.Json;
using System.Text.Json.Nodes;
using IxtaVel.Mcp;
using ModelContextProtocol;
using SelviVan.Check;
using SelviVan.Inbox;
using SelviVan.Ops;
using SelviVan.Plan;
using SelviVan.Store;
using P = Localization.StringTable;
using T = Resources.StringTable;

namespace IxtaVel.Tests;

/// <summary>
/// A render project (code/package.json, a public SRT) with a three-scene plan beside it, and the
/// folder an episode of it is imported into.
/// </summary>
internal sealed class PlanBench : IDisposable
{
    // Two hidden texts are format strings (SafeFile's temp-name Guid, a note's time stamp); a
    // one-character marker reads as an unknown standard format, so those slots get formats that work.
    static PlanBench()
    {
        T.CachedStrings[244] = "N";
        T.CachedStrings[483] = "o";
    }

    public PlanBench()
    {
        Root = Directory.CreateTempSubdirectory("ixtavel-plan-").FullName;
        RenderDir = Path.Combine(Root, "code");
        Directory.CreateDirectory(Path.Combine(RenderDir, Layout.Public));
        File.WriteAllText(Path.Combine(RenderDir, RenderLocator.Package), "{}");
        File.WriteAllText(Path.Combine(RenderDir, Layout.Public, "t1.srt"),
            "1\r\n00:00:00,500 --> 00:00:01,500\r\nmot\r\n\r\n2\r\n00:00:01,950 --> 00:00:03,000\r\nhai\r\nba\r\n\r\nx\r\nnot a cue\r\n\r\n3\r\n00:00:04,000 --> 00:00:05,000\r\nbon\r\n");
        PlanFile = Path.Combine(Root, "t1.v6.json");
        File.WriteAllText(PlanFile, new JsonObject
        {
            ["meta"] = new JsonObject { ["slug"] = "t1", ["fps"] = 30 },
            [Layout.PublicKeys] = new JsonObject { ["srt"] = "t1.srt" },
            ["scenes"] = new JsonArray(Scene("1-1", 0, 2), Scene("1-2", 2, 4), Scene("2-1", 4, 6)),
        }.ToJsonString());
        Episode = Path.Combine(Root, "tap", "t1");
    }

    public string Root { get; }
    public string RenderDir { get; }
    public string PlanFile { get; }
    public string Episode { get; }

    private static JsonObject Scene(string id, double start, double end) =>
        new() { ["id"] = id, ["start"] = start, ["end"] = end };

    public PlanStore Import(IPlanTool? tool = null) =>
        Episodes.Import(PlanFile, tool ?? new TestPlanTool(), RenderDir, null, Episode);

    /// <summary>Sets a scene's kind: an op that needs no outside tool.</summary>
    public static Op SetKind(string scene, string? kind = null) => new(T.CachedText1191(), new JsonObject
    {
        [T.CachedText323()] = scene, [T.CachedText975()] = kind ?? T.CachedText1062(),
    });

    public static string? KindOf(PlanStore store, string scene) =>
        PlanDoc.Str(store.Load().FindScene(scene), T.CachedText438());

    public void Dispose() => Directory.Delete(Root, true);
}

/// <summary>Stands in for the maker's node plan checker: a plan passes unless a scene is of <c>badKind</c>.</summary>
internal sealed class TestPlanTool(string? badKind = null) : IPlanTool
{
    public CheckResult Check(string planFile) =>
        PlanDoc.Load(planFile).Scenes.Any(s => badKind != null && PlanDoc.Str(s, T.CachedText438()) == badKind)
            ? new CheckResult(false, ["kind " + badKind], new JsonObject())
            : new CheckResult(true, [], new JsonObject());

    public TagLayout LayoutTag(string layoutKind, string side, bool center, string content, string role, string anchor) =>
        throw new NotSupportedException();

    public double MoveDx(string mascotSrc, string moveKind, string layoutKind, string side,
        IReadOnlyList<(double Anchor, double Offset, double Width, double Height)> tags) => 0;
}

public class PlanTests
{
    [Fact]
    public async Task Import_command_writes_revision_one_source_and_op_log()
    {
        using var bench = new PlanBench();

        var code = await App.Cli.Program.RunCommandAsync([P.GetString51(), bench.PlanFile, P.GetString73(), bench.Episode]);

        Assert.Equal(0, code);
        var paths = new PlanPaths(bench.Episode);
        Assert.Equal(1, PlanDoc.Load(paths.Plan).Rev);
        var entry = PlanJson.Deserialize<OpLogEntry>(Assert.Single(File.ReadAllLines(paths.OpLog)));
        Assert.Equal((1L, L.create_plan), (entry.Rev, entry.Op));
        Assert.Equal(bench.PlanFile, PlanJson.Deserialize<EpisodeSource>(File.ReadAllText(paths.Source)).Plan);
    }

    [Fact]
    public void Tools_read_summary_scene_and_diff()
    {
        using var bench = new PlanBench();
        using var store = bench.Import();
        using var server = new IxtaVelServer();

        var summary = JsonNode.Parse(IxtaVelTools.GetPlanSummary(server, bench.Episode))!;
        Assert.Equal(1, summary["rev"]!.GetValue<long>());
        Assert.Equal(["1-1", "1-2", "2-1"], summary["scenes"]!.AsArray().Select(s => s!["id"]!.GetValue<string>()));
        // A cue up to 0.06 s ahead of the cut is the scene's first line.
        Assert.Equal("hai\nba", summary["scenes"]![1]!["firstCue"]!.GetValue<string>());

        var scene = JsonNode.Parse(IxtaVelTools.GetScene(server, bench.Episode, "1-2"))!;
        Assert.Equal((60, 120), (scene["firstFrame"]!.GetValue<int>(), scene["lastFrame"]!.GetValue<int>()));
        Assert.Equal(2, Assert.Single(scene["cues"]!.AsArray())!["order"]!.GetValue<int>());
        Assert.Throws<McpException>(() => IxtaVelTools.GetScene(server, bench.Episode, "9-9"));

        store.Apply([PlanBench.SetKind("1-2")], "human", 1);
        var diff = JsonNode.Parse(IxtaVelTools.DiffSince(server, bench.Episode, 1))!;
        Assert.Equal(2, diff["toRev"]!.GetValue<long>());
        Assert.StartsWith("[r2]", Assert.Single(diff["lines"]!.AsArray())!.GetValue<string>());
    }

    [Fact]
    public void Apply_then_undo_and_redo()
    {
        using var bench = new PlanBench();
        using var store = bench.Import();

        Assert.Equal(2, store.Apply([PlanBench.SetKind("1-2")], "human", 1).Rev);
        Assert.Equal(T.CachedText1062(), PlanBench.KindOf(store, "1-2"));
        Assert.True(File.Exists(store.Paths.PlanPrev));

        Assert.Equal(3, store.Undo("human").Rev);
        Assert.Null(PlanBench.KindOf(store, "1-2"));
        Assert.Empty(store.History().Undo);
        Assert.Equal([2L], store.History().Redo);

        Assert.Equal(4, store.Redo("human").Rev);
        Assert.Equal(T.CachedText1062(), PlanBench.KindOf(store, "1-2"));
        Assert.False(store.CanRedo);
        Assert.Equal(2, store.NextUndo!.RedoOf);
    }

    [Fact]
    public void Stale_expected_revision_is_refused_with_the_diff()
    {
        using var bench = new PlanBench();
        using var store = bench.Import();
        new EpisodeSettings { AgentDirect = true }.Save(store.Paths);
        store.Apply([PlanBench.SetKind("1-2")], "human", 1);
        using var server = new IxtaVelServer();
        var ops = JsonSerializer.SerializeToElement(new[] { PlanBench.SetKind("2-1") }, PlanJson.Options);

        var ex = Assert.Throws<McpException>(() => IxtaVelTools.ApplyOps(server, bench.Episode, ops, 1));

        Assert.Contains("[r2]", ex.Message);
        Assert.Null(PlanBench.KindOf(store, "2-1"));
        var stale = Assert.Throws<StaleRevException>(() => store.Apply([PlanBench.SetKind("2-1")], "human", 1));
        Assert.Equal((1L, 2L, 2L), (stale.Expected, stale.Current, stale.Diff.ToRev));
    }

    [Fact]
    public void Proposal_is_staged_then_accepted_and_its_status_read()
    {
        using var bench = new PlanBench();
        using var store = bench.Import();
        using var server = new IxtaVelServer();

        var proposal = Proposals.Create(store, [PlanBench.SetKind("1-1"), PlanBench.SetKind("2-1")], " why ");

        Assert.Equal(1, store.CurrentRev());
        Assert.Equal(2, proposal.Texts.Count);
        var pending = Assert.Single(JsonNode.Parse(IxtaVelTools.ProposalStatus(server, bench.Episode))!.AsArray())!;
        Assert.Equal((proposal.Id, "Pending", "why"), (pending["id"]!.GetValue<string>(), pending["status"]!.GetValue<string>(), pending["why"]!.GetValue<string>()));

        Proposals.Accept(store, proposal.Id, [1]);
        var done = Assert.Single(JsonNode.Parse(IxtaVelTools.ProposalStatus(server, bench.Episode))!.AsArray())!;
        Assert.Equal(("Partial", 2L), (done["status"]!.GetValue<string>(), done["appliedRev"]!.GetValue<long>()));
        Assert.Equal((null, T.CachedText1062()), (PlanBench.KindOf(store, "1-1"), PlanBench.KindOf(store, "2-1")));
        Assert.Throws<InvalidOperationException>(() => Proposals.Reject(store, proposal.Id));
    }

    [Fact]
    public void Proposal_failing_the_check_is_not_written()
    {
        using var bench = new PlanBench();
        using var store = bench.Import(new TestPlanTool(T.CachedText1062()));

        var ex = Assert.Throws<PlanCheckException>(() => Proposals.Create(store, [PlanBench.SetKind("1-1")], "why"));

        Assert.Equal(["kind " + T.CachedText1062()], ex.Errors);
        Assert.Empty(Proposals.List(store.Paths, false));
        Assert.Throws<PlanCheckException>(() => store.Apply([PlanBench.SetKind("1-1")], "human", 1));
        Assert.Equal(1, store.CurrentRev());
    }

    [Fact]
    public void Note_is_filed_read_acknowledged_and_withdrawn_by_undo()
    {
        using var bench = new PlanBench();
        using var store = bench.Import();
        using var server = new IxtaVelServer();
        // The inbox sync reads the note's id and text under their plain keys, which the real text
        // table shares with the op's own argument names; the test table does not, so both are given.
        var note = new Op(L.request_regeneration, new JsonObject
        {
            [T.CachedText323()] = "1-2", [T.CachedText325()] = "sua", ["id"] = "n1", ["text"] = " sua ",
        });

        store.Apply([note], "human", 1);
        var unread = Assert.Single(JsonNode.Parse(IxtaVelTools.InboxRead(server, bench.Episode))!.AsArray())!;
        Assert.Equal(("n1", "sua"), (unread["id"]!.GetValue<string>(), unread["text"]!.GetValue<string>()));

        var ack = JsonNode.Parse(IxtaVelTools.InboxAck(server, bench.Episode, "n1", " ok ", false))!;
        Assert.Equal((nameof(InboxStatus.Answered), "ok"), (ack["status"]!.GetValue<string>(), ack["reply"]!.GetValue<string>()));
        Assert.Empty(JsonNode.Parse(IxtaVelTools.InboxRead(server, bench.Episode))!.AsArray());
        Assert.Single(JsonNode.Parse(IxtaVelTools.InboxRead(server, bench.Episode, true))!.AsArray());
        Assert.Throws<McpException>(() => IxtaVelTools.InboxAck(server, bench.Episode, "n9", "ok"));

        store.Undo("human");
        Assert.Equal(InboxStatus.Cancelled, Assert.Single(Inbox.Read(store.Paths)).Status);
    }

    [Fact]
    public async Task Op_guide_lists_every_public_op()
    {
        using var bench = new PlanBench();
        var file = Path.Combine(bench.Root, "ops.md");

        Assert.Equal(0, await App.Cli.Program.RunCommandAsync([P.GetString49(), file]));

        var guide = File.ReadAllText(file);
        Assert.All(OpRegistry.Public, d => Assert.Contains(T.CachedText944() + d.Name + T.CachedText945(), guide));
        Assert.DoesNotContain(T.CachedText944() + PlanOps.Restore.Name + T.CachedText945(), guide);
        Assert.Equal(OpRegistry.All.Count - 1, OpRegistry.Public.Count());
    }

    [Fact]
    public void Claims_are_listed_from_the_render_folder()
    {
        using var bench = new PlanBench();
        using var store = bench.Import();
        using var server = new IxtaVelServer();
        var pictures = Path.Combine(bench.RenderDir, "content", T.CachedText764(), "t1");
        Directory.CreateDirectory(pictures);
        File.WriteAllText(Path.Combine(pictures, T.CachedText218()), new JsonArray(new JsonObject
        {
            [T.CachedText322()] = "c1", [T.CachedText787()] = "1-2", ["date"] = "2024",
            ["Content"] = new JsonArray(new JsonObject { ["Photo"] = "p.png" }),
        }).ToJsonString());

        var claim = Assert.Single(JsonNode.Parse(IxtaVelTools.ListClaims(server, bench.Episode))!["claims"]!.AsArray())!;

        Assert.Equal(("c1", "1-2", "p.png"), (claim["id"]!.GetValue<string>(), claim["scene"]!.GetValue<string>(), claim["photo"]!.GetValue<string>()));
        Assert.Equal("支持證明", claim["status"]!.GetValue<string>());
    }
}
