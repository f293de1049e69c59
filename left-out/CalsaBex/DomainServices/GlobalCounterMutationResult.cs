/*
 * Carries the outcome of changing one named counter between Orleans calls: the requested delta,
 * whether it applied, and the counter's current value and time.
 */
using System;
using Orleans;

namespace CalsaBex.DomainServices;

[GenerateSerializer]
public class GlobalCounterMutationResult
{
    [Id(0)]
    public string Metric { get; set; } = default!;

    [Id(1)]
    public long Delta { get; set; }

    [Id(2)]
    public bool Applied { get; set; }

    [Id(3)]
    public long CurrentValue { get; set; }

    [Id(4)]
    public DateTime? LastUpdatedUtc { get; set; }
}
