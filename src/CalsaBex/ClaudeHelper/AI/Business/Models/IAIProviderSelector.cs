using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Business.Models;

/// <summary>
/// Selects appropriate AI providers based on business scenarios and availability.
/// </summary>
public interface IAIProviderSelector
{
    /// <summary>
    /// Selects the appropriate AI provider for a given business scenario.
    /// </summary>
    /// <param name="scenario">The business scenario requiring AI assistance.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>The selected AI provider type.</returns>
    Task<AIProviderType> SelectProviderAsync(
        BusinessScenario scenario,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a specific provider is available and healthy.
    /// </summary>
    /// <param name="providerType">The provider type to check.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>True if the provider is available and healthy.</returns>
    Task<bool> IsProviderAvailableAsync(
        AIProviderType providerType,
        CancellationToken cancellationToken = default);
}
