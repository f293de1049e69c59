namespace CalsaBex.Application.MonoSpecs;

/// <summary>
/// Service for deriving MonoSpecsRepositoryConfig from folder paths.
/// Parses folder paths to extract repository information, following kebab-case naming convention.
/// </summary>
public class RepositoryDeriver : IRepositoryDeriver
{
    /// <summary>
    /// Default GitHub organization used when none is specified.
    /// </summary>
    private const string DefaultGithubOrg = "TallaTia-org";

    /// <summary>
    /// Derives a MonoSpecsRepositoryConfig from a folder path.
    /// </summary>
    /// <param name="folderPath">The folder path from workspace.json.</param>
    /// <param name="githubOrg">The GitHub organization to use for URL derivation. If empty, uses default org.</param>
    /// <returns>A derived MonoSpecsRepositoryConfig instance.</returns>
    public MonoSpecsRepositoryConfig DeriveRepository(string folderPath, string githubOrg)
    {
        // Use provided GitHub org or fall back to default
        var effectiveOrg = string.IsNullOrWhiteSpace(githubOrg) ? DefaultGithubOrg : githubOrg;

        // Get repository name from path (last segment)
        var repoName = GetRepoNameFromPath(folderPath);

        // Generate URL in HTTPS format
        var url = DeriveUrl(effectiveOrg, repoName);

        // Generate display name (replace dashes with spaces)
        var displayName = DeriveDisplayName(repoName);

        return new MonoSpecsRepositoryConfig
        {
            Path = folderPath,
            Url = url,
            DisplayName = displayName
        };
    }

    /// <summary>
    /// Extracts the repository name from a folder path.
    /// Gets the last segment after the last '/'.
    /// </summary>
    /// <param name="path">The folder path (may use Unix '/' or Windows '\' separators).</param>
    /// <returns>The repository name.</returns>
    private static string GetRepoNameFromPath(string path)
    {
        // Normalize path separators and find last segment
        var normalizedPath = path.Replace('\\', '/').TrimEnd('/');
        // After normalizing, a Windows path like "..\\PCode.Models" splits the same way as
        // "../PCode.Models", giving "PCode.Models".
        var lastSlashIndex = normalizedPath.LastIndexOf('/');

        // Trailing separators are trimmed first, so "../repo/" gives "repo". With no separator
        // left ("repo"), the trimmed path itself is the repository name.
        if (lastSlashIndex < 0 || lastSlashIndex >= normalizedPath.Length - 1)
        {
            // A path made only of separators trims to empty, so the original path is returned
            // in that case.
            return normalizedPath.Length > 0 ? normalizedPath : path;
        }

        return normalizedPath[(lastSlashIndex + 1)..];
    }

    /// <summary>
    /// Derives the GitHub URL from organization and repository name.
    /// Always uses HTTPS format for security.
    /// </summary>
    /// <param name="githubOrg">The GitHub organization.</param>
    /// <param name="repoName">The repository name.</param>
    /// <returns>The HTTPS URL.</returns>
    private static string DeriveUrl(string githubOrg, string repoName)
    {
        return $"https://github.com/{githubOrg}/{repoName}.git";
    }

    /// <summary>
    /// Derives a human-readable display name from the repository name.
    /// Replaces dashes with spaces for better readability.
    /// </summary>
    /// <param name="repoName">The repository name (kebab-case).</param>
    /// <returns>The display name with spaces instead of dashes.</returns>
    private static string DeriveDisplayName(string repoName)
    {
        // Only dashes change and case is kept: "pcode-models" becomes "pcode models".
        return repoName.Replace('-', ' ');
    }
}
