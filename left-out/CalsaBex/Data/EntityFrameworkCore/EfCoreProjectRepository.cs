/*
 * Reads Project rows through an Entity Framework Core context that the ABP repository base
 * supplies on each call. Every query first awaits GetDbContextAsync and then reads the Projects
 * set. The finders return null when nothing matches, and the existence checks run as database-side
 * Any queries.
 */
using Microsoft.EntityFrameworkCore;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace CalsaBex.Data.EntityFrameworkCore;

public class EfCoreProjectRepository(IDbContextProvider<PCodeDbContext> dbContextProvider) : EfCoreRepository<PCodeDbContext, Project, ProjectId>(dbContextProvider), IProjectRepository
{
    /// <summary>
    /// Matches by exact equality on the stored normalized value, so callers must normalize their
    /// input the same way the stored value was normalized.
    /// </summary>
    public async Task<Project> GetByNormalizedPathAsync(string normalizedPath)
    {
        var dbContext = await GetDbContextAsync();
        return await dbContext.Projects.FirstOrDefaultAsync(p => p.NormalizedPath == normalizedPath);
    }

    public async Task<Project> GetByNormalizedNameAsync(string normalizedName)
    {
        var dbContext = await GetDbContextAsync();
        return await dbContext.Projects.FirstOrDefaultAsync(p => p.NormalizedName == normalizedName);
    }

    /// <summary>
    /// Returns only a flag, so no Project entity is loaded.
    /// </summary>
    public async Task<bool> ExistsWithNormalizedPathAsync(string normalizedPath)
    {
        var dbContext = await GetDbContextAsync();
        return await dbContext.Projects.AnyAsync(p => p.NormalizedPath == normalizedPath);
    }

    public async Task<bool> ExistsWithNormalizedNameAsync(string normalizedName)
    {
        var dbContext = await GetDbContextAsync();
        return await dbContext.Projects.AnyAsync(p => p.NormalizedName == normalizedName);
    }

    /// <summary>
    /// Sorted by the display Name, not by the normalized name.
    /// </summary>
    public async Task<List<Project>> GetListAsync()
    {
        var dbContext = await GetDbContextAsync();
        return await dbContext.Projects.OrderBy(p => p.Name).ToListAsync();
    }

    public async Task<Project> GetWithDetailsAsync(ProjectId id)
    {
        var dbContext = await GetDbContextAsync();
        return await dbContext.Projects.FirstOrDefaultAsync(p => p.Id == id);
    }
}
