/*
 * Turns a configured code-editor executable into a runtime context that says whether it can be
 * launched, where it lives and what extra environment it needs. Resolve tries three routes in
 * turn: a path-like value is checked directly on disk; a bare name is looked up through
 * CliExecutableResolver and its candidates are checked in order; failing that, the newest
 * nvm-installed Node.js 22 runtime is searched. Every candidate passes through
 * TryResolveUsableExecutablePath. Environment lookups use the caller's dictionary, matched
 * case-insensitively, before the process environment.
 */
using TallaTia.Libs.Core.Discovery;

namespace CalsaBex.DomainServices;

/// <summary>
/// Result of Resolve. IsAvailable is true exactly when ResolvedExecutablePath is set. RuntimeSource
/// is "direct-path", "path" or "nvm-node-22", or null for plain failures. An unavailable result can
/// still carry nvm runtime details when InstallState is "install-required".
/// </summary>
public sealed record ManagedCodeServerRuntimeContext(
    bool IsAvailable,
    string? ResolvedExecutablePath,
    string? FailureReason,
    string? RuntimeSource,
    string? RuntimeVersion,
    string? RuntimeHome,
    string? InstallState,
    string? NpmExecutablePath,
    IReadOnlyDictionary<string, string> RuntimeEnvironment);

