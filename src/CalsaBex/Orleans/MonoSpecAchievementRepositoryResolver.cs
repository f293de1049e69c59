using CalsaBex.ClaudeHelper.Services;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Resolves the repository that a MonoSpec achievement event belongs to.
/// </summary>
internal static class MonoSpecAchievementRepositoryResolver
{
    /// <summary>
    /// Reduces a repository id, path or name to the repository name: the last segment of the
    /// path, with either kind of separator. Returns null when nothing is left.
    /// </summary>
    public static string? NormalizeRepositoryId(string? repositoryId)
    {
        if (string.IsNullOrWhiteSpace(repositoryId))
        {
            return null;
        }

        var normalized = repositoryId.Trim().Replace('\\', '/').TrimEnd('/');
        var lastSeparator = normalized.LastIndexOf('/');
        if (lastSeparator >= 0)
        {
            normalized = normalized[(lastSeparator + 1)..];
        }

        return normalized.Length == 0 ? null : normalized;
    }

    /// <summary>
    /// The repository an archive commits into: the auto-task dispatch repository when the session
    /// metadata names one, else the working directory, else the project. A target inside one of
    /// the project's MonoSpecs sub repositories resolves to that repository, any other target to
    /// the project's own repository. Not valid without a project path.
    /// </summary>
    public static async Task<(bool IsValid, string? RepositoryName)> ResolveArchiveIdentityAsync(
        IMonoSpecsService monoSpecsService,
        string? projectPath,
        string? workingDirectory,
        string? sessionMetadata)
    {
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            return (false, null);
        }

        var projectRoot = Path.GetFullPath(projectPath);
        var dispatchRepository = AutoTaskDispatchMetadata.Read(sessionMetadata)?.RepositoryPath;
        var target = !string.IsNullOrWhiteSpace(dispatchRepository)
            ? dispatchRepository
            : !string.IsNullOrWhiteSpace(workingDirectory) ? workingDirectory : projectRoot;
        target = Path.GetFullPath(Path.IsPathRooted(target) ? target : Path.Combine(projectRoot, target));

        foreach (var repository in await monoSpecsService.GetSubRepositoriesAsync(projectRoot))
        {
            if (string.IsNullOrWhiteSpace(repository.Path))
            {
                continue;
            }

            var repositoryPath = Path.GetFullPath(repository.Path).TrimEnd(Path.DirectorySeparatorChar);
            if (target.Equals(repositoryPath, StringComparison.Ordinal)
                || target.StartsWith(repositoryPath + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                var name = NormalizeRepositoryId(repository.Name) ?? NormalizeRepositoryId(repositoryPath);
                return (name is not null, name);
            }
        }

        var projectName = NormalizeRepositoryId(projectRoot);
        return (projectName is not null, projectName);
    }
}
