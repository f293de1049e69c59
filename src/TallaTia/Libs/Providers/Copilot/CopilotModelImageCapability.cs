namespace TallaTia.Libs.Providers.Copilot;

/// <summary>
/// What a Copilot model advertises about image input (its vision limits); each value is absent
/// when the model does not say.
/// </summary>
public sealed record CopilotModelImageCapability
{
    /// <summary>Largest image, in bytes, one prompt may carry.</summary>
    public long? MaxPromptImageSize { get; init; }

    /// <summary>Most images one prompt may carry.</summary>
    public int? MaxPromptImages { get; init; }

    public IReadOnlyList<string>? SupportedMediaTypes { get; init; }
}
