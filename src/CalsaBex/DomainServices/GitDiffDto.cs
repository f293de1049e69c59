namespace CalsaBex.DomainServices;

/// <summary>
/// The unified diff of one file, as git prints it; empty when the file has no change.
/// </summary>
public class GitDiffDto
{
    public string FilePath { get; set; } = string.Empty;

    public string Diff { get; set; } = string.Empty;
}