public static class ManagedCodeServerExecutableResolver
{
    /// <summary>
    /// One shared instance serves every Resolve call.
    /// </summary>
    private static readonly CliExecutableResolver ExecutableResolver = new();
    /// <summary>
    /// Shared empty environment for direct-path, search-path and plain-failure results, meaning no
    /// extra variables are needed.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> EmptyEnvironment =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public static ManagedCodeServerRuntimeContext Resolve(
        string? executablePath,
        IReadOnlyDictionary<string, string>? runtimeEnvironment = null)
    {
        // Surrounding whitespace is dropped, so " code-server " resolves like "code-server"; null
        // or blank input fails at once.
        var trimmed = executablePath?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
        {
            return CreateUnavailable("Managed code editor executable path is not configured.");
        }

        // Path-like values are only checked on disk. A missing file fails here without trying the
        // search path or the nvm fallback.
        if (IsDirectExecutablePath(trimmed))
        {
            // Relative values are resolved against the current working directory, so
            // "bin/code-server" becomes "<cwd>/bin/code-server".
            var resolvedDirectPath = TryResolveUsableExecutablePath(Path.GetFullPath(trimmed));
            return resolvedDirectPath is null
                ? CreateUnavailable($"Managed code editor executable '{trimmed}' does not exist.")
                : new ManagedCodeServerRuntimeContext(
                    IsAvailable: true,
                    ResolvedExecutablePath: resolvedDirectPath,
                    FailureReason: null,
                    RuntimeSource: "direct-path",
                    RuntimeVersion: null,
                    RuntimeHome: Path.GetDirectoryName(resolvedDirectPath),
                    InstallState: "installed",
                    NpmExecutablePath: null,
                    RuntimeEnvironment: EmptyEnvironment);
        }

        // The query is lazy, so candidates are checked in the order CliExecutableResolver yields
        // them and checking stops at the first usable one.
        var resolvedPath = ExecutableResolver
            .ResolveExecutablePaths(trimmed, runtimeEnvironment)
            .Select(TryResolveUsableExecutablePath)
            .FirstOrDefault(path => path is not null);
        if (resolvedPath is not null)
        {
            return new ManagedCodeServerRuntimeContext(
                IsAvailable: true,
                ResolvedExecutablePath: resolvedPath,
                FailureReason: null,
                RuntimeSource: "path",
                RuntimeVersion: null,
                RuntimeHome: Path.GetDirectoryName(resolvedPath),
                InstallState: "installed",
                NpmExecutablePath: null,
                RuntimeEnvironment: EmptyEnvironment);
        }

        // Only bare names that were not found on the search path reach the nvm fallback.
        var nvmFallback = TryResolveNvmNode22Runtime(trimmed, runtimeEnvironment);
        if (nvmFallback is not null)
        {
            return nvmFallback;
        }

        return CreateUnavailable($"Managed code editor executable '{trimmed}' could not be resolved from the current runtime environment.");
    }

    /// <summary>
    /// Any one of the four tests makes a value path-like. "code-server" is a bare name, while
    /// "./code-server", a rooted path and "code-server.cmd" (because it has an extension) all count
    /// as direct paths.
    /// </summary>
    public static bool IsDirectExecutablePath(string executablePath)
        => Path.IsPathRooted(executablePath)
           || executablePath.Contains(Path.DirectorySeparatorChar)
           || executablePath.Contains(Path.AltDirectorySeparatorChar)
           || !string.IsNullOrWhiteSpace(Path.GetExtension(executablePath));

    /// <summary>
    /// Returns null when no Node 22 runtime with npm exists, which leaves Resolve to report its
    /// generic failure.
    /// </summary>
    private static ManagedCodeServerRuntimeContext? TryResolveNvmNode22Runtime(
        string configuredPath,
        IReadOnlyDictionary<string, string>? runtimeEnvironment)
    {
        var runtime = FindBestNvmNode22Runtime(runtimeEnvironment);
        if (runtime is null)
        {
            return null;
        }

        // The configured name is looked up only inside the chosen runtime's bin directory, with
        // Windows extension variants added.
        var resolvedPath = FindExecutableInDirectory(runtime.BinDirectory, configuredPath);
        if (resolvedPath is null)
        {
            // Node 22 and npm were found but the editor was not. NpmExecutablePath and the runtime
            // environment are returned so a caller has what it needs to install the editor.
            return new ManagedCodeServerRuntimeContext(
                IsAvailable: false,
                ResolvedExecutablePath: null,
                FailureReason: $"Managed code editor executable '{configuredPath}' was not found in nvm Node.js 22 runtime '{runtime.RuntimeHome}'.",
                RuntimeSource: "nvm-node-22",
                RuntimeVersion: runtime.Version,
                RuntimeHome: runtime.RuntimeHome,
                InstallState: "install-required",
                NpmExecutablePath: runtime.NpmExecutablePath,
                RuntimeEnvironment: runtime.RuntimeEnvironment);
        }

        return new ManagedCodeServerRuntimeContext(
            IsAvailable: true,
            ResolvedExecutablePath: resolvedPath,
            FailureReason: null,
            RuntimeSource: "nvm-node-22",
            RuntimeVersion: runtime.Version,
            RuntimeHome: runtime.RuntimeHome,
            InstallState: "installed",
            NpmExecutablePath: runtime.NpmExecutablePath,
            RuntimeEnvironment: runtime.RuntimeEnvironment);
    }

    /// <summary>
    /// Picks the highest-versioned v22.* folder that has a bin directory containing npm.
    /// </summary>
    private static NvmNodeRuntimeCandidate? FindBestNvmNode22Runtime(IReadOnlyDictionary<string, string>? runtimeEnvironment)
    {
        var nvmRoot = ResolveNvmRoot(runtimeEnvironment);
        if (string.IsNullOrWhiteSpace(nvmRoot))
        {
            return null;
        }

        var nodeVersionsRoot = Path.Combine(nvmRoot, "versions", "node");
        if (!Directory.Exists(nodeVersionsRoot))
        {
            return null;
        }

        // Folders whose names do not parse as a Version are dropped. Sorting compares Version
        // values numerically, so v22.11.0 comes before v22.9.0 even though a string sort would
        // reverse them.
        var candidates = Directory.EnumerateDirectories(nodeVersionsRoot, "v22.*", SearchOption.TopDirectoryOnly)
            .Select(directory =>
            {
                var versionFolderName = Path.GetFileName(directory);
                var parsedVersion = ParseNodeVersion(versionFolderName);
                return new
                {
                    Directory = directory,
                    VersionFolderName = versionFolderName,
                    ParsedVersion = parsedVersion
                };
            })
            .Where(candidate => candidate.ParsedVersion is not null)
            .OrderByDescending(candidate => candidate.ParsedVersion)
            .ToArray();

        // A newer version with no bin directory or no npm is skipped in favour of the next older
        // one.
        foreach (var candidate in candidates)
        {
            var binDirectory = Path.Combine(candidate.Directory, "bin");
            if (!Directory.Exists(binDirectory))
            {
                continue;
            }

            // The npm variants are probed in the order npm, npm.cmd, npm.exe, using plain
            // existence checks with no link resolution.
            var npmExecutablePath = FindFirstExistingPath(
                Path.Combine(binDirectory, "npm"),
                Path.Combine(binDirectory, "npm.cmd"),
                Path.Combine(binDirectory, "npm.exe"));
            if (npmExecutablePath is null)
            {
                continue;
            }

            // Version is the folder name without its leading 'v', for example "22.11.0".
            return new NvmNodeRuntimeCandidate(
                RuntimeHome: candidate.Directory,
                BinDirectory: binDirectory,
                Version: candidate.VersionFolderName.TrimStart('v'),
                NpmExecutablePath: npmExecutablePath,
                RuntimeEnvironment: BuildNvmRuntimeEnvironment(binDirectory, nvmRoot, runtimeEnvironment));
        }

        return null;
    }

    /// <summary>
    /// NVM_DIR wins only if it names an existing directory. Otherwise the code uses
    /// "&lt;home&gt;/.nvm", with HOME consulted first and USERPROFILE only when HOME is null.
    /// </summary>
    private static string? ResolveNvmRoot(IReadOnlyDictionary<string, string>? runtimeEnvironment)
    {
        var configuredNvmDirectory = ResolveEnvironmentValue("NVM_DIR", runtimeEnvironment);
        if (!string.IsNullOrWhiteSpace(configuredNvmDirectory))
        {
            var normalizedNvmDirectory = ExpandHomeDirectory(configuredNvmDirectory);
            if (Directory.Exists(normalizedNvmDirectory))
            {
                return normalizedNvmDirectory;
            }
        }

        var homeDirectory = ResolveEnvironmentValue("HOME", runtimeEnvironment)
                            ?? ResolveEnvironmentValue("USERPROFILE", runtimeEnvironment);
        if (string.IsNullOrWhiteSpace(homeDirectory))
        {
            return null;
        }

        var candidateRoot = Path.Combine(ExpandHomeDirectory(homeDirectory), ".nvm");
        return Directory.Exists(candidateRoot) ? candidateRoot : null;
    }

    /// <summary>
    /// "~" maps to the user profile and "~/x" to "&lt;profile&gt;/x". Any other value is simply
    /// made absolute.
    /// </summary>
    private static string ExpandHomeDirectory(string value)
    {
        if (!value.StartsWith('~'))
        {
            return Path.GetFullPath(value);
        }

        var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // Leading separators are stripped because Path.Combine discards the profile when its
        // second argument is rooted.
        var remainder = value.Length > 1 ? value[1..].TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : string.Empty;
        return Path.GetFullPath(string.IsNullOrWhiteSpace(remainder) ? userProfile : Path.Combine(userProfile, remainder));
    }

    private static Version? ParseNodeVersion(string folderName)
    {
        if (string.IsNullOrWhiteSpace(folderName))
        {
            return null;
        }

        var normalized = folderName.Trim();
        if (normalized.StartsWith('v'))
        {
            normalized = normalized[1..];
        }

        // Version.TryParse needs two to four numeric parts, so "22.11.0" parses but "22" or
        // "22.x-rc" gives null.
        return Version.TryParse(normalized, out var version) ? version : null;
    }

    /// <summary>
    /// The bin directory is prepended to PATH and duplicates are removed case-insensitively, with
    /// the first occurrence kept. For example, "/usr/bin:&lt;bin&gt;" becomes
    /// "&lt;bin&gt;:/usr/bin". The result holds only these three variables, not a full environment.
    /// </summary>
    private static IReadOnlyDictionary<string, string> BuildNvmRuntimeEnvironment(
        string binDirectory,
        string nvmRoot,
        IReadOnlyDictionary<string, string>? runtimeEnvironment)
    {
        var pathKey = ResolvePathKey(runtimeEnvironment);
        var existingPath = ResolveEnvironmentValue(pathKey, runtimeEnvironment);
        var effectivePath = string.IsNullOrWhiteSpace(existingPath)
            ? binDirectory
            : string.Join(
                Path.PathSeparator,
                new[] { binDirectory }
                    .Concat(existingPath.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
                    .Distinct(StringComparer.OrdinalIgnoreCase));

        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [pathKey] = effectivePath,
            ["NVM_DIR"] = nvmRoot,
            ["NVM_BIN"] = binDirectory
        };
    }

    /// <summary>
    /// Reuses the caller's spelling of the PATH key so the returned entry lines up with theirs.
    /// Without one, the key is "Path" on Windows and "PATH" elsewhere.
    /// </summary>
    private static string ResolvePathKey(IReadOnlyDictionary<string, string>? runtimeEnvironment)
    {
        if (runtimeEnvironment is not null)
        {
            var existingKey = runtimeEnvironment.Keys
                .FirstOrDefault(key => string.Equals(key, "PATH", StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(existingKey))
            {
                return existingKey;
            }
        }

        return OperatingSystem.IsWindows() ? "Path" : "PATH";
    }

    /// <summary>
    /// A key that is present in the caller's dictionary wins even if its value is empty. The
    /// process environment is read only when the key is absent. A default KeyValuePair has a null
    /// key, which is what signals no match.
    /// </summary>
    private static string? ResolveEnvironmentValue(string key, IReadOnlyDictionary<string, string>? runtimeEnvironment)
    {
        if (runtimeEnvironment is not null)
        {
            var matchedEntry = runtimeEnvironment.FirstOrDefault(candidate =>
                string.Equals(candidate.Key, key, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(matchedEntry.Key))
            {
                return matchedEntry.Value;
            }
        }

        return Environment.GetEnvironmentVariable(key);
    }

    private static string? FindExecutableInDirectory(string directoryPath, string executableName)
        => BuildExecutableCandidates(directoryPath, executableName)
            .Select(TryResolveUsableExecutablePath)
            .FirstOrDefault(path => path is not null);

    /// <summary>
    /// Outside Windows only the exact name is tried. On Windows a name without an extension also
    /// tries .cmd, .exe and .bat in that order, so "code-server" yields four candidates.
    /// </summary>
    private static IEnumerable<string> BuildExecutableCandidates(string directoryPath, string executableName)
    {
        yield return Path.Combine(directoryPath, executableName);

        if (!OperatingSystem.IsWindows())
        {
            yield break;
        }

        var extension = Path.GetExtension(executableName);
        if (!string.IsNullOrWhiteSpace(extension))
        {
            yield break;
        }

        yield return Path.Combine(directoryPath, executableName + ".cmd");
        yield return Path.Combine(directoryPath, executableName + ".exe");
        yield return Path.Combine(directoryPath, executableName + ".bat");
    }

    private static string? FindFirstExistingPath(params string[] candidates)
        => candidates.FirstOrDefault(File.Exists);

    /// <summary>
    /// Returns the normalized path itself, not the link target. A link is rejected when its final
    /// target, after following the whole chain, is missing or is not a file. I/O, permission and
    /// unsupported-link errors also count as unusable rather than propagating.
    /// </summary>
    private static string? TryResolveUsableExecutablePath(string path)
    {
        var normalizedPath = Path.GetFullPath(path);
        var fileInfo = new FileInfo(normalizedPath);
        if (!fileInfo.Exists)
        {
            return null;
        }

        try
        {
            if (!string.IsNullOrWhiteSpace(fileInfo.LinkTarget))
            {
                var resolvedLinkTarget = fileInfo.ResolveLinkTarget(returnFinalTarget: true);
                if (resolvedLinkTarget is not FileInfo { Exists: true })
                {
                    return null;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            return null;
        }

        return normalizedPath;
    }

    /// <summary>
    /// A plain failure carries no runtime details and an empty environment.
    /// </summary>
    private static ManagedCodeServerRuntimeContext CreateUnavailable(string failureReason)
        => new(
            IsAvailable: false,
            ResolvedExecutablePath: null,
            FailureReason: failureReason,
            RuntimeSource: null,
            RuntimeVersion: null,
            RuntimeHome: null,
            InstallState: null,
            NpmExecutablePath: null,
            RuntimeEnvironment: EmptyEnvironment);

    /// <summary>
    /// Details of the chosen nvm runtime, handed from FindBestNvmNode22Runtime to
    /// TryResolveNvmNode22Runtime.
    /// </summary>
    private sealed record NvmNodeRuntimeCandidate(
        string RuntimeHome,
        string BinDirectory,
        string Version,
        string NpmExecutablePath,
        IReadOnlyDictionary<string, string> RuntimeEnvironment);
}
