/*
 * Keeps the Trait marketplace gRPC endpoints answering, but both RPCs now fail with a 410 Gone
 * business error. Each returns a faulted task from Retired that names its endpoint path, the
 * target platform URL and, for single-item lookups, the requested catalog id.
 */
using Grpc.Core;
using Microsoft.AspNetCore.Http;
using CalsaBex.Application.Services;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices.Community;

public sealed class TraitMarketplaceGrpcService : TraitMarketplaceService.TraitMarketplaceServiceBase
{
    private const string TraitPlatformUrl = "https://trait.tallatia.example";

    public override Task<ListTraitMarketplaceItemsResponse> ListTraitMarketplaceItems(ListTraitMarketplaceItemsRequest request, ServerCallContext context)
        => Task.FromException<ListTraitMarketplaceItemsResponse>(Retired("/api/trait-marketplace"));

    public override Task<GetTraitMarketplaceItemResponse> GetTraitMarketplaceItem(GetTraitMarketplaceItemRequest request, ServerCallContext context)
        => Task.FromException<GetTraitMarketplaceItemResponse>(Retired("/api/trait-marketplace/{traitCatalogId}", request.TraitCatalogId));

    /// <summary>
    /// Builds the 410 failure via ApiFailure.Create; the message is fixed here, and traitCatalogId
    /// is null for the list call, which passes only the endpoint path.
    /// </summary>
    private static BusinessException Retired(string legacyEndpoint, string? traitCatalogId = null)
        => ApiFailure.Create(
            StatusCodes.Status410Gone,
            new
            {
                error = "Trait Marketplace endpoint deprecated",
                message = "The in-app Trait Marketplace has moved to the standalone Trait platform.",
                targetPlatformUrl = TraitPlatformUrl,
                legacyEndpoint,
                traitCatalogId,
                status = 410,
            });
}
