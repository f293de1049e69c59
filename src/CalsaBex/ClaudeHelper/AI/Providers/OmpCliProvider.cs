/*
 * Adapts omp, driven in ACP mode, to the app's provider base class by fixing its provider type,
 * default executable and starting options. It also adds a check for the thinking levels that omp's
 * setting accepts.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.Omp;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// The OmpCli provider: omp in ACP mode run through the provider library.
/// </summary>
public sealed class OmpCliProvider : AcpCliAIProvider<OmpOptions>
{
    /// <summary>
    /// Hands the base the logger and the configuration value, plus the library provider. It also
    /// passes a platform configuration built from OmpCli and the library's default executable, and
    /// options whose ExecutablePath starts empty.
    /// </summary>
    public OmpCliProvider(
        ILogger<OmpCliProvider> logger,
        IOptions<ProviderConfiguration> config,
        IOptions<PlatformConfigurationOptions> platformOptions,
        ICliProvider<OmpOptions> provider,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null)
        : base(
            logger,
            config?.Value!,
            provider,
            new DefaultAcpPlatformConfiguration(AIProviderType.OmpCli, OmpProvider.DefaultExecutable),
            AIProviderType.OmpCli,
            new OmpOptions { ExecutablePath = string.Empty },
            runtimeEnvironmentResolver,
            agentCliLocator)
    {
    }

    /// <summary>
    /// Six level names in a case-insensitive set. The check trims first, so " High " matches
    /// "high", while null or whitespace-only input is rejected before any lookup.
    /// </summary>
    private static readonly IReadOnlySet<string> SupportedThinkingLevels =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "off", "minimal", "low", "medium", "high", "xhigh" };

    /// <summary>
    /// Whether omp's "thinking" setting takes this level; matched case-insensitively.
    /// </summary>
    public static bool IsSupportedThinkingLevel(string? level)
        => !string.IsNullOrWhiteSpace(level) && SupportedThinkingLevels.Contains(level.Trim());
}
