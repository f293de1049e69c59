using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.Gemini;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// The GeminiCli provider: its ACP tool run through the provider library.
/// </summary>
public sealed class GeminiCliProvider : AcpCliAIProvider<GeminiOptions>
{
    /// <summary>
    /// A GeminiCli entry in the platform options wins; otherwise a new
    /// GeminiCliPlatformConfiguration with its defaults ("gemini", 15 s startup) is used. A null
    /// config reaches the base as null.
    /// </summary>
    public GeminiCliProvider(
        ILogger<GeminiCliProvider> logger,
        IOptions<ProviderConfiguration> config,
        IOptions<PlatformConfigurationOptions> platformOptions,
        ICliProvider<GeminiOptions> provider,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null)
        : base(
            logger,
            config?.Value!,
            provider,
            platformOptions?.Value?.GeminiCli ?? new GeminiCliPlatformConfiguration(),
            AIProviderType.GeminiCli,
            new GeminiOptions { ExecutablePath = string.Empty },
            runtimeEnvironmentResolver,
            agentCliLocator)
    {
    }
}
