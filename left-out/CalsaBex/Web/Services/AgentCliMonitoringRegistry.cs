/*
 * Holds a fixed catalogue of agent command-line tools and decides, from configuration and an
 * optional runtime environment, which of them appear as monitoring channels and where each one's
 * executable lives. Each descriptor record carries the configuration keys to read. IsEnabled and
 * ResolveExecutablePath walk those keys in order, then fall back to the default command name, and
 * hand every candidate to a path resolver chosen by provider type. The registry exposes the
 * catalogue, a case-insensitive lookup by id, and GetChannelDescriptors, which filters by
 * IsEnabled and sorts by DisplayOrder.
 */
using TallaTia.Libs.Core.Discovery;

namespace CalsaBex.Web.Services;

/// <summary>
/// Describes one tool. EnabledPaths and ExecutablePathConfigPaths are configuration keys tried in
/// array order, so earlier keys take precedence over later ones.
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
    /// Static, so one resolver instance serves every descriptor and every call; only the Kiro and
    /// GitHub Copilot branches below use it.
    /// </summary>
    private static readonly CliExecutableResolver ExecutableResolver = new();

    /// <summary>
    /// Grain-strategy tools count as channels unconditionally; in this registry only the Claude
    /// Code entry uses that strategy.
    /// </summary>
    public bool IncludeInChannelsByDefault => Strategy == AgentCliMonitoringStrategy.Grain;

    /// <summary>
    /// Returns true at the first test that succeeds, in this order: Grain strategy, any enabled
    /// flag, any configured executable that resolves, then the default command name. A flag set to
    /// "false" does not disable the tool, because a resolvable executable still makes it enabled.
    /// </summary>
    public bool IsEnabled(IConfiguration configuration, IReadOnlyDictionary<string, string>? runtimeEnvironment = null)
    {
        if (IncludeInChannelsByDefault)
        {
            return true;
        }

        foreach (var enabledPath in EnabledPaths)
        {
            // bool.TryParse ignores case, so "True" and "true" both count; missing or unparsable
            // values are skipped rather than read as false.
            if (bool.TryParse(configuration[enabledPath], out var enabled) && enabled)
            {
                return true;
            }
        }

        foreach (var executablePathConfigPath in ExecutablePathConfigPaths)
        {
            var configuredExecutablePath = configuration[executablePathConfigPath];
            // Only a configured value that resolves to a non-blank path counts; a key that is set
            // but does not resolve falls through to the next key.
            if (!string.IsNullOrWhiteSpace(ResolveExecutablePath(configuredExecutablePath, runtimeEnvironment)))
            {
                return true;
            }
        }

        // Last resort. For example, Codex with no keys set tries to resolve the bare command
        // "codex" against the runtime environment.
        return !string.IsNullOrWhiteSpace(ResolveExecutablePath(DefaultExecutablePath, runtimeEnvironment));
    }

    /// <summary>
    /// Uses the same key order as IsEnabled but ignores enabled flags and strategy. The first
    /// non-blank resolved configured path wins; otherwise it returns the default command's
    /// resolution, which may be null.
    /// </summary>
    public string? ResolveExecutablePath(IConfiguration configuration, IReadOnlyDictionary<string, string>? runtimeEnvironment = null)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        foreach (var executablePathConfigPath in ExecutablePathConfigPaths)
        {
            var executablePath = ResolveExecutablePath(configuration[executablePathConfigPath], runtimeEnvironment);
            if (!string.IsNullOrWhiteSpace(executablePath))
            {
                return executablePath;
            }
        }

        return ResolveExecutablePath(DefaultExecutablePath, runtimeEnvironment);
    }

    /// <summary>
    /// Chooses the resolution rule by provider. Kiro and GitHub Copilot get every candidate path
    /// and a policy picks one, while all other providers use CommandUtil's single-result resolver.
    /// </summary>
    private string? ResolveExecutablePath(string? executablePath, IReadOnlyDictionary<string, string>? runtimeEnvironment)
    {
        if (ProviderType == AIProviderType.Kiro)
        {
            // Among the candidates, only files named like "kiro-cli" are acceptable; see
            // KiroExecutablePathPolicy.
            return KiroExecutablePathPolicy.SelectPreferredPath(
                ExecutableResolver.ResolveExecutablePaths(executablePath, runtimeEnvironment));
        }

        return ProviderType == AIProviderType.GitHubCopilot
            ? CopilotExecutablePathPolicy.SelectPreferredPath(
                ExecutableResolver.ResolveExecutablePaths(executablePath, runtimeEnvironment))
            : ClaudeHelper.Utils.CommandUtil.TryResolveExecutablePath(executablePath, runtimeEnvironment);
    }
}

