/*
 * Line of text whose Remove command calls the callback passed to the constructor; CanRemove
 * defaults to true.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace IxtaVel.App.ViewModels;

public sealed partial class LineEdit(Action remove) : ObservableObject
{
    private Action remove = remove;

    public required string Text { get; init; }
    public bool CanRemove { get; init; } = true;

    [RelayCommand]
    private void Remove() => remove();
}
