using System.Collections.Generic;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Represents an item to be imported as a proposal.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.ProposalImportItem")]
public record ProposalImportItem
{
    /// <summary>The proposal name/identifier.</summary>
    [Id(0)]
    public required string ProposalName { get; init; }

    /// <summary>The proposal title.</summary>
    [Id(1)]
    public required string Title { get; init; } = string.Empty;

    /// <summary>Optional description content.</summary>
    [Id(2)]
    public string? Description { get; init; }

    /// <summary>Optional metadata JSON string.</summary>
    [Id(3)]
    public string? Metadata { get; init; }
}

/// <summary>
/// Command for importing proposals to a project.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.ProposalImportCommand")]
public record ProposalImportCommand
{
    /// <summary>The target project identifier.</summary>
    [Id(0)]
    public required ProjectId ProjectId { get; init; }

    /// <summary>The proposals to import.</summary>
    [Id(1)]
    public required IReadOnlyList<ProposalImportItem> Items { get; init; } = System.Array.Empty<ProposalImportItem>();
}

/// <summary>
/// Initial message that starts a task in a session; optional fields left null carry no helper,
/// prompt, location, project or image details.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.CalreroTaskInitialMessageCommand")]
public record CalreroTaskInitialMessageCommand
{
    [Id(0)]
    public required SessionId SessionId { get; init; }

    /// <summary>
    /// The empty default never applies, because required forces callers to set Content.
    /// </summary>
    [Id(1)]
    public required string Content { get; init; } = string.Empty;

    [Id(2)]
    public string? HeroId { get; init; }

    /// <summary>
    /// Id 3 is skipped, so it stays free here; reusing it would misread payloads from peers that
    /// still write field 3.
    /// </summary>
    [Id(4)]
    public string? PromptId { get; init; }

    [Id(5)]
    public string? RepositoryPath { get; init; }

    [Id(6)]
    public string? WorkingDirectory { get; init; }

    /// <summary>
    /// Null means no delay was requested; the field does not restrict sign or range.
    /// </summary>
    [Id(7)]
    public int? DispatchDelayMilliseconds { get; init; }

    /// <summary>
    /// Held as a plain string, unlike the typed ProjectId in ProposalImportCommand.
    /// </summary>
    [Id(8)]
    public string? ProjectId { get; init; }

    [Id(9)]
    public string? ProjectName { get; init; }

    [Id(10)]
    public string? ProjectPath { get; init; }

    [Id(11)]
    public string? ImageRefsJson { get; init; }
}
