/*
 * Holds the fixed list of operation definitions and applies batches of operations to a plan
 * document. ApplyBatch clones the plan and runs each operation through ApplyOne. ApplyOne looks up
 * the definition, checks access and arguments, snapshots every scene, calls the definition's Apply
 * and builds an undo operation from the scenes that changed. A failure at any step aborts the
 * whole batch, reporting the failing index. Doc renders the guide text from the same public
 * definitions.
 */
using System.Text;
using System.Text.Json.Nodes;
using SelviVan.Plan;

namespace SelviVan.Ops;

/// <summary>
/// 登録済み操作のレジストリ。変更は登録済み操作だけから成る。操作を列挙可能なデータとして
/// 保持することで、ガイドはこのレジストリから生成され、コードと食い違わない。
/// </summary>
public static partial class OpRegistry
{
    /// <summary>
    /// The order here is the order the guide lists groups and operations in, since Doc's GroupBy
    /// keeps first-appearance order.
    /// </summary>
    public static readonly IReadOnlyList<OpDefinition> All =
    [
        .. PlanOps.Definitions,
        PlanOps.Restore,
    ];

    /// <summary>
    /// Lookup is case-sensitive, and two definitions sharing a name make ToDictionary throw when
    /// the class is first initialised.
    /// </summary>
    private static readonly Dictionary<string, OpDefinition> ByName =
        All.ToDictionary(d => d.Name, StringComparer.Ordinal);

    /// <summary>
    /// Returns null for an unknown name; ApplyOne turns that into a rejection.
    /// </summary>
    public static OpDefinition? Find(string name) =>
        ByName.GetValueOrDefault(name);

    /// <summary>
    /// ガイドに載せる公開の操作（内部用を除く）。
    /// </summary>
    public static IEnumerable<OpDefinition> Public => All.Where(d => !d.Internal);

    /// <summary>
    /// 操作の列を調整する。列が返るのは全体が受理されたときだけで、どれか一つでも却下
    /// されたら何も返さない。
    /// </summary>
    public static (PlanDoc Plan, IReadOnlyList<AppliedOp> Applied) ApplyBatch(
        PlanDoc plan, IReadOnlyList<Op> ops, OpContext ctx)
    {
        // All work happens on a clone, so the caller's plan is untouched when any operation throws
        // partway through.
        var work = plan.Clone();
        var applied = new List<AppliedOp>(ops.Count);
        for (var i = 0; i < ops.Count; i++)
        {
            try
            {
                applied.Add(ApplyOne(work, ops[i], ctx));
            }
            catch (OpRejected e)
            {
                // The index lets the caller tell which operation in the list failed, e.g. 2 for
                // the third.
                throw new OpBatchException(i, ops[i], e.Message);
            }
            catch (Exception e) when (e is InvalidOperationException or FormatException
                or System.Text.Json.JsonException or InvalidDataException
                or KeyNotFoundException)
            {
                // Only these exception types are wrapped with the index; any other exception
                // propagates unwrapped.
                throw new OpBatchException(i, ops[i], Resources.StringTable.CachedText918() + e.Message);
            }
        }
        return (work, applied);
    }

