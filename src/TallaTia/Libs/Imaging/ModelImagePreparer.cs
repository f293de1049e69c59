/*
 * Turns a file or byte buffer into an image the model accepts. It reads under a source byte limit,
 * takes a slot on the shared gate, then works on a pool thread. Rasters already inside the byte
 * and dimension limits pass through as their original bytes. SVG without entity declarations is
 * rasterized to PNG, and anything else is decoded and re-encoded smaller by Reduce. Most failures
 * come back as a NotPreparable result with a reason; cancellation is rethrown.
 */
using TallaTia.Libs.Imaging.Engine;
using TallaTia.Libs.Imaging.Internal;

namespace TallaTia.Libs.Imaging;

/// <summary>
/// Implementation of <see cref="IModelImagePreparer"/>. It passes fitting images through, rasterizes SVG, and
/// otherwise progressively reduces the image to JPEG or PNG until it fits the limits.
/// </summary>
public sealed class ModelImagePreparer : IModelImagePreparer
{
    /// <summary>
    /// One quality per reduction attempt; attempts after the fourth reuse 55.
    /// </summary>
    private static readonly int[] JpegQualitySteps = { 85, 75, 65, 55 };

    internal const int SvgLongEdge = 2048;
    /// <summary>
    /// Bounds the Reduce loop, so an image that never fits ends with NotPreparable instead of
    /// looping.
    /// </summary>
    internal const int MaxReductionAttempts = 6;

    private readonly IModelImageEngine _engine;
    private readonly Func<AvifRuntimeStatus> _runtimeProbe;
    private readonly ConversionGate _gate;

    /// <summary>
    /// Initializes a new instance of <see cref="ModelImagePreparer"/> using half the logical cores as the
    /// concurrency limit.
    /// </summary>
    public ModelImagePreparer()
        : this(Math.Max(1, Environment.ProcessorCount / 2))
    {
    }

    /// <summary>
    /// Initializes a new instance of <see cref="ModelImagePreparer"/>.
    /// </summary>
    /// <param name="maxConcurrentPreparations">Maximum number of preparations allowed to run concurrently.</param>
    public ModelImagePreparer(int maxConcurrentPreparations)
        : this(new LibvipsAvifEngine(), AvifRuntime.Probe, maxConcurrentPreparations)
    {
    }

    /// <summary>
    /// Initializes a new instance of <see cref="ModelImagePreparer"/> with overridable dependencies.
    /// </summary>
    internal ModelImagePreparer(IModelImageEngine engine, Func<AvifRuntimeStatus> runtimeProbe, int maxConcurrentPreparations)
    {
        _engine = engine ?? throw new ArgumentNullException(nameof(engine));
        _runtimeProbe = runtimeProbe ?? throw new ArgumentNullException(nameof(runtimeProbe));
        // One gate per instance, so all calls on this instance share its limit.
        _gate = new ConversionGate(maxConcurrentPreparations);
    }

