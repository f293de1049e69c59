/*
 * Exposes the skill gallery over gRPC: each method calls the matching app service method with the
 * call's cancellation token and turns the result into the protobuf response through the shared
 * mapper. Calls that carry a request body first pass it through Body, which maps it to the DTO the
 * app service expects and throws before any service call when the body is missing. The built-in
 * detail lookup is the one call that turns a null result into an error.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;
using SetBuiltInSkillAvailabilityRequestDto = CalsaBex.Application.Contracts.Dto.SetBuiltInSkillAvailabilityRequestDto;
using AddUserSkillBaseRequestDto = CalsaBex.Application.Contracts.Dto.AddUserSkillBaseRequestDto;
using SetUserSkillBaseExcludedFoldersRequestDto = CalsaBex.Application.Contracts.Dto.SetUserSkillBaseExcludedFoldersRequestDto;
using SetUserSkillEnabledRequestDto = CalsaBex.Application.Contracts.Dto.SetUserSkillEnabledRequestDto;

namespace CalsaBex.Web.GrpcServices.Community;

/// <summary>
/// gRPC front for local skills and user skill bases; request bodies are mapped to DTOs and results
/// mapped back.
/// </summary>
public sealed class SkillGalleryGrpcService(ISkillGalleryAppService skillGallery, GrpcMessageMapper mapper) : SkillGalleryService.SkillGalleryServiceBase
{
    /// <summary>
    /// Reads nothing from the request message; only the call's cancellation token reaches the app
    /// service, so an empty request is fine.
    /// </summary>
    public override async Task<GetLocalSkillsResponse> GetLocalSkills(GetLocalSkillsRequest request, ServerCallContext context)
        => mapper.ToResponse<GetLocalSkillsResponse>(await skillGallery.GetLocalSkillsAsync(context.CancellationToken));

    /// <summary>
    /// A null detail means the slug is not a built-in skill, and it is surfaced as a not-found
    /// error rather than an empty response.
    /// </summary>
    public override async Task<GetBuiltInSkillDetailResponse> GetBuiltInSkillDetail(GetBuiltInSkillDetailRequest request, ServerCallContext context)
        => mapper.ToResponse<GetBuiltInSkillDetailResponse>(await skillGallery.GetBuiltInSkillDetailAsync(request.Slug, context.CancellationToken) ?? throw new KeyNotFoundException("This skill is not a built-in skill, so its details are not available."));

    /// <summary>
    /// The body goes through Body first, so a request without a body fails with a business error
    /// and the availability setting is never touched.
    /// </summary>
    public override async Task<SetBuiltInSkillAvailabilityResponse> SetBuiltInSkillAvailability(SetBuiltInSkillAvailabilityRequest request, ServerCallContext context)
        => mapper.ToResponse<SetBuiltInSkillAvailabilityResponse>(await skillGallery.SetBuiltInSkillAvailabilityAsync(Body<SetBuiltInSkillAvailabilityRequestDto>(request.Body), context.CancellationToken));

    /// <summary>
    /// Like GetLocalSkills, this ignores the request message and passes only the cancellation
    /// token.
    /// </summary>
    public override async Task<ListUserSkillBasesResponse> ListUserSkillBases(ListUserSkillBasesRequest request, ServerCallContext context)
        => mapper.ToResponse<ListUserSkillBasesResponse>(await skillGallery.ListUserSkillBasesAsync(context.CancellationToken));

    /// <summary>
    /// The new base is described entirely by the mapped body DTO; nothing else from the request is
    /// read.
    /// </summary>
    public override async Task<AddUserSkillBaseResponse> AddUserSkillBase(AddUserSkillBaseRequest request, ServerCallContext context)
        => mapper.ToResponse<AddUserSkillBaseResponse>(await skillGallery.AddUserSkillBaseAsync(Body<AddUserSkillBaseRequestDto>(request.Body), context.CancellationToken));

    /// <summary>
    /// BaseId is forwarded as the raw request text, with no parsing or blank check in this method.
    /// </summary>
    public override async Task<RemoveUserSkillBaseResponse> RemoveUserSkillBase(RemoveUserSkillBaseRequest request, ServerCallContext context)
        => mapper.ToResponse<RemoveUserSkillBaseResponse>(await skillGallery.RemoveUserSkillBaseAsync(request.BaseId, context.CancellationToken));

    /// <summary>
    /// Uses the same BaseId field as removal and returns the mapped result of the rescan.
    /// </summary>
    public override async Task<RescanUserSkillBaseResponse> RescanUserSkillBase(RescanUserSkillBaseRequest request, ServerCallContext context)
        => mapper.ToResponse<RescanUserSkillBaseResponse>(await skillGallery.RescanUserSkillBaseAsync(request.BaseId, context.CancellationToken));

    /// <summary>
    /// The folder list arrives inside the body, so a missing body fails in Body before the app
    /// service sees the request.
    /// </summary>
    public override async Task<SetUserSkillBaseExcludedFoldersResponse> SetUserSkillBaseExcludedFolders(SetUserSkillBaseExcludedFoldersRequest request, ServerCallContext context)
        => mapper.ToResponse<SetUserSkillBaseExcludedFoldersResponse>(await skillGallery.SetUserSkillBaseExcludedFoldersAsync(Body<SetUserSkillBaseExcludedFoldersRequestDto>(request.Body), context.CancellationToken));

    /// <summary>
    /// Same path as the other body-carrying calls: map the body, call the service, map the result
    /// back.
    /// </summary>
    public override async Task<SetUserSkillEnabledResponse> SetUserSkillEnabled(SetUserSkillEnabledRequest request, ServerCallContext context)
        => mapper.ToResponse<SetUserSkillEnabledResponse>(await skillGallery.SetUserSkillEnabledAsync(Body<SetUserSkillEnabledRequestDto>(request.Body), context.CancellationToken));

    /// <summary>
    /// Same body rule as the other services: a missing body becomes a RequestBodyRequired business
    /// error before mapping.
    /// </summary>
    private T Body<T>(Google.Protobuf.IMessage? body) => mapper.ToDto<T>(body ?? throw new Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
}
