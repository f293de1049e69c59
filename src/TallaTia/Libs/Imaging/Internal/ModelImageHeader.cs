namespace TallaTia.Libs.Imaging.Internal;

/// <summary>
/// Reads the canvas size from an already-sniffed raster's header without allocating a decoder. Returns false when
/// the header is truncated or corrupt; the caller then relies on the raster-decode gate instead.
/// </summary>
internal static class ModelImageHeader
{
    internal static bool TryRead(ReadOnlySpan<byte> bytes, AvifSourceFormat format, out int width, out int height)
    {
        width = 0;
        height = 0;
        return format switch
        {
            AvifSourceFormat.Png => TryReadPng(bytes, out width, out height),
            AvifSourceFormat.Gif => TryReadGif(bytes, out width, out height),
            AvifSourceFormat.Jpeg => TryReadJpeg(bytes, out width, out height),
            AvifSourceFormat.WebP => TryReadWebP(bytes, out width, out height),
            _ => false
        };
    }

    private static bool TryReadPng(ReadOnlySpan<byte> bytes, out int width, out int height)
    {
        width = 0;
        height = 0;
        // The PNG signature fills bytes 0–7, and the IHDR chunk type sits at 12. Width is at 16
        // and height at 20, both big-endian, so 24 bytes are required.
        if (bytes.Length < 24 || !bytes.Slice(12, 4).SequenceEqual("IHDR"u8))
        {
            return false;
        }

        width = ReadUInt32BigEndian(bytes, 16);
        height = ReadUInt32BigEndian(bytes, 20);
        // A value with the top bit set reads as a negative int and fails this check.
        return width > 0 && height > 0;
    }

    private static bool TryReadGif(ReadOnlySpan<byte> bytes, out int width, out int height)
    {
        width = 0;
        height = 0;
        if (bytes.Length < 10)
        {
            return false;
        }

        // 16-bit little-endian logical screen size; bytes 08 00 give 8.
        width = bytes[6] | (bytes[7] << 8);
        height = bytes[8] | (bytes[9] << 8);
        return width > 0 && height > 0;
    }

    private static bool TryReadJpeg(ReadOnlySpan<byte> bytes, out int width, out int height)
    {
        width = 0;
        height = 0;
        if (bytes.Length < 4 || bytes[0] != 0xFF || bytes[1] != 0xD8)
        {
            return false;
        }

        var offset = 2;
        // Four bytes are needed to read a marker and its length field.
        while (offset + 4 <= bytes.Length)
        {
            if (bytes[offset] != 0xFF)
            {
                return false;
            }

            var marker = bytes[offset + 1];
            if (marker == 0xFF)
            {
                // Fill byte before the next marker.
                offset += 1;
                continue;
            }

            // Markers with no length field: TEM (01), RSTn, SOI and EOI (D0–D9).
            if (marker == 0x01 || marker is >= 0xD0 and <= 0xD9)
            {
                offset += 2;
                continue;
            }

            // The big-endian length includes its own two bytes, so less than 2 is invalid and the
            // next marker sits at offset + 2 + length.
            var segmentLength = (bytes[offset + 2] << 8) | bytes[offset + 3];
            if (segmentLength < 2)
            {
                return false;
            }

            // C0–CF are start-of-frame markers except C4, C8 and CC, which are not frames.
            var isStartOfFrame = marker >= 0xC0 && marker <= 0xCF
                && (marker is not 0xC4 and not 0xC8 and not 0xCC);
            if (isStartOfFrame)
            {
                // Marker 2, length 2, precision 1, height 2 and width 2 need 9 bytes from offset.
                if (offset + 9 > bytes.Length)
                {
                    return false;
                }

                height = (bytes[offset + 5] << 8) | bytes[offset + 6];
                width = (bytes[offset + 7] << 8) | bytes[offset + 8];
                return width > 0 && height > 0;
            }

            offset += 2 + segmentLength;
        }

        return false;
    }

    private static bool TryReadWebP(ReadOnlySpan<byte> bytes, out int width, out int height)
    {
        width = 0;
        height = 0;
        // 30 bytes covers the 12-byte RIFF header, the 8-byte chunk header and the furthest field
        // read, at index 29.
        if (bytes.Length < 30 || !(bytes.Slice(12, 4).SequenceEqual("VP8 "u8)
            || bytes.Slice(12, 4).SequenceEqual("VP8L"u8)
            || bytes.Slice(12, 4).SequenceEqual("VP8X"u8)))
        {
            return false;
        }

        if (bytes.Slice(12, 4).SequenceEqual("VP8X"u8))
        {
            // The canvas size is stored as 24-bit little-endian minus one.
            width = (bytes[24] | (bytes[25] << 8) | (bytes[26] << 16)) + 1;
            // The +1 makes both values at least 1, so no zero check is needed. Bytes 07 00 00 give
            // 8.
            height = (bytes[27] | (bytes[28] << 8) | (bytes[29] << 16)) + 1;
            return true;
        }

        if (bytes.Slice(12, 4).SequenceEqual("VP8L"u8))
        {
            // Signature byte then 14-bit width and height minus one.
            if (bytes[20] != 0x2F)
            {
                return false;
            }

            // Width is the low 14 bits and height the next 14, each plus one. Low bits of 7 give
            // width 8.
            var bits = bytes[21] | (bytes[22] << 8) | (bytes[23] << 16) | (bytes[24] << 24);
            width = (bits & 0x3FFF) + 1;
            height = ((bits >> 14) & 0x3FFF) + 1;
            return true;
        }

        // Simple VP8 bitstream: the dimensions follow the 9D 01 2A keyframe signature; the top two bits of each
        // word are an upscaling factor, masked off here.
        if (bytes[23] != 0x9D || bytes[24] != 0x01 || bytes[25] != 0x2A)
        {
            return false;
        }

        // 0x3FFF keeps the 14 dimension bits.
        width = (bytes[26] | (bytes[27] << 8)) & 0x3FFF;
        height = (bytes[28] | (bytes[29] << 8)) & 0x3FFF;
        return width > 0 && height > 0;
    }

    private static int ReadUInt32BigEndian(ReadOnlySpan<byte> bytes, int offset)
    {
        return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
    }
}
