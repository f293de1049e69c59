/*
 * Serves favorites CRUD over gRPC by delegating to IFavoritesService and mapping its DTOs to
 * protobuf responses. Optional session IDs are read only when the field is present, so an unset
 * field reaches the service as null. Every service call runs through Translate, which rewrites the
 * payload-too-large exception into a BusinessException. Null results and a false delete result
 * become a Favorites.NotFound BusinessException.
 */
using CalsaBex.Application.Services;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using Grpc.Core;

namespace CalsaBex.Web.GrpcServices.Config;

public sealed class FavoritesGrpcService(
    IFavoritesService favorites,
    GrpcMessageMapper mapper)
    : HttpApi.GrpcContracts.Config.V1.FavoritesService.FavoritesServiceBase
{
    public override async Task<HttpApi.GrpcContracts.Config.V1.ListFavoritesResponse> ListFavorites(
        HttpApi.GrpcContracts.Config.V1.ListFavoritesRequest request,
        ServerCallContext context)
    {
        var result = await Translate(() => favorites.ListAsync(request.CatalogId, SessionId(request), context.CancellationToken));
        // The service returns a bare collection. It is wrapped in FavoriteListResponseDto first so
        // the mapper has a DTO shaped like ListFavoritesResponse.
        return mapper.ToResponse<HttpApi.GrpcContracts.Config.V1.ListFavoritesResponse>(new Application.Contracts.Dto.FavoriteListResponseDto { Items = result });
    }

    public override async Task<HttpApi.GrpcContracts.Config.V1.GetFavoriteResponse> GetFavorite(
        HttpApi.GrpcContracts.Config.V1.GetFavoriteRequest request,
        ServerCallContext context)
    {
        var result = await Translate(() => favorites.GetAsync(request.CatalogId, request.Id, SessionId(request), context.CancellationToken));
        // A null favorite, meaning no match for catalog, id and session, is reported as NotFound
        // rather than mapped.
        return mapper.ToResponse<HttpApi.GrpcContracts.Config.V1.GetFavoriteResponse>(result ?? throw NotFound());
    }

    public override async Task<HttpApi.GrpcContracts.Config.V1.CreateFavoriteResponse> CreateFavorite(
        HttpApi.GrpcContracts.Config.V1.CreateFavoriteRequest request,
        ServerCallContext context)
    {
        // The body-required check runs inside the lambda, so it executes within Translate. Being a
        // BusinessException rather than the payload exception, it passes through Translate
        // untouched.
        var result = await Translate(() => favorites.CreateAsync(mapper.ToDto<Application.Contracts.Dto.CreateFavoriteRequestDto>(request.Body ?? throw new Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required.")), context.CancellationToken));
        return mapper.ToResponse<HttpApi.GrpcContracts.Config.V1.CreateFavoriteResponse>(result);
    }

    public override async Task<HttpApi.GrpcContracts.Config.V1.UpdateFavoriteResponse> UpdateFavorite(
        HttpApi.GrpcContracts.Config.V1.UpdateFavoriteRequest request,
        ServerCallContext context)
    {
        // Update needs both a body and an existing favorite. A missing body throws before the
        // service runs, and a null service result becomes NotFound.
        var result = await Translate(() => favorites.UpdateAsync(request.CatalogId, request.Id, mapper.ToDto<Application.Contracts.Dto.UpdateFavoriteRequestDto>(request.Body ?? throw new Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required.")), SessionId(request), context.CancellationToken));
        return mapper.ToResponse<HttpApi.GrpcContracts.Config.V1.UpdateFavoriteResponse>(result ?? throw NotFound());
    }

    public override async Task<HttpApi.GrpcContracts.Config.V1.DeleteFavoriteResponse> DeleteFavorite(
        HttpApi.GrpcContracts.Config.V1.DeleteFavoriteRequest request,
        ServerCallContext context)
    {
        // DeleteAsync reports success as a bool. Only true produces the empty response.
        var deleted = await Translate(() => favorites.DeleteAsync(request.CatalogId, request.Id, SessionId(request), context.CancellationToken));
        if (!deleted)
        {
            throw NotFound();
        }

        return new HttpApi.GrpcContracts.Config.V1.DeleteFavoriteResponse();
    }

    /// <summary>
    /// SessionId is an optional proto field, and HasSessionId tells "not sent" apart from an empty
    /// string. For example, an unset field yields null, while an explicitly sent "" is passed on as
    /// "". One overload exists per request type because the generated messages share no common
    /// interface.
    /// </summary>
    private static string? SessionId(HttpApi.GrpcContracts.Config.V1.ListFavoritesRequest request) =>
        request.HasSessionId ? request.SessionId : null;

    private static string? SessionId(HttpApi.GrpcContracts.Config.V1.GetFavoriteRequest request) =>
        request.HasSessionId ? request.SessionId : null;

    private static string? SessionId(HttpApi.GrpcContracts.Config.V1.UpdateFavoriteRequest request) =>
        request.HasSessionId ? request.SessionId : null;

    private static string? SessionId(HttpApi.GrpcContracts.Config.V1.DeleteFavoriteRequest request) =>
        request.HasSessionId ? request.SessionId : null;

    /// <summary>
    /// Builds a fresh exception on each call, so every throw site gets its own instance and stack
    /// trace.
    /// </summary>
    private static Volo.Abp.BusinessException NotFound()
        => new Volo.Abp.BusinessException("PCode.Favorites.NotFound", "Favorite not found.");

    /// <summary>
    /// Catches only FavoritesPayloadTooLargeException and rethrows it as a BusinessException that
    /// keeps the original message. All other exceptions, including cancellation, propagate as they
    /// are.
    /// </summary>
    private static async Task<T> Translate<T>(Func<Task<T>> action)
    {
        try
        {
            return await action();
        }
        catch (FavoritesPayloadTooLargeException ex)
        {
            throw new Volo.Abp.BusinessException("PCode.Favorites.PayloadTooLarge", ex.Message);
        }
    }
}
