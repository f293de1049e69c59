/*
 * Describes each agent CLI that can be monitored and decides, from configuration and a CLI
 * locator, whether it is enabled and which executable it uses. A Grain-strategy descriptor is
 * enabled without any checks. The others are enabled by a true flag under one of their enabled
 * keys, by a configured path the locator confirms, or by the locator finding an executable with no
 * path given. Path resolution walks the configured keys in order and falls back to that default
 * lookup. A fixed registry holds the descriptors, indexes them by id ignoring case, and returns
 * the enabled ones sorted by display order.
 */
using TallaTia.Libs.Core.Discovery;
using Microsoft.Extensions.Configuration;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;

namespace CalsaBex.Web.Services;

public sealed record AgentCliMonitoringDescriptor(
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
    /// Only the Grain strategy counts as on by default; in the registry that is just the
    /// claude-code entry, so it skips every configuration and locator check below.
    /// </summary>
    public bool IncludeInChannelsByDefault => Strategy == AgentCliMonitoringStrategy.Grain;

    public bool IsEnabled(
        IConfiguration configuration,
        IReadOnlyDictionary<string, string>? runtimeEnvironment = null)
    {
        if (IncludeInChannelsByDefault)
        {
            return true;
        }

        // One enabled key parsing as true is enough. bool.TryParse ignores case and surrounding
        // whitespace, so "True" enables, while "1", "yes" or a missing key do not and fall through
        // to the path checks.
        foreach (var path in EnabledPaths)
        {
            if (bool.TryParse(configuration[path], out var enabled) && enabled)
            {
                return true;
            }
        }

        // Mirrors the key loop of ResolveExecutablePath but only needs to know whether any key
        // yields a path, always through the default locator.
        foreach (var path in ExecutablePathConfigPaths)
        {
            var configuredExecutablePath = ResolveConfiguredExecutablePath(
                configuration[path],
                runtimeEnvironment,
                AgentCliLocator.Default);
            if (!string.IsNullOrWhiteSpace(configuredExecutablePath))
            {
                return true;
            }
        }

        // With no flag and no usable configured path, the CLI still counts as enabled when the
        // locator finds an executable on its own.
        var defaultPath = ResolveDefaultExecutablePath(runtimeEnvironment, AgentCliLocator.Default);
        return !string.IsNullOrWhiteSpace(defaultPath);
    }

    public string? ResolveExecutablePath(
        IConfiguration configuration,
        IReadOnlyDictionary<string, string>? runtimeEnvironment = null)
    {
        return ResolveExecutablePath(configuration, runtimeEnvironment, AgentCliLocator.Default);
    }

    public string? ResolveExecutablePath(
        IConfiguration configuration,
        IReadOnlyDictionary<string, string>? runtimeEnvironment,
        AgentCliLocator locator)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(locator);

        // Keys are tried in array order and the first confirmed path wins; for codex, a value
        // under AI:Codex:ExecutablePath is used before the AI:Providers:Providers:CodexCli key is
        // read. Only when every key is blank or unconfirmed does the default lookup decide.
        foreach (var path in ExecutablePathConfigPaths)
        {
            var configuredPath = ResolveConfiguredExecutablePath(
                configuration[path],
                runtimeEnvironment,
                locator);
            if (!string.IsNullOrWhiteSpace(configuredPath))
            {
                return configuredPath;
            }
        }

        return ResolveDefaultExecutablePath(runtimeEnvironment, locator);
    }

    private string? ResolveConfiguredExecutablePath(
        string? configuredExecutablePath,
        IReadOnlyDictionary<string, string>? runtimeEnvironment,
        AgentCliLocator locator)
    {
        // Blank or missing values return null without calling the locator, letting the caller move
        // on to the next key.
        if (string.IsNullOrWhiteSpace(configuredExecutablePath))
        {
            return null;
        }

        var discovery = locator.LocateSync(
            ProviderType,
            configuredExecutablePath,
            runtimeEnvironment);
        // A result the locator reports from any source other than the configured path is
        // discarded. A configured value that does not resolve as given is then treated like an
        // empty key, not replaced by some other discovered executable.
        return discovery.Source == CliDiscoverySource.ConfiguredPath
            ? discovery.ResolvedPath
            : null;
    }

    private string? ResolveDefaultExecutablePath(
        IReadOnlyDictionary<string, string>? runtimeEnvironment,
        AgentCliLocator locator)
    {
        // Passing null as the configured path leaves the search entirely to the locator and the
        // runtime environment.
        return locator.ResolveExecutablePath(ProviderType, null, runtimeEnvironment);
    }
}

