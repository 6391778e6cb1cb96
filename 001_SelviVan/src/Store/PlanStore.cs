using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using SelviVan.Check;
using SelviVan.Inbox;
using SelviVan.Ops;
using SelviVan.Plan;

namespace SelviVan.Store;

/// <summary>
/// The single way to read or modify a project's plan and its batch log. Every
/// write goes through create / replace / apply / undo / redo, each under the
/// operation lock.
/// </summary>
public sealed class PlanStore : IDisposable
{
    public static readonly TimeSpan LockTimeout = TimeSpan.FromSeconds(30);

    private readonly bool ownsTool;
    private PlanChoices? choices;
    private IReadOnlyList<Cue>? cues;
    private (long Rev, HashSet<string> Errors)? baselineErrors;

    private PlanStore(PlanPaths paths, string renderDir, IPlanTool tool, bool ownsTool)
    {
        Paths = paths;
        RenderDir = renderDir;
        Tool = tool;
        this.ownsTool = ownsTool;
    }

    public PlanPaths Paths { get; }

    public string RenderDir { get; }

    public IPlanTool Tool { get; }

    public string PublicDir => Path.Combine(RenderDir, Layout.Public);

    public static PlanStore Open(string episode, IPlanTool? tool = null, string? renderDir = null)
    {
        var paths = new PlanPaths(episode);
        var dir = renderDir ?? RenderLocator.FindOrThrow(paths.Root);
        return new PlanStore(paths, dir, tool ?? new NodePlanTool(dir), tool == null);
    }

    public void Dispose()
    {
        // Only a tool this store built itself is disposed. A tool the caller supplied stays open.
        if (ownsTool)
        {
            (Tool as IDisposable)?.Dispose();
        }
    }

    public bool Exists => File.Exists(Paths.Plan);

    public PlanDoc Load()
    {
        if (!Exists) throw new FileNotFoundException("No plan at " + Paths.Dir, Paths.Plan);
        return PlanDoc.Load(Paths.Plan);
    }

    /// <summary>
    /// Returns 0 when no plan exists, which matches the base that Replace counts from.
    /// </summary>
    public long CurrentRev() => Exists ? Load().Rev : 0;

    /// <summary>The plan's choices, loaded on first use.</summary>
    public PlanChoices Choices => choices ??= PlanChoices.Load(RenderDir, Load().Slug);

    public IReadOnlyList<Cue> Cues =>
        cues ??= Load().SrtFile is { } srt && File.Exists(Path.Combine(PublicDir, srt))
            ? CueList.Read(Path.Combine(PublicDir, srt))
            : [];

    public OpContext Context(string actor, bool allowInternal = false) => new()
    {
        Cues = Cues,
        Choices = Choices,
        Tool = Tool,
        Words = Words,
        Actor = actor,
        AllowInternal = allowInternal
    };

    /// <summary>
    /// The plan's syllable data, loaded on first use — empty when the plan has none.
    /// </summary>
    public IReadOnlyList<Syllable> Words =>
        words ??= LoadWords();

    private IReadOnlyList<Syllable>? words;

    private List<Syllable> LoadWords()
    {
        var file = Load().Root[Layout.PublicKeys]?[Layout.Words]?.GetValue<string>();
        // A missing key or a missing file yields an empty list, not an error.
        if (file == null || !File.Exists(Path.Combine(PublicDir, file))) return [];
        var doc = PlanJson.ParseObject(File.ReadAllText(Path.Combine(PublicDir, file)));
        return (doc[Layout.Words] as JsonArray ?? []).OfType<JsonObject>().Select(o => new Syllable(
            PlanDoc.Str(o, Layout.Text) ?? "",
            PlanDoc.Num(o, Layout.Start, 0),
            (int)PlanDoc.Num(o, Layout.Cue, 0))).ToList();
    }

    // ── Write paths ─────────────────────────────────────────────────────────

