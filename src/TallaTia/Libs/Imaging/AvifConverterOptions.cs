namespace TallaTia.Libs.Imaging;

/// <summary>Service-wide limits of an <see cref="AvifConverter"/>.</summary>
public sealed class AvifConverterOptions
{
    /// <summary>Largest accepted source, in bytes.</summary>
    public long MaxInputBytes { get; set; } = 64 * 1024 * 1024;

    /// <summary>Largest accepted source area (width * height), in pixels.</summary>
    public long MaxInputPixels { get; set; } = 64_000_000;

    /// <summary>How many conversions may run at once.</summary>
    public int MaxConcurrentConversions { get; set; } = Math.Max(1, Environment.ProcessorCount / 2);

    /// <summary>Throws <see cref="ArgumentOutOfRangeException"/> for a limit that is not positive.</summary>
    public void Validate()
    {
        if (MaxInputBytes <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(MaxInputBytes), MaxInputBytes, "The input byte limit must be positive.");
        }

        if (MaxInputPixels <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(MaxInputPixels), MaxInputPixels, "The input pixel limit must be positive.");
        }

        if (MaxConcurrentConversions < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(MaxConcurrentConversions), MaxConcurrentConversions, "At least one conversion must be allowed.");
        }
    }

    /// <summary>A copy, so later edits of this instance do not reach a converter built from it.</summary>
    public AvifConverterOptions Snapshot() => new()
    {
        MaxInputBytes = MaxInputBytes,
        MaxInputPixels = MaxInputPixels,
        MaxConcurrentConversions = MaxConcurrentConversions
    };
}
