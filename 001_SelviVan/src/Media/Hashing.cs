using System.Security.Cryptography;
using System.Text;

namespace SelviVan.Media;

/// <summary>Short keys for cache file names and names derived from paths.</summary>
public static class Hashing
{
    /// <summary>The first 16 hex digits of the SHA-256 of the text's UTF-8 bytes.</summary>
    public static string Short(string text) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)))[..16].ToLowerInvariant();

    /// <summary>A file's length and last write time, so a rewritten file gives a new cache key.</summary>
    public static string Stamp(string path)
    {
        var file = new FileInfo(path);
        return $"{file.Length}-{file.LastWriteTimeUtc.Ticks}";
    }
}
