namespace CalsaBex.ClaudeHelper.Prompts;

/// <summary>
/// Statistics for prompt loading process.
/// </summary>
public class PromptLoaderStatistics
{
    /// <summary>
    /// Total number of prompts loaded.
    /// </summary>
    public int TotalLoaded { get; set; }

    /// <summary>
    /// Number of metadata files found.
    /// </summary>
    public int MetadataFiles { get; set; }

    /// <summary>
    /// Number of template files found.
    /// </summary>
    public int TemplateFiles { get; set; }

    /// <summary>
    /// Number of metadata files successfully linked to templates.
    /// </summary>
    public int SuccessfullyLinked { get; set; }

    /// <summary>
    /// Number of orphaned metadata files.
    /// </summary>
    public int OrphanedMetadata { get; set; }

    /// <summary>
    /// Number of orphaned template files.
    /// </summary>
    public int OrphanedTemplates { get; set; }

    /// <summary>
    /// List of validation errors encountered.
    /// </summary>
    public List<string> ValidationErrors { get; set; } = new();
}
