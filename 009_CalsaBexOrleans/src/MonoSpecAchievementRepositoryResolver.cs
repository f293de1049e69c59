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
}
