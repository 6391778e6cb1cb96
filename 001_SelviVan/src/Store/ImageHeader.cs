/*
 * Identifies an image from its leading bytes by trying the PNG, GIF, WebP and JPEG signatures in
 * that order, then reads width and height from that format's header. Each branch first checks that
 * the span is long enough for its fixed offsets. An unknown signature, an unrecognized WebP chunk
 * or a JPEG without a frame header yields null.
 */
using System.Buffers.Binary;

namespace SelviVan.Store;

/// <summary>Tells an image's kind and size from its first bytes: PNG, JPEG, GIF or WebP.</summary>
public static class ImageHeader
{
    private static readonly byte[] Png = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];

    public static (string kind, int w, int h)? Read(ReadOnlySpan<byte> b)
    {
        // IHDR stores the width at offset 16 and the height at offset 20, both big-endian.
        if (b.Length >= 24 && b[..8].SequenceEqual(Png))
            return ("png", BinaryPrimitives.ReadInt32BigEndian(b[16..]), BinaryPrimitives.ReadInt32BigEndian(b[20..]));
        if (b.Length >= 10 && (b[..6].SequenceEqual("GIF87a"u8) || b[..6].SequenceEqual("GIF89a"u8)))
            return ("gif", BinaryPrimitives.ReadUInt16LittleEndian(b[6..]), BinaryPrimitives.ReadUInt16LittleEndian(b[8..]));
        if (b.Length >= 30 && b[..4].SequenceEqual("RIFF"u8) && b[8..12].SequenceEqual("WEBP"u8))
        {
            var chunk = b[12..16];
            if (chunk.SequenceEqual("VP8 "u8))
                return ("webp", BinaryPrimitives.ReadUInt16LittleEndian(b[26..]) & 0x3FFF, BinaryPrimitives.ReadUInt16LittleEndian(b[28..]) & 0x3FFF);
            if (chunk.SequenceEqual("VP8L"u8))
            {
                var bits = BinaryPrimitives.ReadUInt32LittleEndian(b[21..]);
                // Width and height minus one sit in 14 bits each: bits of 1622215 give 199+1=200
                // wide by 99+1=100 high.
                return ("webp", (int)(bits & 0x3FFF) + 1, (int)((bits >> 14) & 0x3FFF) + 1);
            }
            if (chunk.SequenceEqual("VP8X"u8))
                return ("webp", (b[24] | b[25] << 8 | b[26] << 16) + 1, (b[27] | b[28] << 8 | b[29] << 16) + 1);
            return null;
        }
        if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
        {
            // Walks the JPEG segments to the first frame header.
            var i = 2;
            while (i + 9 < b.Length && b[i] == 0xFF)
            {
                var marker = b[i + 1];
                var len = BinaryPrimitives.ReadUInt16BigEndian(b[(i + 2)..]);
                // Frame markers are C0 to CF except C4, C8 and CC. Height precedes width in the
                // frame header, hence the swapped reads.
                if (marker is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC)
                    return ("jpg", BinaryPrimitives.ReadUInt16BigEndian(b[(i + 7)..]), BinaryPrimitives.ReadUInt16BigEndian(b[(i + 5)..]));
                // The length counts its own two bytes but not the marker's two.
                i += 2 + len;
            }
        }
        return null;
    }
}
