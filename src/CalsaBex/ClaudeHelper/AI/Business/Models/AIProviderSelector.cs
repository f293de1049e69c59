/*
 * Picks the AI provider type for a business scenario by trying, in order, the scenario's mapped
 * provider, the default provider and each entry of the fallback chain, and returns the first one
 * the factory can supply. Availability checks go through a shared memory cache when caching is
 * enabled. Only positive results are cached, so an unavailable provider is asked for again on
 * every check.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Business.Configuration;
using CalsaBex.Models;
using Microsoft.Extensions.Caching.Memory;

namespace CalsaBex.ClaudeHelper.AI.Business.Models;

/// <summary>
/// Business layer AI provider selector implementation
/// </summary>
public class AIProviderSelector : IAIProviderSelector
{
    private readonly BusinessLayerConfiguration _configuration;
    private readonly IAIProviderFactory _providerFactory;
    private readonly ILogger<AIProviderSelector> _logger;
    private readonly IMemoryCache _cache;

    public AIProviderSelector(
        IOptions<BusinessLayerConfiguration> configuration,
        IAIProviderFactory providerFactory,
        ILogger<AIProviderSelector> logger,
        IMemoryCache cache)
    {
        _configuration = configuration.Value;
        _providerFactory = providerFactory;
        _logger = logger;
        _cache = cache;
    }

    /// <inheritdoc />
    public async Task<AIProviderType> SelectProviderAsync(
        BusinessScenario scenario,
        CancellationToken cancellationToken = default)
    {
        // Check scenario-specific mapping first
        if (_configuration.ScenarioProviderMapping.TryGetValue(scenario, out var providerType))
        {
            // A mapped but unavailable provider does not fail the call; it is logged and selection
            // moves on to the default.
            if (await IsProviderAvailableAsync(providerType, cancellationToken))
            {
                _logger.LogDebug(
                    "Selected provider '{Provider}' for scenario '{Scenario}'",
                    providerType,
                    scenario);
                return providerType;
            }

            _logger.LogWarning(
                "Configured provider '{Provider}' for scenario '{Scenario}' is not available",
                providerType,
                scenario);
        }

        // Use default provider
        if (await IsProviderAvailableAsync(_configuration.DefaultProvider, cancellationToken))
        {
            _logger.LogDebug(
                "Using default provider '{Provider}' for scenario '{Scenario}'",
                _configuration.DefaultProvider,
                scenario);
            return _configuration.DefaultProvider;
        }

        // Try fallback chain
        foreach (var fallbackProvider in _configuration.FallbackChain)
        {
            if (await IsProviderAvailableAsync(fallbackProvider, cancellationToken))
            {
                _logger.LogDebug(
                    "Using fallback provider '{Provider}' for scenario '{Scenario}'",
                    fallbackProvider,
                    scenario);
                return fallbackProvider;
            }
        }

        // Reached only when the mapped provider, the default and every fallback entry are
        // unavailable, including when the chain is empty.
        throw new InvalidOperationException($"No available AI provider found for scenario '{scenario}'");
    }

    /// <inheritdoc />
    public async Task<bool> IsProviderAvailableAsync(AIProviderType providerType, CancellationToken cancellationToken = default)
    {
        // The key includes the enum value, so each provider type has its own cache entry.
        var cacheKey = $"provider_available_{providerType}";

        if (_configuration.EnableCache && _cache.TryGetValue(cacheKey, out bool isAvailable))
        {
            return isAvailable;
        }

        var provider = await _providerFactory.GetProviderAsync(providerType);
        // A provider counts as available when the factory returns a non-null instance; the
        // provider itself is not called.
        isAvailable = provider != null;

        // False is never stored, so a provider that later becomes available is seen on the next
        // check. One that the factory stops returning may still read as available until its entry
        // expires after CacheExpirationSeconds.
        if (_configuration.EnableCache && isAvailable)
        {
            _cache.Set(cacheKey, isAvailable, TimeSpan.FromSeconds(_configuration.CacheExpirationSeconds));
        }

        return isAvailable;
    }
}
