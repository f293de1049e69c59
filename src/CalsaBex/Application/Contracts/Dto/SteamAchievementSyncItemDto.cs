/*
 * Reports the sync result for one achievement pair: local and Steam ids, whether it was skipped or
 * succeeded, and an error summary string that defaults to empty.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SteamAchievementSyncItemDto
{
    [Id(0)] public string LocalAchievementId { get; set; } = string.Empty;
    [Id(1)] public string SteamAchievementId { get; set; } = string.Empty;
    [Id(2)] public bool Skipped { get; set; }
    [Id(3)] public string ErrorSummary { get; set; } = string.Empty;
    [Id(4)] public bool Succeeded { get; set; }
}
