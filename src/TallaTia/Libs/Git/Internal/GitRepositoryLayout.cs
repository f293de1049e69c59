/*
 * Reads repository metadata straight from the file system instead of running git.
 * ResolveGitDirectory finds the git directory behind a working tree, handling either a .git
 * directory or a .git file that holds a "gitdir:" pointer, as linked worktrees use.
 * IsRepositoryRoot and ReadHeadBranch both build on it, the latter reading the branch named in the
 * HEAD file.
 */
namespace TallaTia.Libs.Git.Internal;

/// <summary>
/// Resolves repository metadata without parsing localized git output.
/// </summary>
internal static class GitRepositoryLayout
{
    private const string GitDirPrefix = "gitdir:";
    private const string RefPrefix = "ref:";
    private const string HeadsPrefix = "refs/heads/";

    /// <summary>
    /// Only the given path itself is checked, so a subfolder of a repository returns false; the git
    /// directory must also contain a HEAD file.
    /// </summary>
    public static bool IsRepositoryRoot(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        var gitDirectory = ResolveGitDirectory(path);
        return gitDirectory is not null && File.Exists(Path.Combine(gitDirectory, "HEAD"));
    }

    public static string? ResolveGitDirectory(string repositoryPath)
    {
        var fullPath = Path.GetFullPath(repositoryPath);
        var dotGitPath = Path.Combine(fullPath, ".git");

        if (Directory.Exists(dotGitPath))
        {
            return dotGitPath;
        }

        if (!File.Exists(dotGitPath))
        {
            return null;
        }

        string content;
        try
        {
            content = File.ReadAllText(dotGitPath).Trim();
        }
        catch (IOException)
        {
            return null;
        }

        if (!content.StartsWith(GitDirPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // A relative pointer is resolved against the working tree folder: "gitdir:
        // ../main/.git/worktrees/feat" read from /src/feat gives /src/main/.git/worktrees/feat.
        var target = content[GitDirPrefix.Length..].Trim();
        var resolved = Path.IsPathRooted(target)
            ? target
            : Path.GetFullPath(Path.Combine(fullPath, target));

        // A pointer to a missing directory gives null, just as when there is no .git at all.
        return Directory.Exists(resolved) ? resolved : null;
    }

    public static string? ReadHeadBranch(string repositoryPath)
    {
        var gitDirectory = ResolveGitDirectory(repositoryPath);
        if (gitDirectory is null)
        {
            return null;
        }

        var headPath = Path.Combine(gitDirectory, "HEAD");
        if (!File.Exists(headPath))
        {
            return null;
        }

        string content;
        try
        {
            content = File.ReadAllText(headPath).Trim();
        }
        catch (IOException)
        {
            return null;
        }

        // A HEAD without "ref:" holds a commit id, meaning HEAD is detached; that case is reported
        // as the literal "HEAD".
        if (!content.StartsWith(RefPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return "HEAD";
        }

        var reference = content[RefPrefix.Length..].Trim();
        // Branch refs lose the refs/heads/ prefix, so "ref: refs/heads/main" gives "main"; any
        // other ref is returned whole.
        return reference.StartsWith(HeadsPrefix, StringComparison.OrdinalIgnoreCase)
            ? reference[HeadsPrefix.Length..]
            : reference;
    }
}
