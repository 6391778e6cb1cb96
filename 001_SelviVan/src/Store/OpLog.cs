using System.Text.Json;
using System.Text.Json.Nodes;
using SelviVan.Ops;

namespace SelviVan.Store;

// One op (or a group) as the app sees it: applied, stamped with the rev it produced, ready for
// undo/redo. `Op`/`Args` are the user-facing op (echo, display); `Inverse` is the recorded inverse.
public sealed class OpLogEntry
{
    /// <summary>
    /// The revision the episode reached once this entry was applied.
    /// </summary>
    public long Rev { get; set; }
    public int Seq { get; set; }
    public string Actor { get; set; } = "";
    public DateTimeOffset Ts { get; set; }

    public string Op { get; set; } = "";
    public JsonObject Args { get; set; } = new JsonObject();
    /// <summary>
    /// An undo applies this op to reverse the entry's effect.
    /// </summary>
    public Ops.Op? Inverse { get; set; }          // null only for read-only ops (the log never holds one)

    public string Text { get; set; } = "";        // the one-liner imprinted at apply
    /// <summary>
    /// Unlike Text, this can be edited after apply, so it must not be used to rebuild the op.
    /// </summary>
    public string? Note { get; set; }             // mutable after the fact: cmd address, executor excerpt, conflict copy
    public string? ProposalId { get; set; }

    /// <summary>
    /// Holds the Rev of the entry being undone.
    /// </summary>
    public long? UndoOf { get; set; }             // set when this entry is an undo/redo
    /// <summary>
    /// Holds the Rev of the entry this group re-applies.
    /// </summary>
    public long? RedoOf { get; set; }             // the entry whose effect this group re-applies forward
}

// What applying a group reports back.
public sealed record ApplyResult(long Rev, IReadOnlyList<AppliedOp> Applied, Plan.PlanDoc Plan)
{
    // Human one-liner for the chat.
    public string Text => string.Join(" · ", Applied.Select(a => a.Text));
}
