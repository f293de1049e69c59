/*
 * Contract for AVIF work: read a source's header, or convert its bytes with given options.
 */
using TallaTia.Libs.Imaging.Internal;

namespace TallaTia.Libs.Imaging.Engine;

internal interface IAvifEngine
{
    SourceHeader ReadHeader(byte[] source, AvifSourceFormat format);

    EncodedImage Convert(
        byte[] source,
        AvifSourceFormat format,
        AvifConversionOptions options);
}
