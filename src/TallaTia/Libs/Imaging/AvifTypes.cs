namespace TallaTia.Libs.Imaging;

/// <summary>A closed, documented set of conversion failures a caller can branch on.</summary>
public enum AvifErrorCode
{
    InvalidOptions = 1,
    UnsupportedSourceFormat = 2,
    CorruptSource = 3,
    SourceTooLarge = 4,
    DimensionsTooLarge = 5,
    DestinationExists = 6,
    NativeRuntimeUnavailable = 7,
    EncodeFailed = 8
}

/// <summary>The source container, identified from its own bytes with no caller-declared type.</summary>
public enum AvifSourceFormat
{
    Png = 1,
    Jpeg = 2,
    WebP = 3,
    Gif = 4,
    Avif = 5
}

/// <summary>How an alpha channel is written out.</summary>
public enum AvifAlphaMode
{
    /// <summary>
    /// Preserve is zero, so default options keep the alpha channel.
    /// </summary>
    Preserve = 0,
    Flatten = 1
}

/// <summary>Which resize, if any, runs before encoding.</summary>
public enum AvifResizeMode
{
    /// <summary>Encodes at the source's own size.</summary>
    None = 0,

    /// <summary>
    /// Scales to fit inside the target box without changing the aspect ratio. Never
    /// enlarges.
    /// </summary>
    Fit = 1,

    /// <summary>Scales to cover the target box, cropping from the centre.</summary>
    Cover = 2
}

/// <summary>The AVIF chroma subsampling mode.</summary>
public enum AvifChromaSubsampling
{
    /// <summary>Lets the encoder pick.</summary>
    Auto = 0,

    /// <summary>4:2:0.</summary>
    Yuv420 = 1,

    /// <summary>4:4:4.</summary>
    Yuv444 = 2
}
