/*
 * Binds the shared ACP provider base to the Codebuddy tool by passing its library provider, its
 * platform settings and a seed CodebuddyOptions; all request handling lives in the base class.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.Codebuddy;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// The CodebuddyCli provider: its ACP tool run through the provider library.
/// </summary>
public sealed class CodebuddyCliProvider : AcpCliAIProvider<CodebuddyOptions>
{
    /// <summary>
    /// A missing config value reaches the base as null and fails its null check. Missing platform
    /// options fall back to a default CodebuddyPlatformConfiguration, and the seed's empty
    /// ExecutablePath is replaced in every BuildOptions call.
    /// </summary>
    public CodebuddyCliProvider(
        ILogger<CodebuddyCliProvider> logger,
        IOptions<ProviderConfiguration> config,
        IOptions<PlatformConfigurationOptions> platformOptions,
        ICliProvider<CodebuddyOptions> provider,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null)
        : base(
            logger,
            config?.Value!,
            provider,
            platformOptions?.Value?.CodebuddyCli ?? new CodebuddyPlatformConfiguration(),
            AIProviderType.CodebuddyCli,
            new CodebuddyOptions { ExecutablePath = string.Empty },
            runtimeEnvironmentResolver,
            agentCliLocator)
    {
    }
}
