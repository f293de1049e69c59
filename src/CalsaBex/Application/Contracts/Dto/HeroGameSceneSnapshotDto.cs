/*
 * Groups a scene view's generation time with its play cards and resting heroes; both lists start
 * empty per instance, and no serializer attributes are applied.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

public class HeroGameSceneSnapshotDto
{
    public DateTime GeneratedAtUtc { get; set; }
    public List<HeroGameScenePlayCardDto> PlayCards { get; set; } = [];
    public List<HeroGameSceneRestHeroDto> RestingHeroes { get; set; } = [];
}
