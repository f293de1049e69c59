using System.Diagnostics.CodeAnalysis;
namespace CalsaBex.ClaudeHelper.AI.Models;
/// <summary>
/// Represents a tool definition that can be provided to AI providers.
/// This is compatible with OpenAI's function calling specification.
/// </summary>
[ExcludeFromCodeCoverage]
public record AITool
{
    /// <summary>
    /// The unique name of the tool.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Human-readable description of what the tool does.
    /// Used by the AI model to decide when to call this tool.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// JSON schema defining the parameters this tool accepts.
    /// </summary>
    public object? Parameters { get; init; }
}
