using System.Text.Json;
using System.Text.Json.Nodes;
using SelviVan.Ops;
using SelviVan.Plan;

namespace SelviVan.Store;

// Thrown by an optimistically concurrent write whose target episode moved: the rev named at read
// time no longer matches what's on disk. Carries both sides of the diff.
public sealed class StaleRevException(long expected, long current, DiffResult diff)
    : Exception($"Expected rev {expected}, but the plan is at rev {current}.")
{
    /// <summary>
    /// The rev the caller read and expected to find on disk.
    /// </summary>
    public long Expected { get; } = expected;
    /// <summary>
    /// The rev actually on disk when the write was attempted.
    /// </summary>
    public long Current { get; } = current;
    public DiffResult Diff { get; } = diff;
}
