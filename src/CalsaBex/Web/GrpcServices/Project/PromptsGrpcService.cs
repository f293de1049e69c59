/*
 * Serves prompt listing and prompt image refresh over gRPC. Each request goes to
 * IPromptsAppService inside ProjectGrpcFailures.RunAsync, and the returned data is mapped into the
 * matching proto response. The using alias pins PromptImageRefreshRequest to the application DTO,
 * which is the type the refresh body is mapped into.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using Grpc.Core;
using Google.Protobuf;
using CalsaBex.Application.DTOs;
using PromptImageRefreshRequest = CalsaBex.Application.DTOs.PromptImageRefreshRequest;

namespace CalsaBex.Web.GrpcServices.Project;

public sealed class PromptsGrpcService : global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptsService.PromptsServiceBase
{
    private readonly CalsaBex.Application.Services.IPromptsAppService _prompts;
    private readonly GrpcMessageMapper _mapper;
    public PromptsGrpcService(CalsaBex.Application.Services.IPromptsAppService prompts, GrpcMessageMapper mapper) { _prompts = prompts; _mapper = mapper; }
    public override async Task<ListPromptsResponse> ListPrompts(ListPromptsRequest r, ServerCallContext context)
    {
        // The token is discarded, and neither prompt call receives it, so client cancellation is
        // not passed on.
        _ = context.CancellationToken;
        // An unset Tag becomes null, while a Tag sent explicitly, even as "", is passed on.
        var data = await ProjectGrpcFailures.RunAsync(() => _prompts.GetPromptsListAsync(r.HasTag?r.Tag:null));
        return _mapper.ToResponse<ListPromptsResponse>(data);
    }
    public override async Task<RefreshPromptImagesResponse> RefreshPromptImages(RefreshPromptImagesRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        // A null body throws PCode.Config.RequestBodyRequired inside the lambda, before
        // RefreshPromptImagesAsync runs.
        var data = await ProjectGrpcFailures.RunAsync(() => _prompts.RefreshPromptImagesAsync(Body<PromptImageRefreshRequest>(r.Body)));
        return _mapper.ToResponse<RefreshPromptImagesResponse>(data);
    }
    /// <summary>
    /// Only a null message is rejected here; everything else goes to the mapper's ToDto.
    /// </summary>
    private T Body<T>(global::Google.Protobuf.IMessage body) => _mapper.ToDto<T>(body ?? throw new global::Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
    private static Guid? ParseOptionalGuid(string value, string field) => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);
    private static string Require(string value, string message) => string.IsNullOrWhiteSpace(value) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message) : value;
    /// <summary>
    /// Check runs the selector on value and returns value itself when the selected string is not
    /// blank, so a request can be checked and used in one expression.
    /// </summary>
    private static T Check<T>(T value, Func<T,string> field, string message) => string.IsNullOrWhiteSpace(field(value)) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message) : value;
    private static Guid ParseGuid(string value, string field) => Guid.TryParse(value, out var id) ? id : throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.");
}
