using NetVips;
using static NetVips.Enums;

namespace TallaTia.Libs.Imaging.Engine;

/// <summary>
/// The concrete libvips engine. Isolates orientation, colour management, resize, flatten,
/// and the HEIF save.
/// </summary>
internal sealed class LibvipsAvifEngine : IAvifEngine, IModelImageEngine
{
    /// <inheritdoc />
    public SourceHeader ReadHeader(byte[] source, AvifSourceFormat format)
    {
        using var image = Load(source, format, Access.Random);
        var (width, height) = OrientedSize(image);
        return new SourceHeader(width, height, image.HasAlpha());
    }

    /// <inheritdoc />
    public EncodedImage Convert(byte[] source, AvifSourceFormat format, AvifConversionOptions options)
    {
        using var image = Load(source, format, Access.Random);
        // Autorot runs before resize so Fit and Cover boxes apply to the displayed orientation;
        // later thumbnail calls pass noRotate to avoid turning twice.
        using var oriented = image.Autorot();
        using var srgb = EnsureSrgb(oriented);
        using var resized = Resize(srgb, options.Resize);

        // An unparsable flatten colour passes null, leaving libvips to use its own default
        // background.
        using var shaped = options.Alpha == AvifAlphaMode.Flatten && resized.HasAlpha()
            ? resized.Flatten(AvifConversionOptions.ParseHexColor(options.FlattenColor) is var (red, green, blue)
                ? [red, green, blue]
                : null)
            : resized.Copy();

        try
        {
            // Each stage is a separate disposable image; disposal runs in reverse order once the
            // save returns or throws.
            var bytes = shaped.HeifsaveBuffer(
                options.Quality,
                compression: ForeignHeifCompression.Av1,
                effort: 9 - Math.Min(options.Speed, 9), // libvips has no control above 9, so 9 is the fastest
                subsampleMode: MapSubsample(options.ChromaSubsampling),
                keep: options.StripMetadata ? ForeignKeep.None : ForeignKeep.All);

            return new EncodedImage(bytes, shaped.Width, shaped.Height, shaped.HasAlpha());
        }
        catch (VipsException exception)
        {
            // A source libvips chokes on while encoding is a decode failure,
            // not an encode one. The two codes tell integrators which mitigation applies.
            if (CannotDecode(source, format))
            {
                throw new EngineLoadException("libvips could not decode the source.", exception);
            }

            throw new EngineEncodeException("libvips failed to save AVIF.", exception);
        }
    }

    /// <inheritdoc />
    public IDecodedRaster Decode(byte[] source, AvifSourceFormat format)
    {
        using var image = Load(source, format, Access.Random);
        return new LibvipsDecodedRaster(image.Autorot());
    }

    /// <inheritdoc />
    public IDecodedRaster DecodeSvg(byte[] source, int longEdgeLimit)
    {
        // The scale depends on the intrinsic size, so the SVG is loaded twice,
        // the first time at its own size.
        double scale;
        using (var intrinsic = LoadSvg(source, 1.0))
        {
            var longEdge = Math.Max(intrinsic.Width, intrinsic.Height);
            // Only downscales: an 800×400 SVG with a limit of 200 gives scale 0.25, while a
            // smaller SVG keeps scale 1. A zero-size SVG also keeps scale 1.
            scale = longEdge <= 0 ? 1.0 : Math.Min(1.0, (double)longEdgeLimit / longEdge);
        }

        return new LibvipsDecodedRaster(LoadSvg(source, scale));
    }

    private static NetVips.Image LoadSvg(byte[] source, double scale)
    {
        try
        {
            return NetVips.Image.SvgloadBuffer(source, scale: scale, failOn: FailOn.Error);
        }
        catch (VipsException exception)
        {
            throw new EngineLoadException("libvips could not rasterize the SVG.", exception);
        }
    }

    internal static NetVips.Image Load(byte[] bytes, AvifSourceFormat format, Access? access = null)
    {
        try
        {
            // Every loader uses FailOn.Error so a damaged file raises instead of yielding a partly
            // blank image.
            return format switch
            {
                AvifSourceFormat.Png => NetVips.Image.PngloadBuffer(bytes,
                    access: access,
                    failOn: FailOn.Error),
                AvifSourceFormat.Jpeg => NetVips.Image.JpegloadBuffer(bytes,
                    access: access,
                    failOn: FailOn.Error),
                AvifSourceFormat.WebP => NetVips.Image.WebploadBuffer(bytes,
                    access: access,
                    failOn: FailOn.Error),
                AvifSourceFormat.Gif => NetVips.Image.GifloadBuffer(bytes,
                    access: access,
                    failOn: FailOn.Error),
                AvifSourceFormat.Avif => NetVips.Image.HeifloadBuffer(bytes,
                    access: access,
                    failOn: FailOn.Error),
                _ => throw new ArgumentOutOfRangeException(nameof(format), format, "Unsupported source format.")
            };
        }
        catch (VipsException exception)
        {
            throw new EngineLoadException("libvips could not load the source.", exception);
        }
    }

