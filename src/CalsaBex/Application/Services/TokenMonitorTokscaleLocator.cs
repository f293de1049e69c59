/*
 * Finds the tokscale executable by asking the runtime environment resolver for an environment map,
 * taking its PATH value and probing each fully qualified directory in order for a file with the
 * platform-specific name. The first candidate that exists is returned as a combined path; on
 * non-Windows hosts it must also carry at least one execute bit. When nothing matches, or PATH is
 * missing or blank, the result is null.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TallaTia.Libs.Core.Environment;

namespace CalsaBex.Application.Services;

public sealed class TokenMonitorTokscaleLocator
{
    private const string PathVariableName = "PATH";
    /// <summary>
    /// The name is matched exactly through Path.Combine and File.Exists, so on Windows the .exe
    /// suffix must be part of it; no other extensions are tried.
    /// </summary>
    private static readonly string ExecutableFileName =
        OperatingSystem.IsWindows() ? "tokscale.exe" : "tokscale";

    private readonly IRuntimeEnvironmentResolver _environmentResolver;

    public TokenMonitorTokscaleLocator(IRuntimeEnvironmentResolver environmentResolver)
    {
        _environmentResolver = environmentResolver ?? throw new ArgumentNullException(nameof(environmentResolver));
    }

    /// <summary>
    /// The environment is fetched again on every call, so a changed PATH is seen by the next
    /// resolve.
    /// </summary>
    public async Task<string?> ResolveAsync(CancellationToken cancellationToken = default)
    {
        var environment = await _environmentResolver.ResolveAsync(cancellationToken)
            .ConfigureAwait(false);
        var pathValue = GetPathValue(environment);
        return FindExecutable(pathValue, ExecutableFileName);
    }

    /// <summary>
    /// Example on Linux with PATH "bin:/opt/tools": "bin" is skipped as relative, and
    /// "/opt/tools/tokscale" is returned only if it exists and is executable; otherwise null.
    /// </summary>
    internal static string? FindExecutable(string? pathValue, string executableFileName)
    {
        if (string.IsNullOrWhiteSpace(pathValue) || string.IsNullOrWhiteSpace(executableFileName))
            return null;

        // RemoveEmptyEntries drops the empty pieces that adjacent or trailing separators produce.
        var segments = pathValue.Split(
            Path.PathSeparator,
            StringSplitOptions.RemoveEmptyEntries);

        foreach (var rawDirectory in segments)
        {
            // Surrounding whitespace and double quotes are removed so a quoted entry still parses
            // as a directory.
            var directory = rawDirectory.Trim().Trim('"');
            // Relative entries are ignored so the result never depends on the current working
            // directory.
            if (directory.Length == 0 || !Path.IsPathFullyQualified(directory))
                continue;

            var candidate = Path.Combine(directory, executableFileName);
            if (IsRegularExecutable(candidate))
                return candidate;
        }

        return null;
    }

    private static string? GetPathValue(IReadOnlyDictionary<string, string> environment)
    {
        // The exact-case key is tried first; the scan below accepts any casing, such as "Path",
        // and returns the first non-blank value in enumeration order.
        if (environment.TryGetValue(PathVariableName, out var pathValue) &&
            !string.IsNullOrWhiteSpace(pathValue))
        {
            return pathValue;
        }

        foreach (var (key, value) in environment)
        {
            if (string.Equals(key, PathVariableName, StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
        }

        return null;
    }

    private static bool IsRegularExecutable(string path)
    {
        if (!File.Exists(path))
            return false;

        // On Windows, existence alone counts as executable.
        if (OperatingSystem.IsWindows())
            return true;

        try
        {
            // Any one of the user, group or other execute bits is enough; this does not check
            // whether the current user may run the file.
            return (File.GetUnixFileMode(path) &
                    (UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute)) != 0;
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }
}
