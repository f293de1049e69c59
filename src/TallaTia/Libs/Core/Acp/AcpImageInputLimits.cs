namespace TallaTia.Libs.Core.Acp;

/// <summary>What an Agent Client Protocol image content block may carry.</summary>
public static class AcpImageInputLimits
{
    private static readonly HashSet<string> AllowedMediaTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "image/png",
        "image/jpeg",
        "image/gif",
        "image/webp",
    };

    /// <summary>Whether an image of this media type may be sent inline; parameters such as "; charset" are ignored.</summary>
    public static bool IsAllowedMediaType(string? mediaType)
    {
        if (string.IsNullOrWhiteSpace(mediaType))
        {
            return false;
        }

        var separator = mediaType.IndexOf(';');
        var essence = (separator < 0 ? mediaType : mediaType[..separator]).Trim();
        return AllowedMediaTypes.Contains(essence);
    }
}
