using System.Diagnostics.CodeAnalysis;

using CommunityToolkit.Mvvm.ComponentModel;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// Một chip hiển thị trên thanh Bước. Bước hiện tại: <see cref="Current"/>;
/// bước đã qua: <see cref="Done"/>.
/// </summary>
public sealed partial class StepChip : ObservableObject
{
    /// <summary>
    /// Done and Current start false and are set independently, so a chip can be both or neither;
    /// the step bar reads only these two flags.
    /// </summary>
    public StepChip(string ten, StartStep step)
    {
        Ten = ten;
        Step = step;
    }

    public string Ten { get; }

    /// <summary>Bước luồng mà chip này đại diện.</summary>
    public StartStep Step { get; }

    /// <summary>
    /// Generated property raises change notification, letting the bound chip restyle when progress
    /// moves.
    /// </summary>
    [ObservableProperty]
    public partial bool Done { get; set; }

    [ObservableProperty]
    public partial bool Current { get; set; }
}
