namespace TallaTia.Libs.Imaging;

/// <summary>The encoded AVIF and what it holds.</summary>
public sealed record AvifConversionResult(
    byte[] Data,
    AvifSourceFormat SourceFormat,
    int OutputWidth,
    int OutputHeight,
    bool HasAlpha)
{
    public long OutputByteLength => Data.LongLength;
}
