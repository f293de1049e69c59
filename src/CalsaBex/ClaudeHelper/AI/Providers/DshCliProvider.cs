using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.Dsh;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// The DshCli provider: dsh in ACP mode run through the provider library.
/// </summary>
public sealed class DshCliProvider : AcpCliAIProvider<DshOptions>
{
    /// <summary>
    /// A DshCli entry in the platform options wins. With none, or with null options, a default
    /// configuration for dsh's default executable is used. The cast gives both sides of ?? the
    /// interface type.
    /// </summary>
    public DshCliProvider(
        ILogger<DshCliProvider> logger,
        IOptions<ProviderConfiguration> config,
        IOptions<PlatformConfigurationOptions> platformOptions,
        ICliProvider<DshOptions> provider,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null)
        : base(
            logger,
            config?.Value!,
            provider,
            platformOptions?.Value?.DshCli ?? (IAcpPlatformConfiguration)new DefaultAcpPlatformConfiguration(AIProviderType.DshCli, DshProvider.DefaultExecutable),
            AIProviderType.DshCli,
            new DshOptions { ExecutablePath = string.Empty },
            runtimeEnvironmentResolver,
            agentCliLocator)
    {
    }
}
