/*
 * Holds the fixed theme choices a channel can pick from (colour palettes, font choices and default
 * rule texts) and writes a font choice into a channel's data. A palette maps eight role keys to
 * hex colours built by RoleColors. SetFont edits a JSON object kept in Channel.Data under a key
 * taken from StringTable, and copies the font file into the channel. The edit stays in memory
 * until ChannelStore.Save writes Channel.Data to kenh.json.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Resources;

namespace SelviVan.Engine;

/// <summary>Theme of a channel — colour palettes and fonts. Fonts are copied into the
/// channel's fonts\ folder, so a render never reaches for a font that isn't there.</summary>
public static class ChannelLook {

    /// <summary>
    /// Colours are mapped by position to keys role.0 through role.7, so every palette must pass its
    /// eight colours in the same order for a role to mean the same thing across palettes.
    /// </summary>
    static Dictionary<string, string> RoleColors(
        string navy, string navyDeep, string white, string sky, string gold, string violet, string rose, string olive)
        => new() {
            ["role.0"] = navy, ["role.1"] = navyDeep, ["role.2"] = white,
            ["role.3"] = sky, ["role.4"] = gold, ["role.5"] = violet,
            ["role.6"] = rose, ["role.7"] = olive,
        };

    /// <summary>Stores the font for a role in the channel data and copies the font file into
    /// the channel's fonts folder. An empty choice clears the role.</summary>
    public static void SetFont(EngineContext engine, Channel channel, string role, FontChoice? font) {
        // An existing JsonObject entry is reused, and a missing or non-object entry is replaced by
        // an empty one. Writing it back attaches it, so the edits below land in Channel.Data.
        JsonObject fonts = channel.Data[StringTable.CachedText1547()] as JsonObject ?? new JsonObject();
        channel.Data[StringTable.CachedText1547()] = fonts;
        // Null, or an entry with an empty File such as the first two entries of Fonts, removes the
        // role instead of storing it, and no file is touched.
        if (font is null || font.File.Length == 0) {
            fonts.Remove(role);
            return;
        }

        Directory.CreateDirectory(channel.FontsDir);
        // The file is looked for first in a subfolder of the engine's fonts directory, then
        // directly in that directory. A null EngineDir makes the path relative to the working
        // directory.
        string source = Path.Combine(engine.EngineDir ?? "", StringTable.CachedText308(), StringTable.CachedText773(),
            "fonts", StringTable.CachedText1549(), font.File);
        if (!File.Exists(source)) {
            source = Path.Combine(engine.EngineDir ?? "", StringTable.CachedText308(), StringTable.CachedText773(),
                "fonts", font.File);
        }
        // If neither path exists nothing is copied, but the role is still recorded below.
        // Overwriting replaces an older copy already in the channel's fonts folder.
        if (File.Exists(source)) {
            File.Copy(source, Path.Combine(channel.FontsDir, font.File), overwrite: true);
        }

        // Each role stores family, file name and weight; the Title flag is not written.
        fonts[role] = new JsonObject {
            [StringTable.CachedText1550()] = font.Family,
            [StringTable.CachedText782()] = font.File,
            [StringTable.CachedText1551()] = font.Weight,
        };
    }

    /// <summary>
    /// A display name plus a role-key to hex-colour map. An empty map, as in the first entry, sets
    /// no colours.
    /// </summary>
    public sealed record Palette(string Name, IReadOnlyDictionary<string, string> Colors);

    /// <summary>0 = "Theo edit" — colors left to the template.</summary>
    public static readonly IReadOnlyList<Palette> Palettes = new[] {
        new Palette("Theo edit", new Dictionary<string, string>()),
        new Palette("Sổ tay Lịch sử", RoleColors("#0F2A47", "#0C2440", "#F6F4EE", "#4A6FA5", "#9C8246", "#5E5190", "#B06A7B", "#3F8F7E")),
        new Palette("Trà sen & gỗ quế", RoleColors("#2B1E14", "#22170F", "#F2E8D8", "#B08968", "#D4A373", "#8B5E3C", "#A4654A", "#3F8F7E")),
        new Palette("Xanh đậm công nghệ", RoleColors("#0B1020", "#070B16", "#E8EDF5", "#3B5B9E", "#C19A2E", "#5B4B8A", "#9E4A5A", "#2E7D6E")),
        new Palette("Nâu mực cổ", RoleColors("#1C1615", "#130E0E", "#ECE3D6", "#8A7152", "#9C8246", "#5E5190", "#B06A7B", "#3D7267")),
    };

    /// <summary>
    /// Weight is a numeric font weight, 0 for the two empty entries; Title splits the list into two
    /// groups.
    /// </summary>
    public sealed record FontChoice(string Family, string File, int Weight, bool Title);

    /// <summary>
    /// The list opens with two empty-file entries, one for each value of Title, so each group has a
    /// choice that SetFont treats as clearing the role.
    /// </summary>
    public static readonly IReadOnlyList<FontChoice> Fonts = new[] {
        new FontChoice("Theo edit",      "",                           0,   true),
        new FontChoice("Theo edit",      "",                           0,   false),
        new FontChoice("Fraunces",       "Fraunces.ttf",               800, true),
        new FontChoice("Space Grotesk",  "SpaceGrotesk.ttf",           800, true),
        new FontChoice("Be Vietnam Pro", "BeVietnamPro-Bold.ttf",      700, true),
        new FontChoice("Lora",           "Lora.ttf",                   700, true),
        new FontChoice("Playfair",       "PlayfairDisplay.ttf",        700, true),
        new FontChoice("Literata",       "Literata.ttf",               700, true),
        new FontChoice("Figtree",        "Figtree.ttf",                700, true),
        new FontChoice("Space Grotesk",  "SpaceGrotesk-Regular.ttf",   500, false),
        new FontChoice("Archivo",        "Archivo.ttf",                500, false),
        new FontChoice("Bricolage",      "BricolageGrotesque.ttf",     500, false),
        new FontChoice("Syne",           "Syne.ttf",                   500, false),
        new FontChoice("Be Vietnam Pro", "bevietnampro.ttf",           400, false),
        new FontChoice("Manrope",        "Manrope.ttf",                400, false),
        new FontChoice("Montserrat",     "Montserrat.ttf",             400, false),
    };

    /// <summary>
    /// Seven default rule texts kept as plain strings; this class only exposes them.
    /// </summary>
    public static readonly IReadOnlyList<string> DefaultRules = new[] {
        "Video lưu special: jpg giữ tỉ lệ 16:9, file MP4 nằm trong thư mục video.",
        "Kênh Lịch sử thầm lặng: mở kênh bằng Video đồ họa, VO chỉ đọc tựa đề và link site.",
        "Kênh Lịch sử ồn ào / Tinh thần Việt: có dẫn nhập và Thầy Vượng; thuyết minh bám script.",
        "Không sinh giọng đọc, hình ảnh hay nhạc bản quyền; file giọng thật đặt trong voice.",
        "Video, bìa và subtitle dùng đúng từ ở danh sách bị cấm.",
        "Ảnh dài hơn 5 giây phải có hiệu ứng; video dài hơn 60 giây phải giữ nguyên chuyển động.",
        "Faptower kết thúc bằng “hẹn gặp lại”, không tag từng use case.",
    };
}
