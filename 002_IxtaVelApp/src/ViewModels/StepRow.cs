using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// One step in the pipeline list - its key, name and note, whether it is done, and whether it
/// is the next one.
/// </summary>
public sealed partial class StepRow : ObservableObject
{
    /// <summary>
    /// The key fixes every Is* flag below, and none of them changes afterwards.
    /// </summary>
    public StepRow(StepKey key, string ten, string note)
    {
        Key = key;
        Name = ten;
        Note = note;
    }

    public StepKey Key { get; }

    /// <summary>The step's name.</summary>
    public string Name { get; }
    public string Note { get; }

    /// <summary>Whether the step is done.</summary>
    [ObservableProperty] private bool xong;

    /// <summary>Whether this is the next step to run.</summary>
    [ObservableProperty] private bool laTiepTheo;

    public bool IsScript => Key == StepKey.KichBan;
    public bool IsVoice => Key == StepKey.Giong;
    /// <summary>
    /// All three Claude steps share one kind of view.
    /// </summary>
    public bool IsClaude => Key is StepKey.PhanTich or StepKey.Nguon
        or StepKey.Anh;
    public bool IsPlan => Key == StepKey.LapPlan;
    public bool IsBuild => Key == StepKey.Dung;
}
