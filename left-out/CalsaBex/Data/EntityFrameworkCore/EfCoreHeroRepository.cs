/*
 * Reads and updates hero records through the EF Core context, hiding built-in heroes from the
 * list, snapshot and progression-update paths. Progression is read through one shared no-tracking
 * projection, which the all-heroes and by-id snapshot queries both extend. Progression writes go
 * straight to the database as one bulk update after the incoming values are clamped into range.
 * Name lookups compare the uppercased stored name to a caller-supplied value.
 */
using CalsaBex.DomainServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using CalsaBex.Models;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

namespace CalsaBex.Data.EntityFrameworkCore;

[AutoConstructor]
public partial class EfCoreHeroRepository : EfCoreRepository<PCodeDbContext, Hero, HeroId>, IHeroRepository
{
    public async Task<List<Hero>> GetListAsync()
    {
        // Ties on SortOrder fall back to alphabetical Name order.
        return await (await GetDbContextAsync())
            .Heroes
            .Where(x => !x.IsBuiltIn)
            .OrderBy(x => x.SortOrder)
            .ThenBy(x => x.Name)
            .ToListAsync();
    }

    public async Task<List<HeroProgressionSnapshot>> GetProgressionSnapshotsAsync(CancellationToken cancellationToken = default)
    {
        return await ProjectProgressionSnapshots((await GetDbContextAsync()).Heroes)
            .ToListAsync(cancellationToken);
    }

    public async Task<List<HeroProgressionSnapshot>> GetProgressionSnapshotsAsync(
        IEnumerable<HeroId> heroIds,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(heroIds);

        // Duplicate ids are dropped before they become the IN list of the query.
        var heroIdList = heroIds.Distinct().ToList();
        if (heroIdList.Count == 0)
        {
            // An empty id set returns at once, with no database round trip.
            return [];
        }

        return await ProjectProgressionSnapshots((await GetDbContextAsync()).Heroes)
            .Where(x => heroIdList.Contains(x.HeroId))
            .ToListAsync(cancellationToken);
    }

    public async Task<bool> UpdateProgressionAsync(
        HeroId heroId,
        HeroProgressionWriteModel writeModel,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(writeModel);

        var dbContext = await GetDbContextAsync();
        var normalizedTotalExperience = Math.Max(0L, writeModel.TotalExperience);
        // Levels are kept in 1 to 1000, so 0 is stored as 1 and 1500 as 1000.
        var normalizedCurrentLevel = Math.Clamp(writeModel.CurrentLevel, 1, 1000);
        var normalizedCurrentLevelStartExperience = Math.Max(0L, writeModel.CurrentLevelStartExperience);
        // The next-level threshold is never below the level start, so start 500 with next 300
        // stores 500 for both.
        var normalizedNextLevelExperience = Math.Max(normalizedCurrentLevelStartExperience, writeModel.NextLevelExperience);
        var normalizedLastExperienceGainAtUtc = writeModel.LastExperienceGainAtUtc?.ToUniversalTime();

        // ExecuteUpdateAsync issues one UPDATE without loading or tracking the entity, so tracked
        // Hero instances keep their old values.
        var updatedCount = await dbContext.Heroes
            .Where(x => x.Id == heroId && !x.IsBuiltIn)
            .ExecuteUpdateAsync(
                setters => setters
                    .SetProperty(x => x.TotalExperience, normalizedTotalExperience)
                    .SetProperty(x => x.CurrentLevel, normalizedCurrentLevel)
                    .SetProperty(x => x.CurrentLevelStartExperience, normalizedCurrentLevelStartExperience)
                    .SetProperty(x => x.NextLevelExperience, normalizedNextLevelExperience)
                    .SetProperty(x => x.LastExperienceGain, writeModel.LastExperienceGain)
                    .SetProperty(x => x.LastExperienceGainAtUtc, normalizedLastExperienceGainAtUtc),
                cancellationToken);

        // False means no row matched, either because the id is unknown or because the hero is
        // built in.
        return updatedCount > 0;
    }

    public async Task<Hero?> GetByNameAsync(string normalizedName)
    {
        // The argument is compared as given, so callers must pass it already uppercased; built-in
        // heroes can match here.
        return await (await GetDbContextAsync())
            .Heroes
            .FirstOrDefaultAsync(x => x.Name.ToUpper() == normalizedName);
    }

    public async Task<bool> ExistsByNameAsync(string normalizedName, HeroId? excludeId = null)
    {
        // Passing excludeId lets a hero being renamed skip matching its own row.
        return await (await GetDbContextAsync())
            .Heroes
            .AnyAsync(x =>
                x.Name.ToUpper() == normalizedName &&
                (!excludeId.HasValue || x.Id != excludeId.Value));
    }

    private static IQueryable<HeroProgressionSnapshot> ProjectProgressionSnapshots(IQueryable<Hero> heroes)
    {
        // Only the progression columns are selected, and no tracking is needed for these read-only
        // results.
        return heroes
            .AsNoTracking()
            .Where(x => !x.IsBuiltIn)
            .Select(x => new HeroProgressionSnapshot
            {
                HeroId = x.Id,
                TotalExperience = x.TotalExperience,
                CurrentLevel = x.CurrentLevel,
                CurrentLevelStartExperience = x.CurrentLevelStartExperience,
                NextLevelExperience = x.NextLevelExperience,
                LastExperienceGain = x.LastExperienceGain,
                LastExperienceGainAtUtc = x.LastExperienceGainAtUtc
            });
    }
}
