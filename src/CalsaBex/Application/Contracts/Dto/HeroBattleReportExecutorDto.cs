/*
 * Totals for one executor type: heroes and active heroes, executions, tool calls, tokens and
 * duration in milliseconds.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportExecutorDto
{
    [Id(0)] public string ExecutorType { get; set; } = string.Empty;
    [Id(1)] public int HeroCount { get; set; }
    [Id(2)] public int ActiveHeroCount { get; set; }
    [Id(3)] public int ExecutionCount { get; set; }
    [Id(4)] public int ToolCallCount { get; set; }
    [Id(5)] public long TotalTokens { get; set; }
    [Id(6)] public long TotalDurationMs { get; set; }
}
