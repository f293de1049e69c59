namespace CalsaBex.Orleans;

/// <summary>
/// Primary grain interface for the Quavazo ledger.
/// </summary>
[Alias("CalsaBex.Orleans.IQuavazoGrain")]
public interface IQuavazoGrain : IGrainWithStringKey, IResettableGrain
{
    /// <summary>
    /// Records the tokens of a completed execution.
    /// </summary>
    [Alias("AddFromExecutionAsync")]
    Task AddFromExecutionAsync(string executionMessageId, string heroId, long tokenCount, DateTime completedAtUtc);

    /// <summary>
    /// Reports the current presence of heroes.
    /// </summary>
    [Alias("ReportPresenceAsync")]
    Task ReportPresenceAsync(QuavazoPresenceReportRequest request);

    /// <summary>
    /// Grants a reward and returns the updated snapshot.
    /// </summary>
    [Alias("GrantRewardAsync")]
    Task<QuavazoSnapshot> GrantRewardAsync(QuavazoRewardGrantRequest request);

    /// <summary>
    /// Sets the public balance directly rather than by adding to it, and returns the resulting
    /// snapshot.
    /// </summary>
    [Alias("SetDebugBalancesAsync")]
    Task<QuavazoSnapshot> SetDebugBalancesAsync(long publicBalance, DateTime occurredAtUtc);

    /// <summary>
    /// Reconciles the hero bindings described by the request and returns the outcome.
    /// </summary>
    [Alias("ReconcileHeroBindingsAsync")]
    Task<QuavazoHeroBindingReconciliationResult> ReconcileHeroBindingsAsync(
        QuavazoHeroBindingReconciliationRequest request);

    /// <summary>
    /// Reads the snapshot for the ledger keyed by this grain, not for a chosen user.
    /// </summary>
    [Alias("GetSnapshotAsync")]
    Task<QuavazoSnapshot> GetSnapshotAsync();

    /// <summary>
    /// Reads a Quavazo snapshot for a specific user.
    /// </summary>
    [Alias("GetSnapshotForUserAsync")]
    Task<QuavazoSnapshot> GetSnapshotForUserAsync(string userId);

    /// <summary>
    /// Pays the draws of one game round from the public pool, once per round id.
    /// </summary>
    [Alias("TryApplyRoundSettlementAsync")]
    Task<QuavazoRoundSettlementResult> TryApplyRoundSettlementAsync(QuavazoRoundSettlementRequest request);

    /// <summary>
    /// Charges a Hero's bound balance for one probe, once per probe id.
    /// </summary>
    [Alias("TryConsumeHeroBoundPowerAsync")]
    Task<QuavazoConsumeResult> TryConsumeHeroBoundPowerAsync(string heroId, string probeId, long amount, DateTime occurredAtUtc);
}
