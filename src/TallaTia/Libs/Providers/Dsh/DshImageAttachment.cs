namespace TallaTia.Libs.Providers.Dsh;

/// <summary>
/// One image that travels inline with a dsh prompt, with the manifest row that names it in the
/// system prompt's media catalog.
/// </summary>
public sealed record DshImageAttachment(string ImageId, string? MediaType, byte[] Bytes, string ManifestRow);
