/*
 * Maps the app's provider enum to a provider name in the shared CLI install registry, then returns
 * a copy of that registry descriptor with local overrides: version-probe argument orders, extra
 * executable names for one provider, and no install strategies for any provider except ClaudeCode.
 * Discovery runs in two passes: it first locates the executable with VerifyVersion off, rejects
 * batch files whose path holds command-processor expansion characters, and only then repeats
 * discovery with the caller's options. VerifyResolvedPathAsync runs the same batch check before
 * probing a path it is given. LocateSync blocks on a locate-only pass and takes its environment
 * from the argument, then the async-local run scope, then the process environment.
 */
using TallaTia.Libs.Core.Discovery;
using TallaTia.Libs.Core.Process;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.Utils;

/// <summary>
/// Bridges CalsaBex's managed-provider contract to the shared CLI discovery registry.
/// </summary>
public sealed class AgentCliLocator
{
    private const string ClaudeCodeProviderName = "ClaudeCode";
    private const string QoderProviderName = "QoderCLI";

    /// <summary>
    /// IsUnsafeBatchFilePath rejects a .cmd or .bat path that contains any of these characters:
    /// quote, percent, exclamation mark, carriage return or line feed.
    /// </summary>
    private static readonly char[] UnsafeBatchPathCharacters = ['"', '%', '!', '\r', '\n'];

    /// <summary>
    /// A provider missing from this map makes GetDescriptor return null, and the callers then
    /// return an empty result named after the enum value. Each value must equal a registry
    /// ProviderName exactly, because the lookup is ordinal and case-sensitive.
    /// </summary>
    private static readonly IReadOnlyDictionary<AIProviderType, string> ProviderNames =
        new Dictionary<AIProviderType, string>
        {
            [AIProviderType.ClaudeCodeCli] = ClaudeCodeProviderName,
            [AIProviderType.CodexCli] = "Codex",
            [AIProviderType.GitHubCopilot] = "Copilot",
            [AIProviderType.CodebuddyCli] = "Codebuddy",
            [AIProviderType.OpenCodeCli] = "OpenCode",
            [AIProviderType.HermesCli] = "Hermes",
            [AIProviderType.QoderCli] = QoderProviderName,
            [AIProviderType.KiroCli] = "Kiro",
            [AIProviderType.KimiCli] = "Kimi",
            [AIProviderType.GeminiCli] = "Gemini",
            [AIProviderType.DeepAgentsCli] = "DeepAgents",
            [AIProviderType.PiCli] = "Pi",
            [AIProviderType.OmpCli] = "Omp",
            [AIProviderType.JunieCli] = "Junie",
            [AIProviderType.DshCli] = "Dsh",
        };

    /// <summary>
    /// Each inner list is one argument set passed on as VersionArgumentSets, and the outer list
    /// keeps their order; this one ends with "-v" as a last form.
    /// </summary>
    private static readonly IReadOnlyList<IReadOnlyList<string>> VersionFlagOrder =
    [
        ["--version"], ["version"], ["-v"],
    ];

    /// <summary>
    /// Same as VersionFlagOrder but without "-v", so these providers are only tried with
    /// "--version" and "version".
    /// </summary>
    private static readonly IReadOnlyList<IReadOnlyList<string>> VersionWordOrder =
    [
        ["--version"], ["version"],
    ];

    /// <summary>
    /// Keyed by registry provider name. Providers not listed here, such as Copilot or OpenCode,
    /// keep the argument sets that the registry gives them.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, IReadOnlyList<IReadOnlyList<string>>> VersionArgumentOverlay =
        new Dictionary<string, IReadOnlyList<IReadOnlyList<string>>>(StringComparer.Ordinal)
        {
            [ClaudeCodeProviderName] = VersionFlagOrder,
            ["Codex"] = VersionFlagOrder,
            ["Codebuddy"] = VersionFlagOrder,
            ["Hermes"] = VersionFlagOrder,
            ["DeepAgents"] = VersionWordOrder,
            ["Gemini"] = VersionWordOrder,
            ["Kimi"] = VersionWordOrder,
            ["Junie"] = VersionWordOrder,
            ["Kiro"] = VersionWordOrder,
            [QoderProviderName] = VersionWordOrder,
        };

