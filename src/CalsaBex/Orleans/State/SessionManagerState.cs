/*
 * Serializable state for session code allocation and overclock: the next session code with its
 * last checkpointed value and times, an initialization flag, and overclock count, activation time,
 * expiry and boost amount.
 */
using System;
using Orleans;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.State.SessionManagerState")]
public sealed class SessionManagerState
{
    [Id(0)]
    public int NextSessionCode { get; set; }

    [Id(1)]
    public bool IsInitialized { get; set; }

    [Id(2)]
    public DateTime? LastInitializedAtUtc { get; set; }

    [Id(3)]
    public DateTime? LastCheckpointedAtUtc { get; set; }

    /// <summary>
    /// Starts as the literal "empty" rather than null.
    /// </summary>
    [Id(4)]
    public string LastAllocationSource { get; set; } = "empty";

    [Id(5)]
    public int LastCheckpointedNextSessionCode { get; set; }

    [Id(6)]
    public int OverclockTotalCount { get; set; }

    [Id(7)]
    public DateTime? LastOverclockActivatedAtUtc { get; set; }

    [Id(8)]
    public DateTime? OverclockActiveUntilUtc { get; set; }

    [Id(9)]
    public int OverclockBoostAmount { get; set; }
}