/// <summary>
/// Picks the first candidate, in resolver order, whose file name without its extension begins with
/// "kiro-cli", ignoring case. For example, "/opt/bin/Kiro-CLI.exe" gives "Kiro-CLI" and qualifies,
/// and so would "kiro-cli-chat", while "kiro.exe" does not. Returns null when the list is empty or
/// nothing qualifies.
/// </summary>
internal static class KiroExecutablePathPolicy
{
    public static string? SelectPreferredPath(IReadOnlyList<string> executablePaths)
    {
        ArgumentNullException.ThrowIfNull(executablePaths);

        return executablePaths.FirstOrDefault(path =>
        {
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
            return !string.IsNullOrWhiteSpace(fileNameWithoutExtension) &&
                   fileNameWithoutExtension.StartsWith("kiro-cli", StringComparison.OrdinalIgnoreCase);
        });
    }
}

/// <summary>
/// Built once at type initialization; the members shown only read it.
/// </summary>
internal static class AgentCliMonitoringRegistry
{
    /// <summary>
    /// List order is not display order. GetRegisteredDescriptors returns this order, while
    /// GetChannelDescriptors sorts by DisplayOrder (10 through 60).
    /// </summary>
    private static readonly IReadOnlyList<AgentCliMonitoringDescriptor> Descriptors =
    [
        new(
            CliId: "claude-code",
            DisplayName: "Claude Code",
            ProviderType: AIProviderType.ClaudeCodeCli,
            DisplayOrder: 10,
            Strategy: AgentCliMonitoringStrategy.Grain,
            NotConfiguredMessage: "Claude Code channel not configured",
            EnabledPaths: [],
            ExecutablePathConfigPaths: [],
            DefaultExecutablePath: "claude"),
        new(
            CliId: "codex",
            DisplayName: "Codex",
            ProviderType: AIProviderType.Codex,
            DisplayOrder: 20,
            Strategy: AgentCliMonitoringStrategy.Provider,
            NotConfiguredMessage: "Codex provider not configured",
            EnabledPaths: ["AI:Codex:Enabled", "AI:Providers:Providers:CodexCli:Enabled"],
            ExecutablePathConfigPaths: ["AI:Codex:ExecutablePath", "AI:Providers:Providers:CodexCli:ExecutablePath"],
            DefaultExecutablePath: "codex"),
        new(
            CliId: "copilot",
            DisplayName: "GitHub Copilot",
            ProviderType: AIProviderType.GitHubCopilot,
            DisplayOrder: 30,
            Strategy: AgentCliMonitoringStrategy.Provider,
            NotConfiguredMessage: "GitHubCopilot provider not configured",
            EnabledPaths: ["AI:Providers:Providers:GitHubCopilot:Enabled"],
            ExecutablePathConfigPaths: ["AI:Providers:Providers:GitHubCopilot:ExecutablePath"],
            DefaultExecutablePath: "copilot"),
        new(
            CliId: "codebuddy",
            DisplayName: "Codebuddy",
            ProviderType: AIProviderType.CodebuddyCli,
            DisplayOrder: 40,
            Strategy: AgentCliMonitoringStrategy.Provider,
            NotConfiguredMessage: "Codebuddy provider not configured",
            EnabledPaths: ["AI:Providers:Providers:CodebuddyCli:Enabled"],
            ExecutablePathConfigPaths:
            [
                "AI:Providers:Providers:CodebuddyCli:ExecutablePath",
                "AI:PlatformConfigurations:CodebuddyCli:ExecutablePath"
            ],
            DefaultExecutablePath: "codebuddy"),
        new(
            CliId: "opencode",
            DisplayName: "OpenCode",
            ProviderType: AIProviderType.OpenCode,
            DisplayOrder: 45,
            Strategy: AgentCliMonitoringStrategy.Provider,
            NotConfiguredMessage: "OpenCode provider not configured",
            EnabledPaths: ["AI:OpenCode:Enabled", "AI:Providers:Providers:OpenCodeCli:Enabled"],
            ExecutablePathConfigPaths: ["AI:OpenCode:ExecutablePath", "AI:Providers:Providers:OpenCodeCli:ExecutablePath"],
            DefaultExecutablePath: "opencode"),
        new(
            CliId: "qoder",
            DisplayName: "QoderCLI",
            ProviderType: AIProviderType.Qoder,
            DisplayOrder: 50,
            Strategy: AgentCliMonitoringStrategy.Provider,
            NotConfiguredMessage: "QoderCLI provider not configured",
            EnabledPaths: ["AI:Providers:Providers:QoderCli:Enabled"],
            ExecutablePathConfigPaths:
            [
                "AI:Providers:Providers:QoderCli:ExecutablePath",
                "AI:PlatformConfigurations:QoderCli:ExecutablePath"
            ],
            DefaultExecutablePath: "qodercli"),
        new(
            CliId: "kiro-cli",
            DisplayName: "Kiro",
            ProviderType: AIProviderType.Kiro,
            DisplayOrder: 55,
            Strategy: AgentCliMonitoringStrategy.Provider,
            NotConfiguredMessage: "Kiro provider not configured",
            EnabledPaths: ["AI:Providers:Providers:kiro-cli:Enabled"],
            ExecutablePathConfigPaths:
            [
                "AI:Providers:Providers:kiro-cli:ExecutablePath",
                "AI:PlatformConfigurations:kiro-cli:ExecutablePath"
            ],
            DefaultExecutablePath: "kiro-cli"),
        new(
            CliId: "kimi",
            DisplayName: "Kimi",
            ProviderType: AIProviderType.Kimi,
            DisplayOrder: 57,
            Strategy: AgentCliMonitoringStrategy.Provider,
            NotConfiguredMessage: "Kimi provider not configured",
            EnabledPaths: ["AI:Providers:Providers:KimiCli:Enabled"],
            ExecutablePathConfigPaths:
            [
                "AI:Providers:Providers:KimiCli:ExecutablePath",
                "AI:PlatformConfigurations:KimiCli:ExecutablePath"
            ],
            DefaultExecutablePath: "kimi"),
        new(
            CliId: "gemini",
            DisplayName: "Gemini",
            ProviderType: AIProviderType.Gemini,
            DisplayOrder: 58,
            Strategy: AgentCliMonitoringStrategy.Provider,
            NotConfiguredMessage: "Gemini provider not configured",
            EnabledPaths: ["AI:Providers:Providers:GeminiCli:Enabled"],
            ExecutablePathConfigPaths:
            [
                "AI:Providers:Providers:GeminiCli:ExecutablePath",
                "AI:PlatformConfigurations:GeminiCli:ExecutablePath"
            ],
            DefaultExecutablePath: "gemini"),
        new(
            CliId: "deepagents",
            DisplayName: "DeepAgents",
            ProviderType: AIProviderType.DeepAgents,
            DisplayOrder: 59,
            Strategy: AgentCliMonitoringStrategy.Provider,
            NotConfiguredMessage: "DeepAgents provider not configured",
            EnabledPaths: ["AI:Providers:Providers:DeepAgentsCli:Enabled"],
            ExecutablePathConfigPaths: ["AI:Providers:Providers:DeepAgentsCli:ExecutablePath"],
            DefaultExecutablePath: "deepagents"),
        new(
            CliId: "hermes",
            DisplayName: "Hermes",
            ProviderType: AIProviderType.HermesCli,
            DisplayOrder: 60,
            Strategy: AgentCliMonitoringStrategy.Provider,
            NotConfiguredMessage: "Hermes provider not configured",
            EnabledPaths: ["AI:Providers:Providers:HermesCli:Enabled"],
            ExecutablePathConfigPaths:
            [
                "AI:Providers:Providers:HermesCli:ExecutablePath",
                "AI:PlatformConfigurations:HermesCli:ExecutablePath"
            ],
            DefaultExecutablePath: "hermes")
    ];