    private static bool CannotDecode(byte[] source, AvifSourceFormat format)
    {
        try
        {
            // Sequential access suffices here because the image is read once, top to bottom.
            using var image = Load(source, format, Access.Sequential);
            image.WriteToMemory<byte>(); // Load is lazy, so the decode has to be forced.
            return false;
        }
        catch (VipsException)
        {
            return true;
        }
        catch (EngineLoadException)
        {
            return true;
        }
    }

    /// <summary>
    /// The header reports the stored size, so a quarter-turn EXIF orientation has to be
    /// swapped in by hand when the width and height are predicted ahead of decode.
    /// </summary>
    private static (int Width, int Height) OrientedSize(NetVips.Image image)
    {
        var width = image.Width;
        var height = image.Height;
        if (image.Contains("orientation")
            && image.Get("orientation") is int orientation
            && orientation is >= 5 and <= 8)
        {
            (width, height) = (height, width);
        }

        return (width, height);
    }

    /// <summary>
    /// Converts to sRGB only when needed: an image that is already sRGB with at least
    /// three bands is copied as it is.
    /// </summary>
    private static NetVips.Image EnsureSrgb(NetVips.Image image)
    {
        // A one- or two-band image tagged sRGB still goes through Colourspace so the encoder
        // always receives colour bands.
        if (image.Interpretation == Interpretation.Srgb && image.Bands >= 3)
        {
            return image.Copy();
        }

        return image.Colourspace(Interpretation.Srgb);
    }

    private static NetVips.Image Resize(NetVips.Image image, AvifResize? resize)
    {
        if (resize is null or { Mode: AvifResizeMode.None })
        {
            return image.Copy();
        }

        return resize.Mode == AvifResizeMode.Fit
            ? image.ThumbnailImage(resize.Width, height: resize.Height, size: Size.Down,
                noRotate: true)
            : image.ThumbnailImage(resize.Width, height: resize.Height, size: Size.Both,
                crop: Interesting.Centre, noRotate: true);
    }

    private static ForeignSubsample MapSubsample(AvifChromaSubsampling subsampling) => subsampling switch
    {
        AvifChromaSubsampling.Yuv420 => ForeignSubsample.On,
        AvifChromaSubsampling.Yuv444 => ForeignSubsample.Off,
        _ => ForeignSubsample.Auto
    };
}

internal readonly record struct SourceHeader(int Width, int Height, bool HasAlpha);

internal readonly record struct EncodedImage(byte[] Bytes, int Width, int Height, bool HasAlpha);

/// <summary>The source could not be loaded or decoded.</summary>
internal sealed class EngineLoadException : Exception
{
    internal EngineLoadException(string message, Exception? innerException = null)
        : base(message, innerException) { }
}

/// <summary>The source loaded, but encoding it to AVIF failed.</summary>
internal sealed class EngineEncodeException : Exception
{
    internal EngineEncodeException(string message, Exception? innerException = null)
        : base(message, innerException) { }
}

/// <summary>A decoded raster. Disposing releases the picture's off-heap memory.</summary>
internal sealed class LibvipsDecodedRaster : IDecodedRaster
{
    private NetVips.Image? _raster;

    internal LibvipsDecodedRaster(NetVips.Image raster) => _raster = raster;

    private NetVips.Image Raster => _raster
        ?? throw new ObjectDisposedException(nameof(LibvipsDecodedRaster));

    /// <inheritdoc />
    public int Width => Raster.Width;

    /// <inheritdoc />
    public int Height => Raster.Height;

    /// <inheritdoc />
    public bool HasAlpha => Raster.HasAlpha();

    /// <inheritdoc />
    public void ForceDecode() => Raster.Avg();

    /// <inheritdoc />
    public byte[] EncodeJpeg(int longEdge, int quality)
    {
        using var srgb = ToSrgb(Raster);
        // JPEG has no alpha; for four or more bands only the first three colour bands are kept,
        // dropping alpha without compositing.
        using var flat = srgb.Bands <= 3 ? srgb.Copy() : srgb.ExtractBand(0, n: 3);
        using var fitted = Fit(flat, longEdge);
        return fitted.JpegsaveBuffer(q: quality, keep: ForeignKeep.None);
    }

    /// <inheritdoc />
    public byte[] EncodePng(int longEdge)
    {
        using var srgb = ToSrgb(Raster);
        using var fitted = Fit(srgb, longEdge);
        return fitted.PngsaveBuffer(keep: ForeignKeep.None);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        _raster?.Dispose();
        _raster = null;
    }

    private static NetVips.Image ToSrgb(NetVips.Image image) =>
        image.Interpretation == Interpretation.Srgb
            ? image.Copy()
            : image.Colourspace(Interpretation.Srgb);

    /// <summary>Fits inside a square, never enlarging.</summary>
    private static NetVips.Image Fit(NetVips.Image image, int longEdge)
    {
        // A raster already within the limit is copied untouched, so it is never resampled.
        if (longEdge >= Math.Max(image.Width, image.Height))
        {
            return image.Copy();
        }

        return image.ThumbnailImage(longEdge, height: longEdge, size: Size.Down, noRotate: true);
    }
}
