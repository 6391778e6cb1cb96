using SelviVan.Workspace;
using Serilog;

namespace SelviVan.Engine;

/// <summary>
/// Giữ mẩu xác thực do khung gửi khi bắt tay, giải gói site đã mã hoá và cấp máy cục bộ
/// (<see cref="LocalEngineServer"/>) cho từng thư mục kết xuất. Đổi mẩu thì bỏ site đã giải và dừng
/// mọi máy cũ.
/// </summary>
public static class EngineHost
{
    private static readonly object Gate = new();
    private static readonly Dictionary<string, LocalEngineServer> Servers = new(StringComparer.OrdinalIgnoreCase);

    private static Dictionary<string, byte[]>? _site;
    private static string? _secret;

    /// <summary>Khung đặt mẩu khi bắt tay. Mẩu đổi → bỏ site đã giải + dừng mọi máy cục bộ.</summary>
    public static void SetSecret(string? secret)
    {
        lock (Gate)
        {
            // Setting the same secret again is a no-op, so servers and the decrypted site survive
            // a repeated handshake.
            if (secret == _secret) return;
            _secret = secret;
            _site = null;
            // The old servers were built from the site decoded with the old key, so they are
            // disposed together with it.
            foreach (var s in Servers.Values) s.Dispose();
            Servers.Clear();
        }
    }

    /// <summary>Khung đã đặt mẩu xác thực chưa.</summary>
    public static bool HasSecret { get { lock (Gate) return _secret is not null; } }

    /// <summary>Máy cục bộ cho một thư mục kết xuất — đã có thì dùng lại.</summary>
    public static LocalEngineServer Server(string renderDir)
    {
        lock (Gate)
        {
            var ctx = EngineContext.Current;
            // The cache is checked before the secret, so an existing server is still returned for
            // this folder.
            if (Servers.TryGetValue(renderDir, out var s)) return s;
            if (_secret is null) throw new InvalidOperationException("Khung(package) chưa gửi mẩu xác thực — chưa thể đo/cắt.");

            // The site is decoded once and shared by every server until the secret changes or
            // StopAll runs.
            _site ??= LoadSite(ctx, _secret);

            s = new LocalEngineServer(_site, Path.Combine(renderDir, ChannelPaths.WorkDir));
            Servers[renderDir] = s;
            return s;
        }
    }

    private static Dictionary<string, byte[]> LoadSite(EngineContext ctx, string secret)
    {
        if (ctx.EngineDir is null) throw new InvalidOperationException("Tools chỉ có ở bản cài đặt.");

        // Đệm khớp → mở luôn, khỏi tải.
        var join = new SiteJoin(ctx);
        byte[] key = EnginePack.DeriveKey(secret, ctx.BuildKey);
        if (join.IsFresh())
        {
            try { return EnginePack.Load(join.SiteFile, key); }
            catch (InvalidDataException ex)
            {
                Log.Warning(ex, "Đệm site hỏng — tải lại.");
            }
        }
        // Blocks on the download while holding Gate, so other Server and SetSecret calls wait
        // until it finishes.
        Task.Run(() => join.RunAsync(secret, null, CancellationToken.None)).GetAwaiter().GetResult();
        return EnginePack.Load(join.SiteFile, key);
    }

    /// <summary>Bản cài đặt, đã có mẩu mà đệm site chưa khớp → cần tải site trước.</summary>
    public static bool NeedsJoin(EngineContext engine)
    {
        lock (Gate) return engine.IsCustomer && _secret is not null && !new SiteJoin(engine).IsFresh();
    }

    public static Task EnsureSiteAsync(EngineContext engine, System.IProgress<SetupProgress>? progress, CancellationToken ct)
    {
        string secret;
        // Dropping the decoded site here forces the next Server call to reload from the file this
        // download refreshes.
        lock (Gate) { secret = _secret ?? throw new InvalidOperationException("Khung(package) chưa gửi mẩu xác thực — chưa thể đo/cắt."); _site = null; }
        return new SiteJoin(engine).EnsureAsync(secret, progress, ct);
    }

    /// <summary>Khung tắt — dừng mọi máy cục bộ, bỏ site đã giải.</summary>
    public static void StopAll()
    {
        lock (Gate)
        {
            foreach (var s in Servers.Values) s.Dispose();
            Servers.Clear();
            _site = null;
        }
    }
}
