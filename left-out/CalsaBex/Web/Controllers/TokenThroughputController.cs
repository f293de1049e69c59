using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Token throughput statistics API controller
/// </summary>
[Route("api/token-throughput")]
[AutoConstructor]
public partial class TokenThroughputController : AbpControllerBase, ITransientDependency
{
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<TokenThroughputController> _logger;

    /// <summary>
    /// Get current token throughput statistics
    /// </summary>
    /// <returns>Current throughput statistics with TPS and historical data</returns>
    [HttpGet("statistics")]
    [ProducesResponseType(typeof(TokenThroughputDto), 200)]
    [Produces("application/json")]
    public async Task<ActionResult<TokenThroughputDto>> GetStatistics()
    {
        // Every caller reads one shared statistics grain keyed "default", not a per-user grain.
        var userId = "default";

        try
        {
            var grain = _grainFactory.GetTokenThroughputStatisticsGrain(userId);
            var throughput = await grain.GetCurrentThroughputAsync();

            return Ok(throughput);
        }
        catch (Exception ex)
        {
            // Failures are logged and returned as a JSON 500 body, not thrown, so clients always
            // receive an error object.
            _logger.LogError(ex, "Failed to get token throughput statistics for user {UserId}", userId);
            return StatusCode(500, new { error = "Failed to retrieve token throughput statistics" });
        }
    }

    /// <summary>
    /// Get token throughput history for a specified time range
    /// </summary>
    /// <param name="minutes">Number of minutes to retrieve (0-60, 0 means current value only)</param>
    /// <returns>List of throughput snapshots ordered by time descending</returns>
    [HttpGet("history")]
    [ProducesResponseType(typeof(List<TokenThroughputSnapshot>), 200)]
    [Produces("application/json")]
    public async Task<ActionResult<List<TokenThroughputSnapshot>>> GetHistory([FromQuery] int minutes = 30)
    {
        // Negative values are rejected. Zero is allowed and asks for the current value only.
        if (minutes < 0)
        {
            return BadRequest(new { error = "Minutes parameter must be non-negative" });
        }

        // Cap at 60 minutes
        if (minutes > 60)
        {
            // Larger values are clamped to 60 rather than rejected; for example, 90 returns the
            // last 60 minutes.
            minutes = 60;
        }

        var userId = "default";

        try
        {
            var grain = _grainFactory.GetTokenThroughputStatisticsGrain(userId);
            // The grain receives the already-clamped value in the range 0 to 60.
            var history = await grain.GetHistoryAsync(minutes);

            return Ok(history);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get token throughput history for user {UserId}", userId);
            return StatusCode(500, new { error = "Failed to retrieve token throughput history" });
        }
    }
}