public static class AgentCliMonitoringRegistry
{
    /// <summary>
    /// Display orders need not be unique or follow list order: gemini and junie share 58, omp and
    /// deepagents share 60, and dsh (63) is listed before pi (59). The stable sort in
    /// GetChannelDescriptors puts dsh after pi and keeps tied entries in this list's order.
    /// </summary>
    private static readonly IReadOnlyList<AgentCliMonitoringDescriptor> Descriptors =
    [
        new("claude-code", "Claude Code", AIProviderType.ClaudeCodeCli, 10,
            AgentCliMonitoringStrategy.Grain,
            "Claude Code channel not configured",
            [],
            [],
            "claude"),
        new("codex", "Codex", AIProviderType.CodexCli, 20,
            AgentCliMonitoringStrategy.Provider,
            "Codex provider not configured",
            ["AI:Codex:Enabled", "AI:Providers:Providers:CodexCli:Enabled"],
            ["AI:Codex:ExecutablePath", "AI:Providers:Providers:CodexCli:ExecutablePath"],
            "codex"),
        new("copilot", "GitHub Copilot", AIProviderType.GitHubCopilot, 30,
            AgentCliMonitoringStrategy.Provider,
            "GitHubCopilot provider not configured",
            ["AI:Providers:Providers:GitHubCopilot:Enabled"],
            ["AI:Providers:Providers:GitHubCopilot:ExecutablePath"],
            "copilot"),
        new("codebuddy", "Codebuddy", AIProviderType.CodebuddyCli, 40,
            AgentCliMonitoringStrategy.Provider,
            "Codebuddy provider not configured",
            ["AI:Providers:Providers:CodebuddyCli:Enabled"],
            ["AI:Providers:Providers:CodebuddyCli:ExecutablePath", "AI:PlatformConfigurations:CodebuddyCli:ExecutablePath"],
            "codebuddy"),
        new("opencode", "OpenCode", AIProviderType.OpenCodeCli, 45,
            AgentCliMonitoringStrategy.Provider,
            "OpenCode provider not configured",
            ["AI:OpenCode:Enabled", "AI:Providers:Providers:OpenCodeCli:Enabled"],
            ["AI:OpenCode:ExecutablePath", "AI:Providers:Providers:OpenCodeCli:ExecutablePath"],
            "opencode"),
        new("qoder", "QoderCLI", AIProviderType.QoderCli, 50,
            AgentCliMonitoringStrategy.Provider,
            "QoderCLI provider not configured",
            ["AI:Providers:Providers:QoderCli:Enabled"],
            ["AI:Providers:Providers:QoderCli:ExecutablePath", "AI:PlatformConfigurations:QoderCli:ExecutablePath"],
            "qodercli"),
        new("kiro-cli", "Kiro", AIProviderType.KiroCli, 55,
            AgentCliMonitoringStrategy.Provider,
            "Kiro provider not configured",
            ["AI:Providers:Providers:kiro-cli:Enabled"],
            ["AI:Providers:Providers:kiro-cli:ExecutablePath", "AI:PlatformConfigurations:kiro-cli:ExecutablePath"],
            "kiro-cli"),
        new("kimi", "Kimi", AIProviderType.KimiCli, 57,
            AgentCliMonitoringStrategy.Provider,
            "Kimi provider not configured",
            ["AI:Providers:Providers:KimiCli:Enabled"],
            ["AI:Providers:Providers:KimiCli:ExecutablePath", "AI:PlatformConfigurations:KimiCli:ExecutablePath"],
            "kimi"),
        new("gemini", "Gemini", AIProviderType.GeminiCli, 58,
            AgentCliMonitoringStrategy.Provider,
            "Gemini provider not configured",
            ["AI:Providers:Providers:GeminiCli:Enabled"],
            ["AI:Providers:Providers:GeminiCli:ExecutablePath", "AI:PlatformConfigurations:GeminiCli:ExecutablePath"],
            "gemini"),
        new("junie", "Junie", AIProviderType.JunieCli, 58,
            AgentCliMonitoringStrategy.Provider,
            "Junie provider not configured",
            ["AI:Providers:Providers:JunieCli:Enabled"],
            ["AI:Providers:Providers:JunieCli:ExecutablePath", "AI:PlatformConfigurations:JunieCli:ExecutablePath"],
            "junie"),
        new("dsh", "DSH", AIProviderType.DshCli, 63,
            AgentCliMonitoringStrategy.Provider,
            "DSH provider not configured",
            ["AI:Providers:Providers:DshCli:Enabled"],
            ["AI:Providers:Providers:DshCli:ExecutablePath", "AI:PlatformConfigurations:DshCli:ExecutablePath"],
            "dsh"),
        new("pi", "Pi", AIProviderType.PiCli, 59,
            AgentCliMonitoringStrategy.Provider,
            "Pi provider not configured",
            ["AI:Providers:Providers:PiCli:Enabled"],
            ["AI:Providers:Providers:PiCli:ExecutablePath"],
            "pi"),
        new("omp", "OMP", AIProviderType.OmpCli, 60,
            AgentCliMonitoringStrategy.Provider,
            "OMP provider not configured",
            ["AI:Providers:Providers:OmpCli:Enabled"],
            ["AI:Providers:Providers:OmpCli:ExecutablePath"],
            "omp"),
        new("deepagents", "DeepAgents", AIProviderType.DeepAgentsCli, 60,
            AgentCliMonitoringStrategy.Provider,
            "DeepAgents provider not configured",
            ["AI:Providers:Providers:DeepAgentsCli:Enabled"],
            ["AI:Providers:Providers:DeepAgentsCli:ExecutablePath"],
            "deepagents"),
        new("hermes", "Hermes", AIProviderType.HermesCli, 62,
            AgentCliMonitoringStrategy.Provider,
            "Hermes provider not configured",
            ["AI:Providers:Providers:HermesCli:Enabled"],
            ["AI:Providers:Providers:HermesCli:ExecutablePath", "AI:PlatformConfigurations:HermesCli:ExecutablePath"],
            "hermes")
    ];

