/*
 * Keeps the SOUL marketplace gRPC endpoints answering, but every one now fails with a 410 Gone
 * business error pointing callers to the standalone platform. Each RPC returns a faulted task
 * built by Retired, naming the endpoint path it corresponds to and, where the request has one, the
 * catalog id.
 */
using Grpc.Core;
using Microsoft.AspNetCore.Http;
using CalsaBex.Application.Services;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices.Community;

public sealed class SoulMarketplaceGrpcService : SoulMarketplaceService.SoulMarketplaceServiceBase
{
    private const string SoulPlatformUrl = "https://soul.tallatia.example";

    /// <summary>
    /// The exception is wrapped in a faulted task instead of thrown, so the method still returns a
    /// Task.
    /// </summary>
    public override Task<ListSoulMarketplaceItemsResponse> ListSoulMarketplaceItems(ListSoulMarketplaceItemsRequest request, ServerCallContext context)
        => Task.FromException<ListSoulMarketplaceItemsResponse>(Retired("/api/soul-marketplace/items"));

    /// <summary>
    /// soulCatalogId is passed by name to skip capability, so the default message is used.
    /// </summary>
    public override Task<GetSoulMarketplaceItemResponse> GetSoulMarketplaceItem(GetSoulMarketplaceItemRequest request, ServerCallContext context)
        => Task.FromException<GetSoulMarketplaceItemResponse>(Retired("/api/soul-marketplace/items/{soulCatalogId}", soulCatalogId: request.SoulCatalogId));

    /// <summary>
    /// Favorites calls pass their own message, which replaces the default one.
    /// </summary>
    public override Task<ListSoulMarketplaceFavoritesResponse> ListSoulMarketplaceFavorites(ListSoulMarketplaceFavoritesRequest request, ServerCallContext context)
        => Task.FromException<ListSoulMarketplaceFavoritesResponse>(Retired("/api/soul-marketplace/favorites", "SOUL favorites in the main app have been retired."));

    public override Task<ToggleSoulMarketplaceFavoriteResponse> ToggleSoulMarketplaceFavorite(ToggleSoulMarketplaceFavoriteRequest request, ServerCallContext context)
        => Task.FromException<ToggleSoulMarketplaceFavoriteResponse>(Retired("/api/soul-marketplace/favorites/{soulCatalogId}", "SOUL favorites in the main app have been retired.", request.SoulCatalogId));

    /// <summary>
    /// Builds the failure via ApiFailure.Create with status 410 and an anonymous payload; a null
    /// capability falls back to the generic move message, and soulCatalogId stays null for list
    /// calls.
    /// </summary>
    private static BusinessException Retired(string legacyEndpoint, string? capability = null, string? soulCatalogId = null)
        => ApiFailure.Create(
            StatusCodes.Status410Gone,
            new
            {
                error = "SOUL Marketplace endpoint deprecated",
                message = capability ?? "The in-app SOUL Marketplace has moved to the standalone Soul platform.",
                targetPlatformUrl = SoulPlatformUrl,
                legacyEndpoint,
                soulCatalogId,
                status = 410,
            });
}
