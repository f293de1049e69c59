using TallaTia.Libs.Imaging;

namespace CalsaBex.Application;

/// <summary>Tells an AVIF file from its first bytes (the ISO-BMFF "ftyp" box with an AVIF brand).</summary>
internal static class AvifFileSignature
{
    internal static bool IsAvifFile(ReadOnlySpan<byte> header) => AvifFormat.IsAvif(header);
}
