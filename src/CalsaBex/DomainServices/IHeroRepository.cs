/*
 * Hero repository on top of the generic ABP repository keyed by HeroId. It adds name-based lookups
 * and checks, and separate read and write paths for progression data. Progression is read as
 * snapshot objects and written through a write model, so callers never pass a full Hero entity for
 * those paths.
 */
using CalsaBex.Models;
using Volo.Abp.Domain.Repositories;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 英雄仓储接口
    /// </summary>
    public interface IHeroRepository : IRepository<Hero, HeroId>
    {
        /// <summary>
        /// The nullable result lets callers test for a missing hero directly, and this overload
        /// also accepts a cancellation token.
        /// </summary>
        Task<Hero?> GetByIdDirectAsync(HeroId id, CancellationToken cancellationToken = default);

        /// <summary>
        /// 异步获取英雄列表
        /// </summary>
        Task<List<Hero>> GetListAsync();

        /// <summary>
        /// 按归一化名称查找英雄。
        /// </summary>
        /// <param name="normalizedName">归一化后的英雄名称。</param>
        /// <returns>匹配的英雄；不存在时返回 null。</returns>
        Task<Hero?> GetByNameAsync(string normalizedName);

        /// <summary>
        /// 判断是否已存在相同归一化名称的英雄。
        /// </summary>
        /// <param name="normalizedName">归一化后的英雄名称。</param>
        /// <param name="excludeId">需要排除的英雄标识。</param>
        /// <returns>已存在时返回 true，否则返回 false。</returns>
        Task<bool> ExistsByNameAsync(string normalizedName, HeroId? excludeId = null);

        /// <summary>
        /// This overload returns snapshots for every hero, while the one below limits them to the
        /// given ids.
        /// </summary>
        Task<List<HeroProgressionSnapshot>> GetProgressionSnapshotsAsync(CancellationToken cancellationToken = default);

        Task<List<HeroProgressionSnapshot>> GetProgressionSnapshotsAsync(
            IEnumerable<HeroId> heroIds,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Progression is written by hero id from a separate write model, and the result is only a
        /// bool.
        /// </summary>
        Task<bool> UpdateProgressionAsync(
            HeroId heroId,
            HeroProgressionWriteModel writeModel,
            CancellationToken cancellationToken = default);
    }
}
