/*
 * Resolves where an agent CLI lives and, when asked, what version it reports. DiscoverAsync tries
 * the configured path first, then the descriptor's candidate names, both through
 * CliExecutableResolver, and records every location it tried. It classifies the resolved path with
 * ClassifyInstall, then hands the path to a CliVersionProbe built per call from the shared
 * CliProcessManager and the options' timeout. The result record is immutable, so the version
 * fields are added with a copy.
 */
using TallaTia.Libs.Core.Process;

namespace TallaTia.Libs.Core.Discovery;

/// <summary>
/// Finds an agent CLI: the configured path first, then each of the descriptor's executable names on PATH; then,
/// when asked, runs it to read its version.
/// </summary>
public sealed class CliDiscoveryService
{
    private readonly CliExecutableResolver _resolver;
    private readonly CliProcessManager _processManager;

    public CliDiscoveryService(CliExecutableResolver resolver, CliProcessManager processManager)
    {
        _resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
        _processManager = processManager ?? throw new ArgumentNullException(nameof(processManager));
    }

    public async Task<CliDiscoveryResult> DiscoverAsync(
        CliInstallDescriptor descriptor,
        CliDiscoveryOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(descriptor);
        ArgumentNullException.ThrowIfNull(options);
        cancellationToken.ThrowIfCancellationRequested();

        var probed = new List<string>();
        string? resolved = null;
        var source = CliDiscoverySource.None;
        // A configured path that does not resolve leaves resolved null, so the candidates below
        // are still tried, and ProbedLocations lists the configured path first.
        if (!string.IsNullOrWhiteSpace(options.ConfiguredExecutablePath))
        {
            probed.Add(options.ConfiguredExecutablePath);
            resolved = _resolver.ResolveExecutablePath(options.ConfiguredExecutablePath, options.EnvironmentVariables);
            source = resolved is null ? CliDiscoverySource.None : CliDiscoverySource.ConfiguredPath;
        }

        // The empty collection skips the loop once the configured path has resolved; otherwise the
        // first candidate that resolves wins and later ones are never tried.
        foreach (var candidate in resolved is null ? descriptor.ExecutableCandidates : [])
        {
            probed.Add(candidate);
            resolved = _resolver.ResolveExecutablePath(candidate, options.EnvironmentVariables);
            if (resolved is not null)
            {
                source = CliDiscoverySource.PathSearch;
                break;
            }
        }

        var result = new CliDiscoveryResult(descriptor.ProviderName)
        {
            ResolvedPath = resolved,
            Source = source,
            InstallKind = resolved is null ? CliInstallKind.Unknown : ClassifyInstall(resolved),
            ProbedLocations = probed,
        };
        // Without a resolved path, or with verification off, VersionFailure keeps its record
        // default of NotProbed and Version stays null.
        if (resolved is null || !options.VerifyVersion)
        {
            return result;
        }

        var probe = await new CliVersionProbe(_processManager, options.VersionTimeout)
            .ProbeVersionAsync(resolved, descriptor.VersionArgumentSets, options.EnvironmentVariables, cancellationToken)
            .ConfigureAwait(false);
        return result with { Version = probe.Version, VersionFailure = probe.Failure };
    }

    /// <summary>
    /// Checks run in order and the first hit wins, so /opt/homebrew/lib/node_modules/x/cli.js
    /// counts as Npm, not Homebrew. Backslashes become slashes first, so C:\tools\npm\x.cmd also
    /// matches /npm/.
    /// </summary>
    internal static CliInstallKind ClassifyInstall(string path)
    {
        var normalized = path.Replace('\\', '/');
        bool Has(string part) => normalized.Contains(part, StringComparison.OrdinalIgnoreCase);
        if (Has("/node_modules/") || Has("/npm/") || Has("/.npm-global/") || Has("/.nvm/") || Has("/nodejs/"))
        {
            return CliInstallKind.Npm;
        }

        if (Has("/.bun/"))
        {
            return CliInstallKind.Bun;
        }

        if (Has("/homebrew/") || Has("/Cellar/") || Has("/linuxbrew/"))
        {
            return CliInstallKind.Homebrew;
        }

        if (Has("/.cargo/"))
        {
            return CliInstallKind.Cargo;
        }

        if (Has("/pipx/"))
        {
            return CliInstallKind.Pipx;
        }

        // This last test is ordinal and anchored at the start, so /usr/local/bin/x falls to
        // Unknown.
        return normalized.StartsWith("/usr/bin/", StringComparison.Ordinal) || normalized.StartsWith("/bin/", StringComparison.Ordinal)
            ? CliInstallKind.System
            : CliInstallKind.Unknown;
    }
}
