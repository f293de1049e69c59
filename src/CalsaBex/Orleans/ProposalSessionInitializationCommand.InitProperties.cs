using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Command for proposal session initialization.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.ProposalSessionInitializationCommand")]
public record ProposalSessionInitializationCommand
{
    /// <summary>
    /// Gets the session identifier.
    /// </summary>
    [Id(0)]
    public required SessionId SessionId { get; init; }

    /// <summary>
    /// Gets the session title.
    /// </summary>
    [Id(1)]
    public required string Title { get; init; } = string.Empty;

    /// <summary>
    /// Gets the chief complaint (problem description).
    /// </summary>
    [Id(2)]
    public required string ChiefComplaint { get; init; } = string.Empty;

    /// <summary>
    /// Gets the project path.
    /// </summary>
    [Id(3)]
    public required string ProjectPath { get; init; } = string.Empty;

    /// <summary>
    /// Gets whether the title is a default title.
    /// </summary>
    [Id(5)]
    public bool IsDefaultTitle { get; init; }

    /// <summary>
    /// Gets the original chief complaint.
    /// </summary>
    [Id(6)]
    public string? OriginalChiefComplaint { get; init; }

    /// <summary>
    /// Gets optional correlation ID for tracking.
    /// </summary>
    [Id(7)]
    public string? CorrelationId { get; init; }

    /// <summary>
    /// Gets the persisted session metadata snapshot.
    /// </summary>
    [Id(8)]
    public string? SessionMetadataSnapshot { get; init; }

    /// <summary>
    /// Gets the resolved proposal content language.
    /// </summary>
    [Id(9)]
    public string? ProposalContentLanguage { get; init; }

    /// <summary>
    /// Gets the 1-based attempt number for this bootstrap run.
    /// </summary>
    [Id(10)]
    public int Attempt { get; init; } = 1;

    /// <summary>
    /// Gets whether this is the final attempt.
    /// </summary>
    [Id(11)]
    public bool IsFinalAttempt { get; init; } = true;
}
