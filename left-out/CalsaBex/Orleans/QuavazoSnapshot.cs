/*
 * Orleans-serializable snapshot of balances, update time, viewer auto-growth status and a daily
 * consumed amount keyed by UTC day.
 */
namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("PCode.Orleans.QuavazoSnapshot")]
public sealed class QuavazoSnapshot
{
    /// <summary>
    /// Id numbers identify fields in serialized data, not their order; changing one breaks reading
    /// stored snapshots.
    /// </summary>
    [Id(0)]
    public long PublicBalance { get; set; }

    [Id(3)]
    public long AccumulatedTotalBalance { get; set; }

    [Id(2)]
    public DateTime? UpdatedAtUtc { get; set; }

    /// <summary>
    /// Starts as a new instance, so it is not null on construction.
    /// </summary>
    [Id(4)]
    public QuavazoViewerAutoGrowthStatus ViewerAutoGrowth { get; set; } = new();

    [Id(5)]
    public long DailyConsumedAmount { get; set; }

    [Id(6)]
    public string? TodayKeyUtc { get; set; }
}
