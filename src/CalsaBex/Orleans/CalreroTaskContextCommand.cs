using System.Collections.Generic;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// CalreroTask context needed for building the prompt when starting a run.
/// Passed through the grain RPC call so the grain can build the full prompt.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.CalreroTaskContextCommand")]
public record CalreroTaskContextCommand
{
    /// <summary>Primary project ID (single-project or multi-project orchestration).</summary>
    [Id(0)] public required ProjectId ProjectId { get; init; }

    /// <summary>Repository path on disk for the project.</summary>
    [Id(1)] public string? RepositoryPath { get; init; }

    /// <summary>Multiple project IDs for multi-project orchestration.</summary>
    [Id(2)] public List<ProjectId>? ProjectIds { get; init; }

    /// <summary>Task/Proposal/Activity target discriminator.</summary>
    [Id(3)] public string? TargetType { get; init; }

    /// <summary>Vault ID for multi-project orchestration data paths.</summary>
    [Id(4)] public string? VaultId { get; init; }
}
