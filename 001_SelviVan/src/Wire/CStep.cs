using SelviVan.Engine;

namespace SelviVan.Wire;

/// <summary>The claude-steps path's step names, as a job names its step and its folder under <see cref="Wiring.CayBang"/>.</summary>
public static class CStep
{
    /// <summary>Writes the script.</summary>
    public const string HoaKich = "hoa-kich";
    /// <summary>Translates the script.</summary>
    public const string CanhChinh = "canh-chinh";
    /// <summary>Segments the script.</summary>
    public const string PhanToi = "phan-toi";
    /// <summary>The unified render of the track.</summary>
    public const string GiaoVoi = "giao-voi";
    /// <summary>The voice lane's two steps.</summary>
    public const string OngTieng = VoiceSteps.Learn;
    public const string DocTieng = VoiceSteps.Try;
    /// <summary>Packages the clips.</summary>
    public const string ChopHinh = "chop-hinh";
}
