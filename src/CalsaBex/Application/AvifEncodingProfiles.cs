/*
 * Holds the AVIF encoder settings for three outputs: square hero avatars at each published size,
 * session thumbnails, and full-size session originals. Each method returns a new
 * AvifConversionOptions. All three use speed 6 and preserve alpha, and they differ in quality,
 * chroma subsampling, resizing and whether a flatten colour is set.
 */
using TallaTia.Libs.Imaging;

namespace CalsaBex.Application;

internal static class AvifEncodingProfiles
{
    /// <summary>
    /// Used by the hero and thumbnail profiles only. ForSessionOriginal sets no FlattenColor.
    /// </summary>
    internal const string FlattenColor = "#64748b";
    internal const int HeroQuality = 50;
    internal const int HeroQuality512 = 50;
    internal const int ThumbnailQuality = 70;
    /// <summary>
    /// Applies to both width and height of the thumbnail bounding box.
    /// </summary>
    internal const int ThumbnailBoxSize = 200;
    internal const int OriginalQuality = 60;

    /// <summary>
    /// Throws for any size outside HeroAvatarFormat.Sizes. Each size becomes a square of that edge
    /// with Cover; 512 has its own quality constant, currently equal to HeroQuality.
    /// </summary>
    internal static AvifConversionOptions ForHeroSize(int size)
    {
        if (!HeroAvatarFormat.Sizes.Contains(size))
        {
            throw new ArgumentOutOfRangeException(nameof(size), size, "Hero avatar size must be one of the published sizes.");
        }

        return new AvifConversionOptions
        {
            Quality = size == 512 ? HeroQuality512 : HeroQuality,
            Speed = 6,
            ChromaSubsampling = AvifChromaSubsampling.Yuv420,
            Alpha = AvifAlphaMode.Preserve,
            FlattenColor = FlattenColor,
            Resize = new AvifResize(AvifResizeMode.Cover, size, size)
        };
    }

    /// <summary>
    /// Fits inside a 200x200 box with Fit, using 4:2:0 chroma.
    /// </summary>
    internal static AvifConversionOptions ForSessionThumbnail()
    {
        return new AvifConversionOptions
        {
            Quality = ThumbnailQuality,
            Speed = 6,
            ChromaSubsampling = AvifChromaSubsampling.Yuv420,
            Alpha = AvifAlphaMode.Preserve,
            FlattenColor = FlattenColor,
            Resize = new AvifResize(AvifResizeMode.Fit, ThumbnailBoxSize, ThumbnailBoxSize)
        };
    }

    /// <summary>
    /// Keeps the source dimensions, since Resize is null. It uses 4:4:4 chroma, so colour is stored
    /// at full resolution, unlike the 4:2:0 used for the resized profiles.
    /// </summary>
    internal static AvifConversionOptions ForSessionOriginal()
    {
        return new AvifConversionOptions
        {
            Quality = OriginalQuality,
            Speed = 6,
            ChromaSubsampling = AvifChromaSubsampling.Yuv444,
            Alpha = AvifAlphaMode.Preserve,
            Resize = null
        };
    }
}
