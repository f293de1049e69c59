/*
 * Serves release-channel version data under api/version by passing each GET to
 * IChannelVersionService and wrapping the result in an IActionResult. The lookup endpoints return
 * 404 with an anonymous error object when the service yields null, or an empty list in the
 * versions case. Each action catches every exception, logs it through the Logger inherited from
 * the base controller, and returns 500 with a fixed message. The channel query defaults to
 * "stable" on the latest and versions endpoints.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[Route("api/version")]
public class VersionController : AbpControllerBase
{
    private readonly IChannelVersionService _channelVersionService;

    public VersionController(IChannelVersionService channelVersionService)
    {
        _channelVersionService = channelVersionService;
    }

    /// <summary>
    /// Get latest version for a channel
    /// </summary>
    /// <param name="channel">Release channel (default: stable)</param>
    [HttpGet("latest")]
    [ProducesResponseType(typeof(ChannelVersionDto), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetLatestVersion([FromQuery] string? channel = "stable")
    {
        try
        {
            // The "stable" default applies only when the query parameter is absent. The value is
            // passed on unvalidated, and the service signals an unknown channel by returning null.
            var version = await _channelVersionService.GetLatestVersionAsync(channel);
            if (version == null)
            {
                // The requested channel name is echoed back in the 404 message.
                return NotFound(new { error = $"Channel '{channel}' not found or empty" });
            }

            return Ok(version);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to retrieve latest version for channel '{Channel}'", channel);
            // The response carries a fixed message; the exception details are only written to the
            // log above.
            return StatusCode(500, new { error = "An error occurred while retrieving version information" });
        }
    }

    /// <summary>
    /// Get all available channels
    /// </summary>
    [HttpGet("channels")]
    [ProducesResponseType(typeof(List<string>), 200)]
    public async Task<IActionResult> GetAvailableChannels()
    {
        try
        {
            var channels = await _channelVersionService.GetAvailableChannelsAsync();
            // No 404 case here, so an empty channel list is returned as a 200 with an empty array.
            return Ok(channels);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to retrieve available channels");
            return StatusCode(500, new { error = "An error occurred while retrieving channels" });
        }
    }

    /// <summary>
    /// Get all versions for a channel
    /// </summary>
    /// <param name="channel">Release channel (default: stable)</param>
    [HttpGet("versions")]
    [ProducesResponseType(typeof(List<ChannelVersionDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetVersionsForChannel([FromQuery] string? channel = "stable")
    {
        try
        {
            var versions = await _channelVersionService.GetAllVersionsAsync(channel);
            // Null and an empty list both give the same 404 message as GetLatestVersion, so a
            // caller cannot tell an unknown channel from one with no versions.
            if (versions == null || versions.Count == 0)
            {
                return NotFound(new { error = $"Channel '{channel}' not found or empty" });
            }

            return Ok(versions);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to retrieve versions for channel '{Channel}'", channel);
            return StatusCode(500, new { error = "An error occurred while retrieving version information" });
        }
    }

    /// <summary>
    /// Get version index document
    /// </summary>
    [HttpGet("index")]
    [ProducesResponseType(typeof(VersionIndexDto), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetVersionIndex()
    {
        try
        {
            var index = await _channelVersionService.GetVersionIndexAsync();
            // A null index is the only not-found case here; there is no channel parameter to
            // report.
            if (index == null)
            {
                return NotFound(new { error = "Version index not available" });
            }

            return Ok(index);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to retrieve version index");
            return StatusCode(500, new { error = "An error occurred while retrieving version index" });
        }
    }

    /// <summary>
    /// Validate that channel ordering is correct
    /// </summary>
    /// <param name="channel">Release channel to validate</param>
    [HttpGet("validate")]
    [ProducesResponseType(typeof(bool), 200)]
    public async Task<IActionResult> ValidateChannelOrdering([FromQuery] string channel)
    {
        try
        {
            // channel has no default here. The boolean result is always returned as a 200 body,
            // whether it is true or false, and only an exception produces a non-200 response.
            var isValid = await _channelVersionService.ValidateChannelOrderingAsync(channel);
            return Ok(isValid);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to validate channel ordering for '{Channel}'", channel);
            return StatusCode(500, new { error = "An error occurred while validating channel" });
        }
    }
}
