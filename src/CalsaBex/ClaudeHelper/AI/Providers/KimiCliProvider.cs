using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.Kimi;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// The KimiCli provider: its ACP tool run through the provider library.
/// </summary>
public sealed class KimiCliProvider : AcpCliAIProvider<KimiOptions>
{
    public KimiCliProvider(
        ILogger<KimiCliProvider> logger,
        IOptions<ProviderConfiguration> config,
        IOptions<PlatformConfigurationOptions> platformOptions,
        ICliProvider<KimiOptions> provider,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null)
        : base(
            logger,
            config?.Value!,
            provider,
            platformOptions?.Value?.KimiCli ?? new KimiCliPlatformConfiguration(),
            AIProviderType.KimiCli,
            new KimiOptions { ExecutablePath = string.Empty },
            runtimeEnvironmentResolver,
            agentCliLocator)
    {
    }
}
