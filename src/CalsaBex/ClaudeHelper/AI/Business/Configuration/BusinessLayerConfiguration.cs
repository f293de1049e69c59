using CalsaBex.Models;
using CalsaBex.ClaudeHelper.AI.Business.Models;

namespace CalsaBex.ClaudeHelper.AI.Business.Configuration;

/// <summary>
/// Configuration for business layer provider selection and fallback chains.
/// </summary>
public class BusinessLayerConfiguration
{
    /// <summary>
    /// Gets or sets the default AI provider when no scenario-specific provider is configured.
    /// </summary>
    public AIProviderType DefaultProvider { get; set; }

    /// <summary>
    /// Gets or sets the scenario-specific provider mappings.
    /// </summary>
    public Dictionary<BusinessScenario, AIProviderType> ScenarioProviderMapping { get; set; } = new();

    /// <summary>
    /// Gets or sets the fallback chain when primary providers are unavailable.
    /// </summary>
    public List<AIProviderType> FallbackChain { get; set; } = new();

    /// <summary>
    /// Gets or sets whether caching is enabled.
    /// </summary>
    public bool EnableCache { get; set; } = true;

    /// <summary>
    /// Gets or sets the cache expiration time in seconds.
    /// </summary>
    public int CacheExpirationSeconds { get; set; } = 300;

    /// <summary>
    /// Gets or sets whether performance monitoring is enabled.
    /// </summary>
    public bool EnablePerformanceMonitoring { get; set; } = true;

    /// <summary>
    /// Gets or sets the maximum retry count for failed requests.
    /// </summary>
    public int MaxRetryCount { get; set; } = 3;

    /// <summary>
    /// Gets or sets the retry delay in milliseconds.
    /// </summary>
    public int RetryDelayMilliseconds { get; set; } = 1000;
}
