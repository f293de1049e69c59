using System.Text.Json.Serialization;

namespace CalsaBex.Application.MonoSpecs;

/// <summary>
/// Represents a workspace folder with a path and optional display name.
/// Used for parsing VS Code workspace JSON files.
/// </summary>
public class WorkspaceFolder
{
    /// <summary>
    /// Gets or sets the folder path (can be relative or absolute).
    /// </summary>
    [JsonPropertyName("path")]
    public string? Path { get; set; }

    /// <summary>
    /// Gets or sets the display name of the folder.
    /// This is optional and VS Code can infer it from the path.
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }
}
