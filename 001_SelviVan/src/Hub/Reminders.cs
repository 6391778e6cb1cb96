namespace SelviVan.Hub;

/// <summary>một câu ở chỗ chuông: Key cố định (bỏ dấu) — chốt "đã xem 1 lần",
/// đổi chữ Text vẫn giữ nút bấm</summary>
public sealed record Reminder(string Key, string Text, string Button);

/// <summary>Bản nhắc = luật tính từ gói + trạng thái, KHÔNG lưu — việc đã xong là
/// trạng thái thế giới, cách "đã xem" đổi riêng.</summary>
public static class Reminders
{
    /// <summary>
    /// These keys are what offToday matches against, so renaming one brings back notices dismissed
    /// today.
    /// </summary>
    public const string PlanEnds = "het-han", TicketsLow = "ve", NewVersion = "ban-moi";
    private const int NearDays = 3, VeLow = 2;

    /// <param name="offToday">gắn cờ "bỏ qua hôm nay" của app (từ ResetBan)</param>
    public static IReadOnlyList<Reminder> For(LicenseInfo? i, LicenseState state,
        DateTime nowUtc, Func<string, bool> offToday, bool hubTooNew = false)
    {
        List<Reminder> all = [];
        if (hubTooNew)
            all.Add(new Reminder(NewVersion,
                "Có bản mới — bấm Live đổi",
                "Cập nhật bảng SoGoi"));   // đường nâng cấp
        if (i is null)
            return [.. all.Where(r => !offToday(r.Key))];

        // ── gói đang dùng: sắp hết hoặc hết ──
        if (state == LicenseState.HetHan && i.GoiKeTiep is null)
            all.Add(new Reminder(PlanEnds, "Hết gói", "Gia hạn ngay"));
        else if (i is { CoGoi: true, DungThu: false, GoiKeTiep: null } && i.HetHan is { } h)
        {
            // Ceiling counts a partial day as a full one: 2.1 days left gives 3, which is still
            // within the warning window.
            int days = (int)Math.Ceiling((h - nowUtc).TotalDays);
            if (days <= NearDays)
                all.Add(new Reminder(PlanEnds,
                    $"Gói còn {Math.Max(days, 0)} ngày", "Gia hạn ngay"));
        }
        // Trial plans never get the low-ticket notice; a balance of 2 or fewer triggers it.
        if (i is { CoGoi: true, DungThu: false, VeConLai: var ve } && ve <= VeLow)
            all.Add(new Reminder(TicketsLow, $"Còn {ve} vé",
                "Mua thêm"));
        return [.. all.Where(r => !offToday(r.Key))];
    }
}
