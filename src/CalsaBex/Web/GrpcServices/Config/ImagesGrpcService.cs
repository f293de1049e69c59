/*
 * Serves image deletion and lookup for a session over gRPC. Every RPC first calls
 * IImageAccessAppService.EnsureAccessAsync with the session ID, allowMissingDraft set to false,
 * and the current user ID taken from the HTTP context; only then does it call
 * IImagesDomainService. Results are returned through GrpcMessageMapper, except for deletion, whose
 * result is assigned directly.
 */
using CalsaBex.Application.DTOs;
using CalsaBex.DomainServices;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using CalsaBex.Web.Services;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;

namespace CalsaBex.Web.GrpcServices.Config;

public sealed class ImagesGrpcService(
    IImageAccessAppService access,
    IImagesDomainService images,
    GrpcMessageMapper mapper)
    : HttpApi.GrpcContracts.Config.V1.ImagesService.ImagesServiceBase
{
    public override async Task<DeleteImageResponse> DeleteImage(
        DeleteImageRequest request,
        ServerCallContext context)
    {
        // The access check comes before the ImageId validation. A caller without access to the
        // session is therefore rejected before any input is validated.
        await access.EnsureAccessAsync(request.SessionId, allowMissingDraft: false, currentUserId: CurrentUserId(context));
        // A null, empty or whitespace-only ImageId is rejected here rather than being passed to
        // the domain service.
        if (string.IsNullOrWhiteSpace(request.ImageId))
        {
            throw new Volo.Abp.BusinessException("PCode.Images.ImageIdRequired", "Image ID is required");
        }

        // The domain service's return value is placed directly into the Result field without going
        // through the mapper.
        return new DeleteImageResponse
        {
            Result = await images.DeleteImageAsync(request.SessionId, request.ImageId),
        };
    }

    public override async Task<GetImageInfoResponse> GetImageInfo(
        GetImageInfoRequest request,
        ServerCallContext context)
    {
        await access.EnsureAccessAsync(request.SessionId, allowMissingDraft: false, currentUserId: CurrentUserId(context));
        // A null info result is reported as Images.NotFound, not returned as an empty response.
        var info = await images.GetImageInfoAsync(request.SessionId, request.ImageId)
            ?? throw new Volo.Abp.BusinessException("PCode.Images.NotFound", "Image not found.");
        return mapper.ToResponse<GetImageInfoResponse>(info);
    }

    public override async Task<GetSessionImagesResponse> GetSessionImages(
        GetSessionImagesRequest request,
        ServerCallContext context)
    {
        await access.EnsureAccessAsync(request.SessionId, allowMissingDraft: false, currentUserId: CurrentUserId(context));
        var result = await images.GetSessionImagesAsync(request.SessionId);
        return mapper.ToResponse<GetSessionImagesResponse>(result);
    }

    /// <summary>
    /// ICurrentUser is resolved from the request's service provider. If it is not registered,
    /// GetService returns null and the ?. yields null; an unauthenticated user also gives a null
    /// Id. In both cases EnsureAccessAsync receives null.
    /// </summary>
    private static Guid? CurrentUserId(ServerCallContext context)
        => context.GetHttpContext().RequestServices.GetService<Volo.Abp.Users.ICurrentUser>()?.Id;
}
