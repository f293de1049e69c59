#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services
{
    /// <summary>
    /// The favorites service is the only layer that decides import/session-scope
    /// behavior. It resolves catalog ids against the server default workspace or
    /// the explicit session workspace before delegating envelope persistence to
    /// <see cref="IFavoritesStore"/>.
    /// </summary>
    public interface IFavoritesService
    {
        /// <summary>
        /// catalogId is always required; sessionId is optional on every call that takes it.
        /// </summary>
        Task<IReadOnlyList<FavoriteDto>> ListAsync(string catalogId, string? sessionId = null, CancellationToken cancellationToken = default);
        Task<FavoriteDto?> GetAsync(string catalogId, string favoriteId, string? sessionId = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Create takes no sessionId argument, so any session scope has to come from the input
        /// itself.
        /// </summary>
        Task<FavoriteDto> CreateAsync(CreateFavoriteRequestDto input, CancellationToken cancellationToken = default);
        Task<FavoriteDto> UpdateAsync(string catalogId, string favoriteId, UpdateFavoriteRequestDto input, string? sessionId = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a bool instead of throwing, so a missing favorite can be reported to the caller.
        /// </summary>
        Task<bool> DeleteAsync(string catalogId, string favoriteId, string? sessionId = null, CancellationToken cancellationToken = default);
    }
}