    /// <summary>
    /// Built once with case-insensitive keys. ToDictionary throws on a duplicate CliId, which would
    /// fail type initialization, so every id in the list must stay distinct.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, AgentCliMonitoringDescriptor> DescriptorsByCliId =
        Descriptors.ToDictionary(descriptor => descriptor.CliId, StringComparer.OrdinalIgnoreCase);

    public static IReadOnlyList<AgentCliMonitoringDescriptor> GetRegisteredDescriptors()
    {
        return Descriptors;
    }

    public static string? ResolveExecutablePath(
        IConfiguration configuration,
        AgentCliMonitoringDescriptor descriptor,
        IReadOnlyDictionary<string, string>? runtimeEnvironment = null)
    {
        // The checks run before delegating, so a null descriptor raises ArgumentNullException
        // instead of failing on the method call.
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(descriptor);

        return descriptor.ResolveExecutablePath(configuration, runtimeEnvironment);
    }

    public static bool TryGetDescriptor(string cliId, out AgentCliMonitoringDescriptor? descriptor)
    {
        // Null, empty or whitespace ids return false with a null descriptor instead of reaching
        // the lookup.
        if (string.IsNullOrWhiteSpace(cliId))
        {
            descriptor = null;
            return false;
        }

        // Trimming plus the case-insensitive map means " Codex " finds the codex entry.
        return DescriptorsByCliId.TryGetValue(cliId.Trim(), out descriptor);
    }

    public static IReadOnlyList<AgentCliMonitoringDescriptor> GetChannelDescriptors(
        IConfiguration configuration,
        IReadOnlyDictionary<string, string>? runtimeEnvironment = null)
    {
        // IsEnabled runs for every descriptor on each call, so the result reflects current
        // configuration and locator state, fixed by ToArray. With only the codex enabled flag set
        // and no executables found, the result is claude-code (10) then codex (20).
        return Descriptors
            .Where(descriptor => descriptor.IsEnabled(configuration, runtimeEnvironment))
            .OrderBy(descriptor => descriptor.DisplayOrder)
            .ToArray();
    }
}
