namespace TallaTia.Libs.Git;

/// <summary>
/// Describes the current branch and working-tree status.
/// </summary>
/// <param name="Branch">The current branch name.</param>
/// <param name="Entries">The parsed working-tree entries.</param>
public sealed record GitStatus(string Branch, IReadOnlyList<GitStatusEntry> Entries)
{
    /// <summary>
    /// Gets a value indicating whether the repository reports any dirty entries.
    /// </summary>
    public bool HasChanges => Entries.Count > 0;
}
