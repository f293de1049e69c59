using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.DeepAgents;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// The DeepAgentsCli provider: its ACP tool (deepagents) run through the provider library.
/// </summary>
public sealed class DeepAgentsCliProvider : AcpCliAIProvider<DeepAgentsOptions>
{
    /// <summary>
    /// A null config or config value reaches the base as null; the ! only silences the nullable
    /// warning, so any null check belongs to the base. The options are passed with an empty
    /// ExecutablePath, not a path.
    /// </summary>
    public DeepAgentsCliProvider(
        ILogger<DeepAgentsCliProvider> logger,
        IOptions<ProviderConfiguration> config,
        IOptions<PlatformConfigurationOptions> platformOptions,
        ICliProvider<DeepAgentsOptions> provider,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null)
        : base(
            logger,
            config?.Value!,
            provider,
            new DefaultAcpPlatformConfiguration(AIProviderType.DeepAgentsCli, DeepAgentsProvider.DefaultExecutable),
            AIProviderType.DeepAgentsCli,
            new DeepAgentsOptions { ExecutablePath = string.Empty },
            runtimeEnvironmentResolver,
            agentCliLocator)
    {
    }
}
