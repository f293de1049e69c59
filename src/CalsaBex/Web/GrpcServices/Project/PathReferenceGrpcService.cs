/*
 * Serves the path reference candidate lookup over gRPC. The handler reads nothing from the request
 * and calls IPathReferenceService.GetCandidatesAsync with the call's cancellation token inside
 * ProjectGrpcFailures.RunAsync. It then maps the result into the proto response.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using Grpc.Core;
using Google.Protobuf;

namespace CalsaBex.Web.GrpcServices.Project;

public sealed class PathReferenceGrpcService : PathReferenceService.PathReferenceServiceBase
{
    private readonly Services.IPathReferenceService _pathReferences;
    private readonly GrpcMessageMapper _mapper;
    public PathReferenceGrpcService(Services.IPathReferenceService pathReferences, GrpcMessageMapper mapper) { _pathReferences = pathReferences; _mapper = mapper; }
    public override async Task<GetPathReferenceCandidatesResponse> GetPathReferenceCandidates(GetPathReferenceCandidatesRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // The four validation exception types caught in RunAsync become BusinessExceptions with
        // project codes. Any other exception, including a cancellation, propagates unchanged.
        var data = await ProjectGrpcFailures.RunAsync(() => _pathReferences.GetCandidatesAsync(ct));
        return _mapper.ToResponse<GetPathReferenceCandidatesResponse>(data);
    }
    /// <summary>
    /// These helpers throw BusinessException with PCode.Config.RequestBodyRequired for a null body,
    /// and with PCode.Grpc.InvalidRequest for a blank required value or an unparseable Guid.
    /// </summary>
    private T Body<T>(global::Google.Protobuf.IMessage body) => _mapper.ToDto<T>(body ?? throw new global::Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
    private static Guid? ParseOptionalGuid(string value, string field) => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);
    private static string Require(string value, string message) => string.IsNullOrWhiteSpace(value) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message) : value;
    private static T Check<T>(T value, Func<T,string> field, string message) => string.IsNullOrWhiteSpace(field(value)) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message) : value;
    private static Guid ParseGuid(string value, string field) => Guid.TryParse(value, out var id) ? id : throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.");
}
