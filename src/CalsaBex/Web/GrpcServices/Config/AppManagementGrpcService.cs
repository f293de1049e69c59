/*
 * Exposes administrative storage, save and reset operations over gRPC by forwarding each call to
 * an application service and converting the result with GrpcMessageMapper. Each RPC maps the
 * optional or required protobuf body to a DTO, awaits the service with the call's cancellation
 * token, and maps the returned DTO into the gRPC response type. Null lookups and failed or
 * rejected resets become ABP BusinessExceptions, which leaves turning them into gRPC status codes
 * to the surrounding pipeline. The class keeps no state of its own beyond the injected services
 * and mapper.
 */
using CalsaBex.Application.Services;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using Grpc.Core;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices.Config;

/// <summary>
/// The constructor parameters are captured by the primary constructor and used directly by the
/// overrides. Five service interfaces split the work: image files, message database shards, saves,
/// full system reset and database cleanup.
/// </summary>
public sealed class AppManagementGrpcService(
    IImageStorageManagementAppService imageStorage,
    IMessageDatabaseManagementAppService messageDatabase,
    ISaveManagementAppService saves,
    ISystemResetAppService systemReset,
    IDatabaseCleanupAppService databaseCleanup,
    GrpcMessageMapper mapper)
    : HttpApi.GrpcContracts.Config.V1.AppManagementService.AppManagementServiceBase
{
    public override async Task<GetImageStorageOverviewResponse> GetImageStorageOverview(
        GetImageStorageOverviewRequest request,
        ServerCallContext context)
    {
        var result = await imageStorage.GetImageStorageOverviewAsync(context.CancellationToken);
        return mapper.ToResponse<GetImageStorageOverviewResponse>(result);
    }

    public override async Task<GetImageStorageFilesResponse> GetImageStorageFiles(
        GetImageStorageFilesRequest request,
        ServerCallContext context)
    {
        // An absent Query message is not an error. It becomes a default-constructed query DTO, so
        // filtering and paging fall back to whatever defaults that DTO carries.
        var result = await imageStorage.GetImageStorageFilesAsync(
            request.Query is null
                ? new Application.Contracts.Dto.DataManagement.ImageStorageFileQueryRequestDto()
                : mapper.ToDto<Application.Contracts.Dto.DataManagement.ImageStorageFileQueryRequestDto>(request.Query),
            context.CancellationToken);
        return mapper.ToResponse<GetImageStorageFilesResponse>(result);
    }

    public override async Task<GetImageStorageFileDetailResponse> GetImageStorageFileDetail(
        GetImageStorageFileDetailRequest request,
        ServerCallContext context)
    {
        // The service returns null for an unknown owner and image pair. The null-coalescing throw
        // turns that into a BusinessException instead of mapping a null result.
        var result = await imageStorage.GetImageStorageFileDetailAsync(request.OwnerId, request.ImageId, context.CancellationToken)
            ?? throw new BusinessException("PCode.Images.NotFound", "Image file not found.");
        return mapper.ToResponse<GetImageStorageFileDetailResponse>(result);
    }

    public override async Task<DeleteImageStorageFileResponse> DeleteImageStorageFile(
        DeleteImageStorageFileRequest request,
        ServerCallContext context)
    {
        var result = await imageStorage.DeleteImageStorageFileAsync(request.OwnerId, request.ImageId, context.CancellationToken);
        return mapper.ToResponse<DeleteImageStorageFileResponse>(result);
    }

    public override async Task<DeleteImageStorageFilesResponse> DeleteImageStorageFiles(
        DeleteImageStorageFilesRequest request,
        ServerCallContext context)
    {
        // As with listing, a missing Body is replaced by a default query DTO rather than rejected.
        // Which files this bulk delete selects therefore depends on that DTO's default filter
        // values.
        var result = await imageStorage.DeleteImageStorageFilesAsync(
            request.Body is null
                ? new Application.Contracts.Dto.DataManagement.ImageStorageFileQueryRequestDto()
                : mapper.ToDto<Application.Contracts.Dto.DataManagement.ImageStorageFileQueryRequestDto>(request.Body),
            context.CancellationToken);
        return mapper.ToResponse<DeleteImageStorageFilesResponse>(result);
    }

    public override async Task<GetMessageDatabaseOverviewResponse> GetMessageDatabaseOverview(
        GetMessageDatabaseOverviewRequest request,
        ServerCallContext context)
    {
        var result = await messageDatabase.GetMessageDatabaseOverviewAsync(context.CancellationToken);
        return mapper.ToResponse<GetMessageDatabaseOverviewResponse>(result);
    }

    public override async Task<GetMessageDatabaseFilesResponse> GetMessageDatabaseFiles(
        GetMessageDatabaseFilesRequest request,
        ServerCallContext context)
    {
        var result = await messageDatabase.GetMessageDatabaseFilesAsync(
            request.Query is null
                ? new Application.Contracts.Dto.DataManagement.MessageDatabaseFileQueryRequestDto()
                : mapper.ToDto<Application.Contracts.Dto.DataManagement.MessageDatabaseFileQueryRequestDto>(request.Query),
            context.CancellationToken);
        return mapper.ToResponse<GetMessageDatabaseFilesResponse>(result);
    }

    public override async Task<GetMessageDatabaseFileDetailResponse> GetMessageDatabaseFileDetail(
        GetMessageDatabaseFileDetailRequest request,
        ServerCallContext context)
    {
        // A null result for the shard key is reported as a BusinessException rather than an empty
        // response.
        var result = await messageDatabase.GetMessageDatabaseFileDetailAsync(request.ShardKey, context.CancellationToken)
            ?? throw new BusinessException("PCode.Images.NotFound", "Message database file not found.");
        return mapper.ToResponse<GetMessageDatabaseFileDetailResponse>(result);
    }

    public override async Task<ValidateMessageDatabaseFileResponse> ValidateMessageDatabaseFile(
        ValidateMessageDatabaseFileRequest request,
        ServerCallContext context)
    {
        var result = await messageDatabase.ValidateMessageDatabaseFileAsync(request.ShardKey, context.CancellationToken);
        return mapper.ToResponse<ValidateMessageDatabaseFileResponse>(result);
    }

    public override async Task<DeleteMessageDatabaseFileResponse> DeleteMessageDatabaseFile(
        DeleteMessageDatabaseFileRequest request,
        ServerCallContext context)
    {
        var result = await messageDatabase.DeleteMessageDatabaseFileAsync(request.ShardKey, context.CancellationToken);
        return mapper.ToResponse<DeleteMessageDatabaseFileResponse>(result);
    }

    public override async Task<GetSaveCatalogResponse> GetSaveCatalog(
        GetSaveCatalogRequest request,
        ServerCallContext context)
    {
        var result = await saves.GetSaveCatalogAsync(context.CancellationToken);
        return mapper.ToResponse<GetSaveCatalogResponse>(result);
    }

    public override async Task<ActivateSaveResponse> ActivateSave(
        ActivateSaveRequest request,
        ServerCallContext context)
    {
        // ActivateSave requires a body. Without one the BusinessException is thrown while the
        // argument is built, before the save service is called.
        var result = await saves.ActivateSaveAsync(
            mapper.ToDto<Application.Contracts.Dto.DataManagement.ActivateSaveRequestDto>(
                request.Body ?? throw new BusinessException("PCode.Config.RequestBodyRequired", "Request body is required.")),
            context.CancellationToken);
        return mapper.ToResponse<ActivateSaveResponse>(result);
    }

    public override async Task<ResetSystemResponse> ResetSystem(
        ResetSystemRequest request,
        ServerCallContext context)
    {
        // The body is mapped outside the try block. A missing body therefore surfaces as
        // RequestBodyRequired and is never caught and relabelled by the handlers below.
        var body = mapper.ToDto<Application.Contracts.Dto.DataManagement.SystemResetRequestDto>(
            request.Body ?? throw new BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));

        Application.Contracts.Dto.DataManagement.SystemResetResultDto result;
        // Exceptions from ResetAsync are translated into BusinessException codes. Any exception
        // type other than the two caught here passes through unchanged.
        try
        {
            result = await systemReset.ResetAsync(body, context.CancellationToken);
        }
        catch (ArgumentException)
        {
            // Every ArgumentException from the reset service is reported as a confirmation
            // failure, whichever argument it actually concerned.
            throw new BusinessException("PCode.SystemReset.ConfirmationRequired", "Confirmation must be RESET.");
        }
        catch (SystemResetInProgressException)
        {
            throw new BusinessException("PCode.SystemReset.InProgress", "A system reset is already in progress.");
        }

        // A reset that returns normally but reports Success = false is still turned into an error.
        // The full result DTO is attached under the "result" data key, so the caller can see what
        // went wrong instead of receiving a normal response.
        if (!result.Success)
        {
            throw new BusinessException("PCode.SystemReset.Failed", "The system reset did not complete.")
                .WithData("result", result);
        }

        return mapper.ToResponse<ResetSystemResponse>(result);
    }

    public override async Task<GetDatabaseInfoResponse> GetDatabaseInfo(
        GetDatabaseInfoRequest request,
        ServerCallContext context)
    {
        // No request fields are read. The cleanup service supplies the database figures on its
        // own.
        var result = await databaseCleanup.GetDatabaseInfoAsync(context.CancellationToken);
        return mapper.ToResponse<GetDatabaseInfoResponse>(result);
    }

    public override async Task<CleanArchivedSessionsResponse> CleanArchivedSessions(
        CleanArchivedSessionsRequest request,
        ServerCallContext context)
    {
        // Takes no parameters from the request, so what counts as an archived session is decided
        // entirely inside the cleanup service.
        var result = await databaseCleanup.CleanArchivedSessionsAsync(context.CancellationToken);
        return mapper.ToResponse<CleanArchivedSessionsResponse>(result);
    }
}