    public ApplyResult Create(string planFile, string actor = "system", string? baseVideo = null)
    {
        using var guard = FileLock.Acquire(Paths.Lock, LockTimeout);
        // This is checked under the lock so two creators cannot both pass.
        if (Exists) throw new InvalidOperationException("A plan already exists at " + Paths.Dir);
        var doc = PlanDoc.Load(planFile);
        // Revision 1 is always the creation batch, which the history replay skips.
        doc.Rev = 1;
        SafeFile.WriteAtomic(Paths.Plan, doc.ToJson());
        SafeFile.WriteAtomic(Paths.Source, PlanJson.Serialize(
            new EpisodeSource { Plan = planFile, BaseVideo = baseVideo }, true));

        var entry = new OpLogEntry
        {
            Rev = 1, Actor = actor, Ts = DateTimeOffset.UtcNow, Op = L.create_plan,
            Text = $"created from {Path.GetFileName(planFile)} ({doc.ScenesArray.Count} scenes)"
        };
        AppendLog([entry]);
        return new ApplyResult(1, [], doc);
    }

    public ApplyResult Replace(string planFile, string actor, string text)
    {
        using var guard = FileLock.Acquire(Paths.Lock, LockTimeout);
        var doc = PlanDoc.Load(planFile);
        // The revision continues from the existing plan, or starts at 1 when there is none, so the
        // log stays monotonic.
        doc.Rev = (Exists ? Load().Rev : 0) + 1;
        // A previous copy is kept only when there was a plan to keep.
        SafeFile.WriteAtomic(Paths.Plan, doc.ToJson(), keepPrevious: Exists ? Paths.PlanPrev : null);
        AppendLog([new OpLogEntry { Rev = doc.Rev, Actor = actor, Ts = DateTimeOffset.UtcNow, Op = L.replace_plan, Text = text }]);
        // The new plan may name a different subtitle file, word file or slug, so the cached values
        // are dropped.
        cues = null;
        words = null;
        choices = null;
        return new ApplyResult(doc.Rev, [], doc);
    }

    /// <summary>What the episode came from, if recorded.</summary>
    public EpisodeSource? Source =>
        File.Exists(Paths.Source) ? PlanJson.Deserialize<EpisodeSource>(SafeFile.ReadAllText(Paths.Source)) : null;

    /// <summary>
    /// Applies a batch of edit operations. The batch is atomic: every op is applied
    /// in sequence; a failing op, a failed check, or a stale revision aborts the
    /// whole batch (they throw) and leaves the current plan untouched. It is one
    /// operation log entry set with one revision and one undo/redo unit.
    /// </summary>
    public ApplyResult Apply(IReadOnlyList<Op> ops, string actor, long? expectedRev, string? note = null, string? proposalId = null) =>
        Apply(ops, actor, expectedRev, note, proposalId, null, null, false, true, null);

