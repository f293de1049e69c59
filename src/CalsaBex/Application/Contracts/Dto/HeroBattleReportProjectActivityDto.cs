/*
 * One project's activity on the report day: id, name, activity count, sessions, proposals, and
 * assisted tasks completed and failed. It also gives its activity share as a double.
 */
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportProjectActivityDto
{
    [Id(0)] public string ProjectId { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public int ActivityCount { get; set; }
    [Id(3)] public int SessionCreatedCount { get; set; }
    [Id(4)] public int ProposalCount { get; set; }
    [Id(5)] public int AssistanceCompletedCount { get; set; }
    [Id(6)] public int AssistanceFailedCount { get; set; }
    [Id(7)] public double ActivityShare { get; set; }
}
