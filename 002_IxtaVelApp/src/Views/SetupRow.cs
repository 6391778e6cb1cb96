using CommunityToolkit.Mvvm.ComponentModel;
using IxtaVel.App.Services;

namespace IxtaVel.App.Views;

/// <summary>
/// One row of the setup screen.
/// </summary>
public sealed partial class SetupRow : ObservableObject
{
    public required string Key { get; init; }
    public required string Name { get; init; }   // display name
    /// <summary>
    /// Each row shows the checking text until a check sets its own.
    /// </summary>
    [ObservableProperty] private string _text = Loc.Checking;
    /// <summary>
    /// Progress of this row's step, shown alongside Running and Done.
    /// </summary>
    [ObservableProperty] private double _fraction;
    [ObservableProperty] private bool _running;
    [ObservableProperty] private bool _done;
}