    /// <inheritdoc />
    public async Task<PreparedImage> PrepareAsync(
        string path,
        ModelImageLimits limits = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        var effective = Effective(limits);
        cancellationToken.ThrowIfCancellationRequested();
        byte[] bytes;
        try
        {
            var info = new FileInfo(path);
            if (!info.Exists)
            {
                return NotPreparable(0, "The file is missing.");
            }

            // The length is checked before reading, so an oversized file is never loaded.
            if (info.Length > effective.MaxSourceBytes)
            {
                return NotPreparable(info.Length, "The file is larger than the reading limit.");
            }

            bytes = await File.ReadAllBytesAsync(path, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Any read failure becomes a result naming only the exception type, while cancellation
            // still propagates.
            return NotPreparable(0, "The file could not be read (" + exception.GetType().Name + ").");
        }

        return await PrepareAsync(bytes, effective, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<PreparedImage> PrepareAsync(
        ReadOnlyMemory<byte> source,
        ModelImageLimits limits = null,
        CancellationToken cancellationToken = default)
    {
        var effective = Effective(limits);
        cancellationToken.ThrowIfCancellationRequested();
        if (source.Length > effective.MaxSourceBytes)
        {
            return NotPreparable(source.Length, "The image is larger than the reading limit.");
        }

        // ToArray makes an independent copy, so the caller's buffer is not read after this point.
        var bytes = source.ToArray();
        // The lease is held until the pool-thread work below completes and the method returns.
        using var lease = await _gate.EnterAsync(cancellationToken).ConfigureAwait(false);
        cancellationToken.ThrowIfCancellationRequested();

        var outcome = await Task.Run(
            () => Prepare(bytes, effective, cancellationToken),
            cancellationToken).ConfigureAwait(false);

        // A cancellation that arrives after the work finished still throws, discarding the
        // outcome.
        cancellationToken.ThrowIfCancellationRequested();
        return outcome;
    }

    private static ModelImageLimits Effective(ModelImageLimits limits)
    {
        var effective = limits ?? ModelImageLimits.Default;
        effective.Validate();
        return effective;
    }

    private PreparedImage Prepare(byte[] bytes, ModelImageLimits limits, CancellationToken cancellationToken)
    {
        try
        {
            var format = SourceSniffer.Detect(bytes);
            if (format == AvifSourceFormat.Avif)
            {
                // AVIF is recognized by the sniffer but always rejected.
                return NotPreparable(bytes.Length, "AVIF is not a format the model accepts.");
            }

            if (format.HasValue)
            {
                return PrepareRaster(bytes, format.Value, limits, cancellationToken);
            }

            // SVG is tested only when no raster signature matched.
            if (SourceSniffer.IsSvg(bytes))
            {
                return PrepareSvg(bytes, limits, cancellationToken);
            }

            return NotPreparable(bytes.Length, "The content is not a supported image format.");
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception exception)
        {
            // Any other exception, including ones from ForceDecode or the encoders, becomes a
            // result rather than a throw.
            return NotPreparable(bytes.Length, "The image could not be prepared (" + exception.GetType().Name + ").");
        }
    }

    private PreparedImage PrepareRaster(
        byte[] bytes,
        AvifSourceFormat format,
        ModelImageLimits limits,
        CancellationToken cancellationToken)
    {
        var mediaType = MediaTypeOf(format);
        var underByteLimit = bytes.Length <= limits.MaxBytes;
        // The header gives dimensions before any native decode, so a bomb such as 20000×20000 (400
        // million pixels) is refused up front.
        var headerRead = ModelImageHeader.TryRead(bytes, format, out var width, out var height);
        // The long cast keeps the product from overflowing; 50000×50000 is 2.5 billion, past
        // int.MaxValue.
        if (headerRead && (long)width * height > limits.MaxDecodePixels)
        {
            return NotPreparable(bytes.Length, "The image has more pixels than the decode limit.");
        }

        var runtime = _runtimeProbe();
        // An unreadable header counts as not under the limits, which sends the image down the
        // decode path below.
        var underDimensionLimits = headerRead && width <= limits.MaxDimension && height <= limits.MaxDimension;
        if (underByteLimit && underDimensionLimits)
        {
            if (!runtime.IsAvailable)
            {
                // Without the native runtime, fitting images pass through without being decoded.
                return Passed(bytes, mediaType);
            }

            // With the runtime available, a fitting image is fully decoded first, so only bytes
            // that decode are passed through.
            using var fullyDecoded = DecodeOrFail(bytes, format, out var passThroughDecodeFailure);
            if (fullyDecoded == null)
            {
                return NotPreparable(bytes.Length, passThroughDecodeFailure!);
            }

            cancellationToken.ThrowIfCancellationRequested();
            fullyDecoded.ForceDecode();
            return Passed(bytes, mediaType);
        }

        if (!runtime.IsAvailable)
        {
            // Reducing needs the native engine, so an image that does not fit fails here when the
            // runtime is missing.
            return NotPreparable(bytes.Length, UnavailableReason(runtime));
        }

        using var raster = DecodeOrFail(bytes, format, out var decodeFailure);
        if (raster == null)
        {
            return NotPreparable(bytes.Length, decodeFailure!);
        }

        // This repeats the pixel check on the decoded size, which covers images whose header could
        // not be read.
        if ((long)raster.Width * raster.Height > limits.MaxDecodePixels)
        {
            return NotPreparable(bytes.Length, "The image has more pixels than the decode limit.");
        }

        // An image whose header was unreadable but whose decoded size fits still passes through as
        // its original bytes.
        if (underByteLimit && raster.Width <= limits.MaxDimension && raster.Height <= limits.MaxDimension)
        {
            raster.ForceDecode();
            return Passed(bytes, mediaType);
        }

        return Reduce(raster, bytes.Length, limits, ModelImageOutcome.Reduced, cancellationToken);
    }

    private PreparedImage PrepareSvg(byte[] bytes, ModelImageLimits limits, CancellationToken cancellationToken)
    {
        // This is a plain byte search, so "<!ENTITY" anywhere in the file, even in a comment,
        // rejects it.
        if (ContainsEntityDeclaration(bytes))
        {
            return NotPreparable(bytes.Length, "SVG entity declarations are not accepted.");
        }

        var runtime = _runtimeProbe();
        if (!runtime.IsAvailable)
        {
            return NotPreparable(bytes.Length, UnavailableReason(runtime));
        }

        cancellationToken.ThrowIfCancellationRequested();
        // With MaxDimension 1024 the SVG targets 1024; with 4096 it is capped at 2048.
        var dpiLongEdge = Math.Min(SvgLongEdge, limits.MaxDimension);
        IDecodedRaster raster;
        try
        {
            raster = _engine.DecodeSvg(bytes, dpiLongEdge);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return NotPreparable(bytes.Length, "The SVG could not be rasterized (" + exception.GetType().Name + ").");
        }

        using (raster)
        {
            if ((long)raster.Width * raster.Height > limits.MaxDecodePixels)
            {
                return NotPreparable(bytes.Length, "The SVG has more pixels than the decode limit.");
            }

            // The first PNG is encoded at the raster's full long edge; Reduce is used only when it
            // misses a limit.
            var png = raster.EncodePng(Math.Max(raster.Width, raster.Height));
            if (png.Length <= limits.MaxBytes && raster.Width <= limits.MaxDimension && raster.Height <= limits.MaxDimension)
            {
                return new PreparedImage(
                    ModelImageOutcome.Rasterized,
                    "image/png",
                    png,
                    bytes.Length,
                    png.Length,
                    "SVG rasterized to PNG.");
            }

            // Passing Rasterized keeps that outcome and selects the SVG-specific note on success.
            return Reduce(raster, bytes.Length, limits, ModelImageOutcome.Rasterized, cancellationToken);
        }
    }

    private PreparedImage Reduce(
        IDecodedRaster raster,
        long originalLength,
        ModelImageLimits limits,
        ModelImageOutcome successOutcome,
        CancellationToken cancellationToken)
    {
        // The starting edge is already capped at MaxDimension, so the first attempt enforces the
        // dimension limit too.
        var longEdge = Math.Min(Math.Max(raster.Width, raster.Height), limits.MaxDimension);
        var hasAlpha = raster.HasAlpha;
        for (var attempt = 0; attempt < MaxReductionAttempts; attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            byte[] encoded;
            string mediaType;
            if (hasAlpha)
            {
                // With alpha the format stays PNG, and only the edge shrinks between attempts.
                encoded = raster.EncodePng(longEdge);
                mediaType = "image/png";
            }
            else
            {
                var quality = JpegQualitySteps[Math.Min(attempt, JpegQualitySteps.Length - 1)];
                encoded = raster.EncodeJpeg(longEdge, quality);
                mediaType = "image/jpeg";
            }

            if (encoded.Length <= limits.MaxBytes)
            {
                var resizedNote = successOutcome == ModelImageOutcome.Rasterized
                    ? "SVG rasterized and reduced to fit the limit."
                    : "Reduced to fit the limit.";
                return new PreparedImage(successOutcome, mediaType, encoded, originalLength, encoded.Length, resizedNote);
            }

            // Encoded size tracks area, so the square root of the byte ratio estimates the edge
            // scale, with a 0.9 margin. With MaxBytes 1,000,000 and 4,000,000 encoded:
            // sqrt(0.25)×0.9 = 0.45, so 2000 becomes 900. The clamp keeps each step between 25%
            // and 90% of the edge.
            var shrink = Math.Clamp(Math.Sqrt((double)limits.MaxBytes / encoded.Length) * 0.9, 0.25, 0.9);
            var next = (int)(longEdge * shrink);
            // The loop stops early when the edge would fall below one pixel.
            if (next < 1 || (next == longEdge && attempt >= JpegQualitySteps.Length - 1))
            {
                break;
            }

            longEdge = Math.Max(1, next);
        }

        return NotPreparable(originalLength, $"The image does not fit the size limit after {MaxReductionAttempts} attempts.");
    }

    /// <summary>
    /// Instead of throwing, this returns null with a reason in failure; callers test for null.
    /// </summary>
    private IDecodedRaster DecodeOrFail(byte[] bytes, AvifSourceFormat format, out string? failure)
    {
        try
        {
            failure = null;
            return _engine.Decode(bytes, format);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            failure = "The image could not be decoded.";
            return null!;
        }
    }

    private static bool ContainsEntityDeclaration(byte[] bytes)
    {
        return bytes.AsSpan().IndexOf("<!ENTITY"u8) >= 0;
    }

    private static string UnavailableReason(AvifRuntimeStatus runtime)
    {
        return "The native imaging runtime is unavailable: " + (runtime.UnavailableReason ?? "unknown reason") + ".";
    }

    private static string MediaTypeOf(AvifSourceFormat format)
    {
        return format switch
        {
            AvifSourceFormat.Png => "image/png",
            AvifSourceFormat.Jpeg => "image/jpeg",
            AvifSourceFormat.Gif => "image/gif",
            AvifSourceFormat.WebP => "image/webp",
            _ => "application/octet-stream"
        };
    }

    private static PreparedImage Passed(byte[] bytes, string mediaType)
    {
        // Pass-through returns the source array itself, with original and output lengths equal and
        // no note.
        return new PreparedImage(ModelImageOutcome.PassedThrough, mediaType, bytes, bytes.Length, bytes.Length, null);
    }

    private static PreparedImage NotPreparable(long originalLength, string reason)
    {
        // A failure carries no media type and no bytes, and an output length of 0.
        return new PreparedImage(ModelImageOutcome.NotPreparable, null, ReadOnlyMemory<byte>.Empty, originalLength, 0, reason);
    }
}
