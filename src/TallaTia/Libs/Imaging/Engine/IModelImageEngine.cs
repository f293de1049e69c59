/*
 * Contract for decoding source bytes, or SVG bytes under a long-edge limit, into a disposable
 * raster that reports its size and alpha and re-encodes as JPEG or PNG.
 */
using System;
using TallaTia.Libs.Imaging.Internal;

namespace TallaTia.Libs.Imaging.Engine;

internal interface IModelImageEngine
{
    IDecodedRaster Decode(byte[] source, AvifSourceFormat format);

    IDecodedRaster DecodeSvg(byte[] source, int longEdgeLimit);
}

internal interface IDecodedRaster : IDisposable
{
    int Width { get; }
    int Height { get; }
    bool HasAlpha { get; }
    void ForceDecode();
    byte[] EncodeJpeg(int longEdge, int quality);
    byte[] EncodePng(int longEdge);
}
