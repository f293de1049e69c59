/*
 * Counts of affected and skipped heroes for one model under one agent CLI, with a sample of hero
 * names and a SyncToken string.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

public class HeroModelSyncImpactDto
{
    public string ModelId { get; set; } = string.Empty;

    public string AgentCliId { get; set; } = string.Empty;

    public int AffectedHeroCount { get; set; }

    public int SkippedHeroCount { get; set; }

    public List<string> SampleHeroNames { get; set; } = new();

    public string SyncToken { get; set; }
}
