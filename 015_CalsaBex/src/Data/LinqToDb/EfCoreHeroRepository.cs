using LinqToDB.Async;
using CalsaBex.Data.EntityFrameworkCore;
using CalsaBex.DomainServices;
using CalsaBex.Data.Relational;
using CalsaBex.Data.LinqToDb;
using CalsaBex.Models;
using Volo.Abp.EntityFrameworkCore;

namespace CalsaBex.Data.LinqToDb;

/// <summary>
/// Hero lookups built on linq2db tables while taking the EF Core context provider for the base
/// class.
/// </summary>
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
            // Loads every hero row and filters in memory, so cost grows with the table size.
            var hero = (await context.Table<HeroRow>().ToListAsync(cancellationToken))
                .FirstOrDefault(row => row.Id == id.Value);

            return hero == null ? null : hero.ToEntity();
        }, cancellationToken);
    }

    public Task<List<Hero>> GetListAsync()
    {
        // Built-in heroes are left out; ties in sort order fall back to name ordering.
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
            // Compares the uppercased stored name with the argument as given, so callers must pass
            // the name already uppercased or no row matches.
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
            // Also expects an uppercased name. Passing null for excludeId matches any hero with
            // the name, while a given id ignores only that hero, so a rename can keep its own
            // name.
            var heroes = await context.Table<HeroRow>()
                .Where(hero => hero.Name.ToUpper() == normalizedName)
                .ToListAsync();

            return heroes.Any(hero => excludedId == null || hero.Id != excludedId.Value);
        });
    }
}