    /// <summary>
    /// Must stay below Descriptors, because static field initializers run in textual order and this
    /// one reads that list. Ids compare ignoring case, and a duplicate CliId makes ToDictionary
    /// throw during type initialization.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, AgentCliMonitoringDescriptor> DescriptorsByCliId =
        Descriptors.ToDictionary(descriptor => descriptor.CliId, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Returns every descriptor without consulting configuration.
    /// </summary>
    public static IReadOnlyList<AgentCliMonitoringDescriptor> GetRegisteredDescriptors() => Descriptors;

    public static string? ResolveExecutablePath(
        IConfiguration configuration,
        AgentCliMonitoringDescriptor descriptor,
        IReadOnlyDictionary<string, string>? runtimeEnvironment = null)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(descriptor);

        return descriptor.ResolveExecutablePath(configuration, runtimeEnvironment);
    }

    /// <summary>
    /// The id is trimmed and matched ignoring case, so " Codex " finds the "codex" entry; null,
    /// empty or blank ids return false.
    /// </summary>
    public static bool TryGetDescriptor(string? cliId, out AgentCliMonitoringDescriptor descriptor)
    {
        if (string.IsNullOrWhiteSpace(cliId))
        {
            // On a miss the out value is null despite its non-nullable type, so callers must check
            // the return value before using it.
            descriptor = null!;
            return false;
        }

        return DescriptorsByCliId.TryGetValue(cliId.Trim(), out descriptor!);
    }

    public static IReadOnlyList<AgentCliMonitoringDescriptor> GetChannelDescriptors(
        IConfiguration configuration,
        IReadOnlyDictionary<string, string>? runtimeEnvironment = null)
    {
        // Filters first and then sorts with OrderBy, which is stable, so equal DisplayOrder values
        // would keep list order. Each call builds a fresh array.
        return Descriptors
            .Where(descriptor => descriptor.IsEnabled(configuration, runtimeEnvironment))
            .OrderBy(descriptor => descriptor.DisplayOrder)
            .ToArray();
    }
}

/// <summary>
/// With Grain a descriptor is always enabled; with Provider, enablement depends on configuration
/// and executable resolution.
/// </summary>
internal enum AgentCliMonitoringStrategy
{
    Grain,
    Provider
}
