/*
 * Decides whether a configured VS Code executable can start serve-web, returning a record that
 * holds either a full path or a failure reason. A blank setting fails at once. A value that looks
 * like a path is checked on disk. A bare command name goes to the shared CLI resolver with the
 * given runtime environment, and the first candidate outside a remote-cli folder wins. Resolve
 * calls both public helpers, so changing either one shifts every outcome.
 */
using TallaTia.Libs.Core.Discovery;

namespace CalsaBex.DomainServices;

/// <summary>
/// IsSupported is true exactly when ResolvedExecutablePath is set. Every failure from Resolve
/// leaves the path null and puts the explanation in FailureReason.
/// </summary>
public sealed record VsCodeServeWebExecutableResolution(
    bool IsSupported,
    string? ResolvedExecutablePath,
    string? FailureReason);

public static class VsCodeServerExecutableSupportResolver
{
    private static readonly CliExecutableResolver ExecutableResolver = new();

    public static VsCodeServeWebExecutableResolution Resolve(
        string? executablePath,
        IReadOnlyDictionary<string, string>? runtimeEnvironment = null)
    {
        var normalizedPath = executablePath?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedPath))
        {
            return new VsCodeServeWebExecutableResolution(
                IsSupported: false,
                ResolvedExecutablePath: null,
                FailureReason: "VSCode Server executable path is not configured.");
        }

        // A value such as "code.cmd" counts as direct only because it has an extension, so it is
        // made full against the current directory and never searched for.
        if (IsDirectExecutablePath(normalizedPath))
        {
            var fullPath = Path.GetFullPath(normalizedPath);
            return File.Exists(fullPath)
                ? IsRemoteCliCodePath(fullPath)
                    ? new VsCodeServeWebExecutableResolution(
                        IsSupported: false,
                        ResolvedExecutablePath: null,
                        FailureReason: $"VSCode Server executable '{fullPath}' points to VS Code remote-cli, which is not supported for serve-web startup.")
                    : new VsCodeServeWebExecutableResolution(
                        IsSupported: true,
                        ResolvedExecutablePath: fullPath,
                        FailureReason: null)
                : new VsCodeServeWebExecutableResolution(
                    IsSupported: false,
                    ResolvedExecutablePath: null,
                    FailureReason: $"VSCode Server executable '{normalizedPath}' does not exist.");
        }

        // The list is materialized once, so the count check and the joined failure message see the
        // same candidates. Candidates keep the resolver's order, and the first non-remote-cli one
        // is taken.
        var resolvedPaths = ExecutableResolver.ResolveExecutablePaths(normalizedPath, runtimeEnvironment)
            .ToArray();
        var supportedPath = resolvedPaths
            .Where(path => !IsRemoteCliCodePath(path))
            .Select(Path.GetFullPath)
            .ToArray()
            .FirstOrDefault();

        if (supportedPath is null)
        {
            // When every candidate sat in a remote-cli folder, the message names them all, which
            // sets this case apart from a name that resolved to nothing.
            return resolvedPaths.Length > 0
                ? new VsCodeServeWebExecutableResolution(
                    IsSupported: false,
                    ResolvedExecutablePath: null,
                    FailureReason: $"VSCode Server executable '{normalizedPath}' only resolved to unsupported VS Code remote-cli paths: {string.Join(", ", resolvedPaths)}")
                : new VsCodeServeWebExecutableResolution(
                    IsSupported: false,
                    ResolvedExecutablePath: null,
                    FailureReason: $"VSCode Server executable '{normalizedPath}' could not be resolved from the current runtime environment.");
        }

        return new VsCodeServeWebExecutableResolution(
            IsSupported: true,
            ResolvedExecutablePath: supportedPath,
            FailureReason: null);
    }

    public static bool IsDirectExecutablePath(string executablePath)
    {
        return Path.IsPathRooted(executablePath)
            || executablePath.Contains(Path.DirectorySeparatorChar)
            || executablePath.Contains(Path.AltDirectorySeparatorChar)
            || !string.IsNullOrWhiteSpace(Path.GetExtension(executablePath));
    }

    public static bool IsRemoteCliCodePath(string executablePath)
    {
        if (string.IsNullOrWhiteSpace(executablePath))
        {
            return false;
        }

        // Separators are unified and trailing ones trimmed, so "/x/remote-cli/code/" still ends in
        // the "code" segment.
        var normalizedPath = executablePath
            .Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar)
            .TrimEnd(Path.DirectorySeparatorChar);
        // Only a file whose stem is "code" qualifies: "/x/remote-cli/code" matches, while
        // "/x/remote-cli/code-server" and "/x/bin/code" do not.
        if (!string.Equals(Path.GetFileNameWithoutExtension(normalizedPath), "code", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return normalizedPath.Contains(
            $"{Path.DirectorySeparatorChar}remote-cli{Path.DirectorySeparatorChar}",
            StringComparison.OrdinalIgnoreCase);
    }
}
