/*
 * Holds a project's last published Git snapshot, the set of repositories marked invalidated, and
 * whether the whole project is invalidated. Create builds the repository set with a comparer
 * chosen by the host OS, and Empty is the starting value with nothing published.
 */
using CalsaBex.Models;

namespace CalsaBex.Orleans;

internal sealed class ProjectGitPublishedState(
    ProjectGitSnapshot? snapshot,
    HashSet<string> invalidatedRepositories,
    bool isFullyInvalidated)
{
    internal ProjectGitSnapshot? Snapshot { get; } = snapshot;

    internal HashSet<string> InvalidatedRepositories { get; } = invalidatedRepositories;

    internal bool IsFullyInvalidated { get; } = isFullyInvalidated;

    internal static ProjectGitPublishedState Create(
        ProjectGitSnapshot? snapshot,
        IEnumerable<string> invalidatedRepositories,
        bool isFullyInvalidated)
    {
        // On Windows "Repo" and "repo" count as one repository; elsewhere they are two separate
        // entries.
        var comparer = OperatingSystem.IsWindows()
            ? StringComparer.OrdinalIgnoreCase
            : StringComparer.Ordinal;
        return new ProjectGitPublishedState(
            snapshot,
            new HashSet<string>(invalidatedRepositories, comparer),
            isFullyInvalidated);
    }

    /// <summary>
    /// A single shared instance: no snapshot, no invalidated repositories, not fully invalidated.
    /// </summary>
    internal static ProjectGitPublishedState Empty { get; } = Create(
        null,
        Array.Empty<string>(),
        false);
}
