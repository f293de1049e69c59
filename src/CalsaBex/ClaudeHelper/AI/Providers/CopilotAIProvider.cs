using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.Copilot;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// The GitHubCopilot provider: the Copilot CLI in ACP mode run through the provider library.
/// </summary>
public sealed class CopilotAIProvider : AcpCliAIProvider<CopilotRunOptions>
{
    private readonly ILogger<CopilotAIProvider> _logger;
    private readonly ProviderConfiguration _config;
    private readonly CopilotOptions _copilotOptions;

    public CopilotAIProvider(
        ILogger<CopilotAIProvider> logger,
        IOptions<ProviderConfiguration> config,
        ICliProvider<CopilotRunOptions> provider,
        IOptions<CopilotOptions>? copilotOptions = null,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null)
        : base(
            logger,
            config?.Value!,
            provider,
            new DefaultAcpPlatformConfiguration(
                AIProviderType.GitHubCopilot,
                NormalizeOptional(copilotOptions?.Value?.ExecutablePath) ?? CopilotProvider.DefaultExecutable),
            AIProviderType.GitHubCopilot,
            new CopilotRunOptions { ExecutablePath = string.Empty },
            runtimeEnvironmentResolver,
            agentCliLocator)
    {
        _logger = logger;
        _config = config!.Value;
        _copilotOptions = copilotOptions?.Value ?? new CopilotOptions();
    }

    /// <summary>
    /// Rejects, before anything is queued, a request whose Fusion tier (the hero's "fusionTier"
    /// setting, else the host's) is above the tier the host allows (AI:Providers:Providers:
    /// GitHubCopilot:FusionTier). A setting that does not parse is left to the execution path,
    /// which reports it with the request.
    /// </summary>
    public Task EnsureFusionRequestCanBeQueuedAsync(AIRequest request, string operationName)
    {
        ArgumentNullException.ThrowIfNull(request);

        CopilotFusionTier? requested = _copilotOptions.FusionTier;
        if (_config.Settings.TryGetValue("fusionTier", out var rawTier) && !string.IsNullOrWhiteSpace(rawTier))
        {
            if (!CopilotFusionTierIntent.TryParseWireValue(rawTier, out var intent) || intent is null)
            {
                _logger.LogDebug("Copilot Fusion ingress check skipped; the execution path reports the request error.");
                return Task.CompletedTask;
            }

            requested = intent.IsExplicitlyUnset ? _copilotOptions.FusionTier : intent.Tier;
        }

        if (requested is { } tier && _copilotOptions.FusionTier is { } allowed && tier > allowed)
        {
            throw new InvalidOperationException(
                $"Cannot {operationName}: hero {request.HeroId} asks for Copilot Fusion tier '{CopilotFusionTierJsonConverter.ToWireValue(tier)}', " +
                $"above the '{CopilotFusionTierJsonConverter.ToWireValue(allowed)}' tier this host allows.");
        }

        return Task.CompletedTask;
    }

    private static string? NormalizeOptional(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
