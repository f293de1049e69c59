/*
 * Holds one queued adventure probe, when it occurred, when it was enqueued, and whether it should
 * consume power.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans.State;

public sealed class HeroGamePlayQueuedRequest
{
    public AdventureProbePayloadDto Probe { get; set; } = new();

    public DateTime OccurredAtUtc { get; set; }

    public bool ShouldConsumePower { get; set; }

    public DateTime EnqueuedAtUtc { get; set; }
}
