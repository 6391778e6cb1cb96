using Resources;

namespace SelviVan.Engine;

/// <summary>
/// Keys of a channel's theme in its data and in the plan meta the render reads.
/// </summary>
public static class RenderValues
{
    public const string MetaTheme = "theme";
    /// <summary>The channel's colour roles, as the app saves the chosen palette.</summary>
    public const string ThemeKey = "mau_dia_diem";
    public const string MetaColors = "colors";
    /// <summary>The fonts record, under the key <see cref="ChannelLook.SetFont"/> writes.</summary>
    public static string MetaFontRoot => StringTable.CachedText1547();
    public const string MetaFontDisplay = "display";
    public const string TitleToken = "title";
    public const string HeadingToken = "heading";
    public const string BodyToken = "body";
    public const string CaptionToken = "caption";
    /// <summary>A font's family, under the key <see cref="ChannelLook.SetFont"/> writes.</summary>
    public static string MetaTypeface => StringTable.CachedText1550();
    public const string MetaSize = "size";
    public const string MetaPxPrefix = "";
    public const string MetaHex = "color";
}
