/*
 * Reads a user's favorites through LinqToDB on the connection borrowed from the EF Core context.
 * User and catalog ids are trimmed before every query, and the queries compare them exactly as the
 * database compares strings.
 */
using LinqToDB.Async;
using CalsaBex.DomainServices;
using CalsaBex.Data.EntityFrameworkCore;
using CalsaBex.Data.Relational;
using System;
using System.Collections.Generic;
using System.Linq;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;


namespace CalsaBex.Data.LinqToDb;

public class EfCoreUserSoulFavoriteRepository(
    IDbContextProvider<CalsaBexDbContext> dbContextProvider,
    LinqToDbRelationalRuntimeContextFactory runtimeContextFactory) :
    LinqToDbRuntimeRepositoryBase<UserSoulFavorite, Guid>(dbContextProvider, runtimeContextFactory),
    IUserSoulFavoriteRepository
{
    public Task<List<UserSoulFavorite>> GetListByUserAsync(string userId)
    {
        // Trimming happens before the context is opened, so a null userId throws here without
        // touching the database.
        var normalizedUserId = userId.Trim();
        return WithRuntimeContextAsync(async context =>
        {
            // Newest favorites come first; favorites with the same CreationTime are ordered by
            // catalog id.
            var rows = await context.Table<UserSoulFavoriteRow>()
                .Where(item => item.UserId == normalizedUserId)
                .OrderByDescending(item => item.CreationTime)
                .ThenBy(item => item.SoulCatalogId)
                .ToListAsync();
            return rows.Select(LinqToDbRelationalEntityMapper.ToEntity).ToList();
        });
    }

    public Task<UserSoulFavorite?> FindByUserAndCatalogIdAsync(string userId, string soulCatalogId)
    {
        var normalizedUserId = userId.Trim();
        var normalizedSoulCatalogId = soulCatalogId.Trim();
        return WithRuntimeContextAsync(async context =>
        {
            var row = await context.Table<UserSoulFavoriteRow>()
                .FirstOrDefaultAsync(item => item.UserId == normalizedUserId && item.SoulCatalogId == normalizedSoulCatalogId);
            // Returns null when no row matches both trimmed ids.
            return row is null ? null : LinqToDbRelationalEntityMapper.ToEntity(row);
        });
    }

    public Task<HashSet<string>> GetCatalogIdsByUserAsync(string userId)
    {
        var normalizedUserId = userId.Trim();
        // The set ignores case, so stored catalog ids that differ only in case collapse into one
        // entry, and callers' Contains checks are case-insensitive.
        return WithRuntimeContextAsync(async context => (await context.Table<UserSoulFavoriteRow>()
            .Where(item => item.UserId == normalizedUserId)
            .Select(item => item.SoulCatalogId)
            .ToListAsync()).ToHashSet(StringComparer.OrdinalIgnoreCase));
    }
}
