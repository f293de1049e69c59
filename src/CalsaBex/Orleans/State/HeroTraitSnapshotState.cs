/*
 * Serializable snapshot of one hero's trait list, tagged with a CessionId and its UTC load time.
 * The list starts empty for new state.
 */
using System;
using System.Collections.Generic;
using CalsaBex.Application.Contracts.Dto;
using Orleans;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.HeroTraitSnapshotState")]
public sealed class HeroTraitSnapshotState
{
    [Id(0)]
    public string HeroId { get; set; } = string.Empty;

    [Id(1)]
    public List<HeroTraitDto> Traits { get; set; } = [];

    [Id(2)]
    public string CessionId { get; set; } = string.Empty;

    [Id(3)]
    public DateTime LoadedAtUtc { get; set; }
}
