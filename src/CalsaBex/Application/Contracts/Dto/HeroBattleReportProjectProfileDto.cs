/*
 * Carries per-project activity totals as 64-bit counts with an as-of time; HasData is a separate
 * flag, and nothing here ties it to the counts.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

public class HeroBattleReportProjectProfileDto
{
    public bool HasData { get; set; }

    public long ProjectCreatedCount { get; set; }

    public long SessionCreatedCount { get; set; }

    public long ProposalGeneratedCount { get; set; }

    public long ProposalExecutedCount { get; set; }

    public long TokenTotal { get; set; }

    public DateTime AsOfUtc { get; set; }
}
