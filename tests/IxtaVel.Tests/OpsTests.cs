using System.Text.Json.Nodes;
using SelviVan.Ops;
using SelviVan.Plan;
using SelviVan.Store;
using T = Resources.StringTable;

namespace IxtaVel.Tests;

public class OpsTests
{
    private static Op Sfx(string scene, int cue, double? volume = null) => new(T.CachedText1138(), new JsonObject
    {
        [T.CachedText323()] = scene, [T.CachedText958()] = cue, [T.CachedText454()] = "a.ogg",
        [T.CachedText456()] = volume,
    });

    private static OpBatchException Refused(PlanStore store, params Op[] ops) =>
        Assert.Throws<OpBatchException>(() => OpRegistry.ApplyBatch(store.Load(), ops, store.Context("agent")));

    [Fact]
    public void Arguments_are_checked_against_the_op_parameters()
    {
        using var bench = new PlanBench();
        using var store = bench.Import();
        var kind = PlanBench.SetKind("1-1");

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
            var ex = Refused(store, new Op(op, args));
            Assert.Equal(0, ex.Index);
            Assert.Contains(param, ex.Reason);
        }
        Assert.Single(OpRegistry.ApplyBatch(store.Load(), [kind], store.Context("agent")).Applied);
    }

    [Fact]
    public void A_rejected_op_sinks_its_whole_batch()
    {
        using var bench = new PlanBench();
        using var store = bench.Import();

        var ex = Assert.Throws<OpBatchException>(() =>
            store.Apply([PlanBench.SetKind("1-1"), PlanBench.SetKind("9-9")], "human", 1));

        Assert.Equal(1, ex.Index);
        Assert.Contains("9-9", ex.Reason);
        Assert.Equal(1, store.CurrentRev());
        Assert.Null(PlanBench.KindOf(store, "1-1"));
        Assert.Contains("nope", Refused(store, new Op("nope", new JsonObject())).Reason);
        // The restore op is for undo only.
        Assert.Contains(T.CachedText921(), Refused(store, new Op(PlanOps.Restore.Name, new JsonObject { [T.CachedText850()] = new JsonArray() })).Reason);
    }

    [Fact]
    public void Cues_come_from_the_srt_and_belong_to_the_scene_they_start_in()
    {
        using var bench = new PlanBench();
        using var store = bench.Import();

        Assert.Equal([(1, 0.5, "mot"), (2, 1.95, "hai\nba"), (3, 4.0, "bon")], store.Cues.Select(c => (c.Index, c.Start, c.Text)));
        // Cue 2 starts 0.05 s before scene 1-2 and counts as in it; cue 3 starts at its end.
        Assert.Contains("#1", Refused(store, Sfx("1-2", 1)).Reason);
        Assert.Contains("#3", Refused(store, Sfx("1-2", 3)).Reason);
        Assert.StartsWith(T.CachedText2259(), Refused(store, Sfx("1-2", 2)).Reason);
        Assert.Contains("#7", Refused(store, Sfx("1-2", 7)).Reason);
    }

    [Fact]
    public void Scene_boundaries_are_frames_from_the_scene_starts()
    {
        using var bench = new PlanBench();
        var plan = PlanDoc.Load(bench.PlanFile);

        Assert.Equal([0, 60, 120, 200], plan.Boundaries(200));
        Assert.Equal([0, 60, 100, 100], plan.Boundaries(100));
        Assert.Equal("1-1", PlanDoc.SceneId(plan.SceneAtFrame(59)!));
        Assert.Equal("1-2", PlanDoc.SceneId(plan.SceneAtFrame(60)!));
        Assert.Null(plan.SceneAtFrame(180));
    }
}
