namespace CalsaBex.Application.MonoSpecs;

/// <summary>
/// Service interface for parsing VS Code workspace JSON files.
/// Extracts folder paths from workspace files to identify external repositories.
/// </summary>
public interface IWorkspaceParser
{
    /// <summary>
    /// Parses a VS Code workspace file and extracts folder paths.
    /// </summary>
    /// <param name="projectPath">The absolute path to the project directory.</param>
    /// <param name="workspaceRelativePath">The relative path to the workspace file from the project directory.</param>
    /// <returns>A task that returns the parsed workspace result containing folder paths and warnings.</returns>
    /// <exception cref="InvalidWorkspaceJsonException">Thrown when the workspace file contains invalid JSON.</exception>
    Task<WorkspaceLoadResult> ParseAsync(string projectPath, string workspaceRelativePath);
}
