/*
 * Describes an available AI provider for listing; only Name is required, and Capabilities may be
 * absent.
 */
namespace CalsaBex.ClaudeHelper.AI.Models
{
    /// <summary>
    /// 可用提供商的資訊
    /// </summary>
    public record ProviderInfo
    {
        public required string Name { get; init; }

        public string? Type { get; init; }

        public string? BaseUrl { get; init; }

        public string? Model { get; init; }

        public bool IsConfigured { get; init; }

        public ProviderCapabilities? Capabilities { get; init; }
    }
}
