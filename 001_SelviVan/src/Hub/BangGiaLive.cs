using Serilog;
using SelviVan.Plan;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelviVan.Hub;

/// <summary>một gói trong bảng giá do hub bán: gói + tỉ giá — nguồn là hub, đổi giá =
/// cập nhật hub, máy phát không build lại</summary>
public sealed record PriceRow(string Ma, string Ten, decimal Usd, long Vnd, int Ve, int Kenh, int May);

/// <summary>bảng giá đọc được từ hub: các dòng gói + dòng yêu cầu + đường “Mua gói
/// mới”</summary>
public sealed record PriceList(IReadOnlyList<PriceRow> Goi, string YeuCau, string MuaUrl)
{
    public static PriceList Parse(string json)
    {
        JsonObject d = PlanJson.ParseObject(json);
        JsonArray goi = d["goi"] as JsonArray ?? [];
        // Missing numeric fields become 0 rather than failing the whole list.
        List<PriceRow> rows = [.. goi.OfType<JsonObject>().Select(static g => new PriceRow(
            PlanDoc.Str(g, "ma") ?? "", PlanDoc.Str(g, "ten") ?? "",
            g["usd"]?.GetValue<decimal>() ?? 0, g["vnd"]?.GetValue<long>() ?? 0,
            g["ve"]?.GetValue<int>() ?? 0, g["kenh"]?.GetValue<int>() ?? 0,
            g["may"]?.GetValue<int>() ?? 0))];
        // A list with no plans is rejected so the caller keeps the older copy.
        return rows.Count == 0 ? throw new InvalidDataException("bảng giá: 0 gói")
            : new PriceList(rows, PlanDoc.Str(d, "yeuCau") ?? "",
                PlanDoc.Str(d, "muaUrl"));
    }
}

/// <summary>cache bảng giá: tải 1 lần / giờ, lỗi mạng không dính (hub im → dùng
/// lại bản cũ, app vẫn hiện giá)</summary>
public static class PriceCache
{
    public static readonly TimeSpan Fresh = TimeSpan.FromHours(1);

    /// <param name="tooOld">bản máy không hiểu bảng mới (kiểu/dải) — app xử
    /// “nâng phiên bản”, còn bản hỏng bình thường thì lỗi mạng không che</param>
    public static async Task<PriceList?> GetAsync(string file,
        Func<CancellationToken, Task<string>> fetch, DateTime nowUtc,
        CancellationToken ct, Action? tooOld = null)
    {
        (PriceList? cached, DateTime at) = Read(file);
        // The cache is used only within an hour and only if its timestamp is not in the future, so
        // a clock moved backwards forces a refresh.
        if (cached is not null && nowUtc - at < Fresh && nowUtc >= at)
            return cached;
        try
        {
            string wire = await fetch(ct).ConfigureAwait(false);
            // Parsing before writing keeps a bad or empty list from replacing the last good copy
            // on disk.
            PriceList list = PriceList.Parse(wire);   // thấy hỏng trước khi ghi
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, new JsonObject
            {
                ["tai"] = nowUtc.ToString("o"),
                ["json"] = wire   // giữ chữ gốc — phát lại/kiểm tra được y bản hub gửi
            }.ToJsonString(), new UTF8Encoding(false));
            return list;
        }
        catch (Exception ex) when (ex is HubException or InvalidDataException
            or JsonException or IOException)
        {
            Log.Warning(ex, "bảng giá: dùng bản cũ");
            // Only a TooNew hub error calls tooOld; other failures just fall back quietly.
            if (ex is HubException { Code: HubError.TooNew })
                tooOld?.Invoke();
            // Returns null when there is no readable saved copy, even if it is stale.
            return cached;   // lỗi mạng/hub hỏng: vẫn hiện giá bản cũ (tối đa)
        }
    }

    private static (PriceList?, DateTime) Read(string file)
    {
        if (!File.Exists(file)) return (null, default);
        try
        {
            JsonObject d = PlanJson.ParseObject(File.ReadAllText(file, Encoding.UTF8));
            // The stamp is read back as UTC to match nowUtc; a missing or bad stamp throws
            // FormatException and counts as no cache.
            DateTime at = DateTime.Parse(PlanDoc.Str(d, "tai") ?? "",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal
                | System.Globalization.DateTimeStyles.AdjustToUniversal);
            return (PriceList.Parse(PlanDoc.Str(d, "json") ?? ""), at);
        }
        catch (Exception ex) when (ex is
            InvalidDataException or JsonException or IOException or FormatException)
        { return (null, default); }
    }
}
