namespace TallaTia.Libs.Imaging;

/// <summary>Prepares an image into bytes a model API will accept.</summary>
public interface IModelImagePreparer
{
    /// <summary>Prepares the image at <paramref name="path"/>.</summary>
    /// <exception cref="ArgumentException"><paramref name="path"/> is null, empty, or whitespace.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="limits"/> is not usable.</exception>
    /// <exception cref="FileNotFoundException"><paramref name="path"/> does not exist.</exception>
    /// <exception cref="UnauthorizedAccessException">The file cannot be read.</exception>
    Task<PreparedImage> PrepareAsync(
        string path,
        ModelImageLimits? limits = null,
        CancellationToken cancellationToken = default);

    /// <summary>Prepares an in-memory image.</summary>
    /// <exception cref="ArgumentException">The memory is empty.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="limits"/> is not usable.</exception>
    Task<PreparedImage> PrepareAsync(
        ReadOnlyMemory<byte> source,
        ModelImageLimits? limits = null,
        CancellationToken cancellationToken = default);
}

/// <summary>How the preparation resolved.</summary>
public enum ModelImageOutcome
{
    /// <summary>A supported container fit the limits untouched — nothing was encoded.</summary>
    PassedThrough = 1,

    /// <summary>An unsupported source was converted into a supported container.</summary>
    Rasterized = 2,

    /// <summary>A quality-reducing second pass was needed.</summary>
    Reduced = 3,

    /// <summary>The image could not be made to fit the limits.</summary>
    NotPreparable = 4
}
