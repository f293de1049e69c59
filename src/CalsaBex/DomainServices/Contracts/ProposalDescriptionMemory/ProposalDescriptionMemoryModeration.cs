using CalsaBex.DomainServices.ProposalDescriptionMemory;

namespace CalsaBex.DomainServices.Contracts.ProposalDescriptionMemory;

/// <summary>
/// What to do with a learned example: confirm it as accepted, demote it back to candidate, or
/// purge it.
/// </summary>
public enum ProposalDescriptionMemoryModerationAction
{
    Confirm,
    Demote,
    Purge
}

public sealed class ProposalDescriptionMemoryModerationRequest
{
    public string ProjectPath { get; set; } = string.Empty;

    public string MemoryId { get; set; } = string.Empty;

    public ProposalDescriptionMemoryModerationAction Action { get; set; }
}

public sealed class ProposalDescriptionMemoryModerationResult
{
    public string ProjectKey { get; set; } = string.Empty;

    public string MemoryId { get; set; } = string.Empty;

    public ProposalDescriptionMemoryModerationAction Action { get; set; }

    public ProposalDescriptionMemoryEntryStatus PreviousStatus { get; set; }

    /// <summary>
    /// Null after a purge.
    /// </summary>
    public ProposalDescriptionMemoryEntryStatus? CurrentStatus { get; set; }

    public ProposalDescriptionMemoryProjectSnapshot Snapshot { get; set; } = new();

    public DateTime UpdatedAtUtc { get; set; }
}
