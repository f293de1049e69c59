/*
 * Returns the hero settings after a model update together with the sync impact of that change.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateHeroModelResultDto
{
    [Id(0)] public HeroSystemSettingsDto Settings { get; set; } = new();
    [Id(1)] public HeroModelSyncImpactDto SyncImpact { get; set; } = new();
}
