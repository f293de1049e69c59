using CalsaBex.DomainServices;

namespace CalsaBex.Data.LinqToDb;

/// <summary>
/// Explicit skip diagnostic for secondary stores without approved managed reset paths.
/// </summary>
internal sealed class SkippedSecondaryStoresResetTarget : ISystemResetTarget
{
    internal static readonly IReadOnlyList<(string Store, string Reason)> SkippedStores =
    [
        (
            "hero-history",
            "No managed shard enumeration or delete; direct file deletion is unsafe while open."
        ),
        (
            "hero-execution-statistics",
            "No managed shard enumeration or delete; direct file deletion is unsafe while open."
        ),
        (
            "historical-timeline",
            "No managed shard enumeration or delete; direct file deletion is unsafe while open."
        ),
        (
            "quavazo-statistics",
            "Single database without a managed delete path; direct file deletion is unsafe while open."
        ),
        (
            "calrero-input",
            "Single database without a managed delete path; direct file deletion is unsafe while open."
        )
    ];

    public string Name => "secondary-stores";

    public SystemResetTargetKind Kind => SystemResetTargetKind.Database;

    public Task<SystemResetTargetOutcome> ResetAsync(CancellationToken cancellationToken)
    {
        string stores = string.Join(", ", SkippedStores.Select(item => item.Store));
        return Task.FromResult(new SystemResetTargetOutcome(
            SystemResetTargetStatus.Skipped,
            0,
            $"Stores not reset (no managed reset path): {stores}"));
    }
}
