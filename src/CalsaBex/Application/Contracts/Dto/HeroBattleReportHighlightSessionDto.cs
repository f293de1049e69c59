/*
 * A session singled out in the activity summary: id, title, and optional code, type and proposal
 * name. It also holds activity and completed-assistance counts, proposal executions and the last
 * activity time in UTC.
 */
using System;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportHighlightSessionDto
{
    [Id(0)] public string SessionId { get; set; } = string.Empty;
    [Id(1)] public string Title { get; set; } = string.Empty;
    [Id(2)] public string? SessionCode { get; set; }
    [Id(3)] public string? SessionType { get; set; }
    [Id(4)] public string? ProposalName { get; set; }
    [Id(5)] public int ActivityCount { get; set; }
    [Id(6)] public int CompletedAssistanceCount { get; set; }
    [Id(7)] public long ProposalExecutedCount { get; set; }
    [Id(8)] public DateTime? LastActivityAtUtc { get; set; }
}