    // The shared registry owns broad discovery and defaults. CalsaBex keeps this compatibility overlay
    // so qodercli remains supported without broadening every provider's shared executable list.
    private static readonly IReadOnlyDictionary<string, string[]> ExecutableCandidateOverlay =
        new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            [QoderProviderName] = ["qodercli", "qoder"],
        };

    private readonly CliDiscoveryService _discovery;
    private readonly ILogger<AgentCliLocator> _logger;

    public AgentCliLocator(
        CliDiscoveryService discovery,
        ILogger<AgentCliLocator>? logger = null)
    {
        // A null discovery service throws at once, while a null logger falls back to a no-op
        // logger, so every logging call below can run without a null check.
        _discovery = discovery ?? throw new ArgumentNullException(nameof(discovery));
        _logger = logger ?? NullLogger<AgentCliLocator>.Instance;
    }

    /// <summary>
    /// A shared instance built with a new resolver and process manager and no logger, so its
    /// warnings are discarded.
    /// </summary>
    public static AgentCliLocator Default { get; } = new(
        new CliDiscoveryService(new CliExecutableResolver(), new CliProcessManager()));

    /// <summary>
    /// Returns the registry descriptor with CalsaBex's provider-version overlay applied.
    /// </summary>
    public CliInstallDescriptor? GetDescriptor(AIProviderType providerType)
    {
        // Enum values with no registry name get null rather than an exception.
        if (!ProviderNames.TryGetValue(providerType, out var providerName))
        {
            return null;
        }

        // Takes the first registry entry whose name matches ordinally, so any later entry with the
        // same name is ignored.
        var sharedDescriptor = CliInstallRegistry.Descriptors.FirstOrDefault(descriptor =>
            string.Equals(descriptor.ProviderName, providerName, StringComparison.Ordinal));

        return sharedDescriptor is null
            ? null
            : ApplyOverlay(sharedDescriptor);
    }

    /// <summary>
    /// Classifies the configured value or candidate PATH entry before attempting to run it. Batch files can invoke
    /// the command processor during execution, so executing them can interpret user-controlled path text as a
    /// separate command. Reject only the narrow hazard: a path with a case-insensitive ".cmd" or ".bat" extension
    /// that contains a quote, percent sign, exclamation mark or line break.
    /// </summary>
    public async Task<CliDiscoveryResult> DiscoverAsync(
        AIProviderType providerType,
        string? configuredPath,
        IReadOnlyDictionary<string, string?>? environment,
        CancellationToken cancellationToken)
    {
        // An unmapped provider or a missing registry entry produces an empty result named after
        // the enum value instead of throwing.
        var descriptor = GetDescriptor(providerType);
        if (descriptor is null)
        {
            LogMissingMetadata(providerType);
            return new CliDiscoveryResult(providerType.ToString());
        }

        var options = new CliDiscoveryOptions
        {
            ConfiguredExecutablePath = configuredPath,
            EnvironmentVariables = environment,
        };
        // The first pass forces VerifyVersion off so the version probe does not run before the
        // resolved path has been screened below.
        var discovered = await _discovery.DiscoverAsync(descriptor, options with { VerifyVersion = false }, cancellationToken).ConfigureAwait(false);

        // The check runs whether or not the executable was found; a null or blank ResolvedPath
        // counts as not unsafe and falls through.
        if (IsUnsafeBatchFilePath(discovered.ResolvedPath))
        {
            _logger.LogWarning(
                "Agent CLI {ProviderName} resolved to a batch file whose path contains command-processor expansion characters. The version probe was skipped.",
                descriptor.ProviderName);
            // Keeps the location details from the first pass but reports no version and marks the
            // failure as BatchUnsafe, so the second pass never runs for this path.
            return new CliDiscoveryResult(descriptor.ProviderName)
            {
                ResolvedPath = discovered.ResolvedPath,
                Source = discovered.Source,
                InstallKind = discovered.InstallKind,
                VersionFailure = CliVersionProbeFailure.BatchUnsafe,
                ProbedLocations = discovered.ProbedLocations,
            };
        }

        // When nothing was found, the first-pass result is returned and discovery does not run a
        // second time.
        if (!discovered.IsFound)
        {
            return discovered;
        }

        // The second pass uses the options exactly as built, without forcing VerifyVersion off, so
        // the executable is resolved again and a version check can now run.
        return await _discovery.DiscoverAsync(descriptor, options, cancellationToken).ConfigureAwait(false);
    }

    public async Task<CliDiscoveryResult> VerifyResolvedPathAsync(
        AIProviderType providerType,
        string resolvedExecutablePath,
        IReadOnlyDictionary<string, string?>? environment,
        CancellationToken cancellationToken)
    {
        // Null, empty or whitespace paths throw before any lookup, because there is nothing to
        // screen or probe.
        ArgumentException.ThrowIfNullOrWhiteSpace(resolvedExecutablePath);

        var descriptor = GetDescriptor(providerType);
        if (descriptor is null)
        {
            LogMissingMetadata(providerType);
            return new CliDiscoveryResult(providerType.ToString());
        }

        // The path is screened before anything runs; for example "C:\tools\run%x.cmd" is rejected
        // here and never probed.
        if (IsUnsafeBatchFilePath(resolvedExecutablePath))
        {
            _logger.LogWarning(
                "Agent CLI {ProviderName} resolved to a batch file whose path contains command-processor expansion characters. The version probe was skipped.",
                descriptor.ProviderName);
            return new CliDiscoveryResult(descriptor.ProviderName)
            {
                ResolvedPath = resolvedExecutablePath,
                VersionFailure = CliVersionProbeFailure.BatchUnsafe,
            };
        }

        // A fresh probe is built for each call and uses the overlaid argument sets, so the
        // provider's version-argument order from the overlay applies here.
        var probe = await new CliVersionProbe()
            .ProbeVersionAsync(resolvedExecutablePath, descriptor.VersionArgumentSets, environment, cancellationToken)
            .ConfigureAwait(false);
        // VersionFailure is None whenever a version was read; otherwise the probe's own failure is
        // passed through.
        return new CliDiscoveryResult(descriptor.ProviderName)
        {
            ResolvedPath = resolvedExecutablePath,
            Version = probe.Version,
            VersionFailure = probe.Version is null ? probe.Failure : CliVersionProbeFailure.None,
        };
    }

    /// <summary>
    /// Synchronous constructor/status compatibility shim. Do not use from UI/gRPC/plugin dispatch paths.
    /// </summary>
    public CliDiscoveryResult LocateSync(
        AIProviderType providerType,
        string? configuredPath,
        IReadOnlyDictionary<string, string?>? environment = null)
    {
        // The explicit argument wins, then the environment pushed for the current async run, and
        // only when both are null is a snapshot of the process environment taken.
        var effectiveEnvironment = environment ?? AgentCliRuntimeEnvironmentScope.CurrentEnvironment
            ?? CaptureProcessEnvironment();
        // This blocks the calling thread until discovery finishes, which is why the summary warns
        // against using it on dispatch paths.
        return LocateTask(providerType, configuredPath, effectiveEnvironment).GetAwaiter().GetResult();
    }

    internal Task<CliDiscoveryResult> LocateTask(
        AIProviderType providerType,
        string? configuredPath,
        IReadOnlyDictionary<string, string?>? environment)
    {
        // A single locate-only pass with VerifyVersion off and no cancellation token, so no
        // version is read and the call cannot be cancelled.
        var descriptor = GetDescriptor(providerType);
        if (descriptor is null)
        {
            LogMissingMetadata(providerType);
            return Task.FromResult(new CliDiscoveryResult(providerType.ToString()));
        }

        return _discovery.DiscoverAsync(
            descriptor,
            new CliDiscoveryOptions
            {
                ConfiguredExecutablePath = configuredPath,
                EnvironmentVariables = environment,
                VerifyVersion = false,
            },
            CancellationToken.None);
    }

    /// <summary>
    /// Returns null when the provider is unmapped or no executable was found; the path comes from
    /// the same blocking pass as LocateSync.
    /// </summary>
    public string? ResolveExecutablePath(
        AIProviderType providerType,
        string? configuredPath,
        IReadOnlyDictionary<string, string?>? environment = null)
        => LocateSync(providerType, configuredPath, environment).ResolvedPath;

    /// <summary>
    /// Each step makes a new record with `with`, so the registry's shared descriptor is not
    /// changed. For example, "QoderCLI" gets VersionWordOrder, the candidates "qodercli" and
    /// "qoder", and an empty strategy list, while "ClaudeCode" gets VersionFlagOrder and keeps its
    /// install strategies.
    /// </summary>
    internal static CliInstallDescriptor ApplyOverlay(CliInstallDescriptor descriptor)
    {
        ArgumentNullException.ThrowIfNull(descriptor);

        var overlaid = descriptor;
        if (VersionArgumentOverlay.TryGetValue(descriptor.ProviderName, out var arguments))
        {
            overlaid = overlaid with { VersionArgumentSets = arguments };
        }

        if (ExecutableCandidateOverlay.TryGetValue(descriptor.ProviderName, out var candidates))
        {
            overlaid = overlaid with { ExecutableCandidates = candidates };
        }

        if (!string.Equals(descriptor.ProviderName, ClaudeCodeProviderName, StringComparison.Ordinal))
        {
            // CalsaBex had no install engine for other providers. Dependency gating must not start
            // executing package-manager strategies shared by non-ClaudeCode descriptors.
            overlaid = overlaid with { InstallStrategies = Array.Empty<CliInstallStrategy>() };
        }

        return overlaid;
    }

    internal static bool IsUnsafeBatchFilePath(string? path)
    {
        // Null or blank input is never treated as a batch hazard.
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // Only the last extension counts, compared without regard to case: "tool.CMD" passes this
        // test, but "tool.cmd.exe" does not. For example, "C:\a!b.bat" returns true, while
        // "C:\a!b.exe" and a plain "C:\ab.bat" both return false.
        var extension = Path.GetExtension(path);
        if (!extension.Equals(".cmd", StringComparison.OrdinalIgnoreCase)
            && !extension.Equals(".bat", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return path.IndexOfAny(UnsafeBatchPathCharacters) >= 0;
    }

    /// <summary>
    /// Builds a snapshot: non-string keys are dropped, values become strings or null, and keys are
    /// compared ordinally, so names that differ only in case stay separate.
    /// </summary>
    private static Dictionary<string, string?> CaptureProcessEnvironment()
        => Environment.GetEnvironmentVariables()
            .Cast<System.Collections.DictionaryEntry>()
            .Where(entry => entry.Key is string)
            .ToDictionary(entry => (string)entry.Key, entry => entry.Value?.ToString(), StringComparer.Ordinal);

    /// <summary>
    /// Logged at information level, not as a warning, because an unmapped provider is reported as
    /// an empty result rather than treated as an error.
    /// </summary>
    private void LogMissingMetadata(AIProviderType providerType)
        => _logger.LogInformation(
            "Agent CLI provider {ProviderType} has no install metadata in the shared discovery registry.",
            providerType);
}
