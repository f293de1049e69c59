/*
 * Fetches the realtime dashboard snapshot from the dashboard grain, passing `limit` through
 * unchanged. It copies the snapshot's timestamp and each hero card field by field into the DTO,
 * keeping the snapshot's item order.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using Orleans;

namespace CalsaBex.Application;

/// <summary>
/// Reads the realtime dashboard snapshot of the dashboard grain and maps its cards one to one.
/// </summary>
public sealed class HeroRealtimeDashboardComposer(IGrainFactory grainFactory) : IHeroRealtimeDashboardComposer
{
    public async Task<HeroRealtimeDashboardDto> GetRealtimeDashboardAsync(
        int limit,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only before the grain call. The token is not passed to the
        // grain, so a call that has already started runs to completion.
        cancellationToken.ThrowIfCancellationRequested();
        var snapshot = await grainFactory.GetHeroRealtimeDashboardGrain().GetRealtimeDashboardSnapshotAsync(limit);
        return new HeroRealtimeDashboardDto
        {
            GeneratedAtUtc = snapshot.GeneratedAtUtc,
            Items = snapshot.Items
                .Select(card => new HeroRealtimeDashboardHeroCardDto
                {
                    HeroId = card.HeroId,
                    HeroName = card.HeroName,
                    HeroIcon = card.HeroIcon,
                    ExecutorType = card.ExecutorType,
                    Rank = card.Rank,
                    Status = card.Status,
                    Grade = card.Grade
                })
                .ToList()
        };
    }
}
