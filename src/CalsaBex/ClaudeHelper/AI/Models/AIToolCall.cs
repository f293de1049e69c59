using System.Diagnostics.CodeAnalysis;
namespace CalsaBex.ClaudeHelper.AI.Models;
/// <summary>
/// Represents a tool call requested by the AI model.
/// This is compatible with OpenAI's function calling response format.
/// </summary>
[ExcludeFromCodeCoverage]
public record AIToolCall
{
    /// <summary>
    /// The unique identifier for this tool call.
    /// Used to associate tool results back to the call.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// The name of the tool being called.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// The arguments passed to the tool, as a JSON string.
    /// </summary>
    public string? Arguments { get; init; }
}
