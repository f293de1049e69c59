/*
 * Turns exceptions from project application services into BusinessExceptions that carry project
 * error codes and, for some types, extra data. RunWithPathErrorsAsync layers file system, access,
 * argument and prompt conflict cases on top of RunAsync.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;

namespace CalsaBex.Web.GrpcServices.Project;

public static class ProjectGrpcFailures
{
    public static async Task<T> RunAsync<T>(Func<Task<T>> action)
    {
        // Only these four validation exception types are caught, and anything else, including
        // BusinessException and cancellation, propagates unchanged. A MonoSpecs error with its own
        // ErrorCode keeps that code; otherwise it falls back to MonoSpecsInvalid.
        try { return await action(); }
        catch (MonoSpecsManagementValidationException ex) { throw new global::Volo.Abp.BusinessException(ex.ErrorCode ?? ProjectGrpcErrorTable.MonoSpecsInvalid, ex.Message).WithNullableData("errorCode", ex.ErrorCode).WithData("fieldErrors", ex.FieldErrors); }
        catch (ProjectStandardWordsManagementValidationException ex) { throw new global::Volo.Abp.BusinessException(ProjectGrpcErrorTable.StandardWordsInvalid, ex.Message).WithData("diagnostics", ex.Diagnostics); }
        catch (GitConfigValidationException ex) { throw new global::Volo.Abp.BusinessException(ProjectGrpcErrorTable.GitConfigInvalid, ex.Message).WithData("errors", ex.Errors); }
        catch (GitConfigInvalidConfigurationException ex) { throw new global::Volo.Abp.BusinessException(ProjectGrpcErrorTable.GitConfigInvalidConfiguration, ex.Message); }
    }
    public static async Task<T> RunWithPathErrorsAsync<T>(Func<Task<T>> action)
    {
        // RunAsync runs inside, and its BusinessExceptions match none of the filters below.
        // UnauthorizedAccessException and any ArgumentException subtype become
        // PCode.Project.InvalidRequest, and missing directories or files become
        // PCode.Project.PathNotFound.
        try { return await RunAsync(action); }
        catch (ProjectPromptConflictException ex) { throw new global::Volo.Abp.BusinessException(ProjectGrpcErrorTable.PromptConflict, ex.Message).WithData("errorCode", ex.ErrorCode); }
        catch (Exception ex) when (ex is UnauthorizedAccessException or ArgumentException) { throw new global::Volo.Abp.BusinessException("PCode.Project.InvalidRequest", ex.Message); }
        catch (Exception ex) when (ex is DirectoryNotFoundException or FileNotFoundException) { throw new global::Volo.Abp.BusinessException(ProjectGrpcErrorTable.NotFoundOnDisk, ex.Message); }
    }
    /// <summary>
    /// Blank input gives null. "abc" for field "id" throws PCode.Project.InvalidRequest, which
    /// ProjectGrpcErrorTable maps to InvalidArgument.
    /// </summary>
    public static Guid? ParseOptionalGuid(string value, string field)
        => string.IsNullOrWhiteSpace(value) ? null : Guid.TryParse(value, out var id) ? id : throw new global::Volo.Abp.BusinessException("PCode.Project.InvalidRequest", $"The value '{value}' is not valid for {field}.");
}
