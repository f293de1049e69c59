using CalsaBex.Models;
using System;
using Orleans.Serialization;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Session creation result with initial session state
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.SessionCreationResult")]
public record SessionCreationResult
{
    /// <summary>
    /// Session ID
    /// </summary>
    [Id(0)]
    public required SessionId SessionId { get; init; }

    /// <summary>
    /// Project ID
    /// </summary>
    [Id(1)]
    public required ProjectId ProjectId { get; init; }

    /// <summary>
    /// Project name
    /// </summary>
    [Id(2)]
    public required string ProjectName { get; init; } = string.Empty;

    /// <summary>
    /// Project path
    /// </summary>
    [Id(3)]
    public required string ProjectPath { get; init; } = string.Empty;

    /// <summary>
    /// Session title
    /// </summary>
    [Id(4)]
    public required string Title { get; init; } = string.Empty;

    /// <summary>
    /// Session type
    /// </summary>
    [Id(5)]
    public required SessionType Type { get; init; }

    /// <summary>
    /// Session status
    /// </summary>
    [Id(6)]
    public required SessionStatus Status { get; init; }

    /// <summary>
    /// Session code
    /// </summary>
    [Id(7)]
    public required int Code { get; init; }

    /// <summary>
    /// Whether the session is active
    /// </summary>
    [Id(8)]
    public required bool IsActive { get; init; }

    /// <summary>
    /// Last active timestamp
    /// </summary>
    [Id(9)]
    public DateTime? LastActiveAt { get; init; }

    /// <summary>
    /// Description
    /// </summary>
    [Id(10)]
    public string? Description { get; init; }

    /// <summary>
    /// Chief complaint
    /// </summary>
    [Id(11)]
    public string? ChiefComplaint { get; init; }

    /// <summary>
    /// Proposal name
    /// </summary>
    [Id(12)]
    public string? ProposalName { get; init; }

    /// <summary>
    /// Working directory
    /// </summary>
    [Id(14)]
    public string? WorkingDirectory { get; init; }

    /// <summary>
    /// Metadata
    /// </summary>
    [Id(16)]
    public string? Metadata { get; init; }
}
