/*
 * View model for one cast entry in a scene. It holds the entry's enter, exit and picture
 * selections. Once Ready has been called, each new non-null selection is sent to the owning
 * SceneDetail through Do. Each operation carries the scene id, this cast's Id and the chosen key.
 * Remove sends an operation with only the scene and cast ids.
 */
using SelviVan.Ops;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxtaVel.App.Resources;

namespace IxtaVel.App.ViewModels;

public sealed partial class CastEdit(
    SceneDetail owner, string id, string thumb, string name,
    string enter, string exit, IReadOnlyList<Choice> pictures, string picture)
    : ObservableObject
{
    private SceneDetail owner = owner;
    /// <summary>
    /// Stays false until Ready is called, so selection changes made before then are not sent to the
    /// owner.
    /// </summary>
    private bool ready;

    public string Id { get; } = id;
    public string Thumb { get; } = thumb;
    public string Name { get; } = name;
    public IReadOnlyList<Choice> Enters { get; } = SceneDetail.EnterChoices;
    public IReadOnlyList<Choice> Exits { get; } = SceneDetail.ExitChoices;
    public IReadOnlyList<Choice> Pictures { get; } = pictures;
    /// <summary>
    /// True only with two or more pictures, so a single picture offers nothing to choose.
    /// </summary>
    public bool HasPictures => Pictures.Count > 1;

    [ObservableProperty]
    public partial Choice? Enter { get; set; } = SceneDetail.EnterChoices
        .FirstOrDefault(c => c.Key == (enter is null or "\0" ? "_main" : enter));

    [ObservableProperty]
    public partial Choice? Exit { get; set; } = SceneDetail.ExitChoices
        .FirstOrDefault(c => c.Key == (exit ?? "_none"));

    [ObservableProperty]
    public partial Choice? Picture { get; set; } = pictures
        .FirstOrDefault(c => c.Key == picture);

    public void Ready() => ready = true;

    partial void OnEnterChanged(Choice? value)
    {
        if (ready && value is not null)
            owner.Do(Op.Of(AppText.Hy(), new { owner.SceneId, Cast = Id, Enter = value.Key }));
    }

    partial void OnExitChanged(Choice? value)
    {
        if (ready && value is not null)
            owner.Do(Op.Of(AppText.HZ(), new { owner.SceneId, Cast = Id, Exit = value.Key }));
    }

    partial void OnPictureChanged(Choice? value)
    {
        if (ready && value is not null)
            owner.Do(Op.Of(AppText.Hz(), new { owner.SceneId, Cast = Id, File = value.Key }));
    }

    [RelayCommand]
    private void Remove() => owner.Do(Op.Of(AppText.HY(), new { owner.SceneId, Cast = Id }));
}
