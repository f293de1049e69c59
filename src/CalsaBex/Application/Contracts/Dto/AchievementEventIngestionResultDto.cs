/*
 * Serializable result of ingesting an achievement event; both the daily and global snapshots start
 * non-null.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class AchievementEventIngestionResultDto
{
    [Id(0)] public DailyAchievementSnapshotDto Daily { get; set; } = new();
    [Id(1)] public GlobalAchievementSnapshotDto Global { get; set; } = new();
}
