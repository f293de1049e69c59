/*
 * Exposes the community task gallery over gRPC. Each of the four calls takes one field from the
 * request (a refresh flag or a task id) and passes it, with the call's cancellation token, to the
 * gallery application service. The shared message mapper then converts the returned object into
 * the matching protobuf response. The class holds no state beyond its two injected collaborators,
 * and no call depends on another having run first.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;

namespace CalsaBex.Web.GrpcServices.Community;

public sealed class CalreroTaskCommunityGalleryGrpcService : CalreroTaskCommunityGalleryService.CalreroTaskCommunityGalleryServiceBase
{
    private readonly ICalreroTaskCommunityGalleryAppService _gallery;
    private readonly GrpcMessageMapper _mapper;

    public CalreroTaskCommunityGalleryGrpcService(ICalreroTaskCommunityGalleryAppService gallery, GrpcMessageMapper mapper)
    {
        _gallery = gallery;
        _mapper = mapper;
    }

    /// <summary>
    /// The request's Refresh flag is passed through unchanged; when the client leaves it unset it
    /// arrives as false, the protobuf default for a bool.
    /// </summary>
    public override async Task<GetCommunityGalleryIndexResponse> GetCommunityGalleryIndex(GetCommunityGalleryIndexRequest r, ServerCallContext context) =>
        _mapper.ToResponse<GetCommunityGalleryIndexResponse>(await _gallery.GetIndexAsync(r.Refresh, context.CancellationToken));

    public override async Task<GetCommunityGalleryDetailResponse> GetCommunityGalleryDetail(GetCommunityGalleryDetailRequest r, ServerCallContext context) =>
        _mapper.ToResponse<GetCommunityGalleryDetailResponse>(await _gallery.GetDetailAsync(r.TaskId, context.CancellationToken));

    public override async Task<InstallCommunityGalleryTaskResponse> InstallCommunityGalleryTask(InstallCommunityGalleryTaskRequest r, ServerCallContext context) =>
        _mapper.ToResponse<InstallCommunityGalleryTaskResponse>(await _gallery.InstallAsync(r.TaskId, context.CancellationToken));

    public override async Task<UpgradeCommunityGalleryTaskResponse> UpgradeCommunityGalleryTask(UpgradeCommunityGalleryTaskRequest r, ServerCallContext context) =>
        _mapper.ToResponse<UpgradeCommunityGalleryTaskResponse>(await _gallery.UpgradeAsync(r.TaskId, context.CancellationToken));
}
