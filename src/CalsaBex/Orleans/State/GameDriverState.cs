/*
 * Orleans-serialized state that holds a game driver's in-progress and last finished probe rounds,
 * along with the adventure connections reported ready.
 */
using Orleans;
using Orleans.Serialization;
using CalsaBex.Orleans.State;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.State.GameDriverState")]
public sealed class GameDriverState
{
    [Id(0)]
    public GameDriverProbeRoundSnapshot? ActiveRound { get; set; }

    [Id(1)]
    public GameDriverProbeRoundSnapshot? LastCompletedRound { get; set; }

    [Id(2)]
    public string? LastCompletedRoundId { get; set; }

    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    [Id(3)]
    public List<QuavazoAdventureReadinessSnapshot> ReadyConnections { get; set; } = [];
}
