namespace TallaTia.Libs.Providers.Codex;

/// <summary>
/// One image that travels inline with a Codex prompt: its MIME type and bytes.
/// </summary>
public sealed record CodexImageAttachment(string MediaType, ReadOnlyMemory<byte> Data)
{
    private static readonly string[] SupportedMediaTypes = ["image/png", "image/jpeg", "image/gif", "image/webp"];

    public static bool IsSupportedMediaType(string? mediaType)
        => mediaType is not null && SupportedMediaTypes.Contains(mediaType.Trim().ToLowerInvariant());
}
