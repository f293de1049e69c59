/*
 * Immutable record of inputs for creating a session of a given SessionType, serialized by Orleans
 * through each property's numeric Id.
 */
using System.Text.Json.Serialization;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Silo-local command for creating a session-like aggregate.
/// </summary>
[GenerateSerializer, Alias("CalsaBex.Orleans.SessionCreateCommand")]
public record SessionCreateCommand
{
    [Id(0)] public required ProjectId ProjectId { get; init; }
    [Id(1)] public required string Title { get; init; } = string.Empty;
    [Id(2)] public required SessionType Type { get; init; }
    [Id(3)] public string? Description { get; init; }
    [Id(4)] public string? ChiefComplaint { get; init; }
    /// <summary>
    /// Ids need not be contiguous or follow declaration order, and changing an existing Id alters
    /// the wire format.
    /// </summary>
    [Id(7)] public string? WorkingDirectory { get; init; }
    [Id(8)] public string? Metadata { get; init; }
    [Id(9)] public SessionId? PreferredSessionId { get; init; }
}
