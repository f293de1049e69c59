using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.Codex;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// The CodexCli provider: Codex CLI in ACP mode run through the provider library.
/// </summary>
public sealed class CodexCliProvider : AcpCliAIProvider<CodexOptions>
{
    /// <summary>
    /// The platform configuration is always the default one, built from the CodexCli type and the
    /// library's default Codex executable. It does not come from platformOptions.
    /// </summary>
    public CodexCliProvider(
        ILogger<CodexCliProvider> logger,
        IOptions<ProviderConfiguration> config,
        IOptions<PlatformConfigurationOptions> platformOptions,
        ICliProvider<CodexOptions> provider,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null)
        : base(
            logger,
            config?.Value!,
            provider,
            new DefaultAcpPlatformConfiguration(AIProviderType.CodexCli, CodexProvider.DefaultExecutable),
            AIProviderType.CodexCli,
            new CodexOptions { ExecutablePath = string.Empty },
            runtimeEnvironmentResolver,
            agentCliLocator)
    {
    }
}
