using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Volo.Abp.AspNetCore.Mvc;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// API controller for version information
/// Provides endpoints for querying version index and channel information
/// </summary>
[Route("api/version")]
public class VersionController : AbpControllerBase
{
    private readonly IChannelVersionService _channelVersionService;

    public VersionController(IChannelVersionService channelVersionService)
    {
        _channelVersionService = channelVersionService;
    }

    /// <summary>
    /// Get the latest version for a specific channel
    /// </summary>
    /// <param name="channel">Channel ID (default: stable)</param>
    /// <returns>Channel version information</returns>
    [HttpGet("latest")]
    [ProducesResponseType(typeof(ChannelVersionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetLatestVersion([FromQuery] string channel = "stable")
    {
        // Any exception from the service becomes a 500 with a generic message; the detail goes
        // only to the log, never to the caller.
        try
        {
            var version = await _channelVersionService.GetLatestVersionAsync(channel);
            // A null result is reported as 404, so an unknown channel and a channel with no
            // versions look the same to the caller.
            if (version == null)
            {
                // The channel value is echoed back as given, which defaults to "stable" when the
                // query string omits it.
                return NotFound(new { message = $"Channel '{channel}' not found or empty" });
            }

            return Ok(version);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to retrieve latest version for channel '{Channel}'", channel);
            return StatusCode(StatusCodes.Status500InternalServerError,
                new { message = "An error occurred while retrieving version information" });
        }
    }

    /// <summary>
    /// Get a list of available channels
    /// </summary>
    /// <returns>List of channel IDs</returns>
    [HttpGet("channels")]
    [ProducesResponseType(typeof(List<string>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetAvailableChannels()
    {
        // There is no 404 here: an empty channel list is still returned as 200 with whatever the
        // service gives back.
        try
        {
            var channels = await _channelVersionService.GetAvailableChannelsAsync();
            return Ok(channels);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to retrieve available channels");
            return StatusCode(StatusCodes.Status500InternalServerError,
                new { message = "An error occurred while retrieving channels" });
        }
    }

    /// <summary>
    /// Get all versions for a specific channel, ordered by publication date
    /// </summary>
    /// <param name="channel">Channel ID (default: stable)</param>
    /// <returns>List of channel versions</returns>
    [HttpGet("versions")]
    [ProducesResponseType(typeof(List<ChannelVersionDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetVersionsForChannel([FromQuery] string channel = "stable")
    {
        try
        {
            var versions = await _channelVersionService.GetAllVersionsAsync(channel);
            // Both a null and an empty list map to 404, unlike the latest-version endpoint, which
            // checks only for null.
            if (versions == null || versions.Count == 0)
            {
                return NotFound(new { message = $"Channel '{channel}' not found or empty" });
            }

            return Ok(versions);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to retrieve versions for channel '{Channel}'", channel);
            return StatusCode(StatusCodes.Status500InternalServerError,
                new { message = "An error occurred while retrieving version information" });
        }
    }

    /// <summary>
    /// Get the complete version index
    /// </summary>
    /// <returns>Version index containing all channels</returns>
    [HttpGet("index")]
    [ProducesResponseType(typeof(VersionIndexDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetVersionIndex()
    {
        try
        {
            var index = await _channelVersionService.GetVersionIndexAsync();
            // A null index is treated as not available and reported as 404 rather than as an empty
            // body.
            if (index == null)
            {
                return NotFound(new { message = "Version index not available" });
            }

            return Ok(index);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to retrieve version index");
            return StatusCode(StatusCodes.Status500InternalServerError,
                new { message = "An error occurred while retrieving version index" });
        }
    }

    /// <summary>
    /// Validate channel ordering by publication date (for testing/monitoring)
    /// </summary>
    /// <param name="channel">Channel ID to validate</param>
    /// <returns>True if channel is valid</returns>
    [HttpGet("validate")]
    [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
    public async Task<IActionResult> ValidateChannelOrdering([FromQuery] string channel)
    {
        // The channel has no default here, so a missing query value reaches the service as null.
        try
        {
            var isValid = await _channelVersionService.ValidateChannelOrderingAsync(channel);
            // A false result is still a 200 response; only an exception produces a 500.
            return Ok(isValid);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to validate channel ordering for '{Channel}'", channel);
            return StatusCode(StatusCodes.Status500InternalServerError,
                new { message = "An error occurred while validating channel" });
        }
    }
}
