/*
 * Resolves and checks Saga paths: project paths have every link followed, links at the .tallatia
 * or sagas level are refused, and links below sagas must land inside a given root. Violations
 * throw PCode.Saga.UnsafePath, which callers catch by that code.
 */
using Volo.Abp;

namespace CalsaBex.Application.Services;

/// <summary>
/// Resolves a registered project's Saga paths while keeping every path a symlink or Windows reparse point
/// may introduce inside the project's current <c>.tallatia/sagas</c> directory.
/// </summary>
internal static class SagaPathContainment
{
    public static string? ResolveSagaRoot(string projectPath)
    {
        var projectRoot = ResolveProjectPath(projectPath);
        var tallatia = Path.Combine(projectRoot, ".tallatia");
        var sagasPath = Path.Combine(tallatia, "sagas");
        // FileInfo.LinkTarget also reports directory links, so either level being a link is
        // refused even if it points inside the project.
        if (new FileInfo(tallatia).LinkTarget is not null ||
            new FileInfo(sagasPath).LinkTarget is not null)
        {
            throw UnsafePath();
        }
        return Directory.Exists(sagasPath) ? sagasPath : null;
    }

    public static string ResolveProjectPath(string projectPath)
    {
        var root = Path.GetFullPath(projectPath);
        var filesystemRoot = Path.GetPathRoot(root)!;
        var segments = root[filesystemRoot.Length..]
            .Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
        var current = filesystemRoot;
        // Later segments are appended to each resolved target: with /home/u linked to /data/u,
        // /home/u/proj becomes /data/u/proj.
        foreach (var segment in segments)
        {
            current = Path.Combine(current, segment);
            var entry = new DirectoryInfo(current);
            if (entry.LinkTarget is not null)
            {
                var target = entry.ResolveLinkTarget(returnFinalTarget: true)?.FullName;
                if (target is null)
                {
                    throw UnsafePath();
                }
                current = target;
            }
        }
        return Path.TrimEndingDirectorySeparator(current);
    }

    public static string ContainedPath(string project, string root, params string[] segments)
    {
        var current = project;
        string[] traversed = [".tallatia", "sagas", .. segments];
        for (var index = 0; index < traversed.Length; index++)
        {
            current = Path.Combine(current, traversed[index]);
            var entry = new FileInfo(current);
            if (entry.LinkTarget is not null)
            {
                var target = entry.ResolveLinkTarget(returnFinalTarget: true)?.FullName;
                // Links at .tallatia or sagas (index 0 or 1) are refused outright; deeper ones
                // must resolve inside root, and the final path is checked again below.
                if (target is null || index < 2 || !Inside(root, target))
                {
                    throw UnsafePath();
                }
                current = target;
            }
        }
        if (!Inside(root, current))
        {
            throw UnsafePath();
        }
        return current;
    }

    private static bool Inside(string root, string candidate)
    {
        // Example: root /p/.tallatia/sagas and candidate /p/.tallatia/x give ../x, which is
        // outside; a rooted result means another drive, and a candidate equal to root gives "."
        // and counts as inside.
        var relative = Path.GetRelativePath(root, candidate);
        return !Path.IsPathRooted(relative) &&
               relative != ".." &&
               !relative.StartsWith($"..{Path.DirectorySeparatorChar}", StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns rather than throws the exception, so each caller's throw statement keeps the flow
    /// visible.
    /// </summary>
    private static BusinessException UnsafePath() =>
        new("PCode.Saga.UnsafePath",
            "Saga path resolves outside the registered project's Saga root.");
}
