/*
 * Returns aggregated data, with a force-refresh flag and a nullable git auto-refresh flag the
 * caller may leave unset.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface IDataAggregationQueryAppService
{
    Task<DataAggregationResponseDto> GetAggregatedDataAsync(
        bool forceRefresh,
        bool? gitAutoRefreshEnabled,
        CancellationToken cancellationToken = default);
}
