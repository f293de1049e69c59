namespace TallaTia.Libs.Core.Discovery;

/// <summary>
/// Finds executables the way a shell would: a name with a directory part is checked where it points, a bare name is
/// looked up in every PATH entry (with the PATHEXT extensions on Windows). The PATH comes from the supplied
/// environment variables when they hold one, else from this process.
/// </summary>
public sealed class CliExecutableResolver
{
    private static readonly string[] DefaultWindowsExtensions = [".com", ".exe", ".bat", ".cmd"];

    /// <summary>Returns the first match, or null when there is none.</summary>
    public string? ResolveExecutablePath(string executable, IReadOnlyDictionary<string, string?>? environmentVariables = null)
        => ResolveExecutablePaths(executable, environmentVariables).FirstOrDefault();

    public bool IsExecutableAvailable(string executable, IReadOnlyDictionary<string, string?>? environmentVariables = null)
        => ResolveExecutablePath(executable, environmentVariables) is not null;

    /// <summary>Returns every match in PATH order, without repeats.</summary>
    public IReadOnlyList<string> ResolveExecutablePaths(string executable, IReadOnlyDictionary<string, string?>? environmentVariables = null)
    {
        if (string.IsNullOrWhiteSpace(executable))
        {
            return [];
        }

        var name = ExpandHome(executable.Trim().Trim('"'), environmentVariables);
        var extensions = CandidateExtensions(name, environmentVariables);
        var results = new List<string>();
        var comparer = OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

        // A rooted or relative path with a directory part is never searched for on PATH.
        if (Path.IsPathRooted(name) || name.Contains(Path.DirectorySeparatorChar) || name.Contains(Path.AltDirectorySeparatorChar))
        {
            AddMatches(Path.GetFullPath(name), extensions, results, comparer);
            return results;
        }

        foreach (var directory in SearchDirectories(environmentVariables))
        {
            string candidate;
            try
            {
                candidate = Path.GetFullPath(Path.Combine(directory, name));
            }
            catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
            {
                continue;
            }

            AddMatches(candidate, extensions, results, comparer);
        }

        return results;
    }

    private static void AddMatches(string basePath, IReadOnlyList<string> extensions, List<string> results, StringComparer comparer)
    {
        foreach (var extension in extensions)
        {
            var candidate = basePath + extension;
            if (IsExecutableFile(candidate) && !results.Contains(candidate, comparer))
            {
                results.Add(candidate);
            }
        }
    }

    private static IReadOnlyList<string> CandidateExtensions(string name, IReadOnlyDictionary<string, string?>? environmentVariables)
    {
        if (!OperatingSystem.IsWindows())
        {
            return [string.Empty];
        }

        // A name that already has an extension is tried as given first, then with PATHEXT.
        var pathExt = GetVariable(environmentVariables, "PATHEXT", out var found);
        var configured = found && !string.IsNullOrWhiteSpace(pathExt)
            ? pathExt!.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            : DefaultWindowsExtensions;
        return [string.Empty, .. configured];
    }

    private static IEnumerable<string> SearchDirectories(IReadOnlyDictionary<string, string?>? environmentVariables)
    {
        var path = GetVariable(environmentVariables, "PATH", out _) ?? string.Empty;
        return path
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(directory => ExpandHome(directory.Trim('"'), environmentVariables))
            .Where(directory => directory.Length > 0);
    }

    /// <summary>
    /// A supplied dictionary that holds the key wins, even with a null value; without the key the process value is
    /// used. Keys match case-insensitively on Windows only.
    /// </summary>
    private static string? GetVariable(IReadOnlyDictionary<string, string?>? environmentVariables, string key, out bool found)
    {
        if (environmentVariables is not null)
        {
            if (environmentVariables.TryGetValue(key, out var value))
            {
                found = true;
                return value;
            }

            if (OperatingSystem.IsWindows())
            {
                foreach (var (name, entry) in environmentVariables)
                {
                    if (string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
                    {
                        found = true;
                        return entry;
                    }
                }
            }
        }

        var processValue = System.Environment.GetEnvironmentVariable(key);
        found = processValue is not null;
        return processValue;
    }

    private static string ExpandHome(string path, IReadOnlyDictionary<string, string?>? environmentVariables)
    {
        if (path != "~" && !path.StartsWith("~/", StringComparison.Ordinal) && !path.StartsWith("~\\", StringComparison.Ordinal))
        {
            return path;
        }

        var home = GetVariable(environmentVariables, OperatingSystem.IsWindows() ? "USERPROFILE" : "HOME", out _)
            ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
        return string.IsNullOrEmpty(home) ? path : Path.Join(home, path[1..].TrimStart('/', '\\'));
    }

    private static bool IsExecutableFile(string path)
    {
        try
        {
            if (!File.Exists(path))
            {
                return false;
            }

            if (OperatingSystem.IsWindows())
            {
                return true;
            }

            const UnixFileMode anyExecute = UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute;
            return (File.GetUnixFileMode(path) & anyExecute) != 0;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return false;
        }
    }
}
