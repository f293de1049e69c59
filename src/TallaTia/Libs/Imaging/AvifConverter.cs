using TallaTia.Libs.Imaging.Engine;
using TallaTia.Libs.Imaging.Internal;

namespace TallaTia.Libs.Imaging;

/// <summary>
/// Implementation of <see cref="IAvifConverter"/>: sniffs the source, checks the limits, then encodes through the
/// libvips engine with at most <see cref="AvifConverterOptions.MaxConcurrentConversions"/> conversions at once.
/// Every failure is an <see cref="AvifConversionException"/>; only cancellation escapes as itself.
/// </summary>
public sealed class AvifConverter : IAvifConverter
{
    private readonly AvifConverterOptions _options;
    private readonly IAvifEngine _engine;
    private readonly Func<AvifRuntimeStatus> _runtimeProbe;
    private readonly ConversionGate _gate;

    public AvifConverter(AvifConverterOptions options)
        : this(options, new LibvipsAvifEngine(), AvifRuntime.Probe)
    {
    }

    internal AvifConverter(AvifConverterOptions options, IAvifEngine engine, Func<AvifRuntimeStatus> runtimeProbe)
    {
        ArgumentNullException.ThrowIfNull(options);
        options.Validate();
        _options = options.Snapshot();
        _engine = engine ?? throw new ArgumentNullException(nameof(engine));
        _runtimeProbe = runtimeProbe ?? throw new ArgumentNullException(nameof(runtimeProbe));
        _gate = new ConversionGate(_options.MaxConcurrentConversions);
    }

    /// <inheritdoc />
    public async Task<AvifConversionResult> ConvertAsync(
        ReadOnlyMemory<byte> source,
        AvifConversionOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        BoundedSourceReader.EnsureBufferWithinLimit(source.Length, _options.MaxInputBytes);
        return await ConvertCoreAsync(source.ToArray(), options, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<AvifConversionResult> ConvertAsync(
        Stream source,
        Stream destination,
        AvifConversionOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(destination);
        var bytes = await BoundedSourceReader.ReadAsync(source, _options.MaxInputBytes, cancellationToken).ConfigureAwait(false);
        var result = await ConvertCoreAsync(bytes, options, cancellationToken).ConfigureAwait(false);
        await destination.WriteAsync(result.Data, cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <inheritdoc />
    public async Task<AvifConversionResult> ConvertFileAsync(
        string sourcePath,
        string destinationPath,
        AvifConversionOptions? options = null,
        bool overwrite = false,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sourcePath);
        ArgumentException.ThrowIfNullOrWhiteSpace(destinationPath);
        AtomicFileWriter.EnsureNotSameFile(sourcePath, destinationPath);
        // Checked before the encode so a doomed conversion does no work; the write checks again.
        AtomicFileWriter.ValidateDestination(destinationPath, overwrite);

        byte[] bytes;
        await using (var stream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read, BoundedSourceReader.ChunkSize, useAsync: true))
        {
            bytes = await BoundedSourceReader.ReadAsync(stream, _options.MaxInputBytes, cancellationToken).ConfigureAwait(false);
        }

        var result = await ConvertCoreAsync(bytes, options, cancellationToken).ConfigureAwait(false);
        AtomicFileWriter.Write(destinationPath, result.Data, overwrite);
        return result;
    }

    private async Task<AvifConversionResult> ConvertCoreAsync(
        byte[] bytes,
        AvifConversionOptions? options,
        CancellationToken cancellationToken)
    {
        var effective = options ?? new AvifConversionOptions();
        effective.Validate();
        cancellationToken.ThrowIfCancellationRequested();

        var format = SourceSniffer.Detect(bytes)
            ?? throw new AvifConversionException(AvifErrorCode.UnsupportedSourceFormat, "The source is not a PNG, JPEG, WebP, GIF or AVIF image.");

        var runtime = _runtimeProbe();
        if (!runtime.IsAvailable)
        {
            throw ErrorMapper.NativeUnavailable(reason: runtime.UnavailableReason, runtimeIdentifier: runtime.RuntimeIdentifier);
        }

        AvifRuntime.ConfigureProcessWideSettings(_options.MaxConcurrentConversions);

        // Cancelling while waiting for a slot takes no slot.
        using var lease = await _gate.EnterAsync(cancellationToken).ConfigureAwait(false);
        var result = await Task.Run(() => Convert(bytes, format, effective), cancellationToken).ConfigureAwait(false);
        cancellationToken.ThrowIfCancellationRequested();
        return result;
    }

    private AvifConversionResult Convert(byte[] bytes, AvifSourceFormat format, AvifConversionOptions options)
    {
        var stage = ConversionStage.Header;
        try
        {
            // The header gives the size before the full decode, so an oversized canvas is refused
            // without allocating its pixels.
            var header = _engine.ReadHeader(bytes, format);
            if ((long)header.Width * header.Height > _options.MaxInputPixels)
            {
                throw new AvifConversionException(
                    AvifErrorCode.DimensionsTooLarge,
                    $"The source is {header.Width}x{header.Height}, more than the {_options.MaxInputPixels}-pixel input limit.");
            }

            stage = ConversionStage.Encode;
            var encoded = _engine.Convert(bytes, format, options);
            return new AvifConversionResult(encoded.Bytes, format, encoded.Width, encoded.Height, encoded.HasAlpha);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            throw ErrorMapper.Map(exception, stage);
        }
    }
}
