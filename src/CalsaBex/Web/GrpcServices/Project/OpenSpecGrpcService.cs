/*
 * Serves the OpenSpec change listing over gRPC. The request's optional filters go to
 * IOpenSpecChangesAppService.ListAsync inside ProjectGrpcFailures.RunAsync, and the result is
 * mapped into the proto response.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using Grpc.Core;
using Google.Protobuf;

namespace CalsaBex.Web.GrpcServices.Project;

public sealed class OpenSpecGrpcService : OpenSpecService.OpenSpecServiceBase
{
    private readonly Services.IOpenSpecChangesAppService _changes;
    private readonly GrpcMessageMapper _mapper;
    public OpenSpecGrpcService(Services.IOpenSpecChangesAppService changes, GrpcMessageMapper mapper) { _changes = changes; _mapper = mapper; }
    public override async Task<ListOpenSpecChangesResponse> ListOpenSpecChanges(ListOpenSpecChangesRequest r, ServerCallContext context)
    {
        // The token is read and discarded. ListAsync receives no token, so client cancellation
        // does not reach it through this call.
        _ = context.CancellationToken;
        // The Has checks tell an unset optional field apart from one sent as an empty string. An
        // unset ProjectId or ProjectPath becomes null, while an explicit "" is passed on as "".
        // IncludeArchived reads as false when the client leaves it unset.
        var data = await ProjectGrpcFailures.RunAsync(() => _changes.ListAsync(r.HasProjectId?r.ProjectId:null,r.HasProjectPath?r.ProjectPath:null,r.IncludeArchived));
        return _mapper.ToResponse<ListOpenSpecChangesResponse>(data);
    }
    private T Body<T>(global::Google.Protobuf.IMessage body) => _mapper.ToDto<T>(body ?? throw new global::Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
    private static Guid? ParseOptionalGuid(string value, string field) => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);
    private static string Require(string value, string message) => string.IsNullOrWhiteSpace(value) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message) : value;
    private static T Check<T>(T value, Func<T,string> field, string message) => string.IsNullOrWhiteSpace(field(value)) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message) : value;
    private static Guid ParseGuid(string value, string field) => Guid.TryParse(value, out var id) ? id : throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.");
}
