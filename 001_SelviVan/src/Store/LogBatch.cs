using System.Text.Json.Nodes;
using SelviVan.Plan;

namespace SelviVan.Store;

/// <summary>
/// One entry in the log — a batch of mutations from one actor, applying
/// as a single revision, diffable and undoable. <see cref="UndoOf"/>/<see cref="RedoOf"/>
/// mark batches that undo/redo others (undo is a visible, undoable act).
/// </summary>
public sealed record LogBatch(
    long Rev,
    string Actor,
    DateTimeOffset Ts,
    IReadOnlyList<OpLogEntry> Entries,
    string Note = "",
    string ProposalId = "",
    long? UndoOf = null,
    long? RedoOf = null)
{
    // ── human-readable rendering ──
    public string Text => $"{ActorText(Actor)}: {string.Join("; ", Entries.Select(e => e.Text))}" +
                          (Note is { Length: > 0 } ? " — " + Note : "");

    /// <summary>
    /// Scenes come only from each entry's inverse args "entries" array; entries with no inverse or
    /// no such array add nothing, a missing "scene" yields an empty string, and repeats are
    /// dropped.
    /// </summary>
    public IEnumerable<string> Scenes => Entries.SelectMany(
        e => e.Inverse?.Args["entries"] is JsonArray arr
            ? arr.OfType<JsonObject>().Select(j => PlanDoc.Str(j, "scene") ?? "")
            : Array.Empty<string>())
        .Distinct();

    /// <summary>
    /// Only these three fixed actor ids are renamed for display; any other actor string passes
    /// through unchanged.
    /// </summary>
    public static string ActorText(string actor) => actor switch
    {
        "human" => "you",
        "system" => "the tool",
        "crucible" => "the compiler-shell",
        _ => actor,
    };
}

public sealed record DiffResult(long FromRev, long ToRev, IReadOnlyList<LogBatch> Batches)
{
    /// <summary>
    /// Each batch becomes one line prefixed by its revision, in the order Batches holds them.
    /// </summary>
    public IReadOnlyList<string> Lines => Batches.Select(b => $"[r{b.Rev}] {b.Text}").ToList();
}
