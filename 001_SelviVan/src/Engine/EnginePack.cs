using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace SelviVan.Engine;

/// <summary>
/// Container mã hoá AES-GCM, khoá dẫn từ mẩu xác thực + khoá bản dựng qua HKDF (<see cref="DeriveKey"/>).
///
/// File container = 4B magic (<c>"ARE1"</c>) + 12B nonce + 16B tag + body; body giải ra là một ZIP,
/// <see cref="Load"/> trả về tên→nội dung của từng file trong đó.
/// </summary>
public static class EnginePack
{
    private static readonly byte[] Magic = "ARE1"u8.ToArray();
    private const int NonceLen = 12;
    private const int TagLen = 16;

    public static byte[] DeriveKey(string secret, string buildKey) =>
        HKDF.DeriveKey(HashAlgorithmName.SHA256, Encoding.UTF8.GetBytes(secret), 32, Encoding.UTF8.GetBytes(buildKey), "ixtavel-site/1"u8.ToArray());

    public static byte[] Seal(byte[] plain, byte[] key)
    {
        byte[] nonce = RandomNumberGenerator.GetBytes(NonceLen);
        byte[] tag = new byte[TagLen];
        byte[] cipher = new byte[plain.Length];
        using var gcm = new AesGcm(key, TagLen);
        gcm.Encrypt(nonce, plain, cipher, tag);

        // Layout is magic, nonce, tag, then cipher text. That is 4+12+16 = 32 bytes of header, so
        // a 100-byte plain text seals to 132 bytes.
        var o = new List<byte>(Magic.Length + NonceLen + TagLen + cipher.Length);
        o.AddRange(Magic); o.AddRange(nonce); o.AddRange(tag); o.AddRange(cipher);
        return o.ToArray();
    }

    public static byte[] Open(byte[] sealedBytes, byte[] key)
    {
        // Anything shorter than the 32-byte header or with the wrong magic is rejected before
        // decryption.
        if (sealedBytes.Length < Magic.Length + NonceLen + TagLen || !sealedBytes.AsSpan(0, Magic.Length).SequenceEqual(Magic))
            throw new InvalidDataException("Container (sealed) không đúng format");

        var nonce = sealedBytes.AsSpan(Magic.Length, NonceLen);
        var tag = sealedBytes.AsSpan(Magic.Length + NonceLen, TagLen);
        var cipher = sealedBytes.AsSpan(Magic.Length + NonceLen + TagLen);
        var plain = new byte[cipher.Length];
        using var gcm = new AesGcm(key, TagLen);
        try { gcm.Decrypt(nonce, cipher, tag, plain); }
        catch (CryptographicException ex) { throw new InvalidDataException("Container sai khoá hoặc bị sửa.", ex); }
        return plain;
    }

    /// <summary>Giải container và trả tên (dấu <c>/</c>) → nội dung của mọi file trong ZIP bên trong.</summary>
    public static Dictionary<string, byte[]> Load(string file, byte[] key)
    {
        var map = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        using var payload = new MemoryStream(Open(File.ReadAllBytes(file), key));
        using var zip = new ZipArchive(payload, ZipArchiveMode.Read);
        foreach (var e in zip.Entries)
        {
            // Directory entries are skipped so that only files end up in the map.
            if (e.FullName.EndsWith('/')) continue;

            // Backslashes are turned into forward slashes, so lookups work the same whichever tool
            // built the ZIP.
            string name = e.FullName.Replace('\\', '/');
            using var u = e.Open();
            using var m = new MemoryStream((int)e.Length);
            u.CopyTo(m);
            map[name] = m.ToArray();
        }
        return map;
    }
}
