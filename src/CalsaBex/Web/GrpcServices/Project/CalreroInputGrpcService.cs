/*
 * Saves typed input through a single gRPC call. The shared GrpcMessageMapper converts the proto
 * request body into the application DTO, and CalreroInputAppService.PersistAsync saves it under
 * ProjectGrpcFailures.RunAsync. The returned data is then mapped back into the proto response.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using Grpc.Core;
using Google.Protobuf;
using CalreroInputMessageRequestDto = CalsaBex.Application.Contracts.Dto.CalreroInputMessageRequestDto;

namespace CalsaBex.Web.GrpcServices.Project;

/// <summary>
/// Saves typed input over gRPC, mapping the proto body to CalreroInputMessageRequestDto before the app
/// service sees it.
/// </summary>
public sealed class CalreroInputGrpcService : global::CalsaBex.HttpApi.GrpcContracts.Project.V1.CalreroInputService.CalreroInputServiceBase
{
    private readonly CalsaBex.Application.CalreroInputAppService _calreroInput;
    private readonly GrpcMessageMapper _mapper;
    public CalreroInputGrpcService(CalsaBex.Application.CalreroInputAppService calreroInput, GrpcMessageMapper mapper) { _calreroInput = calreroInput; _mapper = mapper; }
    public override async Task<PersistCalreroInputResponse> PersistCalreroInput(PersistCalreroInputRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // Body runs inside the lambda, so a missing body raises its BusinessException inside
        // RunAsync, before PersistAsync is ever called. RunAsync passes that exception through
        // unchanged. The call's cancellation token is forwarded.
        var data = await ProjectGrpcFailures.RunAsync(() => _calreroInput.PersistAsync(Body<CalreroInputMessageRequestDto>(r.Body), ct));
        return _mapper.ToResponse<PersistCalreroInputResponse>(data);
    }
    /// <summary>
    /// A null proto body fails with code PCode.Config.RequestBodyRequired and never reaches the
    /// mapper.
    /// </summary>
    private T Body<T>(global::Google.Protobuf.IMessage body) => _mapper.ToDto<T>(body ?? throw new global::Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
    /// <summary>
    /// Blank or whitespace input yields null, and anything else must parse: "abc" for field "id"
    /// throws "The value 'abc' is not valid for id." with code PCode.Grpc.InvalidRequest.
    /// </summary>
    private static Guid? ParseOptionalGuid(string value, string field) => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);
    private static string Require(string value, string message) => string.IsNullOrWhiteSpace(value) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message) : value;
    private static T Check<T>(T value, Func<T,string> field, string message) => string.IsNullOrWhiteSpace(field(value)) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message) : value;
    private static Guid ParseGuid(string value, string field) => Guid.TryParse(value, out var id) ? id : throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.");
}
