/*
 * Activity counts for the report day: sessions created, chat and proposal sessions created,
 * proposals by stage, and assisted tasks completed and failed. It also lists highlighted sessions.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportActivitySummaryDto
{
    [Id(0)] public int SessionCreatedCount { get; set; }
    [Id(1)] public int ChatSessionCreatedCount { get; set; }
    [Id(2)] public int ProposalSessionCreatedCount { get; set; }
    [Id(3)] public int ProposalCount { get; set; }
    [Id(4)] public int ProposalGeneratedCount { get; set; }
    [Id(5)] public int ProposalExecutedCount { get; set; }
    [Id(6)] public int ProposalArchivedCount { get; set; }
    [Id(7)] public int AssistanceCompletedCount { get; set; }
    [Id(8)] public int AssistanceFailedCount { get; set; }
    [Id(9)] public List<HeroBattleReportHighlightSessionDto> HighlightSessions { get; set; } = [];
}
