using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using global::Orleans;
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace CalsaBex.Web.Services;

/// <summary>
/// Application service for token throughput queries.
/// </summary>
public sealed class TokenThroughputAppService : ITokenThroughputAppService
{
    private readonly IGrainFactory _grainFactory;
    /// <summary>
    /// All queries read one shared statistics grain under a fixed key rather than a per-user grain.
    /// </summary>
    private const string DefaultUserId = "default";

    public TokenThroughputAppService(IGrainFactory grainFactory)
    {
        _grainFactory = grainFactory;
    }

    /// <summary>
    /// Gets the current token throughput statistics.
    /// </summary>
    /// <returns>Current token throughput data.</returns>
    public Task<TokenThroughputDto> GetStatisticsAsync()
    {
        var grain = _grainFactory.GetTokenThroughputStatisticsGrain(DefaultUserId);
        return grain.GetCurrentThroughputAsync();
    }

    /// <summary>
    /// Gets historical throughput snapshots.
    /// </summary>
    /// <param name="minutes">Number of minutes of history to retrieve (at most 60).</param>
    /// <returns>List of throughput snapshots.</returns>
    public Task<List<TokenThroughputSnapshot>> GetHistoryAsync(int minutes)
    {
        // A negative count is rejected, 0 is passed through, and values above 60 are clamped to
        // 60.
        if (minutes < 0)
        {
            throw new BusinessException("PCode.TokenThroughput.InvalidMinutes", "Minutes parameter must be non-negative", logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);
        }

        var grain = _grainFactory.GetTokenThroughputStatisticsGrain(DefaultUserId);
        return grain.GetHistoryAsync(Math.Min(minutes, 60));
    }
}
