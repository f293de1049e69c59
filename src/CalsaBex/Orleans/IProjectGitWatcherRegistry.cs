using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Registers, updates and removes the git-state watchers of a local project.
/// </summary>
internal interface IProjectGitWatcherRegistry
{
    /// <summary>
    /// A single call covers both first registration and later changes for the same project.
    /// </summary>
    void RegisterOrUpdate(
        ProjectId projectId,
        string projectRootPath,
        IReadOnlyDictionary<string, string> repositoryRoots);

    void Remove(ProjectId projectId);
}