    private ApplyResult Apply(
        IReadOnlyList<Op> ops,
        string actor,
        long? expectedRev,
        string? note,
        string? proposalId,
        long? undoOf,
        long? redoOf,
        bool isHistory,
        bool runCheck,
        Func<(IReadOnlyList<Op> Ops, long? UndoOf, long? RedoOf, string Note)>? build)
    {
        // Held for the whole batch, from the revision check through the plan write, log append and
        // inbox sync, so another writer cannot interleave between them.
        using var guard = FileLock.Acquire(Paths.Lock, LockTimeout);
        var current = Load();
        // A null expectedRev skips the stale check. Undo and redo always pass null and act on
        // whatever revision is current.
        if (expectedRev is { } expected && expected != current.Rev)
            throw new StaleRevException(expected, current.Rev, DiffUnlocked(expected));
        // The undo and redo builders run here, under the lock and after loading, so the history
        // they read matches the plan they apply to.
        if (build != null)
        {
            var built = build();
            ops = built.Ops;
            undoOf = built.UndoOf;
            redoOf = built.RedoOf;
            note = built.Note;
        }
        // This also rejects a builder that yields nothing.
        if (ops.Count == 0) throw new InvalidOperationException("No operations to apply.");

        // isHistory is passed as allowInternal, so undo and redo may replay operations a normal
        // caller could not submit.
        var (doc, applied) = OpRegistry.ApplyBatch(current, ops, Context(actor, isHistory));
        // The check runs before anything is written, so a failing check leaves the plan, log and
        // inbox unchanged.
        if (runCheck) CheckOrThrow(current, doc);
        doc.Rev = current.Rev + 1;
        // The previous plan is kept at PlanPrev before it is overwritten.
        SafeFile.WriteAtomic(Paths.Plan, doc.ToJson(), keepPrevious: Paths.PlanPrev);
        var ts = DateTimeOffset.UtcNow;
        // Only the first entry carries the note. ToBatches reads the note from the lowest Seq
        // entry.
        var entries = applied.Select((a, i) => new OpLogEntry
        {
            Rev = doc.Rev,
            Seq = i,
            Actor = actor,
            Ts = ts,
            Op = a.Op.Name,
            Args = a.Op.Args,
            Inverse = a.Inverse,
            Text = a.Text,
            Note = i == 0 ? note : null,
            ProposalId = proposalId,
            UndoOf = undoOf,
            RedoOf = redoOf
        }).ToList();
        // The log is written after the plan. Every entry in the batch shares one revision and one
        // timestamp, and Seq keeps their order.
        AppendLog(entries);
        // Inbox sync runs after the log append, and it filters by the undone revision, so the new
        // entries do not match.
        SyncInbox(applied, undoOf);

        return new ApplyResult(doc.Rev, applied, doc);
    }

    /// <summary>
    /// Validates a candidate document before it is saved. Only problems the edit
    /// introduced — those not already present in the current revision — are reported.
    /// </summary>
    public void CheckOrThrow(PlanDoc current, PlanDoc candidate)
    {
        var problems = CheckErrors(candidate);
        if (problems.Count == 0) return;

        // The baseline is computed only when the candidate has problems, and it is cached per
        // revision. A new revision recomputes it.
        if (baselineErrors is not { } baseline || baseline.Rev != current.Rev)
            baselineErrors = (current.Rev, CheckErrors(current).ToHashSet());

        // Problems are compared as exact strings. One whose text changes counts as newly
        // introduced.
        var introduced = problems.Where(p => !baselineErrors.Value.Errors.Contains(p)).ToList();
        if (introduced.Count > 0) throw new PlanCheckException(introduced);
    }

    private IReadOnlyList<string> CheckErrors(PlanDoc doc)
    {
        // The process id in the name keeps concurrent processes from overwriting each other's
        // candidate file.
        var path = Path.Combine(Paths.Dir, $".candidate.{Environment.ProcessId}.json");
        try
        {
            SafeFile.WriteAtomic(path, doc.ToJson(indented: false));
            return Tool.Check(path).Errors;
        }
        finally
        {
            // A failed delete is ignored so that cleanup never hides the check result or its
            // exception.
            try { File.Delete(path); }
            catch (IOException) { }
        }
    }

    public CheckResult Validate() => Tool.Check(Paths.Plan);

    // ── Inbox sync ──────────────────────────────────────────────────────────

