/*
 * Reads Project records through LinqToDB queries and maps each ProjectRow result to a Project
 * entity with LinqToDbRelationalEntityMapper. Each method hands a lambda to
 * WithRuntimeContextAsync, which supplies the runtime context. Lookups by normalized path or name
 * filter inside the query, while the two id lookups load every row and match in memory.
 */
using LinqToDB;
using LinqToDB.Async;
using CalsaBex.Data.Relational;
using CalsaBex.Data.EntityFrameworkCore;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.EntityFrameworkCore;

namespace CalsaBex.Data.LinqToDb;

/// <summary>
/// Both constructor arguments are passed unchanged to the base constructor.
/// </summary>
public class EfCoreProjectRepository(
    IDbContextProvider<CalsaBexDbContext> dbContextProvider,
    LinqToDbRelationalRuntimeContextFactory runtimeContextFactory) : LinqToDbRuntimeRepositoryBase<Project, ProjectId>(
        dbContextProvider,
        runtimeContextFactory
    ), IProjectRepository
{
    public Task<Project?> GetByIdDirectAsync(ProjectId id, CancellationToken cancellationToken = default)
    {
        return WithRuntimeContextAsync(async context =>
        {
            // Every ProjectRow is fetched, and the id.Value comparison runs in memory, so no
            // filter reaches the database.
            var projects = await context.Table<ProjectRow>()
                .ToListAsync(cancellationToken);

            var project = projects.FirstOrDefault(project => project.Id == id.Value);
            // An unmatched id gives null rather than an exception.
            return project is null ? null : LinqToDbRelationalEntityMapper.ToEntity(project);
        }, cancellationToken);
    }

    public Task<Project?> GetByNormalizedPathAsync(string normalizedPath)
    {
        return WithRuntimeContextAsync(async context =>
        {
            // The comparison is exact equality, so callers must pass an already normalized path;
            // with no ordering, the query does not fix which row comes back if several match.
            var project = await context.Table<ProjectRow>()
                .Where(project => project.NormalizedPath == normalizedPath)
                .FirstOrDefaultAsync();

            return project is null ? null : LinqToDbRelationalEntityMapper.ToEntity(project);
        });
    }

    public Task<Project?> GetByNormalizedNameAsync(string normalizedName)
    {
        return WithRuntimeContextAsync(async context =>
        {
            var project = await context.Table<ProjectRow>()
                .Where(project => project.NormalizedName == normalizedName)
                .FirstOrDefaultAsync();

            return project is null ? null : LinqToDbRelationalEntityMapper.ToEntity(project);
        });
    }

    public Task<bool> ExistsWithNormalizedPathAsync(string normalizedPath)
    {
        // AnyAsync asks only whether a matching row exists and does not load any row.
        return WithRuntimeContextAsync(context =>
            context.Table<ProjectRow>()
                .Where(project => project.NormalizedPath == normalizedPath)
                .AnyAsync());
    }

    public Task<bool> ExistsWithNormalizedNameAsync(string normalizedName)
    {
        return WithRuntimeContextAsync(context =>
            context.Table<ProjectRow>()
                .Where(project => project.NormalizedName == normalizedName)
                .AnyAsync());
    }

    public Task<List<Project>> GetListAsync()
    {
        Func<LinqToDbRelationalRuntimeContext, Task<List<Project>>> operationAsync = async context =>
        {
            // Sorting by Name happens in the query, so the database decides the order; an empty
            // table yields an empty list.
            var projects = await context.Table<ProjectRow>()
                .OrderBy(project => project.Name)
                .ToListAsync();

            return projects.Select(LinqToDbRelationalEntityMapper.ToEntity).ToList();
        };

        return WithRuntimeContextAsync(operationAsync);
    }

    public Task<Project?> GetWithDetailsAsync(ProjectId id)
    {
        Func<LinqToDbRelationalRuntimeContext, Task<Project?>> operationAsync = async context =>
        {
            // Only ProjectRow is read, and matching is in memory as in GetByIdDirectAsync.
            var projects = await context.Table<ProjectRow>()
                .ToListAsync();

            var project = projects.FirstOrDefault(project => project.Id == id.Value);
            return project is null ? null : LinqToDbRelationalEntityMapper.ToEntity(project);
        };

        return WithRuntimeContextAsync(operationAsync);
    }
}