    private static AppliedOp ApplyOne(PlanDoc work, Op op, OpContext ctx)
    {
        var def = Find(op.Name)
            ?? throw new OpRejected(Resources.StringTable.CachedText919() + op.Name + Resources.StringTable.CachedText920());
        // Internal operations are accepted only when the context explicitly allows them.
        if (def.Internal && !ctx.AllowInternal)
            throw new OpRejected(Resources.StringTable.CachedText919() + op.Name + Resources.StringTable.CachedText921());

        // Arguments are checked before the snapshot and before any change to the plan.
        Chk(def, op.Args);

        // 適用前の状態を保存しておく
        var appliedOp = op.Copy();
        // Each scene is deep-cloned together with its id taken before Apply runs, so later edits
        // cannot alter the saved copy.
        var before = work.Scenes.Select(s => (PlanDoc.SceneId(s), s.DeepClone())).ToList();

        // Apply receives the copied arguments, and the same copy is recorded in the returned
        // AppliedOp.
        var summary = def.Apply(new OpCall(work, appliedOp.Args, ctx));

        var undoOps = new JsonArray();
        // 既存の画面を書き換えたものは差し替えで戻す
        var now = work.Scenes.ToList();
        // Scenes are compared by position, only over the count that existed beforehand, so only
        // pre-existing scenes that differ get an undo entry.
        for (var i = 0; i < before.Count; i++)
        {
            if (!JsonNode.DeepEquals(before[i].Item2, now[i]))
                undoOps.Add(new JsonObject
                {
                    [Resources.StringTable.CachedText322()] = before[i].Item1,
                    [Resources.StringTable.CachedText922()] = before[i].Item2,
                });
        }
        // The undo entry is a single operation holding the saved id and content of every changed
        // scene.
        return new AppliedOp(appliedOp, new Op(Resources.StringTable.CachedText923(), new JsonObject
        {
            [Resources.StringTable.CachedText850()] = undoOps,
        }), summary);
    }

    /// <summary>
    /// ガイドに載せる引数の型名。
    /// </summary>
    private static string TypeName(ParamType t) => t switch
    {
        ParamType.String => Resources.StringTable.CachedText935(),
        ParamType.Int => Resources.StringTable.CachedText936(),
        ParamType.Number => Resources.StringTable.CachedText937(),
        ParamType.Bool => Resources.StringTable.CachedText938(),
        ParamType.Array => Resources.StringTable.CachedText939(),
        _ => Resources.StringTable.CachedText940(),
    };

    /// <summary>
    /// plans/guide を操作定義から組み立てて返す。
    /// </summary>
    public static string Doc()
    {
        var sb = new StringBuilder();
        sb.AppendLine(Resources.StringTable.CachedText941());
        sb.AppendLine();
        sb.AppendLine(Resources.StringTable.CachedText942());
        sb.AppendLine(Resources.StringTable.CachedText943());

        foreach (var g in Public.GroupBy(d => d.Group))
        {
            sb.AppendLine().AppendLine($"{Resources.StringTable.CachedText413()}{g.Key}");
            sb.AppendLine();
            foreach (var def in g)
            {
                sb.AppendLine($"{Resources.StringTable.CachedText944()}{def.Name}{Resources.StringTable.CachedText945()}").AppendLine()
                  .AppendLine(def.Description).AppendLine();
                sb.AppendLine(Resources.StringTable.CachedText946()).AppendLine(Resources.StringTable.CachedText947());
                foreach (var p in def.Params)
                {
                    // For example, choices a and b render as each value wrapped in the quote text,
                    // joined by the separator.
                    var extra = p.Choices is { } ch
                        ? Resources.StringTable.CachedText948() + string.Join(Resources.StringTable.CachedText173(), ch.Select(c => Resources.StringTable.CachedText945() + c + Resources.StringTable.CachedText945()))
                            + Resources.StringTable.CachedText168()
                        : Resources.StringTable.CachedText66();
                    // Either bound alone still prints the range, with a placeholder on the missing
                    // side; invariant culture keeps numbers identical on every locale.
                    if (p.Min != null || p.Max != null)
                        extra += $"{Resources.StringTable.CachedText949()}{p.Min?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? Resources.StringTable.CachedText117()}{Resources.StringTable.CachedText917()}{p.Max?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? Resources.StringTable.CachedText117()}{Resources.StringTable.CachedText168()}";
                    sb.AppendLine($"{Resources.StringTable.CachedText950()}{p.Name}{Resources.StringTable.CachedText951()}"
                        + $"{TypeName(p.Type)}{Resources.StringTable.CachedText147()}{(p.Required ? Resources.StringTable.CachedText953() : Resources.StringTable.CachedText952())}{Resources.StringTable.CachedText147()}{p.Description}{extra}{Resources.StringTable.CachedText954()}");
                }
                sb.AppendLine();
            }
        }
        return sb.ToString();
    }
}
