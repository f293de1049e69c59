/*
 * Reads and writes Hero records and their progression fields through linq2db queries, run in the
 * context supplied by the base class's WithRuntimeContextAsync. Rows become domain objects through
 * ToEntity or ToProgressionSnapshot. Built-in heroes are left out of the list, the progression
 * reads and the progression update, but the id and name lookups can still return them. Name
 * lookups compare the upper-cased stored name with the argument as given, so callers must pass an
 * already upper-cased name.
 */
using LinqToDB;
using LinqToDB.Async;
using CalsaBex.Data.EntityFrameworkCore;
using CalsaBex.DomainServices;
using CalsaBex.Data.Relational;
using CalsaBex.Data.LinqToDb;
using CalsaBex.Models;
using Volo.Abp.EntityFrameworkCore;

namespace CalsaBex.Data.LinqToDb;

public class EfCoreHeroRepository
    : LinqToDbRuntimeRepositoryBase<Hero, HeroId>,
      IHeroRepository
{
    public EfCoreHeroRepository(
        IDbContextProvider<CalsaBexDbContext> dbContextProvider,
        LinqToDbRelationalRuntimeContextFactory runtimeContextFactory)
        : base(dbContextProvider, runtimeContextFactory)
    {
    }

    public Task<Hero?> GetByIdDirectAsync(
        HeroId id,
        CancellationToken cancellationToken = default)
    {
        return WithRuntimeContextAsync(async context =>
        {
            // Every hero row is loaded and the id is matched in memory after the query, so the
            // work grows with the table size; built-in heroes can be returned.
            var hero = (await context.Table<HeroRow>().ToListAsync(cancellationToken))
                .FirstOrDefault(row => row.Id == id.Value);

            return hero == null ? null : hero.ToEntity();
        }, cancellationToken);
    }

    public Task<List<Hero>> GetListAsync()
    {
        // Sorting by SortOrder, then by Name for ties, happens in the database before rows are
        // turned into entities.
        return WithRuntimeContextAsync(async context => (await context.Table<HeroRow>()
            .Where(hero => !hero.IsBuiltIn)
            .OrderBy(hero => hero.SortOrder)
            .ThenBy(hero => hero.Name)
            .ToListAsync())
            .Select(hero => hero.ToEntity())
            .ToList());
    }

    public Task<Hero?> GetByNameAsync(string normalizedName)
    {
        return WithRuntimeContextAsync(async context =>
        {
            // ToUpper() is applied only to the column, so a mixed-case argument such as "Alpha"
            // never matches a stored "Alpha"; only "ALPHA" does.
            var hero = await context.Table<HeroRow>()
                .Where(row => row.Name.ToUpper() == normalizedName)
                .FirstOrDefaultAsync();
            return hero == null ? null : hero.ToEntity();
        });
    }

    public Task<bool> ExistsByNameAsync(string normalizedName, HeroId? excludeId = null)
    {
        var excludedId = excludeId?.Value;
        return WithRuntimeContextAsync(async context =>
        {
            var heroes = await context.Table<HeroRow>()
                .Where(hero => hero.Name.ToUpper() == normalizedName)
                .ToListAsync();

            // excludeId lets a rename ignore the hero being edited. If only hero 7 is named
            // "ALPHA", asking with excludeId 7 gives false, while asking without it gives true.
            return heroes.Any(hero => excludedId == null || hero.Id != excludedId.Value);
        });
    }
    public Task<List<HeroProgressionSnapshot>> GetProgressionSnapshotsAsync(CancellationToken cancellationToken = default)
    {
        return WithRuntimeContextAsync(async context => (await context.Table<HeroRow>()
            .Where(hero => !hero.IsBuiltIn)
            .ToListAsync(cancellationToken))
            .Select(ToProgressionSnapshot)
            .ToList(), cancellationToken);
    }

    public Task<List<HeroProgressionSnapshot>> GetProgressionSnapshotsAsync(
        IEnumerable<HeroId> heroIds,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(heroIds);

        // Duplicate ids are dropped; an empty set returns without a database round trip.
        var heroIdList = heroIds.Select(id => id.Value).Distinct().ToList();
        if (heroIdList.Count == 0)
        {
            return Task.FromResult(new List<HeroProgressionSnapshot>());
        }

        // As in the overload without ids, rows are filtered in SQL and mapped to snapshots in
        // memory. Requested ids that are built-in or unknown are simply missing, so the result can
        // be shorter than the input.
        return WithRuntimeContextAsync(async context => (await context.Table<HeroRow>()
            .Where(hero => !hero.IsBuiltIn && heroIdList.Contains(hero.Id))
            .ToListAsync(cancellationToken))
            .Select(ToProgressionSnapshot)
            .ToList(), cancellationToken);
    }

    public Task<bool> UpdateProgressionAsync(
        HeroId heroId,
        HeroProgressionWriteModel writeModel,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(writeModel);

        // Level is held to 1..1000 and experience floored at zero; the next-level threshold is
        // never below the current level's start.
        var totalExperience = Math.Max(0L, writeModel.TotalExperience);
        // For example, a write model with level 0, start 100 and next 50 is stored as level 1,
        // start 100 and next 100. A level of 1500 becomes 1000.
        var currentLevel = Math.Clamp(writeModel.CurrentLevel, 1, 1000);
        var currentLevelStartExperience = Math.Max(0L, writeModel.CurrentLevelStartExperience);
        var nextLevelExperience = Math.Max(currentLevelStartExperience, writeModel.NextLevelExperience);
        // A local or unspecified time is converted to UTC before storage, and null stays null.
        // LastExperienceGain is written without any clamping.
        var lastExperienceGainAtUtc = writeModel.LastExperienceGainAtUtc?.ToUniversalTime();
        var id = heroId.Value;

        return WithRuntimeContextAsync(async context =>
        {
            // Built-in heroes are never updated; an unknown id or a built-in hero returns false.
            var affectedRows = await context.Table<HeroRow>()
                .Where(hero => hero.Id == id && !hero.IsBuiltIn)
                .Set(hero => hero.TotalExperience, totalExperience)
                .Set(hero => hero.CurrentLevel, currentLevel)
                .Set(hero => hero.CurrentLevelStartExperience, currentLevelStartExperience)
                .Set(hero => hero.NextLevelExperience, nextLevelExperience)
                .Set(hero => hero.LastExperienceGain, writeModel.LastExperienceGain)
                .Set(hero => hero.LastExperienceGainAtUtc, lastExperienceGainAtUtc)
                .UpdateAsync(cancellationToken);
            // A positive count means a non-built-in hero with this id was matched by the update.
            return affectedRows > 0;
        }, cancellationToken);
    }

    /// <summary>
    /// Copies the progression columns as stored, without the clamping that UpdateProgressionAsync
    /// applies on write.
    /// </summary>
    private static HeroProgressionSnapshot ToProgressionSnapshot(HeroRow hero)
    {
        return new HeroProgressionSnapshot
        {
            HeroId = HeroId.From(hero.Id),
            TotalExperience = hero.TotalExperience,
            CurrentLevel = hero.CurrentLevel,
            CurrentLevelStartExperience = hero.CurrentLevelStartExperience,
            NextLevelExperience = hero.NextLevelExperience,
            LastExperienceGain = hero.LastExperienceGain,
            LastExperienceGainAtUtc = hero.LastExperienceGainAtUtc
        };
    }
}
