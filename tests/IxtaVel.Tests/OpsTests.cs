/*
 * Checks the op rules in memory. Each test applies ops to a PlanDoc loaded from a PlanBench plan
 * file, with an OpContext holding the SRT's cues, the render folder's choices and a node plan
 * tool. Refused runs a batch that must fail and returns the OpBatchException, whose Index and
 * Reason the tests inspect.
 */
using System.Text.Json.Nodes;
using SelviVan.Check;
using SelviVan.Ops;
using SelviVan.Plan;
using SelviVan.Store;
using T = Resources.StringTable;

namespace IxtaVel.Tests;

/// <summary>The op rules, run in memory on the bench's plan with the context the store builds.</summary>
public sealed class OpsTests : IDisposable
{
    private readonly PlanBench bench = new();
    private readonly PlanDoc plan;
    private readonly OpContext ctx;

    public OpsTests()
    {
        plan = PlanDoc.Load(bench.PlanFile);
        // The cues come from the SRT that the plan names, read from the render folder's public
        // folder.
        ctx = new OpContext
        {
            Cues = CueList.Read(Path.Combine(bench.RenderDir, Layout.Public, plan.SrtFile!)),
            Choices = PlanChoices.Load(bench.RenderDir, plan.Slug!),
            Tool = new NodePlanTool(bench.RenderDir),
            Actor = "agent",
        };
    }

    public void Dispose() => bench.Dispose();

    /// <summary>
    /// An Sfx op naming a.ogg on a scene and cue; the volume stays null unless it is given.
    /// </summary>
    private static Op Sfx(string scene, int cue, double? volume = null) => new(T.CachedText1138(), new JsonObject
    {
        [T.CachedText323()] = scene, [T.CachedText958()] = cue, [T.CachedText454()] = "a.ogg",
        [T.CachedText456()] = volume,
    });

    private OpBatchException Refused(params Op[] ops) =>
        Assert.Throws<OpBatchException>(() => OpRegistry.ApplyBatch(plan, ops, ctx));

    [Fact]
    public void Arguments_are_checked_against_the_op_parameters()
    {
        var kind = PlanBench.SetKind("1-1");

        // Each case breaks one argument and names the parameter the reason must mention: a missing
        // or non-string scene, an unknown kind, a negative or fractional number, and a volume of
        // 2.
        var cases = new (JsonObject Args, string Op, string Param)[]
        {
            (new JsonObject { [T.CachedText975()] = T.CachedText1062() }, kind.Name, T.CachedText323()),
            (new JsonObject { [T.CachedText323()] = 7, [T.CachedText975()] = T.CachedText1062() }, kind.Name, T.CachedText323()),
            (new JsonObject { [T.CachedText323()] = "1-1", [T.CachedText975()] = "x" }, kind.Name, T.CachedText975()),
            (new JsonObject { [T.CachedText323()] = "1-1", [T.CachedText962()] = -1 }, T.CachedText1143(), T.CachedText962()),
            (new JsonObject { [T.CachedText323()] = "1-1", [T.CachedText962()] = 1.5 }, T.CachedText1143(), T.CachedText962()),
            (Sfx("1-1", 1, 2).Args, Sfx("1-1", 1).Name, T.CachedText456()),
        };
        foreach (var (args, op, param) in cases)
        {
            var ex = Refused(new Op(op, args));
            // Index is the failing op's position in the batch; each batch here holds one op.
            Assert.Equal(0, ex.Index);
            Assert.Contains(param, ex.Reason);
        }
        // The unbroken kind op applies, so the refusals above came from the broken arguments
        // alone.
        Assert.Single(OpRegistry.ApplyBatch(plan, [kind], ctx).Applied);
    }

    [Fact]
    public void A_rejected_op_sinks_its_whole_batch()
    {
        // The second op names an unknown scene, so the batch fails at index 1 and the first op's
        // kind is not left on scene 1-1.
        var ex = Refused(PlanBench.SetKind("1-1"), PlanBench.SetKind("9-9"));

        Assert.Equal(1, ex.Index);
        Assert.Contains("9-9", ex.Reason);
        Assert.Null(PlanBench.KindOf(plan, "1-1"));
        Assert.Contains("nope", Refused(new Op("nope", new JsonObject())).Reason);
        // The restore op is for undo only.
        Assert.Contains(T.CachedText921(), Refused(PlanBench.Restore).Reason);
    }

    [Fact]
    public void Cues_come_from_the_srt_and_belong_to_the_scene_they_start_in()
    {
        // The malformed block between cues 2 and 3 is skipped, and a two-line cue keeps its line
        // break.
        Assert.Equal([(1, 0.5, "mot"), (2, 1.95, "hai\nba"), (3, 4.0, "bon")], ctx.Cues.Select(c => (c.Index, c.Start, c.Text)));
        // Cue 2 starts 0.05 s before scene 1-2 and counts as in it; cue 3 starts at its end.
        Assert.Contains("#1", Refused(Sfx("1-2", 1)).Reason);
        Assert.Contains("#3", Refused(Sfx("1-2", 3)).Reason);
        // Cue 2 does belong to 1-2, so this refusal is not about the cue and starts with a
        // different reason.
        Assert.StartsWith(T.CachedText2259(), Refused(Sfx("1-2", 2)).Reason);
        // A cue number past the last cue is refused by its number too.
        Assert.Contains("#7", Refused(Sfx("1-2", 7)).Reason);
    }

    [Fact]
    public void Scene_boundaries_are_frames_from_the_scene_starts()
    {
        // Starts at 0, 2 and 4 s at 30 fps give frames 0, 60 and 120; with 100 frames in all, the
        // last start is capped at 100 and the total is appended.
        Assert.Equal([0, 60, 100, 100], plan.Boundaries(100));
        Assert.Equal("1-1", PlanDoc.SceneId(plan.SceneAtFrame(59)!));
        Assert.Equal("1-2", PlanDoc.SceneId(plan.SceneAtFrame(60)!));
        // Frame 180 is at the last scene's end of 6 s, so no scene holds it.
        Assert.Null(plan.SceneAtFrame(180));
    }
}
