/*
 * Exposes git configuration reads and updates over gRPC. Each handler passes the call's
 * cancellation token to IGitConfigAppService, runs the call through ProjectGrpcFailures.RunAsync,
 * and maps the returned DTO into its protobuf response with the shared GrpcMessageMapper. For an
 * update, the protobuf body is first converted to a GitConfigUpdateRequestDto, so a missing body
 * fails before the service is reached.
 */
namespace CalsaBex.Web.GrpcServices.Project;
using Volo.Abp; using Grpc.Core; using Google.Protobuf; using CalsaBex.HttpApi.GrpcContracts.Project.V1; using CalsaBex.Application; using CalsaBex.Application.Contracts; using CalsaBex.Application.Contracts.Dto;
public sealed class GitConfigGrpcService(IGitConfigAppService gitConfig, GrpcMessageMapper mapper) : GitConfigService.GitConfigServiceBase {
    public override async Task<GetGitConfigResponse> GetGitConfig(GetGitConfigRequest r, ServerCallContext context) { var ct=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>await gitConfig.GetAsync(ct)); return m.ToResponse<GetGitConfigResponse>(output); }
    public override async Task<UpdateGitConfigResponse> UpdateGitConfig(UpdateGitConfigRequest r, ServerCallContext context) { var ct=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>await gitConfig.UpdateAsync(Body<GitConfigUpdateRequestDto>(r.Body),ct)); return m.ToResponse<UpdateGitConfigResponse>(output); }
    /// <summary>
    /// A null protobuf body is rejected with PCode.Config.RequestBodyRequired instead of being
    /// handed to the mapper. Body is called inside the lambda given to RunAsync, so this exception
    /// takes the same path as errors from the service call itself.
    /// </summary>
    T Body<T>(IMessage body) { return mapper.ToDto<T>(body ?? throw new BusinessException("PCode.Config.RequestBodyRequired","Request body is required.")); }
    static Guid? ParseOptionalGuid(string? value,string field)=>string.IsNullOrWhiteSpace(value)?null:ParseGuid(value,field);
    static string Require(string? value,string message){ if(!string.IsNullOrWhiteSpace(value))return value!; throw new BusinessException("PCode.Grpc.InvalidRequest",message);}
    static T Check<T>(T value,Func<T,string?> field,string message){ if(!string.IsNullOrWhiteSpace(field(value)))return value; throw new BusinessException("PCode.Grpc.InvalidRequest",message);}
    static Guid ParseGuid(string? value,string field){ if(!Guid.TryParse(value,out var guid))throw new BusinessException("PCode.Grpc.InvalidRequest",$"The value '{value}' is not valid for {field}."); return guid; }
}
