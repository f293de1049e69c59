/*
 * Immutable record of chat-session creation inputs, serialized by Orleans through each property's
 * numeric Id rather than its name.
 */
using System.Text.Json.Serialization;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Silo-local command for chat-session creation.
/// </summary>
[GenerateSerializer, Alias("CalsaBex.Orleans.ChatSessionCreateCommand")]
public record ChatSessionCreateCommand
{
    [Id(0)] public required ProjectId ProjectId { get; init; }
    /// <summary>
    /// The required modifier makes every object initializer set Title, so callers cannot leave it
    /// out.
    /// </summary>
    [Id(1)] public required string Title { get; init; } = string.Empty;
    [Id(2)] public bool IsDefaultTitle { get; init; }
    [Id(3)] public string? HeroId { get; init; }
    [Id(4)] public string? Metadata { get; init; }
    [Id(5)] public string? WorkingDirectory { get; init; }
}