    private void SyncInbox(IReadOnlyList<AppliedOp> applied, long? undoOf)
    {
        foreach (var one in applied)
        {
            if (one.Op.Name == L.request_regeneration)
            {
                // A missing or non-object region yields no region.
                var region = one.Op.Args["region"] as JsonObject;
                Inbox.Inbox.AppendItem(Paths, new InboxItem
                {
                    Id = PlanDoc.Str(one.Op.Args, "id")!,
                    SceneId = PlanDoc.Str(one.Op.Args, "sceneId"),
                    Frame = PlanJson.AsDouble(one.Op.Args["frame"]) is { } f ? (int)f : null,
                    Text = PlanDoc.Str(one.Op.Args, "text")!.Trim(),
                    Image = PlanDoc.Str(one.Op.Args, "image"),
                    Region = region == null
                        ? null
                        : new NoteRegion(
                            PlanDoc.Num(region, "x", 0),
                            PlanDoc.Num(region, "y", 0),
                            PlanDoc.Num(region, "width", 0),
                            PlanDoc.Num(region, "height", 0))
                });
            }
            if (one.Op.Name == L.resolve_regeneration)
                Inbox.Inbox.SetStatus(Paths, PlanDoc.Str(one.Op.Args, "id")!, InboxStatus.Done);
        }

        // An undo reverses the operations of an earlier batch; the notes that batch
        // requested are withdrawn with it.
        if (undoOf is { } reversed)
        {
            // Withdrawing the undone batch's requests reads the whole log, so its cost grows with
            // the log.
            foreach (var earlier in ReadLog().Where(e => e.Rev == reversed && e.Op == L.request_regeneration))
                Inbox.Inbox.SetStatus(Paths, PlanDoc.Str(earlier.Args, "id")!, InboxStatus.Cancelled);
        }
    }

    // ── Operation log ───────────────────────────────────────────────────────

