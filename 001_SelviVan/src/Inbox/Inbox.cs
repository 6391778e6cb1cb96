using System.Text.Json;
using SelviVan.Plan;
using SelviVan.Store;
using Resources;

namespace SelviVan.Inbox;

/// <summary>
/// A message the Helper left for the app — a note, an image, or a question — and the answer
/// written back to it. One <i>id</i> is one message: a later record with the same id supersedes
/// the earlier.
/// </summary>
public sealed class InboxItem
{
    /// <summary>The id the message is filed under.</summary>
    public string Id { get; set; } = NewId.Short(StringTable.CachedText1309());

    /// <summary>When it was written.</summary>
    public DateTimeOffset Ts { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>The frame shown along with <see cref="Text"/>.</summary>
    public int? Frame { get; set; }

    /// <summary>The scene that frame belongs to.</summary>
    public string? SceneId { get; set; }

    /// <summary>A screen area to show with it.</summary>
    public NoteRegion? Region { get; set; }

    /// <summary>The note's text.</summary>
    public string Text { get; set; } = StringTable.CachedText66();

    /// <summary>An image the note shows, by file name.</summary>
    public string? Image { get; set; }

    /// <summary>Whether the app has opened it.</summary>
    public InboxStatus Status { get; set; }

    /// <summary>The answer the author wrote back.</summary>
    public string? Reply { get; set; }

    /// <summary>When the author answered it.</summary>
    public DateTimeOffset? RepliedAt { get; set; }
}

/// <summary>Reads and writes the inbox — the notes the Helper left, and the replies to them.</summary>
public static class Inbox
{
    /// <summary>
    /// The inbox, oldest first. A later record of an id supersedes the earlier. Not locked; a line
    /// that will not parse is skipped.
    /// </summary>
    public static IReadOnlyList<InboxItem> Read(PlanPaths paths)
    {
        if (!File.Exists(paths.Inbox))
            return Array.Empty<InboxItem>();
        var records = new List<InboxItem>();
        // Splitting on '\n' and trimming also drops a trailing '\r', so a file edited with CRLF
        // endings still parses line by line.
        foreach (var line in SafeFile.ReadAllText(paths.Inbox).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            try { records.Add(PlanJson.Deserialize<InboxItem>(line)); }
            catch (JsonException) { }   // a truncated or hand-mangled record
        // Grouping keeps first-seen order, so Last picks the record that appears latest in the
        // file; only then is the result sorted by Ts, so a superseding record moves to its own
        // time.
        return records.GroupBy(r => r.Id)
            .Select(g => g.Last())       // a later record of the id supersedes the earlier
            .OrderBy(r => r.Ts)
            .ToList();
    }

    /// <summary>Appends one record to the inbox file.</summary>
    internal static void AppendItem(PlanPaths paths, InboxItem item)
    {
        // The inbox may be the first file written for an episode, so the folder is made here.
        Directory.CreateDirectory(paths.Dir);
        // Written without a byte order mark, so every appended line stays a plain JSON record; a
        // BOM at the start would break parsing of the first line.
        File.AppendAllText(paths.Inbox, PlanJson.Serialize(item) + '\n', new System.Text.UTF8Encoding(false));
    }

    /// <summary>Files a note the app wrote (sceneId, frame, text, region x/y/w/h, image) as a new open message.</summary>
    public static InboxItem Add(PlanPaths paths, System.Text.Json.Nodes.JsonObject note)
    {
        var region = note["region"] as System.Text.Json.Nodes.JsonObject;
        var item = new InboxItem
        {
            SceneId = PlanDoc.Str(note, "sceneId"),
            Frame = PlanJson.AsDouble(note["frame"]) is { } f ? (int)f : null,
            Text = PlanDoc.Str(note, "text") ?? "",
            Image = PlanDoc.Str(note, "image"),
            Region = region == null ? null
                : new NoteRegion(PlanDoc.Num(region, "x"), PlanDoc.Num(region, "y"), PlanDoc.Num(region, "w"), PlanDoc.Num(region, "h")),
        };
        AppendItem(paths, item);
        return item;
    }

    /// <summary>Sets the status of the message with the given id, if there is one, and rewrites the inbox.</summary>
    internal static void SetStatus(PlanPaths paths, string id, InboxStatus status)
    {
        // SetStatus takes no lock, so a caller wanting it to be safe against concurrent writers
        // must hold the plan lock.
        var items = Read(paths).ToList();
        var current = items.FirstOrDefault(i => i.Id == id);
        if (current == null)
            return;
        current.Status = status;
        // The rewrite collapses superseded records, so the file shrinks to one line per id.
        Rewrite(paths, items);
    }

    private static void Rewrite(PlanPaths paths, IEnumerable<InboxItem> items) =>
        SafeFile.WriteAtomic(paths.Inbox, string.Concat(items.Select(i => PlanJson.Serialize(i) + '\n')));

    /// <summary>
    /// Records the author's answer on a message and marks it read, or done, then rewrites the inbox.
    /// Under the plan's lock. Throws if there is no message with that id. Returns the item for the app to show.
    /// </summary>
    public static InboxItem Ack(PlanStore store, string id, string reply, bool done)
    {
        // The lock covers the read and the rewrite together, so an append made between them cannot
        // be lost by the rewrite.
        using var _ = FileLock.Acquire(store.Paths.Lock, PlanStore.LockTimeout);
        var items = Read(store.Paths).ToList();
        var item = items.FirstOrDefault(i => i.Id == id) ??
            throw new KeyNotFoundException("No inbox message " + id + ".");
        // A null reply throws here, before anything is written.
        item.Reply = reply.Trim();
        item.RepliedAt = DateTimeOffset.UtcNow;
        item.Status = done ? InboxStatus.Done : InboxStatus.Answered;
        Rewrite(store.Paths, items);
        return item;
    }
}
