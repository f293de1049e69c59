/*
 * Serves token throughput statistics and history from an Orleans grain keyed by user id. Both
 * actions use the fixed key "default", so every caller reads the same grain. Grain failures are
 * logged with that key and returned as 500 with a fixed error object.
 */
using Microsoft.AspNetCore.Mvc;
using Orleans;
using CalsaBex.Orleans;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.DependencyInjection;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Controllers;

[Route("api/token-throughput")]
[AutoConstructor]
public partial class TokenThroughputController : AbpControllerBase, ITransientDependency
{
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<TokenThroughputController> _logger;

    /// <summary>
    /// Get the latest token throughput statistics snapshot.
    /// </summary>
    [HttpGet("statistics")]
    [ProducesResponseType(typeof(TokenThroughputDto), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public async Task<ActionResult<TokenThroughputDto>> GetStatistics()
    {
        // The grain key is a constant rather than the caller's identity.
        var userId = "default";

        try
        {
            var statisticsGrain = _grainFactory.GetTokenThroughputStatisticsGrain(userId);
            var result = await statisticsGrain.GetCurrentThroughputAsync();
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get token throughput statistics for user {UserId}", userId);
            return StatusCode(StatusCodes.Status500InternalServerError, new { error = "Failed to retrieve token throughput statistics" });
        }
    }

    /// <summary>
    /// Get token throughput snapshot history.
    /// </summary>
    /// <param name="minutes">Number of minutes of history to retrieve (default: 30, max: 60)</param>
    [HttpGet("history")]
    [ProducesResponseType(typeof(List<TokenThroughputSnapshot>), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public async Task<ActionResult<List<TokenThroughputSnapshot>>> GetHistory([FromQuery] int minutes = 30)
    {
        // Negative values are rejected with 400, while zero is passed on to the grain unchanged.
        if (minutes < 0)
        {
            return BadRequest(new { error = "Minutes parameter must be non-negative" });
        }

        // Values above 60 are clamped rather than rejected, so minutes=90 requests 60 minutes of
        // history.
        if (minutes > 60)
        {
            minutes = 60; // Cap at 60 minutes
        }

        var userId = "default";

        try
        {
            var statisticsGrain = _grainFactory.GetTokenThroughputStatisticsGrain(userId);
            var history = await statisticsGrain.GetHistoryAsync(minutes);
            return Ok(history);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get token throughput history for user {UserId}", userId);
            return StatusCode(StatusCodes.Status500InternalServerError, new { error = "Failed to retrieve token throughput history" });
        }
    }
}
