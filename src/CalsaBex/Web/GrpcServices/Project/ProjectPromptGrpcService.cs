/*
 * Exposes project prompt-library operations over gRPC by turning each request into one call on the
 * project application service and mapping the returned DTO back into a protobuf response. Each RPC
 * parses project_id into a Guid, turns unset optional proto fields into null, and converts a
 * message body into a DTO through the shared mapper. The service call is built inside a lambda
 * that is nested in ProjectGrpcFailures.RunWithPathErrorsAsync and then in RunAsync, so exceptions
 * from parsing and from the service both arise inside those wrappers. The call's CancellationToken
 * is passed on to every service method.
 */
using Google.Protobuf;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts.Common.V1;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using Volo.Abp;
using SaveProjectPromptRequestDto = CalsaBex.Application.Contracts.Dto.SaveProjectPromptRequestDto;
using ReplaceProjectPromptCollectionsRequestDto = CalsaBex.Application.Contracts.Dto.ReplaceProjectPromptCollectionsRequestDto;

namespace CalsaBex.Web.GrpcServices.Project;

/// <summary>
/// 项目提示词 gRPC 服务适配层。
/// </summary>
public sealed class ProjectPromptGrpcService : CalsaBex.HttpApi.GrpcContracts.Project.V1.ProjectPromptService.ProjectPromptServiceBase
{
    /// <summary>
    /// Application service that does the project work; this class only adapts gRPC messages to its
    /// calls.
    /// </summary>
    private readonly IProjectAppService _project;
    /// <summary>
    /// Shared mapper used in both directions: request bodies to DTOs in Body, and result DTOs to
    /// response messages.
    /// </summary>
    private readonly GrpcMessageMapper _mapper;

    /// <summary>
    /// 初始化项目提示词 gRPC 服务适配层。
    /// </summary>
    public ProjectPromptGrpcService(IProjectAppService project, GrpcMessageMapper mapper)
    {
        _project = project;
        _mapper = mapper;
    }

    /// <summary>
    /// 获取项目文本文件树。
    /// </summary>
    public override async Task<GetProjectTextFilesResponse> GetProjectTextFiles(GetProjectTextFilesRequest r, ServerCallContext context)
    {
        // ParseGuid runs inside the lambda, so an invalid project_id such as "abc" throws only
        // when the wrappers invoke the delegate, not before they start. HasPath tells an unset
        // optional path, sent on as null, apart from a set one.
        var result = await ProjectGrpcFailures.RunAsync(() => ProjectGrpcFailures.RunWithPathErrorsAsync(() =>
            _project.GetTextFilesAsync(ParseGuid(r.ProjectId, "project_id"), r.HasPath ? r.Path : null, context.CancellationToken)));
        return _mapper.ToResponse<GetProjectTextFilesResponse>(result);
    }

    /// <summary>
    /// 读取项目提示词库结构。
    /// </summary>
    public override async Task<GetPromptLibraryResponse> GetPromptLibrary(GetPromptLibraryRequest r, ServerCallContext context)
    {
        var result = await ProjectGrpcFailures.RunAsync(() => ProjectGrpcFailures.RunWithPathErrorsAsync(() =>
            _project.GetPromptLibraryAsync(ParseGuid(r.ProjectId, "project_id"), context.CancellationToken)));
        return _mapper.ToResponse<GetPromptLibraryResponse>(result);
    }

    /// <summary>
    /// 保存提示词卡片。
    /// </summary>
    public override async Task<SavePromptResponse> SavePrompt(SavePromptRequest r, ServerCallContext context)
    {
        // A missing Body throws from the Body helper inside the wrappers, before SavePromptAsync
        // is reached; FileName is passed through as received.
        var result = await ProjectGrpcFailures.RunAsync(() => ProjectGrpcFailures.RunWithPathErrorsAsync(() =>
            _project.SavePromptAsync(ParseGuid(r.ProjectId, "project_id"), r.FileName, Body<SaveProjectPromptRequestDto>(r.Body), context.CancellationToken)));
        return _mapper.ToResponse<SavePromptResponse>(result);
    }

    /// <summary>
    /// 删除提示词卡片。
    /// </summary>
    public override async Task<DeletePromptResponse> DeletePrompt(DeletePromptRequest r, ServerCallContext context)
    {
        // ExpectedHash is forwarded only when the client set it; an unset field becomes null
        // rather than the empty string protobuf would otherwise report.
        var result = await ProjectGrpcFailures.RunAsync(() => ProjectGrpcFailures.RunWithPathErrorsAsync(() =>
            _project.DeletePromptAsync(
                ParseGuid(r.ProjectId, "project_id"),
                r.FileName,
                r.HasExpectedHash ? r.ExpectedHash : null,
                context.CancellationToken)));
        return _mapper.ToResponse<DeletePromptResponse>(result);
    }

    /// <summary>
    /// 替换提示词集合。
    /// </summary>
    public override async Task<SavePromptCollectionsResponse> SavePromptCollections(SavePromptCollectionsRequest r, ServerCallContext context)
    {
        // The whole collection set comes from the single Body message; a null body stops the call
        // before SavePromptCollectionsAsync runs.
        var result = await ProjectGrpcFailures.RunAsync(() => ProjectGrpcFailures.RunWithPathErrorsAsync(() =>
            _project.SavePromptCollectionsAsync(
                ParseGuid(r.ProjectId, "project_id"),
                Body<ReplaceProjectPromptCollectionsRequestDto>(r.Body),
                context.CancellationToken)));
        return _mapper.ToResponse<SavePromptCollectionsResponse>(result);
    }

    /// <summary>
    /// 同步提示词卡片正文。
    /// </summary>
    public override async Task<SyncPromptLibraryResponse> SyncPromptLibrary(SyncPromptLibraryRequest r, ServerCallContext context)
    {
        var result = await ProjectGrpcFailures.RunAsync(() => ProjectGrpcFailures.RunWithPathErrorsAsync(() =>
            _project.SyncPromptLibraryAsync(ParseGuid(r.ProjectId, "project_id"), context.CancellationToken)));
        return _mapper.ToResponse<SyncPromptLibraryResponse>(result);
    }

    /// <summary>
    /// Protobuf leaves an unset message field null; that case throws a Warning-level
    /// BusinessException with code PCode.Config.RequestBodyRequired instead of handing null to the
    /// mapper.
    /// </summary>
    private T Body<T>(IMessage? body) => _mapper.ToDto<T>(body ?? throw new BusinessException("PCode.Config.RequestBodyRequired", "Request body is required.", null, null, LogLevel.Warning));
    private static Guid? ParseOptionalGuid(string value, string field) => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);
    private static string Require(string value, string message) => string.IsNullOrWhiteSpace(value) ? throw new BusinessException("PCode.Grpc.InvalidRequest", message, null, null, LogLevel.Warning) : value;
    private static T Check<T>(T value, Func<T, string?> field, string message) => string.IsNullOrWhiteSpace(field(value)) ? throw new BusinessException("PCode.Grpc.InvalidRequest", message, null, null, LogLevel.Warning) : value;

    /// <summary>
    /// On failure the raw value and the field name go into the message, for example "abc" for
    /// project_id gives "The value 'abc' is not valid for project_id." at Warning level.
    /// </summary>
    private static Guid ParseGuid(string value, string field) =>
        Guid.TryParse(value, out var parsed)
            ? parsed
            : throw new BusinessException("PCode.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.", null, null, LogLevel.Warning);
}
