namespace TallaTia.Libs.Git;

/// <summary>
/// Describes a single path reported by <c>git status --porcelain=v2</c>.
/// </summary>
/// <param name="Path">The current path.</param>
/// <param name="OriginalPath">The previous path for rename or copy operations.</param>
/// <param name="IndexChange">The staged change classification.</param>
/// <param name="WorkingTreeChange">The unstaged change classification.</param>
public sealed record GitStatusEntry(
    string Path,
    string? OriginalPath,
    GitChangeKind IndexChange,
    GitChangeKind WorkingTreeChange)
{
    /// <summary>
    /// Gets a value indicating whether the entry contributes staged changes.
    /// </summary>
    public bool IsStaged => IndexChange is not GitChangeKind.None and not GitChangeKind.Untracked;

    /// <summary>
    /// Gets a value indicating whether the entry contributes unstaged changes.
    /// </summary>
    public bool IsUnstaged => WorkingTreeChange is not GitChangeKind.None;
}
