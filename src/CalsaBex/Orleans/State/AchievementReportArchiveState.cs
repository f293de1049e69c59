/*
 * Serializable holder for an optional archived report snapshot, which starts out null.
 */
namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.AchievementReportArchiveState")]
public sealed class AchievementReportArchiveState
{
    [Id(0)]
    public AchievementReportArchiveSnapshot? Snapshot { get; set; }
}
