using SelviVan.Ops;
using SelviVan.Plan;
using SelviVan.Store;
using Resources;

namespace SelviVan.Inbox;

/// <summary>
/// A batch of proposed ops: staged, previewable, and accepted (wholly or in part) or rejected.
/// </summary>
public sealed class Proposal
{
    /// <summary>The proposal's id.</summary>
    public string Id { get; set; } = NewId.Short(StringTable.CachedText232());

    /// <summary>The <see cref="PlanDoc.Rev"/> the ops were staged against.</summary>
    public long BaseRev { get; set; }

    /// <summary>The proposed ops, in order.</summary>
    public List<Op> Ops { get; set; } = new();

    /// <summary>The Helper's note for the author.</summary>
    public string Why { get; set; } = StringTable.CachedText66();

    /// <summary>The text each of <see cref="Ops"/> displays, one entry per op.</summary>
    public List<string> Texts { get; set; } = new();

    /// <summary>Pending until <see cref="Proposals.Accept"/> or <see cref="Proposals.Reject"/>.</summary>
    public ProposalStatus Status { get; set; }

    /// <summary>Which ops were accepted, by index. Set when accepted.</summary>
    public List<int>? AcceptedOps { get; set; }

    /// <summary>The <see cref="PlanDoc.Rev"/> the accepted batch landed at. Set when accepted.</summary>
    public long? AppliedRev { get; set; }

    /// <summary>When the Helper made the proposal.</summary>
    public DateTimeOffset Created { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>When it was decided — accepted or rejected.</summary>
    public DateTimeOffset? Decided { get; set; }
}

/// <summary>Per-episode settings, kept in the episode's settings file.</summary>
public sealed class EpisodeSettings
{
    /// <summary>Lets an AI tool use direct commands on this episode. Off by default.</summary>
    public bool AgentDirect { get; set; }

    /// <summary>Reads the episode's settings, or defaults if it has none (or the file is unreadable).</summary>
    public static EpisodeSettings Load(PlanPaths p)
    {
        try
        {
            // Only parse and data errors fall back to defaults; other I/O errors still propagate.
            return File.Exists(p.Settings) ? PlanJson.Deserialize<EpisodeSettings>(SafeFile.ReadAllText(p.Settings)) : new EpisodeSettings();
        }
        catch (Exception e) when (e is System.Text.Json.JsonException or InvalidDataException)
        {
            return new EpisodeSettings();
        }
    }

    /// <summary>Writes the episode's settings, atomically.</summary>
    public void Save(PlanPaths p) => SafeFile.WriteAtomic(p.Settings, PlanJson.Serialize(this, indented: true));
}

/// <summary>Creates, reads, previews, accepts, and rejects proposals.</summary>
public static class Proposals
{
    /// <summary>
    /// Stages a batch: applies it to the current plan to check it, then writes the proposal file without
    /// touching the plan. Throws if there are no ops or the batch fails the check.
    /// </summary>
    public static Proposal Create(PlanStore store, IReadOnlyList<Op> ops, string why)
    {
        // An empty batch is refused because it could never be accepted.
        if (ops.Count == 0)
            throw new InvalidOperationException("A proposal has no ops.");
        var basePlan = store.Load();
        // The batch runs on a loaded copy only to validate it; applied ops carry the text each
        // displays, kept alongside.
        var (result, applied) = OpRegistry.ApplyBatch(basePlan, ops, store.Context("agent"));
        // Staging fails here if the result would not pass the store's check, so nothing invalid is
        // written.
        store.CheckOrThrow(basePlan, result);
        var p = new Proposal
        {
            BaseRev = basePlan.Rev,
            Ops = applied.Select(a => a.Op.Copy()).ToList(),
            Why = why.Trim(),
            Texts = applied.Select(a => a.Text).ToList(),
        };
        Save(store.Paths, p);
        return p;
    }

    /// <summary>Where a proposal lives.</summary>
    private static string FileOf(PlanPaths paths, string id) => Path.Combine(paths.Proposals, id + ".json");

    /// <summary>Writes (or rewrites) a proposal's file, atomically.</summary>
    public static void Save(PlanPaths paths, Proposal p) =>
        SafeFile.WriteAtomic(FileOf(paths, p.Id), PlanJson.Serialize(p, indented: true));

