/*
 * Identifies an image source from its leading bytes alone. Detect tries fixed signatures for PNG,
 * JPEG, GIF and WebP in that order, then defers to AvifFormat.IsAvif, and returns null when none
 * match. IsSvg is separate: it skips any prolog before looking for an svg root tag.
 */
namespace TallaTia.Libs.Imaging.Internal;

internal static class SourceSniffer
{
    private static ReadOnlySpan<byte> PngSignature => [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];
    private static ReadOnlySpan<byte> Utf8Bom => [0xEF, 0xBB, 0xBF];

    internal static bool IsSvg(ReadOnlySpan<byte> head)
    {
        // The byte order mark is stripped only once, before the loop, so it is recognised only at
        // the very start.
        var rest = head.StartsWith(Utf8Bom) ? head[Utf8Bom.Length..] : head;

        // Prolog items may come in any number and order; an item whose terminator lies beyond the
        // head gives false rather than a guess.
        while (true)
        {
            rest = rest.TrimLeadingWhitespace();
            if (rest.StartsWith("<?"u8))
            {
                var end = rest.IndexOf("?>"u8);
                if (end < 0)
                {
                    return false;
                }

                rest = rest[(end + 2)..];
            }
            else if (rest.StartsWith("<!--"u8))
            {
                var end = rest.IndexOf("-->"u8);
                if (end < 0)
                {
                    return false;
                }

                rest = rest[(end + 3)..];
            }
            else if (rest.StartsWith("<!DOCTYPE"u8))
            {
                var end = rest.IndexOf((byte)'>');
                // A '[' before the first '>' starts an internal subset that may itself hold '>',
                // so the skip runs to "]>" instead.
                var bracket = rest.IndexOf((byte)'[');
                if (bracket >= 0 && (end < 0 || bracket < end))
                {
                    var close = rest.IndexOf("]>"u8);
                    if (close < 0)
                    {
                        return false;
                    }

                    rest = rest[(close + 2)..];
                }
                else if (end < 0)
                {
                    return false;
                }
                else
                {
                    rest = rest[(end + 1)..];
                }
            }
            else
            {
                break;
            }
        }

        // The byte after "<svg" must end the tag name, so "<svgx" fails; a head ending exactly at
        // "<svg" still counts.
        return rest.StartsWith("<svg"u8) && (rest.Length == 4 || rest[4] is (byte)' ' or (byte)'\t' or (byte)'\r' or (byte)'\n' or (byte)'>' or (byte)'/');
    }

    private static ReadOnlySpan<byte> TrimLeadingWhitespace(this ReadOnlySpan<byte> span)
    {
        var index = 0;
        while (index < span.Length && span[index] is (byte)' ' or (byte)'\t' or (byte)'\r' or (byte)'\n')
        {
            index++;
        }

        return span[index..];
    }

    /// <summary>
    /// Identifies a source from its own bytes, with no caller-declared type.
    /// PNG, JPEG, WebP, and GIF are identified by magic bytes; AVIF by its brand.
    /// </summary>
    internal static AvifSourceFormat? Detect(ReadOnlySpan<byte> head)
    {
        if (head.StartsWith(PngSignature))
        {
            return AvifSourceFormat.Png;
        }

        if (head.Length >= 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF)
        {
            return AvifSourceFormat.Jpeg;
        }

        if (head.Length >= 6
            && (head[..6].SequenceEqual("GIF87a"u8) || head[..6].SequenceEqual("GIF89a"u8)))
        {
            return AvifSourceFormat.Gif;
        }

        // Bytes 4 to 7, the RIFF size field, are not checked.
        if (head.Length >= 12 && head[..4].SequenceEqual("RIFF"u8) && head[8..12].SequenceEqual("WEBP"u8))
        {
            return AvifSourceFormat.WebP;
        }

        return AvifFormat.IsAvif(head) ? AvifSourceFormat.Avif : null;
    }
}
