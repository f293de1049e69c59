using Volo.Abp.Domain.Repositories;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 用户灵魂私选列表仓储接口。
    /// </summary>
    public interface IUserSoulFavoriteRepository : IRepository<UserSoulFavorite, Guid>
    {
        /// <summary>
        /// 获取指定用户的私选列表。
        /// </summary>
        Task<List<UserSoulFavorite>> GetListByUserAsync(string userId);

        /// <summary>
        /// 按用户 ID 和灵魂标识查找私选条目。
        /// </summary>
        Task<UserSoulFavorite?> FindByUserAndCatalogIdAsync(string userId, string soulCatalogId);

        /// <summary>
        /// 获取指定用户已私选的灵魂条目标识集合。
        /// </summary>
        Task<HashSet<string>> GetCatalogIdsByUserAsync(string userId);
    }
}
