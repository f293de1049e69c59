namespace TallaTia.Libs.Imaging;

/// <summary>
/// Resource ceilings enforced before and during decoding. They exist to keep one conversion from exhausting the host.
/// </summary>
public sealed record ModelImageLimits
{
    /// <summary>Limits with a 5&#160;MiB byte limit, a 64-megapixel decode limit, a 64&#160;MiB source bound and an 8000-pixel dimension cap.</summary>
    public static ModelImageLimits Default { get; } = new();

    /// <summary>Maximum accepted length, in bytes, of the prepared image.</summary>
    public long MaxBytes { get; init; } = 5 * 1024 * 1024;

    /// <summary>Largest accepted width or height, in pixels.</summary>
    public int MaxDimension { get; init; } = 8000;

    /// <summary>Largest accepted decoded area (<c>width</c> * <c>height</c>), in pixels.</summary>
    public long MaxDecodePixels { get; init; } = 64_000_000;

    /// <summary>Maximum accepted length, in bytes, of the source.</summary>
    public long MaxSourceBytes { get; init; } = 64 * 1024 * 1024;

    /// <summary>
    /// Verifies that every limit is positive; throws <see cref="ArgumentOutOfRangeException"/> for an invalid value.
    /// </summary>
    public void Validate()
    {
        // Zero or negative limits are rejected up front, because any check against them would
        // reject every image or accept none.
        if (MaxBytes <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(MaxBytes), MaxBytes, "The byte limit must be positive.");
        }

        if (MaxDimension <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(MaxDimension), MaxDimension, "The dimension limit must be positive.");
        }

        // A separate area bound is needed because two dimensions under the cap can still multiply
        // to a huge area: 8000 by 8000 is exactly the default 64,000,000.
        if (MaxDecodePixels <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(MaxDecodePixels), MaxDecodePixels, "The decode pixel limit must be positive.");
        }

        // The source bound is larger than the output byte limit because sources are accepted above
        // the output size and shrunk by conversion.
        if (MaxSourceBytes <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(MaxSourceBytes), MaxSourceBytes, "The source byte limit must be positive.");
        }
    }
}
