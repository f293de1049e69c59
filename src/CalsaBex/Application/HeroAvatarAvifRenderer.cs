/*
 * Wraps an AVIF converter to encode a hero avatar at a given size, choosing the encoding profile
 * from that size. Converter failures are logged and surfaced as mapped hero exceptions.
 */
using TallaTia.Libs.Imaging;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application;

public sealed class HeroAvatarAvifRenderer
{
    private readonly IAvifConverter converter;
    private readonly ILogger<HeroAvatarAvifRenderer> logger;

    public HeroAvatarAvifRenderer(IAvifConverter converter, ILogger<HeroAvatarAvifRenderer> logger)
    {
        this.converter = converter;
        this.logger = logger;
    }

    public async Task RenderAsync(
        string sourcePath,
        string outputPath,
        int size,
        CancellationToken cancellationToken)
    {
        try
        {
            await converter.ConvertFileAsync(
                sourcePath,
                outputPath,
                AvifEncodingProfiles.ForHeroSize(size),
                overwrite: false,
                cancellationToken);
        }
        catch (AvifConversionException exception)
        {
            // The converter exception is logged with its error code and the size before it is
            // mapped into the exception the caller sees.
            logger.LogError(
                exception,
                "Hero avatar AVIF encode failed with {ErrorCode} at size {Size}.",
                exception.ErrorCode,
                size);
            // Only AvifConversionException is mapped here; any other exception type propagates
            // unchanged.
            throw AvifErrorMapping.ToHeroException(exception);
        }
    }
}
