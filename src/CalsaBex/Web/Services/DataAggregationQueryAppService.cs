/*
 * Guards the dashboard aggregation query with the project Git monitoring policy when one is
 * registered, then delegates to the aggregation service with the refresh flag. The policy is
 * initialized first and then compared with the caller's expected Git auto-refresh setting; without
 * a policy both checks are skipped.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Configuration;
using Volo.Abp;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Web.Services;

/// <summary>
/// Thin query boundary that exposes the aggregated dashboard data over HTTP without pushing HTTP concerns into application services.
/// </summary>
public sealed class DataAggregationQueryAppService : IDataAggregationQueryAppService
{
    private readonly IDataAggregationAppService _dataAggregationAppService;
    private readonly IProjectGitMonitoringPolicy? _projectGitMonitoringPolicy;

    public DataAggregationQueryAppService(
        IDataAggregationAppService dataAggregationAppService,
        IProjectGitMonitoringPolicy? projectGitMonitoringPolicy = null)
    {
        _dataAggregationAppService = dataAggregationAppService;
        _projectGitMonitoringPolicy = projectGitMonitoringPolicy;
    }

    public async Task<DataAggregationResponseDto> GetAggregatedDataAsync(
        bool forceRefresh,
        bool? gitAutoRefreshEnabled,
        CancellationToken cancellationToken = default)
    {
        if (_projectGitMonitoringPolicy is not null)
        {
            // Any initialization failure other than cancellation is replaced by a business
            // exception with a fixed code and message; cancellation propagates unchanged.
            try
            {
                await _projectGitMonitoringPolicy.EnsureInitializedAsync(cancellationToken);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                throw new BusinessException(
                    "GIT_MONITORING_SETTINGS_INITIALIZATION_FAILED",
                    "Git monitoring settings could not be loaded.",
                    logLevel: LogLevel.Warning);
            }

            // A null flag means the caller states no expectation; a value that differs from the
            // policy's current setting is rejected, and the error data carries the server's actual
            // setting.
            if (gitAutoRefreshEnabled.HasValue
                && gitAutoRefreshEnabled.Value != _projectGitMonitoringPolicy.IsEnabled)
            {
                throw new BusinessException(
                    "GIT_MONITORING_SETTINGS_CONFLICT",
                    logLevel: LogLevel.Warning)
                    .WithData("gitAutoRefreshEnabled", _projectGitMonitoringPolicy.IsEnabled);
            }
        }

        return await _dataAggregationAppService.GetAggregatedDataAsync(forceRefresh);
    }
}
