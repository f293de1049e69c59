using System.Globalization;

namespace TallaTia.Libs.Imaging;

/// <summary>A resize applied before encoding: the mode and the target box in pixels.</summary>
public sealed record AvifResize(AvifResizeMode Mode, int Width, int Height);

/// <summary>Per-conversion encoder settings. A default instance keeps size, alpha and strips metadata.</summary>
public sealed record AvifConversionOptions
{
    /// <summary>Encoder quality from 1 (smallest) to 100 (best).</summary>
    public int Quality { get; init; } = 50;

    /// <summary>Encoder speed from 0 (slowest, smallest) to 10 (fastest).</summary>
    public int Speed { get; init; } = 6;

    public AvifChromaSubsampling ChromaSubsampling { get; init; } = AvifChromaSubsampling.Auto;

    public AvifAlphaMode Alpha { get; init; } = AvifAlphaMode.Preserve;

    /// <summary>The "#rrggbb" background used when <see cref="Alpha"/> is <see cref="AvifAlphaMode.Flatten"/>.</summary>
    public string? FlattenColor { get; init; }

    public AvifResize? Resize { get; init; }

    public bool StripMetadata { get; init; } = true;

    /// <summary>Throws <see cref="AvifConversionException"/> with <see cref="AvifErrorCode.InvalidOptions"/> for an unusable value.</summary>
    public void Validate()
    {
        if (Quality is < 1 or > 100)
        {
            throw Invalid($"Quality must be between 1 and 100, but was {Quality}.");
        }

        if (Speed is < 0 or > 10)
        {
            throw Invalid($"Speed must be between 0 and 10, but was {Speed}.");
        }

        if (Resize is { Mode: not AvifResizeMode.None } resize && (resize.Width < 1 || resize.Height < 1))
        {
            throw Invalid($"The resize box must be at least 1x1, but was {resize.Width}x{resize.Height}.");
        }
    }

    /// <summary>Parses "#rgb" or "#rrggbb" (the "#" is optional); returns null for anything else.</summary>
    public static (double Red, double Green, double Blue)? ParseHexColor(string? value)
    {
        var hex = value?.Trim().TrimStart('#');
        if (hex is { Length: 3 })
        {
            hex = string.Concat(hex[0], hex[0], hex[1], hex[1], hex[2], hex[2]);
        }

        if (hex is not { Length: 6 } || !int.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var rgb))
        {
            return null;
        }

        return ((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
    }

    private static AvifConversionException Invalid(string message) => new(AvifErrorCode.InvalidOptions, message);
}
