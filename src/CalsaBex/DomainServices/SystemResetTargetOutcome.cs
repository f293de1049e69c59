namespace CalsaBex.DomainServices;

/// <summary>
/// Reset outcome and count for one target.
/// </summary>
public sealed record SystemResetTargetOutcome(
    SystemResetTargetStatus Status,
    int Count,
    string? Message);
