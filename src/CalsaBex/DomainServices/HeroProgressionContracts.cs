/*
 * Declares the hero progression contracts: an Orleans-serializable source type, a service that can
 * be initialized, returns a curve anchor XP and accepts execution reports, and a persistence
 * service that reads and writes experience per hero. Both persistence writes take the curve anchor
 * XP together with per-hero data keyed by hero id string.
 */
using Orleans;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.DomainServices;

/// <summary>
/// The Orleans serializer attributes give the enum a stable alias, and the explicit values pin each
/// member's number.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.DomainServices.HeroProgressionSourceType")]
public enum HeroProgressionSourceType
{
    Execution = 0,
    QuavazoGameDriver = 1,
    QuavazoAdventure = 2
}

public interface IHeroProgressionService
{
    Task EnsureInitializedAsync(CancellationToken cancellationToken = default);

    Task<long> GetCurveAnchorXpAsync(CancellationToken cancellationToken = default);

    Task ReportExecutionAsync(HeroProgressionEvent progressionEvent, CancellationToken cancellationToken = default);
}

public interface IHeroProgressionPersistenceService
{
    Task<long> GetHighestPersistedExperienceAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyDictionary<string, long>> GetBackfillExperienceByHeroIdAsync(CancellationToken cancellationToken = default);

    Task ApplyBackfillAsync(
        long curveAnchorXp,
        IReadOnlyDictionary<string, long> backfillExperienceByHeroId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes pending deltas per hero id instead of the plain XP totals that the backfill method
    /// takes.
    /// </summary>
    Task FlushAsync(
        long curveAnchorXp,
        IReadOnlyDictionary<string, HeroProgressionPendingDelta> pendingByHeroId,
        CancellationToken cancellationToken = default);
}
