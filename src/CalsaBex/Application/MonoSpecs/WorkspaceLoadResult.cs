namespace CalsaBex.Application.MonoSpecs;

/// <summary>
/// Represents the result of parsing a VS Code workspace file.
/// Contains both the parsed workspace data and any warnings encountered during parsing.
/// </summary>
public class WorkspaceLoadResult
{
    /// <summary>
    /// Gets or sets the parsed workspace file.
    /// Contains the list of folders from the workspace.
    /// </summary>
    /// <value>The <see cref="WorkspaceFile"/> parsed from the JSON, or null if parsing failed.</value>
    public WorkspaceFile? WorkspaceFile { get; set; }

    /// <summary>
    /// Gets a value indicating whether the workspace was successfully loaded.
    /// </summary>
    /// <value>True if the workspace file was successfully parsed; otherwise, false.</value>
    public bool IsSuccess => WorkspaceFile != null;

    /// <summary>
    /// Gets the count of valid workspace folders.
    /// Valid folders have non-empty paths.
    /// </summary>
    /// <value>The number of folders with valid paths.</value>
    public int ValidFolderCount { get; set; }

    /// <summary>
    /// Gets a list of warnings encountered during parsing.
    /// Warnings may include skipped folders, empty paths, missing fields, etc.
    /// </summary>
    /// <value>A list of warning messages. Empty if no warnings occurred.</value>
    public List<string> Warnings { get; set; } = new();
}
