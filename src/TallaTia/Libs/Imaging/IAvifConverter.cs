namespace TallaTia.Libs.Imaging;

/// <summary>The instance-based conversion service.</summary>
public interface IAvifConverter
{
    /// <summary>
    /// Detects the source format from the bytes themselves; options may be null to use the
    /// defaults.
    /// </summary>
    Task<AvifConversionResult> ConvertAsync(
        ReadOnlyMemory<byte> source,
        AvifConversionOptions? options = null,
        CancellationToken cancellationToken = default);

    Task<AvifConversionResult> ConvertAsync(
        Stream source,
        Stream destination,
        AvifConversionOptions? options = null,
        CancellationToken cancellationToken = default);

    /// <param name="overwrite">
    /// When <c>false</c> (the default) an existing destination is never replaced.
    /// </param>
    Task<AvifConversionResult> ConvertFileAsync(
        string sourcePath,
        string destinationPath,
        AvifConversionOptions? options = null,
        bool overwrite = false,
        CancellationToken cancellationToken = default);
}
