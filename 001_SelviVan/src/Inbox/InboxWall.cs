using SelviVan.Plan;

namespace SelviVan.Inbox;

/// <summary>The status words of a note the app shows.</summary>
public static class NoteStatus
{
    public const string Open = "open";
    /// <summary>The note can't be taken up as it stands; its blockers say why.</summary>
    public const string Blocked = "blocked";
}

/// <summary>Who wrote a note.</summary>
public static class NoteAuthor
{
    public const string Agent = "agent";
}

/// <summary>One reason a note can't be taken up.</summary>
public sealed record NoteBlocker(string Why);

/// <summary>An open inbox note as the wall judged it against the plan.</summary>
public sealed record Note(string Id, string Status, IReadOnlyList<NoteBlocker> Blockers);

/// <summary>Checks the open notes of the inbox against the plan as it stands.</summary>
public static class InboxWall
{
    /// <summary>
    /// The open notes, oldest first. A note is blocked when its scene is gone from the plan, or when
    /// its frame now lies in another scene.
    /// </summary>
    public static IEnumerable<Note> Check(PlanPaths paths)
    {
        var plan = File.Exists(paths.Plan) ? PlanDoc.Load(paths.Plan) : null;
        foreach (var item in Inbox.Read(paths).Where(i => i.Status == InboxStatus.Open))
        {
            var blockers = new List<NoteBlocker>();
            if (plan is not null && item.SceneId is { Length: > 0 } id)
            {
                if (plan.FindScene(id) is null)
                    blockers.Add(new NoteBlocker($"Cảnh {id} không còn trong plan."));
                else if (item.Frame is { } frame && plan.SceneAtFrame(frame) is { } at && PlanDoc.SceneId(at) != id)
                    blockers.Add(new NoteBlocker($"Khung {frame} nay thuộc cảnh {PlanDoc.SceneId(at)}, không còn ở cảnh {id}."));
            }
            yield return new Note(item.Id, blockers.Count > 0 ? NoteStatus.Blocked : NoteStatus.Open, blockers);
        }
    }
}
