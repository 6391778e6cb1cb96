/*
 * Voice settings: knobs with ranges and labels, and named templates.
 */
namespace SelviVan.Engine;

public sealed record VoiceKnob(string Key, string Nhan, string Kieu,
    int Min, int Max,
    IReadOnlyList<string> NhanMuc, IReadOnlyList<(string Raw, string Ten)> LuaChon)
{
    public bool IsNumber => Kieu == "number";

    /// <summary>
    /// A number knob indexes NhanMuc, so "2" gives NhanMuc[2] when it is in range. Otherwise an
    /// unmatched option yields a default tuple with a null Ten, which falls back to value.
    /// </summary>
    public string LabelOf(string value)
    {
        if (IsNumber)
            return int.TryParse(value, out int i) && i >= 0 && i < NhanMuc.Count ? NhanMuc[i] : value;
        return LuaChon.FirstOrDefault(o => o.Raw == value).Ten ?? value;
    }
}

public sealed record VoiceTemplate(string Ma, string Ten, string MoTa,
    IReadOnlyDictionary<string, string> ThamSo, string VanBan, string CauMau);
