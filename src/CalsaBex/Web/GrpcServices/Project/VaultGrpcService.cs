/*
 * Exposes vault management over gRPC: listing, creating, updating and deleting vaults, browsing
 * their files, previewing a file and opening a vault directory in code-server. Each RPC captures
 * the call's CancellationToken, runs one IVaultAppService call inside
 * ProjectGrpcFailures.RunAsync, and maps the resulting DTO into its protobuf response with the
 * shared mapper. Request bodies become DTOs through Body, which rejects a missing body, and unset
 * optional proto fields become null. These calls are wrapped only in RunAsync, without
 * RunWithPathErrorsAsync.
 */
using Google.Protobuf;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts.Common.V1;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices.Project;

/// <summary>
/// Vault gRPC 服务适配层。
/// </summary>
public sealed class VaultGrpcService : CalsaBex.HttpApi.GrpcContracts.Project.V1.VaultService.VaultServiceBase
{
    /// <summary>
    /// Application service holding the vault logic; each RPC here delegates to exactly one of its
    /// methods.
    /// </summary>
    private readonly IVaultAppService _vaults;
    /// <summary>
    /// Shared mapper used both for request bodies in Body and for building every response.
    /// </summary>
    private readonly GrpcMessageMapper _mapper;

    /// <summary>
    /// 初始化 Vault gRPC 服务适配层。
    /// </summary>
    public VaultGrpcService(IVaultAppService vaults, GrpcMessageMapper mapper)
    {
        _vaults = vaults;
        _mapper = mapper;
    }

    /// <summary>
    /// 查询 Vault 列表。
    /// </summary>
    public override async Task<ListVaultsResponse> ListVaults(ListVaultsRequest r, ServerCallContext context)
    {
        // The token is read once and captured by the lambda, so the delegate given to RunAsync
        // carries the client call's cancellation.
        var ct = context.CancellationToken;
        var result = await ProjectGrpcFailures.RunAsync(async () => await _vaults.GetListAsync(ct));
        return _mapper.ToResponse<ListVaultsResponse>(result);
    }

    /// <summary>
    /// 创建 Vault。
    /// </summary>
    public override async Task<CreateVaultResponse> CreateVault(CreateVaultRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // Body runs inside the lambda, so a missing body throws within RunAsync rather than before
        // it is entered.
        var result = await ProjectGrpcFailures.RunAsync(async () => await _vaults.CreateAsync(Body<CreateVaultRequestDto>(r.Body), ct));
        return _mapper.ToResponse<CreateVaultResponse>(result);
    }

    /// <summary>
    /// 更新 Vault。
    /// </summary>
    public override async Task<UpdateVaultResponse> UpdateVault(UpdateVaultRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // r.Id is handed to UpdateAsync as received, with no ParseGuid step in this method.
        var result = await ProjectGrpcFailures.RunAsync(async () => await _vaults.UpdateAsync(r.Id, Body<UpdateVaultRequestDto>(r.Body), ct));
        return _mapper.ToResponse<UpdateVaultResponse>(result);
    }

    /// <summary>
    /// 删除 Vault。
    /// </summary>
    public override async Task<DeleteVaultResponse> DeleteVault(DeleteVaultRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // DeleteLocalFiles is forwarded unchanged, so the client's flag is what the service
        // receives for removing files on disk.
        var result = await ProjectGrpcFailures.RunAsync(async () => await _vaults.DeleteAsync(r.Id, r.DeleteLocalFiles, ct));
        return _mapper.ToResponse<DeleteVaultResponse>(result);
    }

    /// <summary>
    /// 查询 Vault 文件树。
    /// </summary>
    public override async Task<GetVaultFilesResponse> GetVaultFiles(GetVaultFilesRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // An unset optional path becomes null; a path the client did set, even an empty one, is
        // passed as given.
        var result = await ProjectGrpcFailures.RunAsync(async () => await _vaults.GetFilesAsync(r.Id, r.HasPath ? r.Path : null, ct));
        return _mapper.ToResponse<GetVaultFilesResponse>(result);
    }

    /// <summary>
    /// 读取 Vault 文件预览。
    /// </summary>
    public override async Task<GetVaultFilePreviewResponse> GetVaultFilePreview(GetVaultFilePreviewRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // Path here is not an optional field, so it is forwarded as is, including when it is
        // empty.
        var result = await ProjectGrpcFailures.RunAsync(async () => await _vaults.GetFilePreviewAsync(r.Id, r.Path, ct));
        return _mapper.ToResponse<GetVaultFilePreviewResponse>(result);
    }

    /// <summary>
    /// 在 code-server 中打开 Vault 目录。
    /// </summary>
    public override async Task<OpenVaultInCodeServerResponse> OpenVaultInCodeServer(OpenVaultInCodeServerRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // Path and interface language are both optional proto fields; each becomes null
        // independently when the client did not set it.
        var result = await ProjectGrpcFailures.RunAsync(async () => await _vaults.OpenInCodeServerAsync(
            r.Id,
            r.HasPath ? r.Path : null,
            r.HasCurrentInterfaceLanguage ? r.CurrentInterfaceLanguage : null,
            ct));
        return _mapper.ToResponse<OpenVaultInCodeServerResponse>(result);
    }

    /// <summary>
    /// A null body throws a Warning-level BusinessException with code
    /// PCode.Config.RequestBodyRequired before the mapper is called.
    /// </summary>
    private T Body<T>(IMessage? body) => _mapper.ToDto<T>(body ?? throw new BusinessException("PCode.Config.RequestBodyRequired", "Request body is required.", null, null, LogLevel.Warning));
    private static Guid? ParseOptionalGuid(string value, string field) => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);
    private static string Require(string value, string message) => string.IsNullOrWhiteSpace(value) ? throw new BusinessException("PCode.Grpc.InvalidRequest", message, null, null, LogLevel.Warning) : value;
    private static T Check<T>(T value, Func<T, string?> field, string message) => string.IsNullOrWhiteSpace(field(value)) ? throw new BusinessException("PCode.Grpc.InvalidRequest", message, null, null, LogLevel.Warning) : value;

    /// <summary>
    /// Returns the parsed Guid, or throws a BusinessException with code PCode.Grpc.InvalidRequest
    /// whose message echoes the raw value and names the field.
    /// </summary>
    private static Guid ParseGuid(string value, string field) =>
        Guid.TryParse(value, out var parsed)
            ? parsed
            : throw new BusinessException("PCode.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.", null, null, LogLevel.Warning);
}
