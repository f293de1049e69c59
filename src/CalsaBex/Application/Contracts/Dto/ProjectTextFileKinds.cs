namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Stable node kinds for project text file tree.
/// </summary>
public static class ProjectTextFileKinds
{
    /// <summary>
    /// Tree node kind strings compared literally by the client.
    /// </summary>
    public const string Directory = "directory";
    public const string File = "file";
}
