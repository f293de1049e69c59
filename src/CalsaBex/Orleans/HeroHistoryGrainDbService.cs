/*
 * Gives the history grain its database work: it passes event batches to the history repository and
 * resolves hero name and icon for a set of hero id strings.
 */
using System.Data.Common;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using CalsaBex.DomainServices;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans;

using System.Linq;
using CalsaBex.Models;

[AutoConstructor]
internal partial class HeroHistoryGrainDbService : DomainService
{
    private readonly IHeroHistoryRepository _heroHistoryRepository;
    private readonly IHeroRepository _heroRepository;

    internal Task<HeroHistoryBatchRecordResult> RecordBatchAsync(
        IReadOnlyCollection<HeroHistoryEventWriteModel> events,
        CancellationToken cancellationToken = default)
    {
        return _heroHistoryRepository.RecordBatchAsync(events, cancellationToken);
    }

    internal async Task<Dictionary<string, HeroStatusBarHeroMetadata>> GetHeroMetadataByIdAsync(
        IEnumerable<string> heroIds,
        CancellationToken cancellationToken = default)
    {
        // Blank ids are dropped and the rest are matched case-insensitively against each hero's
        // Guid string.
        var requestedHeroIds = heroIds
            .Where(heroId => !string.IsNullOrWhiteSpace(heroId))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // With no usable ids, an empty case-insensitive dictionary is returned without touching
        // the repository.
        if (requestedHeroIds.Count == 0)
        {
            return new Dictionary<string, HeroStatusBarHeroMetadata>(StringComparer.OrdinalIgnoreCase);
        }

        // Loads the full hero list and filters it in memory; the cancellation token is checked
        // only after the load returns.
        var heroes = await _heroRepository.GetListAsync();
        cancellationToken.ThrowIfCancellationRequested();

        return heroes
            .Where(hero => requestedHeroIds.Contains(hero.Id.ToString()))
            .ToDictionary(
                hero => hero.Id.ToString(),
                hero => new HeroStatusBarHeroMetadata(hero.Name, hero.Icon),
                StringComparer.OrdinalIgnoreCase);
    }
}
