/*
 * One rung of a reward ladder: a threshold and the amount it pays.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DailyAchievementRewardStepDto
{
    [Id(0)] public int Threshold { get; set; }
    [Id(1)] public long RewardAmount { get; set; }
}
