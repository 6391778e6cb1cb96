/*
 * Serves an in-memory file map and files from one disk directory over HTTP/1.1 on a loopback port
 * that the OS picks. The constructor starts the listener and the accept loop. Each accepted
 * connection reads request headers in its own loop and passes each request to
 * ServeFileOrProxyAsync. Only GET or HEAD paths that begin with the per-instance secret segment
 * are served: __proxy__/ paths stream from disk with byte-range support, and the rest come from
 * the dictionary. Dispose cancels the shared token, which ends the accept loop and the client
 * loops.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace SelviVan.Engine;

public sealed class LocalEngineServer : IDisposable
{
    public const string PathPlaceholder = "__IXTAVEL_BASE__";

    private readonly Dictionary<string, byte[]> _files;
    private readonly string _publicDir;
    /// <summary>
    /// 16 random bytes written as 32 lowercase hex characters; every served path must start with
    /// this segment, and any request without it gets a 404.
    /// </summary>
    private readonly string _secret = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
    /// <summary>
    /// Port 0 makes the OS choose a free port, and the loopback address accepts only local
    /// connections.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly CancellationTokenSource _cts = new();

    private readonly int _port;

    public int Port => _port;
    public string Base => $"http://127.0.0.1:{Port}/{_secret}";
    public string SiteUrl => $"{Base}/index.html";
    /// <summary>
    /// The secret also appears as the server query value; routing drops the query string, so only
    /// the page sees it.
    /// </summary>
    public string ReviewUrl => $"{Base}/simplereview.html?server={_secret}";

    public LocalEngineServer(Dictionary<string, byte[]> files, string publicDir)
    {
        _files = files;
        _publicDir = Path.GetFullPath(publicDir);
        _listener.Start();
        // The real port is known only after Start binds the socket.
        _port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = Task.Run(AcceptLoopAsync);
    }

    private async Task AcceptLoopAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            TcpClient client;
            // Cancellation or stopping the listener shows up as one of these exceptions, and each
            // is treated as shutdown.
            try { client = await _listener.AcceptTcpClientAsync(_cts.Token); }
            catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException or SocketException)
            { break; }
            _ = Task.Run(() => HandleClientAsync(client));
        }
    }

    private async Task HandleClientAsync(TcpClient client)
    {
        try
        {
            client.NoDelay = true;
            var stream = client.GetStream();
            // A request's header block must fit in 16 KiB. Bytes after the blank line stay in buf
            // as the start of the next request.
            var buf = new byte[16 * 1024];
            int len = 0;

            while (!_cts.IsCancellationRequested)
            {
                int idx = -1;
                while (idx < 0)
                {
                    // A full buffer with no blank line yet means the headers are too long, so the
                    // connection is dropped.
                    if (len == buf.Length) return;

                    int n = await stream.ReadAsync(buf.AsMemory(len), _cts.Token);
                    if (n == 0) return;
                    len += n;
                    // The whole filled region is searched again each time, so a terminator split
                    // across two reads is still found.
                    idx = buf.AsSpan(0, len).IndexOf("\r\n\r\n"u8);
                }

                string headerText = Encoding.ASCII.GetString(buf, 0, idx);
                int consumed = idx + 4;
                // Leftover bytes move to the front. Example: len 120, idx 80 gives consumed 84, so
                // 36 bytes go to index 0 and len becomes 36.
                Buffer.BlockCopy(buf, consumed, buf, 0, len - consumed);
                len -= consumed;

                string[] lines = headerText.Split("\r\n");
                string[] parts = lines[0].Split(' ');
                if (parts.Length < 2) return;

                string method = parts[0];
                string target = parts[1];
                // "Range: bytes=0-99" yields "bytes=0-99"; with no Range line the value is null.
                string? range = lines.FirstOrDefault(l => l.StartsWith("Range:", StringComparison.OrdinalIgnoreCase))?[6..].Trim();
                // The connection stays open unless a Connection header contains "close".
                bool keepAlive = !lines.Any(l => l.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase) && l.Contains("close", StringComparison.OrdinalIgnoreCase));

                await ServeFileOrProxyAsync(stream, method, target, range, keepAlive);
                if (!keepAlive) return;
            }
        }
        catch (Exception ex) when (ex is IOException or SocketException or OperationCanceledException or ObjectDisposedException) { }
        finally { client.Dispose(); }
    }

    private async Task ServeFileOrProxyAsync(NetworkStream stream, string method, string path, string? range, bool keepAlive)
    {
        // "/<secret>/a%20b.js?v=1" becomes "<secret>/a b.js" before the secret check.
        path = Uri.UnescapeDataString(path.Split('?')[0]).TrimStart('/');
        if ((method is "GET" or "HEAD") && path.StartsWith($"{_secret}/", StringComparison.Ordinal))
        {
            string rel = path[(_secret.Length + 1)..];
            if (rel.StartsWith("__proxy__/", StringComparison.Ordinal))
            {
                await ServeDiskFileAsync(stream, method, rel["__proxy__/".Length..], range, keepAlive);
                return;
            }

            // A path ending in a slash maps to its index.html, so "<secret>/" looks up the key
            // "index.html".
            if (rel.EndsWith('/')) rel += "index.html";
            if (!_files.TryGetValue(rel, out byte[]? data))
            {
                await WriteResponseAsync(stream, method, 404, "text/plain; charset=utf-8", Array.Empty<byte>(), null, 0, keepAlive);
                return;
            }

            // Only .html and .js files are patched; other files are sent byte for byte.
            if (rel.EndsWith(".html", StringComparison.OrdinalIgnoreCase) || rel.EndsWith(".js", StringComparison.OrdinalIgnoreCase))
                data = PatchPlaceholder(data);

            await WriteResponseAsync(stream, method, 200, MimeFor(rel), data, null, data.Length, keepAlive);
            return;
        }

        await WriteResponseAsync(stream, method, 404, "text/plain; charset=utf-8", Array.Empty<byte>(), null, 0, keepAlive);
    }

    private async Task ServeDiskFileAsync(NetworkStream stream, string method, string path, string? range, bool keepAlive)
    {
        // GetFullPath collapses "..", and the prefix check below then rejects any result outside
        // _publicDir, including _publicDir itself. Slashes become backslashes to match that check.
        string disk = Path.GetFullPath(Path.Combine(_publicDir, path.Replace('/', '\\')));
        if (!disk.StartsWith(_publicDir + '\\', StringComparison.OrdinalIgnoreCase) || !File.Exists(disk))
        {
            await WriteResponseAsync(stream, method, 404, "text/plain; charset=utf-8", Array.Empty<byte>(), null, 0, keepAlive);
            return;
        }

        // These share flags let the open succeed while other handles have the file open for
        // writing or deletion. Length is read once below.
        await using var fs = new FileStream(disk, FileMode.Open, FileAccess.Read,
            FileShare.Read | FileShare.Write | FileShare.Delete, 64 * 1024, useAsync: true);

        long offset = 0, count = fs.Length;
        long total = fs.Length;
        int status = 200;
        string? crHeader = null;

        // Only the first range in a list is used. With total 1000: "bytes=100-" gives 100–999;
        // "bytes=100-199" gives count 100; "bytes=-300" gives 700–999; "bytes=900-5000" has b
        // clamped to 999.
        if (range is not null && range.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
        {
            string token = range[6..].Split(',')[0];
            var parts = token.Split('-');
            if (long.TryParse(parts[0], out long a)) offset = a;
            long b = (parts.Length > 1 && long.TryParse(parts[1], out long bParsed)) ? bParsed : total - 1;
            if (parts[0].Length == 0 && parts.Length > 1 && long.TryParse(parts[1], out long suffix)) { offset = Math.Max(0, total - suffix); b = total - 1; }
            b = Math.Min(b, total - 1);
            // "bytes=1000-" on a 1000-byte file gives offset 1000 > b 999, which returns 416.
            if (offset > b) { await WriteResponseAsync(stream, method, 416, "text/plain; charset=utf-8", Array.Empty<byte>(), null, 0, keepAlive); return; }
            count = b - offset + 1; status = 206;
            crHeader = $"bytes {offset}-{b}/{total}";
        }

        // Only the headers are sent here, with Content-Length set to count; the loop below streams
        // the body.
        await WriteResponseAsync(stream, method, status, MimeFor(path), Array.Empty<byte>(), crHeader, count, keepAlive, skipBody: true);
        if (method == "HEAD") return;

        fs.Position = offset;
        var chunk = new byte[256 * 1024];
        long remaining = count;
        while (remaining > 0)
        {
            int n = await fs.ReadAsync(chunk.AsMemory(0, (int)Math.Min(chunk.Length, remaining)), _cts.Token);
            // n == 0 means the file ended before count bytes were read.
            if (n == 0) break;
            await stream.WriteAsync(chunk.AsMemory(0, n), _cts.Token);
            remaining -= n;
        }
    }

    private async Task WriteResponseAsync(NetworkStream stream, string method, int status, string mime,
        byte[] body, string? contentRangeFull, long contentLength, bool keepAlive, bool skipBody = false)
    {
        // This class only produces these four statuses; any other status would get "OK".
        string reason = status switch
        {
            200 => "OK",
            206 => "Partial Content",
            404 => "Not Found",
            416 => "Range Not Satisfiable",
            _ => "OK",
        };

        var sb = new StringBuilder();
        sb.Append($"HTTP/1.1 {status} {reason}\r\n");
        sb.Append($"Content-Type: {mime}\r\n");
        // Content-Length comes from the caller rather than from body, so a response with headers
        // only can announce the size of the file streamed later.
        sb.Append($"Content-Length: {contentLength}\r\n");
        sb.Append($"Accept-Ranges: bytes\r\n");
        sb.Append("Cache-Control: no-store\r\n");
        sb.Append(keepAlive ? "Connection: keep-alive\r\n" : "Connection: close\r\n");
        if (contentRangeFull is not null) sb.Append($"Content-Range: {contentRangeFull}\r\n");
        sb.Append("\r\n");

        await stream.WriteAsync(Encoding.ASCII.GetBytes(sb.ToString()), _cts.Token);

        // HEAD gets the same headers, including Content-Length, but no body.
        if (!skipBody && method != "HEAD" && body.Length > 0)
            await stream.WriteAsync(body, _cts.Token);
    }

    private byte[] PatchPlaceholder(byte[] data)
    {
        var needle = Encoding.ASCII.GetBytes(PathPlaceholder);
        // A byte scan first skips the decode and re-encode for files without the placeholder.
        // Otherwise the whole file is decoded as UTF-8, and every occurrence is replaced with the
        // secret.
        if (data.AsSpan().IndexOf(needle) < 0) return data;
        return Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(data).Replace(PathPlaceholder, _secret));
    }

    /// <summary>
    /// Extensions match case-insensitively; unknown ones get application/octet-stream.
    /// </summary>
    private static string MimeFor(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".html" => "text/html; charset=utf-8",
        ".js"   => "application/javascript; charset=utf-8",
        ".json" => "application/json; charset=utf-8",
        ".txt"  => "text/plain; charset=utf-8",
        ".css"  => "text/css; charset=utf-8",
        ".gif"  => "image/gif",
        ".png"  => "image/png",
        ".jpg"  => "image/jpeg",
        ".mp3"  => "audio/mpeg",
        ".wav"  => "audio/wav",
        _       => "application/octet-stream",
    };

    public void Dispose()
    {
        // Cancelling ends the accept loop and any client reads and writes that pass this token;
        // Stop then releases the port.
        _cts.Cancel();
        _listener.Stop();
        _cts.Dispose();
    }
}