    /// <summary>
    /// The proposals waiting on a decision, oldest first — or all of them, when <paramref name="pendingOnly"/>
    /// is false. A file that will not parse is skipped rather than thrown, so one bad proposal never blinds the app.
    /// </summary>
    public static IReadOnlyList<Proposal> List(PlanPaths paths, bool pendingOnly = true)
    {
        if (!Directory.Exists(paths.Proposals))
            return Array.Empty<Proposal>();
        var list = new List<Proposal>();
        foreach (var f in Directory.EnumerateFiles(paths.Proposals, "*.json"))
        {
            try
            {
                var p = PlanJson.Deserialize<Proposal>(SafeFile.ReadAllText(f));
                if (!pendingOnly || p.Status == ProposalStatus.Pending)
                    list.Add(p);
            }
            catch (Exception e) when (e is System.Text.Json.JsonException or InvalidDataException or IOException) { }
        }
        // Files are enumerated in no set order, so the list is sorted by creation time.
        return list.OrderBy(p => p.Created).ToList();
    }

    /// <summary>Loads a proposal by id; throws if there is none.</summary>
    public static Proposal Get(PlanPaths paths, string id)
    {
        if (!File.Exists(FileOf(paths, id)))
            throw new KeyNotFoundException("No proposal " + id + ".");
        // A file that fails to parse throws here, unlike List, which skips it.
        return PlanJson.Deserialize<Proposal>(SafeFile.ReadAllText(FileOf(paths, id)));
    }

    /// <summary>Which of a proposal's ops to act on, in order and without repeats — or all of them.</summary>
    private static List<Op> OpsFor(Proposal p, IReadOnlyList<int>? only) =>
        only == null
            ? p.Ops
            : only.Distinct().OrderBy(x => x).Where(i => i >= 0 && i < p.Ops.Count).Select(i => p.Ops[i]).ToList();

    /// <summary>
    /// What accepting <paramref name="only"/> would produce, without writing anything.
    /// </summary>
    public static PlanDoc Preview(PlanStore store, Proposal p, IReadOnlyList<int>? only = null) =>
        OpRegistry.ApplyBatch(store.Load(), OpsFor(p, only), store.Context("agent")).Item1;

    /// <summary>
    /// Accepts all of a proposal's ops, or only those whose indexes are given, and applies them through the
    /// store. If applying fails, nothing is saved and the proposal stays pending.
    /// </summary>
    public static ApplyResult Accept(PlanStore store, string id, IReadOnlyList<int>? only = null)
    {
        var p = Get(store.Paths, id);
        // Reject and Accept share this guard so a decision can be made only once.
        if (p.Status != ProposalStatus.Pending)
            throw new InvalidOperationException("Proposal " + id + " is already " + p.Status + ".");
        var chosen = OpsFor(p, only);
        if (chosen.Count == 0)
            throw new InvalidOperationException("No ops chosen from the proposal.");
        // Applying first means a throw leaves the proposal file untouched and still pending.
        var result = store.Apply(chosen, "agent", null, p.Why, p.Id);
        // Counts the filtered ops, so choosing every index, in any order or with repeats, still
        // counts as Accepted.
        p.Status = chosen.Count == p.Ops.Count ? ProposalStatus.Accepted : ProposalStatus.Partial;
        // Records the indexes as given, before filtering, so repeats or out-of-range values stay
        // in the record.
        p.AcceptedOps = only != null ? only.ToList() : Enumerable.Range(0, p.Ops.Count).ToList();
        p.AppliedRev = result.Rev;
        p.Decided = DateTimeOffset.UtcNow;
        Save(store.Paths, p);
        return result;
    }

    /// <summary>Rejects a pending proposal. Touches no plan state at all.</summary>
    public static Proposal Reject(PlanStore store, string id)
    {
        var p = Get(store.Paths, id);
        if (p.Status != ProposalStatus.Pending)
            throw new InvalidOperationException("Proposal " + id + " is already " + p.Status + ".");
        p.Status = ProposalStatus.Rejected;
        p.Decided = DateTimeOffset.UtcNow;
        Save(store.Paths, p);
        return p;
    }
}
