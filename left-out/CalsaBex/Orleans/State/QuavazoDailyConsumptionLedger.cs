using Orleans;

namespace CalsaBex.Orleans.State;

/// <summary>
/// Grain-owned state for a user's daily Quavazo auto-growth consumption tracking.
///
/// Tracks consumed auto-growth amount for the current UTC day.
/// </summary>
[GenerateSerializer, Alias("PCode.Orleans.State.QuavazoDailyConsumptionLedger")]
public class QuavazoDailyConsumptionLedger
{
    /// <summary>
    /// Gets or sets the UTC date key for the current day.
    /// </summary>
    [Id(0)]
    public string TodayKeyUtc { get; set; } = "";

    /// <summary>
    /// Gets or sets the total auto-growth amount consumed today.
    /// </summary>
    [Id(1)]
    public long ConsumedToday { get; set; }
}
