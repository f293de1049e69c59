using Volo.Abp.Application.Services;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

/// <summary>
/// Application service for data aggregation operations
/// </summary>
public interface IDataAggregationAppService : IApplicationService
{
    /// <summary>
    /// Gets aggregated data from all configured resources
    /// </summary>
    /// <param name="forceRefresh">Whether to force refresh, bypass cache</param>
    /// <returns>Aggregated data response</returns>
    Task<DataAggregationResponseDto> GetAggregatedDataAsync(bool forceRefresh = false);
}
