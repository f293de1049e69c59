/*
 * Orleans-serializable snapshot that pairs a UTC generation time with a list of dashboard cards,
 * which starts empty.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.DomainServices;

[GenerateSerializer]
public sealed class HeroRealtimeDashboardSnapshot
{
    [Id(0)]
    public DateTime GeneratedAtUtc { get; init; }

    [Id(1)]
    public List<HeroRealtimeDashboardCard> Items { get; init; } = new();
}
