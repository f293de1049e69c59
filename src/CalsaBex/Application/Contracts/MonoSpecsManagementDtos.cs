/*
 * Carries a request to scan a root path for git repositories, and the response that lists the
 * repositories found or gives an error message. The scan is bounded by depth, hidden-folder
 * exclusion, exclude patterns and a per-level folder cap.
 */
namespace CalsaBex.Application.Contracts;

public class ScanGitReposRequestDto
{
    public string RootPath { get; set; } = string.Empty;
    public int MaxDepth { get; set; } = 3;
    public bool ExcludeHidden { get; set; } = true;
    public string[]? ExcludePatterns { get; set; }
    public int MaxFoldersPerLevel { get; set; } = 1000;
}

public class ScanGitReposResponseDto
{
    public bool Success { get; set; }
    public List<GitRepoDto> Repositories { get; set; } = new();
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Computed from the list on each read, so it follows any change to Repositories and cannot be
    /// set on its own.
    /// </summary>
    public int TotalCount => Repositories.Count;
}

public class GitRepoDto
{
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public string RelativePath { get; set; } = string.Empty;
    public bool IsMonoSpecs { get; set; }
}
