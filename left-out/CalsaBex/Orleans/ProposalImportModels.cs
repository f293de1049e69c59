/*
 * Describes a proposal import: a command holding a project's markdown proposal definitions, and a
 * per-proposal result recording whether it started, was skipped or failed.
 */
using MessagePack;
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
public sealed record ProposalImportCommand(
    CalsaBex.Models.ProjectId ProjectId,
    IReadOnlyList<ProposalImportItem> Items);

[GenerateSerializer]
[Immutable]
public sealed record ProposalImportItem(
    string ProposalName,
    string MarkdownFileName,
    string ProposalDefinitionMarkdown);

[GenerateSerializer]
public enum ProposalImportEntryStatus
{
    /// <summary>
    /// Explicit values fix how each status is serialized, so renumbering would change the meaning
    /// of stored results.
    /// </summary>
    Started = 0,
    Skipped = 1,
    Failed = 2
}

[GenerateSerializer]
public sealed record ProposalImportEntryResult(
    string ProposalName,
    ProposalImportEntryStatus Status,
    SessionCreationResult? Session = null,
    string? Message = null)
{
    /// <summary>
    /// Derived from Status, so MessagePack skips it.
    /// </summary>
    [IgnoreMember]
    public bool IsSkipped => Status == ProposalImportEntryStatus.Skipped;

    [IgnoreMember]
    public bool IsFailed => Status == ProposalImportEntryStatus.Failed;

    [IgnoreMember]
    public bool IsStarted => Status == ProposalImportEntryStatus.Started;
}
