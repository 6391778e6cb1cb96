namespace SelviVan.Engine;

using System.Text.Json;
using SelviVan.Hub;
using SelviVan.Plan;
using SelviVan.Store;
using Resources;

/// <summary>Tải thư viện giọng từ Hub, lưu máy, đọc lại khi mất mạng. Có lỗi (stale) — máy cũ đọc vẫn dùng được.</summary>
public static class VoiceCatalogStore
{
    /// <summary>Action mà Hub dùng cho thư viện giọng.</summary>
    public const string Step = "giong-mau";
    /// <summary>Tên tệp lưu trong máy.</summary>
    public const string FileName = "giong-mau.json";
    public const string NoLibrary = "Hub chưa có thư viện giọng. Bạn vẫn dùng được prompt riêng.";
    /// <summary>Cache trong máy được coi là mới nếu dưới ngần này.</summary>
    public static readonly TimeSpan KeepFor = TimeSpan.FromDays(1);

    /// <summary>Đường file cache thư viện trong máy (dữ liệu máy — không trong hộp khách).</summary>
    public static string CacheFile(EngineContext engine) => Path.Combine(engine.MachineDir, FileName);

    /// <summary>Thư viện đã render trong thư mục render của máy này; null nếu chưa có.</summary>
    static string? RenderFile()
    {
        var root = RenderLocator.Find();
        if (root is null) return null;
        var file = Path.GetFullPath(Path.Combine(root, StringTable.CachedText189(), StringTable.CachedText337(), StringTable.CachedText338(), StringTable.SB(), FileName));
        return File.Exists(file) ? file : null;
    }

    /// <summary>Thư viện đã có trong máy (khách: cache trong máy; hàng máy: bản trong thư mục render). Không ném lỗi.</summary>
    public static VoiceCatalog? Cached(EngineContext engine)
    {
        // Customers read the per-machine cache; other machines read the copy under the render
        // folder.
        var file = engine.IsCustomer ? CacheFile(engine) : RenderFile();
        if (file is null || !File.Exists(file)) return null;
        try { return VoiceCatalog.Parse(File.ReadAllText(file)); }
        catch (Exception e) when (e is IOException or InvalidDataException or JsonException or InvalidOperationException) { return null; }
    }

    /// <summary>(Thư viện, lỗi). Nếu vừa tải được thì cache cả máy dùng lần sau.</summary>
    public static async Task<(VoiceCatalog? Catalog, string? Note)> GetAsync(EngineContext engine, Func<CancellationToken, Task<string>> fetch, CancellationToken ct)
    {
        var cached = VoiceCatalogStore.Cached(engine);
        // Khách dùng cache riêng dưới dữ liệu máy, tải lại nếu hết hạn.
        if (!engine.IsCustomer) return (cached, cached is null ? StringTable.Yo() : null);
        var file = VoiceCatalogStore.CacheFile(engine);
        // The cache is served without a fetch while its file is under a day old by write time; a
        // stale or unreadable copy triggers a fetch.
        if (cached is not null && File.Exists(file) && DateTime.UtcNow - File.GetLastWriteTimeUtc(file) < VoiceCatalogStore.KeepFor)
            return (cached, null);
        try
        {
            var raw = await fetch(ct);
            // Parsed before saving, so a malformed response never overwrites a working cache.
            var fresh = VoiceCatalog.Parse(raw);
            Directory.CreateDirectory(engine.MachineDir);
            // The raw text is saved, not a reserialized catalog, so the next Cached call parses
            // exactly what came from the Hub.
            SafeFile.WriteAtomic(file, raw);
            return (fresh, null);
        }
        catch (HubException h) when (h.Code == StringTable.YP()) { return (cached, cached is null ? StringTable.Yp() : null); }
        catch (HubException h) { return (cached, cached is null ? h.Message : StringTable.YQ()); }
        catch (Exception e) when (e is InvalidDataException or JsonException or InvalidOperationException) { return (cached, cached is null ? StringTable.Yq() : null); }
    }

    /// <summary>
    /// Fetches through the current license session; a response without the expected field is
    /// treated as invalid data.
    /// </summary>
    public static Task<(VoiceCatalog? Catalog, string? Note)> GetAsync(EngineContext engine, CancellationToken ct) =>
        GetAsync(engine, async c =>
        {
            var res = await LicenseSession.Current.Client.RoleAsync(StringTable.dq(), null, c);
            return PlanDoc.Str(res, StringTable.hD()) ?? throw new InvalidDataException(StringTable.Zo());
        }, ct);
}
