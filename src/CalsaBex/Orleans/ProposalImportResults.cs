/*
 * Orleans-serializable records for a proposal import: each entry holds one proposal's name,
 * status, optional session and optional message, and ProposalImportResult collects the entries.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.ProposalImportEntryResult")]
public record ProposalImportEntryResult
{
    /// <summary>
    /// Orleans identifies serialized fields by these Id values, so renumbering them breaks data
    /// already serialized.
    /// </summary>
    [Id(0)] public required string ProposalName { get; init; }
    [Id(1)] public required ProposalImportEntryStatus Status { get; init; }
    [Id(2)] public SessionCreationResult? Session { get; init; }
    [Id(3)] public string? Message { get; init; }
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.ProposalImportResult")]
public record ProposalImportResult
{
    [Id(0)]
    public required IReadOnlyList<ProposalImportEntryResult> Entries { get; init; } = Array.Empty<ProposalImportEntryResult>();
}