    private void AppendLog(IReadOnlyList<OpLogEntry> entries)
    {
        var lines = new StringBuilder();
        foreach (var entry in entries) lines.Append(PlanJson.Serialize(entry, false)).Append('\n');
        // The append retries up to 50 times, 20 ms apart (about one second). On the 51st failure
        // the IOException propagates.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                // Sharing Read and Delete lets readers and deleters keep working while the file is
                // open for append.
                using var stream = new FileStream(Paths.OpLog, FileMode.Append, FileAccess.Write, FileShare.Read | FileShare.Delete);
                // UTF-8 is written without a BOM, so no marker lands in the middle of the file on
                // append.
                stream.Write(new UTF8Encoding(false).GetBytes(lines.ToString()));
                // Flush(true) pushes the bytes to disk before the batch counts as logged.
                stream.Flush(true);
                break;
            }
            catch (IOException) when (attempt < 50)
            {
                Thread.Sleep(20);
            }
        }
    }

    public IReadOnlyList<OpLogEntry> ReadLog()
    {
        if (!File.Exists(Paths.OpLog)) return [];
        var entries = new List<OpLogEntry>();
        foreach (var line in SafeFile.ReadAllText(Paths.OpLog).Split('\n',
                     StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // The remaining lines stay readable, but the batch that line belonged to loses that
            // entry.
            try { entries.Add(PlanJson.Deserialize<OpLogEntry>(line)); }
            catch (JsonException) { /* an unreadable line is skipped; the rest stays readable */ }
        }
        return entries;
    }

    public IReadOnlyList<LogBatch> Batches() => ToBatches(ReadLog());

    private static List<LogBatch> ToBatches(IEnumerable<OpLogEntry> entries) =>
        entries
            .GroupBy(e => e.Rev)
            .OrderBy(g => g.Key)
            .Select(g =>
            {
                var rows = g.OrderBy(e => e.Seq).ToList();
                // Batch-level fields come from the entry with the lowest Seq.
                var first = rows[0];
                return new LogBatch(g.Key, first.Actor, first.Ts, rows, first.Note, first.ProposalId, first.UndoOf, first.RedoOf);
            })
            .ToList();

    /// <summary>The batches written after the given revision.</summary>
    public DiffResult DiffSince(long rev)
    {
        using var guard = FileLock.Acquire(Paths.Lock, LockTimeout);
        return DiffUnlocked(rev);
    }

    private DiffResult DiffUnlocked(long sinceRev) => new(
        sinceRev,
        Exists ? Load().Rev : 0,
        ToBatches(ReadLog().Where(e => e.Rev > sinceRev)));

    /// <summary>
    /// Revisions that are undo-able (<b>undo</b>) and redoable (<b>redo</b>).
    /// Reconstructed purely from the batch log: <see cref="Undo"/> marks the
    /// target batch, <see cref="Redo"/> marks the batch it restores — and a fresh
    /// edit that comes after an undo drops the redo stack, exactly like a document
    /// history.
    /// </summary>
    public (IReadOnlyList<long> Undo, IReadOnlyList<long> Redo) History() => History(Batches());

    /// <summary>
    /// Replays the log oldest first. Undoing batch X moves X from the undo list to the redo list. A
    /// redo of X removes X from redo and pushes the redo batch's own revision onto undo, so a later
    /// undo reverses that redo batch rather than X. Any other edit pushes its revision and clears
    /// redo. Example: rev 2 edit, rev 3 undo of 2, rev 4 redo of 2 gives undo [4] and redo [].
    /// </summary>
    private static (List<long> Undo, List<long> Redo) History(IReadOnlyList<LogBatch> batches)
    {
        var undo = new List<long>();
        var redo = new List<long>();
        foreach (var batch in batches)
        {
            // The creation batch is never undoable, so the first plan state cannot be stepped back
            // past.
            if (batch.Entries.All(e => e.Op == L.create_plan)) continue;
            if (batch.UndoOf is { } target) { undo.Remove(target); redo.Add(target); continue; }
            if (batch.RedoOf is { } restored) { redo.Remove(restored); undo.Add(batch.Rev); continue; }
            undo.Add(batch.Rev);
            redo.Clear();
        }
        return (undo, redo);
    }

    public bool CanUndo => History().Undo.Count > 0;
    public bool CanRedo => History().Redo.Count > 0;

    /// <summary>The batch a plain undo would reverse right now, or <c>null</c> when there is none.</summary>
    public LogBatch? NextUndo
    {
        get
        {
            var log = Batches();
            var (undo, _) = History(log);
            return undo.Count == 0 ? null : log.First(b => b.Rev == undo[^1]);
        }
    }

    /// <summary>The batch a plain redo would restore right now, or <c>null</c> when there is none.</summary>
    public LogBatch? NextRedo
    {
        get
        {
            var log = Batches();
            var (_, redo) = History(log);
            return redo.Count == 0 ? null : log.First(b => b.Rev == redo[^1]);
        }
    }

    /// <summary>
    /// Undoes the most recent batch that has not been undone yet: the previous plan
    /// state is saved as a new revision carrying the inverse of that batch's
    /// operations. Repeated calls step back through earlier states; after an undo,
    /// a fresh edit drops the redo stack. Checks do not run.
    /// </summary>
    public ApplyResult Undo(string actor) => Apply(
        [], actor, null, null, null, undoOf: null, redoOf: null, isHistory: true, runCheck: false, build: () =>
    {
        var (undo, redo) = History(Batches());
        if (undo.Count == 0) throw new InvalidOperationException("Nothing to undo.");
        var target = Batches().First(b => b.Rev == undo[^1]);
        // Inverses are applied in reverse order so each step undoes the operation applied after
        // it. One entry without an inverse blocks the whole undo.
        var ops = target.Entries.Reverse().Select(e => e.Inverse ?? throw new InvalidOperationException(
            $"Operation log batch {target.Rev} predates undo support and cannot be reversed.")).ToList();
        // The target revision becomes UndoOf, which the history replay and inbox withdrawal both
        // key on.
        return (ops, target.Rev, (long?)null, $"undo of batch {target.Rev}");
    });

    /// <summary>Restores the batch an undo just reversed, in order. Checks run — the
    /// restored state is validated like any other edit.</summary>
    public ApplyResult Redo(string actor) => Apply(
        [], actor, null, null, null, undoOf: null, redoOf: null, isHistory: true, runCheck: true, build: () =>
    {
        var (undo, redo) = History(Batches());
        if (redo.Count == 0) throw new InvalidOperationException("Nothing to redo.");
        var target = Batches().First(b => b.Rev == redo[^1]);
        // Arguments are cloned because a JsonNode can belong to only one parent, and the log entry
        // still owns the original.
        var ops = target.Entries.Select(e => new Op(e.Op, e.Args.DeepClone().AsObject())).ToList();
        return (ops, (long?)null, target.Rev, $"redo of batch {target.Rev}");
    });
}
