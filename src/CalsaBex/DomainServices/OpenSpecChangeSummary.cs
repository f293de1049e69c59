namespace CalsaBex.DomainServices;

/// <summary>
/// OpenSpec change metadata.
/// </summary>
public sealed record OpenSpecChangeSummary(
    string Title,
    string Summary,
    bool HasProposalFile,
    IReadOnlyList<string> Files);
