namespace CalsaBex.Application.MonoSpecs;

/// <summary>
/// Service interface for deriving repository configurations from folder paths.
/// Parses workspace folder paths to extract repository information.
/// </summary>
public interface IRepositoryDeriver
{
    /// <summary>
    /// Derives a MonoSpecsRepositoryConfig from a folder path.
    /// </summary>
    /// <param name="folderPath">The folder path from workspace.json (e.g., ../PCode.Models).</param>
    /// <param name="githubOrg">The GitHub organization to use for URL derivation (e.g., TallaTia-org).</param>
    /// <returns>A derived MonoSpecsRepositoryConfig instance.</returns>
    MonoSpecsRepositoryConfig DeriveRepository(string folderPath, string githubOrg);
}
