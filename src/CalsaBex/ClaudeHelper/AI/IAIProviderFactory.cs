using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI;

/// <summary>
/// Factory for creating and retrieving AI provider instances.
/// Handles provider registration, configuration, and lifecycle management.
/// </summary>
public interface IAIProviderFactory
{
    /// <summary>
    /// Gets the configured AI provider instance.
    /// </summary>
    /// <param name="providerType">The type of provider to retrieve.</param>
    /// <returns>The configured AI provider instance.</returns>
    Task<IAIProvider> GetProviderAsync(AIProviderType providerType);

    /// <summary>
    /// Gets a provider by its display name or identifier.
    /// </summary>
    /// <param name="providerName">The provider name or identifier (e.g., "claude-code-cli", "GitHubCopilot").</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>The AI provider instance.</returns>
    Task<IAIProvider> GetProviderAsync(string providerName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a provider by type and applies explicit runtime configuration.
    /// Used for preflight testing before persisting configuration to disk.
    /// </summary>
    /// <param name="providerType">The type of provider to retrieve.</param>
    /// <param name="runtimeConfiguration">Runtime configuration to apply to the provider instance.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>The configured AI provider instance.</returns>
    Task<IAIProvider> GetProviderAsync(
        AIProviderType providerType,
        ProviderConfiguration? runtimeConfiguration,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all available provider instances that are configured and ready to use.
    /// </summary>
    /// <returns>List of available AI provider instances.</returns>
    Task<List<ProviderInfo>> GetAvailableProvidersAsync();

    /// <summary>
    /// This is the only synchronous member and it takes no cancellation token. It answers for a
    /// provider type without returning a provider instance, unlike the GetProviderAsync overloads.
    /// </summary>
    bool IsMissingFromConfiguration(AIProviderType providerType);
}
