/*
 * Describes the platform and host version that DLC manifests are checked against. Resolve builds
 * an instance once from DlcOptions. It takes explicit values when they are given, and otherwise
 * detects the runtime key from the OS and architecture and the host version from the entry
 * assembly. The instance then answers two questions about a manifest: whether its runtime list
 * admits this runtime, and whether the host version lies within the manifest's optional, inclusive
 * min/max host range, with a readable failure reason when it does not.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Semver;

namespace CalsaBex.Dlc;

public sealed class DlcRuntimeEnvironment
{
    public required string RuntimeKey { get; init; }

    public required string HostVersion { get; init; }

    /// <summary>
    /// Whitespace-only option values count as unset, so detection runs instead. Explicit values are
    /// trimmed but not validated here, so a malformed HostVersion only surfaces later, in
    /// TryValidateHostCompatibility.
    /// </summary>
    public static DlcRuntimeEnvironment Resolve(DlcOptions options)
    {
        return new DlcRuntimeEnvironment
        {
            RuntimeKey = string.IsNullOrWhiteSpace(options.RuntimeKey)
                ? ResolveRuntimeKey()
                : options.RuntimeKey.Trim(),
            HostVersion = string.IsNullOrWhiteSpace(options.HostVersion)
                ? ResolveHostVersion()
                : options.HostVersion.Trim(),
        };
    }

    public bool IsRuntimeSupported(DlcManifest manifest)
    {
        if (manifest.SupportedRuntimes.Count == 0)
        {
            return true;
        }

        // Matches whole keys case-insensitively, so a manifest entry "Linux-X64-nort" accepts a
        // detected "linux-x64-nort", but "linux-x64" does not.
        return manifest.SupportedRuntimes.Any(runtime =>
            string.Equals(runtime, RuntimeKey, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Both bounds are inclusive and each is checked only when the manifest sets it. Comparison
    /// uses SemVer precedence, which ignores build metadata. Example: host 1.2.0 with min 1.3.0
    /// gives ComparePrecedenceTo = -1 and fails; host 2.0.0 with max 2.0.0 gives 0 and passes. The
    /// first failing check sets failureReason and returns false.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    public bool TryValidateHostCompatibility(DlcManifest manifest, out string? failureReason)
    {
        failureReason = null;
        // A blank HostVersion fails here with the parser's "Host version is empty." message.
        if (!TryParseSemVersion(HostVersion, out var hostVersion, out failureReason))
        {
            return false;
        }

        if (hostVersion is null)
        {
            failureReason = $"Host version '{HostVersion}' could not be resolved.";
            return false;
        }

        SemVersion? minVersion = null;
        if (!string.IsNullOrWhiteSpace(manifest.HostCompatibility.MinHostVersion))
        {
            if (!TryParseSemVersion(manifest.HostCompatibility.MinHostVersion, out minVersion, out failureReason))
            {
                return false;
            }

            if (minVersion is null)
            {
                failureReason = $"DLC '{manifest.DlcId}' minHostVersion could not be resolved.";
                return false;
            }

            if (hostVersion.ComparePrecedenceTo(minVersion) < 0)
            {
                failureReason =
                    $"DLC '{manifest.DlcId}' requires host version >= {manifest.HostCompatibility.MinHostVersion}, current host is {HostVersion}.";
                return false;
            }
        }

        SemVersion? maxVersion = null;
        if (!string.IsNullOrWhiteSpace(manifest.HostCompatibility.MaxHostVersion))
        {
            if (!TryParseSemVersion(manifest.HostCompatibility.MaxHostVersion, out maxVersion, out failureReason))
            {
                return false;
            }

            if (maxVersion is null)
            {
                failureReason = $"DLC '{manifest.DlcId}' maxHostVersion could not be resolved.";
                return false;
            }

            if (hostVersion.ComparePrecedenceTo(maxVersion) > 0)
            {
                failureReason =
                    $"DLC '{manifest.DlcId}' requires host version <= {manifest.HostCompatibility.MaxHostVersion}, current host is {HostVersion}.";
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Linux is tested before OSX and Windows. An unrecognized OS yields "unknown", and the key
    /// then drops the -nort suffix. Architectures other than X64 and Arm64 use their enum name in
    /// lower case. Examples: Windows on Arm64 gives "win-arm64-nort", and an unknown OS on X86
    /// gives "unknown-x86".
    /// </summary>
    private static string ResolveRuntimeKey()
    {
        var os = RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
            ? "linux"
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? "osx"
                : RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                    ? "win"
                    : "unknown";

        var architecture = RuntimeInformation.OSArchitecture switch
        {
            Architecture.X64 => "x64",
            Architecture.Arm64 => "arm64",
            _ => RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant()
        };

        return os == "unknown"
            ? $"{os}-{architecture}"
            : $"{os}-{architecture}-nort";
    }

    /// <summary>
    /// Prefers the informational version: text after the first '+' is dropped and one leading 'v'
    /// is removed, so "v1.4.2+abc123" becomes "1.4.2". If that is missing or does not parse, it
    /// falls back to the assembly version, where an unset Build of -1 is clamped to 0, so Version
    /// 2.1 gives "2.1.0". With no entry assembly the result is "0.0.0".
    /// </summary>
    private static string ResolveHostVersion()
    {
        var infoVersion = Assembly.GetEntryAssembly()
            ?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;

        if (!string.IsNullOrWhiteSpace(infoVersion))
        {
            var normalized = infoVersion.Split('+', 2)[0];
            normalized = normalized.StartsWith('v') ? normalized.Substring(1) : normalized;
            if (SemVersion.TryParse(normalized, SemVersionStyles.Any, out var parsedVersion))
            {
                return parsedVersion.ToString();
            }
        }

        var version = Assembly.GetEntryAssembly()?.GetName().Version;
        return version is null
            ? "0.0.0"
            : $"{version.Major}.{Math.Max(version.Minor, 0)}.{Math.Max(version.Build, 0)}";
    }

    /// <summary>
    /// Trims before parsing with the lenient SemVersionStyles.Any. On failure, version stays null
    /// and the reason quotes the untrimmed input.
    /// </summary>
    private static bool TryParseSemVersion(string value, out SemVersion? version, out string? failureReason)
    {
        version = null;
        failureReason = null;
        if (string.IsNullOrWhiteSpace(value))
        {
            failureReason = "Host version is empty.";
            return false;
        }

        if (!SemVersion.TryParse(value.Trim(), SemVersionStyles.Any, out var parsed))
        {
            failureReason = $"Version '{value}' is not a valid semantic version.";
            return false;
        }

        version = parsed;
        return true;
    }
}
