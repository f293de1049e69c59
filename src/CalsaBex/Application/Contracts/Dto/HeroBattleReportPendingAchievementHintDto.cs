/*
 * An achievement not yet unlocked, shown as a hint: its keys, goal type, progress against target,
 * the count remaining and a completion rate.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportPendingAchievementHintDto
{
    [Id(0)] public string CanonicalKey { get; set; } = string.Empty;
    [Id(1)] public string NameKey { get; set; } = string.Empty;
    [Id(2)] public string GoalType { get; set; } = string.Empty;
    [Id(3)] public int Progress { get; set; }
    [Id(4)] public int Target { get; set; }
    [Id(5)] public int RemainingCount { get; set; }
    [Id(6)] public double CompletionRate { get; set; }
}
