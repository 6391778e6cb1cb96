/*
 * Wraps engine voice templates and voice knobs as observable items for binding. VoiceCard copies
 * template fields and tracks selection. KnobItem holds either a whole-number level or a chosen
 * option and keeps LevelText in step through Knob.LabelOf. It calls the supplied callback on user
 * edits but not during Set.
 */
using SelviVan.Engine;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxtaVel.App.ViewModels;

public sealed partial class VoiceCard : ObservableObject
{
    public string Code { get; }
    public string Name { get; }
    public string Description { get; }
    public string SampleText { get; }
    [ObservableProperty] private bool selected;

    public VoiceCard(VoiceTemplate t)
    {
        Code = t.Ma; Name = t.Ten; Description = t.MoTa; SampleText = t.CauMau;
    }
}

public sealed record LearnFile(string File, string Name);

public sealed record KnobOption(string Code, string Nhan);

public sealed partial class KnobItem : ObservableObject
{
    private readonly Action<KnobItem> changed;
    private bool settingInCode;

    public VoiceKnob Knob { get; }
    public string Nhan => Knob.Nhan;
    public bool IsNumber => Knob.IsNumber;
    public bool IsChoice => !Knob.IsNumber;
    public int Min => Knob.Min;
    public int Max => Knob.Max;
    public IReadOnlyList<KnobOption> Options { get; }
    public string Levels => string.Join(" · ", Knob.NhanMuc);
    /// <summary>
    /// Number knobs report the rounded level, so 4.0 gives "4". Choice knobs report the option
    /// code, or "" when no option is set.
    /// </summary>
    public string Value => IsNumber
        ? ((int)Math.Round(Level)).ToString()
        : Option?.Code ?? "";

    public KnobItem(VoiceKnob k, string value, Action<KnobItem> changed)
    {
        Knob = k;
        this.changed = changed;
        Options = k.LuaChon.Select(o => new KnobOption(o.Raw, o.Ten)).ToList();
        // Set must run after Options is built, because choice knobs look up their value in it.
        Set(value);
    }

    /// <summary>Đặt lại theo giá trị mà không báo thay đổi ra ngoài.</summary>
    public void Set(string value)
    {
        // While this flag is true, the change handlers update the label but skip the callback.
        settingInCode = true;
        if (IsNumber)
            Level = int.TryParse(value, out int v) ? v : Min;
        else
            Option = Options.FirstOrDefault(o => o.Code == value) ?? Options.FirstOrDefault();
        // The label is written here too, because the change handlers don't run when the new value
        // equals the old one.
        LevelText = Knob.LabelOf(Value);
        settingInCode = false;
    }

    [ObservableProperty] private double level;
    [ObservableProperty] private KnobOption option = default!;
    [ObservableProperty] private string levelText = "";
    [ObservableProperty] private bool differs;

    partial void OnLevelChanged(double value)
    {
        double rounded = Math.Round(value);
        // A fractional level such as 3.6 is reassigned as 4. That re-enters this handler, which
        // then updates the label and notifies once.
        if (Math.Abs(rounded - value) > 0.001) { Level = rounded; return; }
        LevelText = Knob.LabelOf(Value);
        if (!settingInCode) changed(this);
    }
    partial void OnOptionChanged(KnobOption value)
    {
        LevelText = Knob.LabelOf(Value);
        if (!settingInCode) changed(this);
    }
}
