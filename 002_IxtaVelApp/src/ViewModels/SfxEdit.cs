/*
 * View model for one Sfx entry, identified by its index in the owning SceneDetail. Volume edits
 * are sent only when Commit runs after Ready; Remove sends the index alone.
 */
using SelviVan.Ops;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxtaVel.App.Resources;

namespace IxtaVel.App.ViewModels;

public sealed partial class SfxEdit(SceneDetail owner, int index, string text, double volume)
    : ObservableObject
{
    private SceneDetail owner = owner;
    private readonly int index = index;
    private bool ready;
    public string Text { get; } = text;

    [ObservableProperty]
    public partial double Volume { get; set; } = volume;

    public void Ready() => ready = true;

    public void Commit()
    {
        if (ready)
            owner.Do(Op.Of(AppText.hA(), new { owner.SceneId, I = index, Volume = Math.Round(Math.Clamp(Volume, 0.01, 1), 2) }));
    }

    [RelayCommand]
    private void Remove() => owner.Do(Op.Of(AppText.ha(), new { owner.SceneId, I = index }));
}
