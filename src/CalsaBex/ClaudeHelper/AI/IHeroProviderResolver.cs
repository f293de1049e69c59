/*
 * Takes a hero id and resolves either its provider instance or its runtime provider configuration.
 */
using CalsaBex.ClaudeHelper.AI.Configuration;

namespace CalsaBex.ClaudeHelper.AI;

public interface IHeroProviderResolver
{
    Task<IAIProvider> GetProviderAsync(string heroId, CancellationToken cancellationToken = default);
    /// <summary>
    /// A null configuration is a permitted result here.
    /// </summary>
    Task<ProviderConfiguration?> GetRuntimeConfigurationAsync(string heroId,
        CancellationToken cancellationToken = default);
}
