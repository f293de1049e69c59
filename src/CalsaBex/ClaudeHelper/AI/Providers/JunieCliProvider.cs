using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.Junie;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// The JunieCli provider: its ACP tool run through the provider library.
/// </summary>
public sealed class JunieCliProvider : AcpCliAIProvider<JunieOptions>
{
    public JunieCliProvider(
        ILogger<JunieCliProvider> logger,
        IOptions<ProviderConfiguration> config,
        IOptions<PlatformConfigurationOptions> platformOptions,
        ICliProvider<JunieOptions> provider,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null)
        : base(
            logger,
            config?.Value!,
            provider,
            platformOptions?.Value?.JunieCli ?? new JunieCliPlatformConfiguration(),
            AIProviderType.JunieCli,
            new JunieOptions { ExecutablePath = string.Empty },
            runtimeEnvironmentResolver,
            agentCliLocator)
    {
    }
}
