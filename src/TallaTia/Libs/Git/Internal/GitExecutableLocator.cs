/*
 * Finds the git executable to run and pairs the outcome with a readable message. A non-blank
 * explicit path is looked up as given; otherwise the name "git" is looked up. Both lookups go
 * through CliExecutableResolver, with the optional environment variables passed along. A failed
 * lookup yields a null Path. When the default name is not found, the message lists the PATH
 * directories, taken from the supplied variables or else from the process environment.
 */
using TallaTia.Libs.Core.Discovery;

namespace TallaTia.Libs.Git.Internal;

internal sealed record GitExecutableResolution(string? Path, string Message);

internal sealed class GitExecutableLocator
{
    private const string GitExecutableName = "git";
    private readonly CliExecutableResolver _resolver;

    public GitExecutableLocator(CliExecutableResolver? resolver = null)
    {
        _resolver = resolver ?? new CliExecutableResolver();
    }

    public GitExecutableResolution Resolve(string? explicitPath, IReadOnlyDictionary<string, string?>? environmentVariables)
    {
        // A whitespace-only explicit path counts as absent and falls back to looking up "git" by
        // name.
        if (!string.IsNullOrWhiteSpace(explicitPath))
        {
            var resolvedPath = _resolver.ResolveExecutablePath(explicitPath, environmentVariables);
            return resolvedPath is not null
                ? new GitExecutableResolution(resolvedPath, $"Using configured git executable '{resolvedPath}'.")
                : new GitExecutableResolution(null, $"The configured git executable '{explicitPath}' was not found.");
        }

        var resolved = _resolver.ResolveExecutablePath(GitExecutableName, environmentVariables);
        return resolved is not null
            ? new GitExecutableResolution(resolved, $"Resolved git to '{resolved}'.")
            : new GitExecutableResolution(
                null,
                $"No '{GitExecutableName}' executable was found. Searched PATH entries: {DescribeSearchedDirectories(environmentVariables)}.");
    }

    private static string DescribeSearchedDirectories(IReadOnlyDictionary<string, string?>? environmentVariables)
    {
        // A PATH key in the supplied variables wins even when its value is null; that null becomes
        // empty and is reported as "(none)" rather than falling back to the process PATH.
        var pathValue = environmentVariables is not null && environmentVariables.TryGetValue("PATH", out var configuredPath)
            ? configuredPath
            : Environment.GetEnvironmentVariable("PATH");

        pathValue ??= string.Empty;
        // Blank and whitespace-only entries are dropped and the rest are trimmed, so "a;; b ;"
        // with ';' as separator is reported as "a, b".
        var directories = pathValue
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToArray();

        return directories.Length == 0 ? "(none)" : string.Join(", ", directories);
    }
}
