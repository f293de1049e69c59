/*
 * Read side of message database files: an overview, a paged list from a query DTO using ABP's
 * PagedResultDto, and details of one file found by shard key.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using Volo.Abp.Application.Dtos;

namespace CalsaBex.Application.Services;

public interface IMessageDatabaseFileQueryService
{
    Task<MessageDatabaseOverviewDto> GetOverviewAsync(CancellationToken cancellationToken = default);

    Task<PagedResultDto<MessageDatabaseFileSummaryDto>> GetFilesAsync(
        MessageDatabaseFileQueryRequestDto input, CancellationToken cancellationToken = default);

    Task<MessageDatabaseFileDetailDto> GetFileDetailAsync(
        string shardKey, CancellationToken cancellationToken = default);
}
