namespace TallaTia.Libs.Imaging;

/// <summary>Recognizes an AVIF file by its ISO-BMFF "ftyp" box and brands.</summary>
internal static class AvifFormat
{
    internal static bool IsAvif(ReadOnlySpan<byte> head)
    {
        // Box size (4 bytes, big-endian), "ftyp", major brand, minor version, compatible brands.
        if (head.Length < 12 || !head.Slice(4, 4).SequenceEqual("ftyp"u8))
        {
            return false;
        }

        var boxSize = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
        var end = boxSize >= 16 ? Math.Min(boxSize, head.Length) : Math.Min(12, head.Length);
        if (IsAvifBrand(head.Slice(8, 4)))
        {
            return true;
        }

        // Compatible brands start after the minor version at offset 16.
        for (var offset = 16; offset + 4 <= end; offset += 4)
        {
            if (IsAvifBrand(head.Slice(offset, 4)))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsAvifBrand(ReadOnlySpan<byte> brand) =>
        brand.SequenceEqual("avif"u8) || brand.SequenceEqual("avis"u8);
}
