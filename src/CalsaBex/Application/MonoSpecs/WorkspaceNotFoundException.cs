namespace CalsaBex.Application.MonoSpecs;

/// <summary>
/// Exception thrown when the workspace file cannot be found at the specified path.
/// </summary>
public class WorkspaceNotFoundException : Exception
{
    /// <summary>
    /// Gets the path to the workspace file that was not found.
    /// </summary>
    public string WorkspacePath { get; }

    /// <summary>
    /// Gets the path to the project directory.
    /// </summary>
    public string ProjectPath { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkspaceNotFoundException"/> class.
    /// </summary>
    /// <param name="workspacePath">The path to the workspace file.</param>
    /// <param name="projectPath">The path to the project directory.</param>
    public WorkspaceNotFoundException(string workspacePath, string projectPath)
        : base($"Workspace file not found: {workspacePath} (project path: {projectPath})")
    {
        // The message holds both the resolved workspace path and the project path, so a failed
        // relative lookup shows which base directory was used.
        WorkspacePath = workspacePath;
        ProjectPath = projectPath;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkspaceNotFoundException"/> class
    /// with a specified error message and inner exception.
    /// </summary>
    /// <param name="workspacePath">The path to the workspace file.</param>
    /// <param name="projectPath">The path to the project directory.</param>
    /// <param name="innerException">The inner exception.</param>
    public WorkspaceNotFoundException(string workspacePath, string projectPath, Exception innerException)
        : base($"Workspace file not found: {workspacePath} (project path: {projectPath})", innerException)
    {
        // Also used when the file exists but reading it fails, so the inner exception tells a read
        // error apart from a missing file.
        WorkspacePath = workspacePath;
        ProjectPath = projectPath;
    }
}
