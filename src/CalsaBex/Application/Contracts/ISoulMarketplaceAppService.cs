/*
 * Declares the marketplace operations as an ABP application service: paged listing, single-entry
 * detail, the favorites list and favorite toggling. Detail and toggle identify an entry by its
 * string catalog id. Every method takes an optional cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Contracts;

public interface ISoulMarketplaceAppService : IApplicationService
{
    Task<SoulMarketplaceListResultDto> GetListAsync(SoulMarketplaceListQueryDto input, CancellationToken cancellationToken = default);

    Task<SoulMarketplaceDetailDto> GetDetailAsync(string soulCatalogId, CancellationToken cancellationToken = default);

    Task<List<SoulMarketplaceItemDto>> GetFavoritesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// The result pairs the flag with the catalog id and an item DTO for that entry.
    /// </summary>
    Task<SoulMarketplaceFavoriteToggleResultDto> ToggleFavoriteAsync(string soulCatalogId, CancellationToken cancellationToken = default);
}
