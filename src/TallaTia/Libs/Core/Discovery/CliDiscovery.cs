namespace TallaTia.Libs.Core.Discovery;

/// <summary>How a discovered executable was found.</summary>
public enum CliDiscoverySource
{
    None = 0,
    ConfiguredPath = 1,
    PathSearch = 2
}

/// <summary>How the discovered executable was installed, judged from where it lies.</summary>
public enum CliInstallKind
{
    Unknown = 0,
    Npm = 1,
    Bun = 2,
    Homebrew = 3,
    Cargo = 4,
    Pipx = 5,
    System = 6
}

/// <summary>Why no version was read.</summary>
public enum CliVersionProbeFailure
{
    None = 0,
    NotProbed = 1,
    LaunchFailed = 2,
    TimedOut = 3,
    NonZeroExit = 4,
    NoVersionInOutput = 5,
    /// <summary>A batch file whose path holds command-processor expansion characters was not run.</summary>
    BatchUnsafe = 6
}

/// <summary>A package-manager command that installs a CLI, e.g. <c>npm install -g package</c>.</summary>
public sealed record CliInstallStrategy(CliInstallKind Kind, string Executable, IReadOnlyList<string> Arguments);

/// <summary>What the registry knows about one agent CLI.</summary>
public sealed record CliInstallDescriptor(
    string ProviderName,
    IReadOnlyList<string> ExecutableCandidates,
    IReadOnlyList<IReadOnlyList<string>> VersionArgumentSets,
    IReadOnlyList<CliInstallStrategy> InstallStrategies);

/// <summary>What to discover with.</summary>
public sealed record CliDiscoveryOptions
{
    /// <summary>An explicit path or name, tried before the descriptor's candidates.</summary>
    public string? ConfiguredExecutablePath { get; init; }

    /// <summary>The environment whose PATH is searched and which the version probe runs with.</summary>
    public IReadOnlyDictionary<string, string?>? EnvironmentVariables { get; init; }

    /// <summary>Whether the found executable is run to read its version.</summary>
    public bool VerifyVersion { get; init; } = true;

    public TimeSpan VersionTimeout { get; init; } = TimeSpan.FromSeconds(10);
}

/// <summary>The outcome of discovering one CLI; <see cref="IsFound"/> when a path was resolved.</summary>
public sealed record CliDiscoveryResult(string ProviderName)
{
    public string? ResolvedPath { get; init; }

    public CliDiscoverySource Source { get; init; }

    public CliInstallKind InstallKind { get; init; }

    public string? Version { get; init; }

    public CliVersionProbeFailure VersionFailure { get; init; } = CliVersionProbeFailure.NotProbed;

    /// <summary>Every path or name that was tried, in order.</summary>
    public IReadOnlyList<string> ProbedLocations { get; init; } = [];

    public bool IsFound => !string.IsNullOrWhiteSpace(ResolvedPath);
}
