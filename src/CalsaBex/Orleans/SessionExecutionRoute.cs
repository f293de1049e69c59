/*
 * Carries one session's executor choice: the provider type, where the choice came from, and an
 * optional proposal stage and hero.
 */
using System.Runtime.CompilerServices;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

internal sealed record SessionExecutionRoute(
    AIProviderType ExecutorType,
    string SelectionSource,
    ProposalStageExecutorKey? StageKey,
    string? HeroId,
    MessageHeroSnapshotDto? HeroSnapshot)
{
    /// <summary>
    /// Logs the stage in the resolver's storage-key form, or "none" when no stage was chosen.
    /// </summary>
    internal string StageKeyForLog =>
        StageKey is { } stage
            ? SessionExecutorSelectionResolver.ToStorageKey(stage)
            : "none";
}
