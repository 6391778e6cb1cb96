using SelviVan.Ops;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// One caption tag of the scene: its code and kind as the plan holds them, and the cue it is tied
/// to, which can be changed.
/// </summary>
public sealed partial class TagEdit(
    SceneDetail owner, int index, string code, bool autoRemoved, string kind, bool isClser,
    IReadOnlyList<Choice> cueChoices, Choice? cue)
    : ObservableObject
{
    private SceneDetail owner = owner;
    private readonly int index = index;
    private bool ready;

    public string Code { get; } = code;
    public bool AutoRemoved { get; } = autoRemoved;
    public string Kind { get; } = kind;
    public bool IsClser { get; } = isClser;
    public IReadOnlyList<Choice> CueChoices { get; } = cueChoices;

    [ObservableProperty]
    public partial Choice? Cue { get; set; } = cue;

    /// <summary>
    /// Until this is called, selection changes send no operation, so setting the initial values
    /// during construction does not echo edits back to the scene.
    /// </summary>
    public void Ready() => ready = true;

    partial void OnCueChanged(Choice? value)
    {
        if (ready && value is not null)
            owner.Do(Op.Of("TagCue", new { owner.SceneId, Tag = index, Cue = int.Parse(value.Key) }));
    }
}
