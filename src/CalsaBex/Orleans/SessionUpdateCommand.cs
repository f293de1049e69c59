/*
 * Immutable record of session fields to update, serialized by Orleans through each property's
 * numeric Id; every member is optional.
 */
using System.Text.Json.Serialization;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Silo-local command for updating session fields.
/// </summary>
[GenerateSerializer, Alias("CalsaBex.Orleans.SessionUpdateCommand")]
public record SessionUpdateCommand
{
    [Id(0)] public string? Title { get; init; }
    [Id(1)] public string? Description { get; init; }
    [Id(2)] public string? Metadata { get; init; }
    [Id(3)] public SessionStatus? Status { get; init; }
    /// <summary>
    /// This is false when the initializer leaves it unset.
    /// </summary>
    [Id(4)] public bool SuppressSessionUpdatedBroadcast { get; init; }
    [Id(5)] public string? ProposalName { get; init; }
}
