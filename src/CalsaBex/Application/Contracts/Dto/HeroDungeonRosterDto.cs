/*
 * Extends a catalog entry into a roster by adding a version number and a member list, using field
 * ids 5 and 6 that the base type leaves free.
 */
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroDungeonRosterDto")]
public class HeroDungeonRosterDto : HeroDungeonCatalogItemDto
{
    [Id(5)] public int Version { get; set; }
    [Id(6)] public List<HeroDungeonMemberDto> Members { get; set; } = [];
}
