/*
 * Adapts OpenCode, driven in ACP mode, to the same provider base class by supplying the
 * OpenCodeCli type, the library's default executable and starting options.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.OpenCode;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// The OpenCodeCli provider: OpenCode in ACP mode run through the provider library.
/// </summary>
public sealed class OpenCodeCliProvider : AcpCliAIProvider<OpenCodeOptions>
{
    /// <summary>
    /// The platform configuration names OpenCodeCli and OpenCodeProvider.DefaultExecutable, and
    /// ExecutablePath starts empty. The optional resolver and locator are passed through exactly as
    /// the caller gives them.
    /// </summary>
    public OpenCodeCliProvider(
        ILogger<OpenCodeCliProvider> logger,
        IOptions<ProviderConfiguration> config,
        IOptions<PlatformConfigurationOptions> platformOptions,
        ICliProvider<OpenCodeOptions> provider,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null)
        : base(
            logger,
            config?.Value!,
            provider,
            new DefaultAcpPlatformConfiguration(AIProviderType.OpenCodeCli, OpenCodeProvider.DefaultExecutable),
            AIProviderType.OpenCodeCli,
            new OpenCodeOptions { ExecutablePath = string.Empty },
            runtimeEnvironmentResolver,
            agentCliLocator)
    {
    }
}
