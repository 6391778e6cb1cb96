using SelviVan.Engine;
using SelviVan.Plan;
using System.Text.Json;
using System.Text.Json.Nodes;
using Resources;

namespace SelviVan.Render;

/// <summary>
/// Trạng thái engine: đã cài chưa, phiên bản, đã xác nhận giấy phép chưa,
/// và việc cần làm tiếp.
/// </summary>
public sealed record EngineStatus(bool IsInstalled, string PhienBan,
    bool DaXacNhanGiayPhep, string ViecCanLam)
{
    /// <summary>Engine sẵn sàng chỉ khi đã cài đủ và đã xác nhận giấy phép.</summary>
    public bool SanSang => IsInstalled && DaXacNhanGiayPhep;
}

/// <summary>Đọc phiên bản engine và ghi/đọc xác nhận giấy phép theo từng engine.</summary>
public static class EngineChoice
{
    private static string Duong(EngineContext c)
        => Path.Combine(c.MachineDir, StringTable.ee());

    /// <summary>Phiên bản Remotion đọc từ tệp gói trong thư mục engine; trả về giá trị mặc định nếu không có tệp.</summary>
    public static string RemotionVersionOfPack(EngineContext engine)
    {
        // With no engine directory the path is built from the default string, and that usually
        // makes File.Exists false, so the default version is returned.
        var pkg = Path.Combine(engine.EngineDir ?? StringTable.CachedText66(), StringTable.eF(), StringTable.ef());
        if (!File.Exists(pkg))
            return StringTable.CachedText66();
        return PlanDoc.Str(PlanJson.ParseObject(File.ReadAllText(pkg))[StringTable.eG()],
            StringTable.eg())
            ?? StringTable.CachedText66();
    }

    /// <summary>Máy không phải của khách luôn được, hoặc máy khách đã ghi xác nhận license.</summary>
    public static bool DaXacNhan(EngineContext engine,
        string ma = "remotion")
    {
        // Non-customer machines skip the licence file entirely and always count as confirmed.
        if (!engine.IsCustomer)
            return true;
        var duong = Duong(engine);
        if (!File.Exists(duong))
            return false;
        try
        {
            // Confirmation only needs the timestamp key to be present under the engine's entry;
            // its value is not checked.
            return PlanJson.ParseObject(File.ReadAllText(duong))[ma]?[StringTable.eH()] != null;
        }
        catch (Exception ex) when (ex is IOException or JsonException
                                       or InvalidDataException)
        {
            // File xác nhận có thể hỏng: coi như "chưa xác nhận".
            return false;
        }
    }

    /// <summary>Ngày mà license đã được xác nhận.</summary>
    public static string? LucXacNhan(EngineContext engine, string ma = "remotion")
    {
        // Unlike DaXacNhan this does not check IsCustomer and does not catch parse errors, so a
        // corrupt file throws here.
        var duong = Duong(engine);
        if (!File.Exists(duong))
            return null;
        return PlanDoc.Str(PlanJson.ParseObject(File.ReadAllText(duong))[ma], StringTable.eH());
    }

    /// <summary>
    /// Ghi xác nhận cho engine <paramref name="ma"/> — GIỮ mục của mọi engine khác trong tệp.
    /// </summary>
    public static void XacNhan(EngineContext engine, string ma, string phienBan)
    {
        Directory.CreateDirectory(engine.MachineDir);
        var duong = Duong(engine);
        // The existing file is loaded and only the entry for ma is replaced, so confirmations for
        // other engines are kept.
        var obj = File.Exists(duong)
            ? PlanJson.ParseObject(File.ReadAllText(duong))
            : new JsonObject();
        obj[ma] = new JsonObject
        {
            [StringTable.eH()] = DateTime.UtcNow.ToString(StringTable.eh()),
            [StringTable.eI()] = phienBan,
        };
        // A top-level key records the most recently confirmed engine, in the same object as the
        // per-engine entries.
        obj[StringTable.ei()] = ma;
        File.WriteAllText(duong,
            obj.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }
}
