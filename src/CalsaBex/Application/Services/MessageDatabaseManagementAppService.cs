using CalsaBex.Application.Contracts.Dto.DataManagement;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// Settings-area front of the message shard files: reads go to the file query service, validate
/// and delete to the file operation service.
/// </summary>
[AutoConstructor]
public partial class MessageDatabaseManagementAppService : ApplicationService, IMessageDatabaseManagementAppService
{
    private readonly IMessageDatabaseFileQueryService _fileQueryService;
    private readonly IMessageDatabaseFileOperationService _fileOperationService;

    public Task<MessageDatabaseOverviewDto> GetMessageDatabaseOverviewAsync(CancellationToken cancellationToken = default) =>
        _fileQueryService.GetOverviewAsync(cancellationToken);

    public Task<PagedResultDto<MessageDatabaseFileSummaryDto>> GetMessageDatabaseFilesAsync(
        MessageDatabaseFileQueryRequestDto input,
        CancellationToken cancellationToken = default) =>
        _fileQueryService.GetFilesAsync(input, cancellationToken);

    public Task<MessageDatabaseFileDetailDto> GetMessageDatabaseFileDetailAsync(
        string shardKey,
        CancellationToken cancellationToken = default) =>
        _fileQueryService.GetFileDetailAsync(shardKey, cancellationToken);

    public Task<MessageDatabaseFileValidationResultDto> ValidateMessageDatabaseFileAsync(
        string shardKey,
        CancellationToken cancellationToken = default) =>
        _fileOperationService.ValidateFileAsync(shardKey, cancellationToken);

    public Task<MessageDatabaseFileDeleteResultDto> DeleteMessageDatabaseFileAsync(
        string shardKey,
        CancellationToken cancellationToken = default) =>
        _fileOperationService.DeleteFileAsync(shardKey, cancellationToken);
}
