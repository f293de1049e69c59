/*
 * Decides which agent command-line tools appear as monitoring channels, using a fixed table of
 * descriptors built once when the type initializes. Each descriptor judges itself enabled by its
 * strategy, then by boolean configuration flags, then by whether an executable resolves from a
 * configured path or its default command name. The registry runs that check on every entry and
 * sorts the survivors by DisplayOrder. No mutable state is shared, so each call reflects the
 * configuration and runtime environment passed to it.
 */
using Microsoft.Extensions.Configuration;
using CalsaBex.Models;
using CalsaBex.ClaudeHelper.Utils;

namespace CalsaBex.Web.Services;

/// <summary>
/// EnabledPaths and ExecutablePathConfigPaths hold configuration keys that are checked in array
/// order, and DefaultExecutablePath is the command name tried after all of them.
/// </summary>
internal sealed record AgentCliMonitoringDescriptor(
    string CliId,
    string DisplayName,
    AIProviderType ProviderType,
    int DisplayOrder,
    AgentCliMonitoringStrategy Strategy,
    string NotConfiguredMessage,
    string[] EnabledPaths,
    string[] ExecutablePathConfigPaths,
    string DefaultExecutablePath)
{
    /// <summary>
    /// Grain-strategy descriptors count as enabled with no configuration or executable lookup; in
    /// the table below only the first entry uses that strategy.
    /// </summary>
    public bool IncludeInChannelsByDefault => Strategy == AgentCliMonitoringStrategy.Grain;

    /// <summary>
    /// Checks run from cheapest to most expensive, and the first one that succeeds returns true:
    /// strategy, then any Enabled key, then each configured executable path, then the default
    /// command. False comes back only when every check fails. runtimeEnvironment is handed
    /// unchanged to CommandUtil.
    /// </summary>
    public bool IsEnabled(IConfiguration configuration, IReadOnlyDictionary<string, string>? runtimeEnvironment = null)
    {
        if (IncludeInChannelsByDefault)
        {
            return true;
        }

        foreach (var enabledPath in EnabledPaths)
        {
            // bool.TryParse accepts "true" in any letter case, but a missing key, "1", "yes" or
            // "false" all fall through to the next check.
            if (bool.TryParse(configuration[enabledPath], out var enabled) && enabled)
            {
                return true;
            }
        }

        foreach (var executablePathConfigPath in ExecutablePathConfigPaths)
        {
            // An unset key yields null here, and that null is passed to
            // CommandUtil.IsExecutableAvailable as-is.
            var configuredExecutablePath = configuration[executablePathConfigPath];
            if (CommandUtil.IsExecutableAvailable(configuredExecutablePath, runtimeEnvironment))
            {
                return true;
            }
        }

        // A provider with no flags or paths configured still counts when its default command
        // resolves; for example, the codex descriptor is enabled whenever "codex" is available.
        return CommandUtil.IsExecutableAvailable(DefaultExecutablePath, runtimeEnvironment);
    }
}

