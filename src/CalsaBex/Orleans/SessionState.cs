/*
 * Orleans-serializable state of one session: its ids, a block-order counter, a processing flag
 * with start time, the bound chat hero and its soul and trait snapshots, executor types, and
 * per-stage executor, hero and snapshot maps. It also holds a queue of pending messages and a list
 * of scheduled messages. Fields are identified by their Id attributes, not by declaration order.
 * Ids 0 through 18 are all taken, so a new field needs 19 or higher.
 */
using System.Collections.Concurrent;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;
using CalsaBex.Orleans.State;
using Orleans;
using Volo.Abp.Data;
namespace CalsaBex.Orleans;
// State classes MUST use [GenerateSerializer] (NOT [GenerateCodeForDeclaringAssembly] for silos)
// See: TallaTia.Libs/.local/agents/design/orleans-grain-design.md Section 2.3
[GenerateSerializer]
[Alias("PCode.Orleans.SessionState")]
public class SessionState
{
    [Id(0)]
    public SessionId SessionId { get; set; }

    [Id(1)]
    public CessionId CessionId { get; set; }

    [Id(3)]
    public int NextBlockOrder { get; set; }

    /// <summary>
    /// Obsolete, but it still occupies id 4 in the serialized shape, so that id must not be reused
    /// for another field.
    /// </summary>
    [Id(4)]
    [Obsolete("No used")]
    public WorkspaceArchiveState ArchiveState { get; set; }

    [Id(5)]
    public bool IsProcessing { get; set; }

    [Obsolete("No used")]
    [Id(6)]
    public int RepairAttemptCount { get; set; }

    [Id(9)]
    [Obsolete("use ChatHero binding to determine the executor type for chat sessions.")]
    public AIProviderType? ChatExecutorType { get; set; }

    [Id(10)]
    public ChatHeroSummaryDto ChatHero { get; set; }

    [Id(12)]
    public AIProviderType? CurrentExecutorType { get; set; }

    [Id(13)]
    public HeroSoulSnapshotState ChatHeroSoulSnapshot { get; set; }

    [Id(15)]
    public HeroTraitSnapshotState ChatHeroTraitSnapshot { get; set; }

    /// <summary>
    /// Null when no processing start time is recorded.
    /// </summary>
    [Id(17)]
    public DateTime? ProcessingStartedAt { get; set; }

    /// <summary>
    /// A ConcurrentQueue, so messages can be enqueued and dequeued from several threads without an
    /// extra lock.
    /// </summary>
    [Id(2)]
    public ConcurrentQueue<PendingMessage> PendingMessages { get; set; } = new ConcurrentQueue<PendingMessage>();

    [Id(7)]
    [Obsolete("Use StageExecutorMapByStageKey instead.")]
    public Dictionary<string, StageExecutorInfo> StageExecutorMap { get; set; } = new Dictionary<string, StageExecutorInfo>();

    /// <summary>
    /// The four maps keyed by ProposalStageExecutorKey rely on that key's equality and hashing to
    /// match the same stage across them.
    /// </summary>
    [Id(8)]
    public Dictionary<ProposalStageExecutorKey, StageExecutorInfo> StageExecutorMapByStageKey { get; set; } = new Dictionary<ProposalStageExecutorKey, StageExecutorInfo>();

    [Id(11)]
    public Dictionary<ProposalStageExecutorKey, StageHeroSelectionDto> StageHeroSelectionMapByStageKey { get; set; } = new Dictionary<ProposalStageExecutorKey, StageHeroSelectionDto>();

    [Id(14)]
    public Dictionary<ProposalStageExecutorKey, HeroSoulSnapshotState> StageHeroSoulSnapshotMapByStageKey { get; set; } = new Dictionary<ProposalStageExecutorKey, HeroSoulSnapshotState>();

    [Id(16)]
    public Dictionary<ProposalStageExecutorKey, HeroTraitSnapshotState> StageHeroTraitSnapshotMapByStageKey { get; set; } = new Dictionary<ProposalStageExecutorKey, HeroTraitSnapshotState>();

    [Id(18)]
    public List<ScheduledMessage> ScheduledMessages { get; set; } = new List<ScheduledMessage>();
}
