/*
 * Serializable snapshot of one hero's soul text and path, tagged with a CessionId and its UTC load
 * time. Soul and SoulPath may be null.
 */
using System;
using Orleans;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.HeroSoulSnapshotState")]
public sealed class HeroSoulSnapshotState
{
    [Id(0)]
    public string HeroId { get; set; } = string.Empty;

    [Id(1)]
    public string? Soul { get; set; }

    [Id(2)]
    public string? SoulPath { get; set; }

    [Id(3)]
    public string CessionId { get; set; } = string.Empty;

    [Id(4)]
    public DateTime LoadedAtUtc { get; set; }
}
