using System.Text.Json.Nodes;
using SelviVan.Ops;
using SelviVan.Store;

namespace SelviVan.Inbox;

/// <summary>Hands a note from the app to the Helper, through the inbox.</summary>
public static class Flow
{
    /// <summary>The inbox item of the last note handed on; null until a hand-over succeeds.</summary>
    public static object? Saved { get; set; }

    /// <summary>
    /// Files the note in the inbox under the plan's lock. When the note names no image, the first of
    /// <paramref name="files"/> is shown with it.
    /// </summary>
    public static InboxItem Submit(PlanStore store, JsonObject note, string[] files)
    {
        using var _ = FileLock.Acquire(store.Paths.Lock, PlanStore.LockTimeout);
        if (note["image"] is null && files.Length > 0)
            note["image"] = store.Paths.Relative(files[0]);
        var item = Inbox.Add(store.Paths, note);
        Saved = item;
        return item;
    }
}

/// <summary>What the app shows of the Helper's work.</summary>
public static class Aiven
{
    /// <summary>
    /// A proposal as the app shows it: a title, a note, the ops it would apply (none when it only
    /// explains), the reasons, and the staged proposal it stands for, if any.
    /// </summary>
    public sealed record Proposal(string Title, string Note, IReadOnlyList<Op> Ops, IReadOnlyList<string> Why, SelviVan.Inbox.Proposal? Staged);
}
