using System.Text.Json.Serialization;

namespace CalsaBex.Application.MonoSpecs;

/// <summary>
/// Represents the root object of a VS Code workspace JSON file.
/// </summary>
public class WorkspaceFile
{
    /// <summary>
    /// Gets or sets the list of workspace folders.
    /// </summary>
    [JsonPropertyName("folders")]
    public List<WorkspaceFolder>? Folders { get; set; }
}
