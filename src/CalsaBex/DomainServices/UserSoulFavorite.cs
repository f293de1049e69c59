/*
 * An aggregate pairing a user id with a soul catalogue id. The constructor rejects null or blank
 * values and trims both, so " a " and "a" are stored alike.
 */
using Volo.Abp.Domain.Entities.Auditing;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 用户私选的一个灵魂条目：每个用户与灵魂标识的组合只有一条。
    /// </summary>
    public class UserSoulFavorite : AuditedAggregateRoot<Guid>
    {
        public string UserId { get; private set; } = string.Empty;

        public string SoulCatalogId { get; private set; } = string.Empty;

        protected UserSoulFavorite()
        {
        }

        public UserSoulFavorite(Guid id, string userId, string soulCatalogId)
            : base(id)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(userId);
            ArgumentException.ThrowIfNullOrWhiteSpace(soulCatalogId);
            UserId = userId.Trim();
            SoulCatalogId = soulCatalogId.Trim();
        }
    }
}