internal static class AgentCliMonitoringRegistry
{
    /// <summary>
    /// Ordering of channels comes from DisplayOrder (10 to 60), not from array position, although
    /// both agree here. CliId and the default command can differ, such as "qoder" with "qodercli"
    /// and "kiro" with "kiro-cli".
    /// </summary>
    private static readonly IReadOnlyList<AgentCliMonitoringDescriptor> Descriptors =
    [
        new(
            "claude-code",
            "Claude Code",
            AIProviderType.ClaudeCode,
            10,
            AgentCliMonitoringStrategy.Grain,
            "Claude Code channel not configured",
            [],
            [],
            "claude"),
        new(
            "codex",
            "Codex",
            AIProviderType.CodexCli,
            20,
            AgentCliMonitoringStrategy.Provider,
            "Codex provider not configured",
            [
                "AI:Codex:Enabled",
                "AI:Providers:Providers:CodexCli:Enabled"
            ],
            [
                "AI:Codex:ExecutablePath",
                "AI:Providers:Providers:CodexCli:ExecutablePath"
            ],
            "codex"),
        new(
            "copilot",
            "GitHub Copilot",
            AIProviderType.GitHubCopilot,
            30,
            AgentCliMonitoringStrategy.Provider,
            "GitHubCopilot provider not configured",
            [
                "AI:Providers:Providers:GitHubCopilot:Enabled"
            ],
            [
                "AI:Providers:Providers:GitHubCopilot:ExecutablePath"
            ],
            "copilot"),
        new(
            "codebuddy",
            "Codebuddy",
            AIProviderType.CodebuddyCli,
            40,
            AgentCliMonitoringStrategy.Provider,
            "Codebuddy provider not configured",
            [
                "AI:Providers:Providers:CodebuddyCli:Enabled"
            ],
            [
                "AI:Providers:Providers:CodebuddyCli:ExecutablePath",
                "AI:PlatformConfigurations:CodebuddyCli:ExecutablePath"
            ],
            "codebuddy"),
        new(
            "opencode",
            "OpenCode",
            AIProviderType.OpenCode,
            45,
            AgentCliMonitoringStrategy.Provider,
            "OpenCode provider not configured",
            [
                "AI:OpenCode:Enabled",
                "AI:Providers:Providers:OpenCodeCli:Enabled"
            ],
            [
                "AI:OpenCode:ExecutablePath",
                "AI:Providers:Providers:OpenCodeCli:ExecutablePath"
            ],
            "opencode"),
        new(
            "qoder",
            "QoderCLI",
            AIProviderType.QoderCli,
            50,
            AgentCliMonitoringStrategy.Provider,
            "QoderCLI provider not configured",
            [
                "AI:Providers:Providers:QoderCli:Enabled"
            ],
            [
                "AI:Providers:Providers:QoderCli:ExecutablePath",
                "AI:PlatformConfigurations:QoderCli:ExecutablePath"
            ],
            "qodercli"),
        new(
            "kiro",
            "Kiro",
            AIProviderType.KiroCli,
            55,
            AgentCliMonitoringStrategy.Provider,
            "Kiro provider not configured",
            [
                "AI:Providers:Providers:KiroCli:Enabled"
            ],
            [
                "AI:Providers:Providers:KiroCli:ExecutablePath",
                "AI:PlatformConfigurations:KiroCli:ExecutablePath"
            ],
            "kiro-cli"),
        new(
            "kimi",
            "Kimi",
            AIProviderType.KimiCli,
            57,
            AgentCliMonitoringStrategy.Provider,
            "Kimi provider not configured",
            [
                "AI:Providers:Providers:KimiCli:Enabled"
            ],
            [
                "AI:Providers:Providers:KimiCli:ExecutablePath",
                "AI:PlatformConfigurations:KimiCli:ExecutablePath"
            ],
            "kimi"),
        new(
            "hermes",
            "Hermes",
            AIProviderType.HermesCli,
            60,
            AgentCliMonitoringStrategy.Provider,
            "Hermes provider not configured",
            [
                "AI:Providers:Providers:HermesCli:Enabled"
            ],
            [
                "AI:Providers:Providers:HermesCli:ExecutablePath",
                "AI:PlatformConfigurations:HermesCli:ExecutablePath"
            ],
            "hermes")
    ];

    /// <summary>
    /// Returns every descriptor regardless of configuration, unlike GetChannelDescriptors.
    /// </summary>
    public static IReadOnlyList<AgentCliMonitoringDescriptor> GetRegisteredDescriptors()
        => Descriptors;

    /// <summary>
    /// IsEnabled runs anew on every call. ToArray materializes the result so callers do not repeat
    /// the executable lookups when they enumerate it again.
    /// </summary>
    public static IReadOnlyList<AgentCliMonitoringDescriptor> GetChannelDescriptors(
        IConfiguration configuration,
        IReadOnlyDictionary<string, string>? runtimeEnvironment = null)
        => Descriptors
            .Where(descriptor => descriptor.IsEnabled(configuration, runtimeEnvironment))
            .OrderBy(descriptor => descriptor.DisplayOrder)
            .ToArray();
}
