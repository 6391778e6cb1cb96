using System.Net.Http.Headers;
using SelviVan.Media;

namespace SelviVan.Store;

// Downloads an image URL the executor proposed into the episode's assets/ dir — with three
// guards a proposal-borne URL demands: a size CAP checked on Content-Length *and* on the bytes
// actually read (the Content-Length can lie or be absent), a 90 s timeout (a dead host must not
// strand the executor mid-job), and magic-byte verification against ImageHeader so an HTML error
// page saved as `.png` never enters a comic. Nothing of a rejected download lands on disk.
public static class PhotoDownload
{
    /// <summary>
    /// 40 MiB, that is 41,943,040 bytes.
    /// </summary>
    public const long MaxBytes = 40L * 1024 * 1024;
    /// <summary>
    /// One shared client for all downloads; the timeout covers the whole request, body included.
    /// </summary>
    static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(90) };

    static PhotoDownload() => Http.DefaultRequestHeaders.UserAgent.ParseAdd(AppMeta.UserAgent);

    // The episode's home for downloaded photos.
    public static string Dir(string episode) =>
        Path.Combine(Path.GetFullPath(episode), Layout.Dir.Assets, Layout.Dir.Photos);

    // A filesystem-safe `<name>.<ext>`: the base name kept readable, everything the OS can't hold
    // (path bits, control characters) replaced. This does NOT mint a unique name.
    public static string SafeName(string name, string kind)
    {
        string bad = new(Path.GetInvalidFileNameChars());
        string leaf = (name ?? "").Trim();
        // Drops everything up to the last slash or backslash, so "a/b/../cat.jpg" keeps only
        // "cat.jpg" and no path can escape the photos dir.
        leaf = leaf[(leaf.LastIndexOfAny(['\\', '/']) + 1)..];
        string stem = Path.GetFileNameWithoutExtension(new string(leaf
            .Select(c => bad.Contains(c) || char.IsControl(c) ? '-' : c).ToArray())).Trim(' ', '.', '-');
        if (stem.Length == 0) throw new InvalidOperationException(Msg.Say.PhotoNoName);
        // Capped at 100 characters so the file name stays within common OS length limits.
        if (stem.Length > 100) stem = stem[..100];
        return stem + Layout.Sep.Ext + kind;
    }

    // `url` is untrusted (it arrives inside a proposal).
    public static async Task<Saved> SaveAsync(string episode, string url, string name, CancellationToken ct)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp)
            throw new InvalidOperationException(Msg.Say.PhotoBadUrl);
        // The episode's assets dir was scaffolded with the rest of the scenario tree; creating it
        // here would silently shadow a deleted or broken episode path.
        if (!Directory.Exists(Path.Combine(Path.GetFullPath(episode), Layout.Dir.Assets)))
            throw new InvalidOperationException(Msg.Fmt.PhotoNoAssets("assets/"));
        using HttpResponseMessage resp = await Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, ct);
        if (!resp.IsSuccessStatusCode) throw new InvalidOperationException(Msg.Fmt.PhotoStatus((int)resp.StatusCode));
        // Rejects early when the advertised length already exceeds the cap, before any body is
        // read.
        if (resp.Content.Headers.ContentLength is { } advertised && advertised > MaxBytes)
            throw new InvalidOperationException(Msg.Say.PhotoTooBig);

        byte[] data;
        await using System.IO.Stream body = await resp.Content.ReadAsStreamAsync(ct);
        using var ms = new MemoryStream();
        var buf = new byte[81920];
        int n;
        while ((n = await body.ReadAsync(buf, ct)) > 0)
        {
            ms.Write(buf, 0, n);
            // Checked after every chunk so a body with a missing or false Content-Length stops
            // once it passes MaxBytes, before the whole thing is buffered.
            if (ms.Length > MaxBytes) throw new InvalidOperationException(Msg.Say.PhotoTooBig);
        }
        data = ms.ToArray();
        (string kind, int w, int h)? header = ImageHeader.Read(data.AsSpan(0, Math.Min(data.Length, 262_144)));
        if (header is null) throw new InvalidOperationException(Msg.Say.PhotoNotImage);

        string dir = Dir(episode);
        // Only the photos subfolder is created; the assets dir is required to exist already.
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, SafeName(name, header.Value.kind));
        // An existing file with the same name gets overwritten.
        await File.WriteAllBytesAsync(file, data, ct);
        return new Saved(file, header.Value.kind, header.Value.w, header.Value.h, data.LongLength);
    }

    public sealed record Saved(string File, string Kind, int Width, int Height, long Bytes);
}
