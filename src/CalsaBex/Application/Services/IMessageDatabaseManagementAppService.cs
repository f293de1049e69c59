/*
 * Message database management in one interface: its five methods take the same inputs and return
 * the same DTO types as the query service's overview, list and detail calls and the operation
 * service's validate and delete calls.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using Volo.Abp.Application.Dtos;

namespace CalsaBex.Application.Services;

public interface IMessageDatabaseManagementAppService
{
    Task<MessageDatabaseOverviewDto> GetMessageDatabaseOverviewAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Pages come back as ABP's PagedResultDto, which carries the items and a total count.
    /// </summary>
    Task<PagedResultDto<MessageDatabaseFileSummaryDto>> GetMessageDatabaseFilesAsync(
        MessageDatabaseFileQueryRequestDto input, CancellationToken cancellationToken = default);

    Task<MessageDatabaseFileDetailDto> GetMessageDatabaseFileDetailAsync(
        string shardKey, CancellationToken cancellationToken = default);

    Task<MessageDatabaseFileValidationResultDto> ValidateMessageDatabaseFileAsync(
        string shardKey, CancellationToken cancellationToken = default);

    Task<MessageDatabaseFileDeleteResultDto> DeleteMessageDatabaseFileAsync(
        string shardKey, CancellationToken cancellationToken = default);
}
