/*
 * Defines the row objects a UI binds to: scenes, cue-sheet rows, choices, notes, log entries and
 * proposals with their ops. Init-only properties fix each row's identity and frame data, while
 * CommunityToolkit [ObservableProperty] members carry state that can change later and raise change
 * notifications. ProposalItem pairs display text and selectable op rows with the
 * SelviVan.Inbox.Proposal it stands for.
 */
using System.Collections.ObjectModel;
using SelviVan;
using SelviVan.Inbox;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace IxtaVel.App.ViewModels;

public sealed partial class SceneItem : ObservableObject
{
    public required string Id { get; init; }
    public required int Index { get; init; }
    public required int FromFrame { get; init; }
    public required int ToFrame { get; init; }
    public required string Sentence { get; init; }
    public required string TimeText { get; init; }
    public required int ThumbFrame { get; init; }

    /// <summary>
    /// Thumb starts null and notifies bindings whenever it is assigned.
    /// </summary>
    [ObservableProperty] public partial string? Thumb { get; set; }

    [ObservableProperty] public partial bool Edited { get; set; }
    [ObservableProperty] public partial bool HasNotes { get; set; }
    [ObservableProperty] public partial bool HasProposal { get; set; }
    [ObservableProperty] public partial bool HasError { get; set; }

    [ObservableProperty] public partial bool IsCurrent { get; set; }

    public bool HasCast { get; init; }
    public bool HasTag { get; init; }
}

/// <summary>One cue-sheet row.</summary>
public sealed partial class CueItem : ObservableObject
{
    public required int Index { get; init; }
    public required int Frame { get; init; }
    public required string Text { get; init; }

    [ObservableProperty] public partial bool IsCurrent { get; set; }
}

public sealed record Choice(string Key, string Text)
{
    /// <summary>
    /// List and combo controls show the label instead of the record's generated text, so
    /// Choice("k", "Alpha") displays as "Alpha".
    /// </summary>
    public override string ToString() => Text;
}

public sealed record NoteItem(string Id, string SceneId, int Frame, string Text, string Author, string Status, string Image)
{
    public bool Open => Status == NoteStatus.Open;

    /// <summary>
    /// Any value other than NoteAuthor.Agent, including unknown ones, displays as "User".
    /// </summary>
    public string AuthorText => Author == NoteAuthor.Agent ? "Agent" : "User";

    /// <summary>
    /// Joins the scene id and the frame formatted by MainViewModel.TimeOf with a middle dot.
    /// </summary>
    public string Where => $"{SceneId} · {MainViewModel.TimeOf(Frame)}";
}

public sealed record LogItem(long Rev, string Text, string Time, string? Scenes, string? ActorLevel);

/// <summary>One proposal op row – checked by default</summary>
public sealed partial class ProposalOpItem : ObservableObject
{
    public required int Index { get; init; }
    public required string Text { get; init; }
    /// <summary>
    /// Defaults to true, so every op is selected until the user unchecks it.
    /// </summary>
    [ObservableProperty] public partial bool Chosen { get; set; } = true;
}

public sealed class ProposalItem
{
    public required string Id { get; init; }
    public required string Why { get; init; }
    public required string Meta { get; init; }
    public required string FirstScene { get; init; }
    public required ObservableCollection<ProposalOpItem> Ops { get; init; }
    /// <summary>
    /// Holds the underlying inbox proposal next to the display fields.
    /// </summary>
    public required SelviVan.Inbox.Proposal Source { get; init; }
}
