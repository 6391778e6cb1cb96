/*
 * Holds the shared types for a batch of edit operations on a plan document. A batch that stops is
 * reported with OpBatchException, which records the position, the op and the reason, and a failed
 * plan check is reported with PlanCheckException, which carries every error. An OpDefinition names
 * an op, describes its parameters through ParamSpec and supplies an Apply function. Apply receives
 * an OpCall that bundles the plan, the JSON arguments and an OpContext, and it returns text.
 * OpCall's typed getters treat an absent key and a JSON null the same way. Its required forms and
 * its scene and cue lookups throw OpRejected to refuse the call.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using SelviVan.Check;
using SelviVan.Plan;

namespace SelviVan.Ops;

/// <summary>一批次改路器遭拒。附其索引與遭拒之因。</summary>
/// <param name="index">著者遭拒之條目索引(自 0 始)。</param>
/// <param name="op">著者遭拒之条目改路。</param>
/// <param name="reason">著者遭拒之因。</param>
public sealed class OpBatchException(int index, Op op, string reason) : Exception($"batch rejected at op[{index}] {op.OneLine}: {reason}")
{
    /// <summary>著者遭拒之條目索引(自 0 始)。</summary>
    public int Index { get; } = index;
    /// <summary>著者遭拒之条目改路。</summary>
    public Op Op { get; } = op;
    /// <summary>著者遭拒之因。</summary>
    public string Reason { get; } = reason;
}

/// <summary>劃之驗不過。附所有錯誤。</summary>
public sealed class PlanCheckException(IReadOnlyList<string> errors) : Exception(string.Join("\n", errors))
{
    /// <summary>驗所得之錯誤。</summary>
    public IReadOnlyList<string> Errors { get; } = errors;
}

/// <summary>
/// 改段落之會。內含剪、選、工具與佈值。
/// </summary>
public sealed record OpContext
{
    /// <summary>自劃解所得之剪。</summary>
    public required IReadOnlyList<Cue> Cues { get; init; }
    /// <summary>所取之選。</summary>
    public required PlanChoices Choices { get; init; }
    /// <summary>工具之例。</summary>
    public required IPlanTool Tool { get; init; }
    /// <summary>佈值。</summary>
    public IReadOnlyList<Syllable> Words { get; init; } = [];
    /// <summary>出改路者之名。</summary>
    public string Actor { get; init; } = "cast";
    /// <summary>許用內改路器否。</summary>
    public bool AllowInternal { get; init; }

    /// <summary>複此會,改許用內改路器否;供 actor 者更改改路者身份。</summary>
    public OpContext With(bool allowInternal, string? actor = null)
        => new() { Cues = Cues, Choices = Choices, Tool = Tool, Words = Words, Actor = actor ?? Actor, AllowInternal = allowInternal };
}

/// <summary>改路器之參量形。</summary>
/// <param name="Name">人讀之名。</param>
/// <param name="Type">値之類之種類。</param>
/// <param name="Required">是否必要。</param>
/// <param name="Description">示文。</param>
/// <param name="Min">屬數値者之最小値。</param>
/// <param name="Max">屬數値者之最大値。</param>
/// <param name="MaxLength">最大長度。</param>
/// <param name="Choices">取用例値。</param>
public sealed record ParamSpec(
    string Name,
    ParamType Type,
    bool Required,
    string Description,
    double? Min = null,
    double? Max = null,
    int? MaxLength = null,
    IReadOnlyList<string>? Choices = null);

/// <summary>
/// 一改路器之定義。
/// </summary>
public sealed class OpDefinition
{
    /// <summary>改路器之名。</summary>
    public required string Name { get; init; }
    /// <summary>所屬之群。</summary>
    public required string Group { get; init; }
    /// <summary>示文。</summary>
    public required string Description { get; init; }
    /// <summary>参數之形。</summary>
    public IReadOnlyList<ParamSpec> Params { get; init; } = [];
    /// <summary>内改路器。</summary>
    public bool Internal { get; init; }
    /// <summary>施改路器,回其文。</summary>
    public required Func<OpCall, string> Apply { get; init; }
}

/// <summary>落成之改路器改路,持其反改路與文。</summary>
public sealed record AppliedOp(Op Op, Op? Inverse, string Text);

/// <summary>改路器之一次呼,附其參量與會。</summary>
public sealed class OpCall(PlanDoc plan, JsonObject args, OpContext ctx)
{
    /// <summary>所改之劃。</summary>
    public PlanDoc Document { get; } = plan;
    /// <summary>參量。</summary>
    public JsonObject Args { get; } = args;
    /// <summary>改之會。</summary>
    public OpContext Ctx { get; } = ctx;

    /// <summary>取用例是否有値之断。值 null 者猶等於不供。</summary>
    public bool Has(string name) => Args.TryGetPropertyValue(name, out var v) && v is not null;

    /// <summary>取字句出入者。不供者回 null。</summary>
    public string? Str(string name) => Has(name) ? Args[name]!.GetValue<string>() : null;
    /// <summary>取字句出入者。不供者候取失敗。</summary>
    public string ReqStr(string name) => Str(name) ?? throw Reject($"need {name}");

    /// <summary>取數値出入者。值非數値則 null。</summary>
    public int? Int(string name) => Has(name) ? PlanJson.AsDouble(Args[name]) is double d ? (int)d : null : null;
    /// <summary>取數値出入者。不供者候取失敗。</summary>
    public int ReqInt(string name) => Int(name) ?? throw Reject($"need {name}");
    /// <summary>取實數値出入者。值非數値則 null。</summary>
    public double? Num(string name) => Has(name) ? PlanJson.AsDouble(Args[name]) : null;

    /// <summary>取物件出入者。非物件値則回 null。</summary>
    public JsonObject? Obj(string name) => Has(name) ? Args[name] as JsonObject : null;

    /// <summary>取真假出入者。不供者回 null。</summary>
    public bool? Bool(string name) => Has(name) ? Args[name]!.GetValue<bool>() : null;

    /// <summary>造拒。</summary>
    public static OpRejected Reject(string reason) => new(reason);
    /// <summary>不合則拒。</summary>
    public void Check(bool ok, string reason) { if (!ok) throw Reject(reason); }

    /// <summary>取段落本体。無此段落則拒。</summary>
    public JsonObject Scene(string name = "scene_id")
    {
        // The name parameter selects which argument holds the id and defaults to scene_id. If the
        // argument is missing, ReqStr rejects the call with "need " followed by that name.
        var id = ReqStr(name);
        // A missing argument and an unknown id are rejected with different messages, so the caller
        // can tell the two cases apart.
        return Document.FindScene(id) ?? throw Reject($"no scene {id}");
    }

    /// <summary>取段落內之刻。無此刻或刻不在段落內則拒。</summary>
    public Cue CueIn(JsonObject scene, string name = "cue")
    {
        // ReqInt goes through Int, which truncates a fractional number with an int cast, so an
        // argument of 3.7 looks up cue 3.
        var k = ReqInt(name);
        // Cues are matched on their Index field, not on their position in the list. If two cues
        // share an index, the first one wins. An empty cue list always leads to rejection.
        var c = Ctx.Cues.FirstOrDefault(x => x.Index == k)
                ?? throw Reject($"no cue #{k} (cue the audio first, or `analyze`)");
        // Reads the scene bounds once, both for the range test and for the message.
        var (s, e) = (PlanDoc.Start(scene), PlanDoc.End(scene));
        // The start allows 0.06 s of slack and the end is exclusive. For a scene spanning
        // 10.00–20.00, a cue at 9.95 passes (9.95 ≥ 9.94), while cues at 9.93 and at 20.00 are
        // rejected.
        Check(c.Start >= s - 0.06 && c.Start < e,
              $"cue #{k} @{PlanDoc.SecText(c.Start)} is not in scene {PlanDoc.SceneId(scene)} ({PlanDoc.SecText(s)}-{PlanDoc.SecText(e)})");
        // A cue accepted within the slack can still start before the scene. AtOf clamps such a
        // start to the scene start and rounds to three decimals, so 9.95 becomes 10.0.
        return c;
    }

    /// <summary>刻之始,不早於段落之始。</summary>
    public static double AtOf(Cue c, JsonObject scene) => Math.Round(Math.Max(c.Start, PlanDoc.Start(scene)), 3);

    /// <summary>未供者補其値。</summary>
    public void Fill(string key, string value)
    {
        // The indexer returns null both for a missing key and for a key set to JSON null, so
        // either case is filled, matching Has. Any existing non-null value is kept, even if it is
        // not a string.
        if (Args[key] is null) Args[key] = value;
    }
}
