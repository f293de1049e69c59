using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportHighlightSessionDto
{
    [Id(0)] public string SessionId { get; set; } = string.Empty;
    [Id(1)] public string Title { get; set; } = string.Empty;
    [Id(2)] public string SessionCode { get; set; } = string.Empty;
    [Id(3)] public string SessionType { get; set; } = string.Empty;
    [Id(4)] public string ProposalName { get; set; } = string.Empty;
    [Id(5)] public int ActivityCount { get; set; }
    [Id(6)] public int CompletedAssistanceCount { get; set; }
    [Id(7)] public int ProposalExecutedCount { get; set; }
    [Id(8)] public DateTime? LastActivityAtUtc { get; set; }
}
