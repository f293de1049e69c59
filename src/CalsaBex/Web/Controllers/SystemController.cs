/*
 * Serves system data to clients over HTTP: public settings, container settings, deployment
 * details, cached promote images and an RSS news feed. Most settings come straight from
 * configuration keys, and small helpers turn missing, blank or unparseable values into null or a
 * default rather than an error. The document subject themes come from bound options and are
 * filtered, sorted and cleaned before they are sent. The injected fields are the controller's only
 * state, and no endpoint depends on another being called first.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Options;
using CalsaBex.Application.Services;
using System.Linq;
using CalsaBex.Models;
using CalsaBex.Web.Startup;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// System information API - provides public system configuration
/// </summary>
[ApiController]
[Route("api/[controller]")]
[AutoConstructor]
public partial class SystemController : ControllerBase
{
    /// <summary>
    /// Read by key on each call; a missing key yields null, which the helpers below turn into null
    /// or a default.
    /// </summary>
    private readonly IConfiguration _configuration;
    private readonly ILogger<SystemController> _logger;
    private readonly IOptions<ContainerOptions> _containerOptions;
    private readonly IOptions<DocumentSubjectThemesConfiguration> _documentSubjectThemesOptions;
    private readonly IRssFeedService _rssFeedService;
    private readonly IEnvironmentInfoAppService _environmentInfoAppService;
    /// <summary>
    /// Maps a promote image key to a cached file on disk, or to null when the key has no image.
    /// </summary>
    private readonly IPromoteRelayService _promoteRelayService;


    /// <summary>
    /// Gets system information including public configuration
    /// </summary>
    /// <returns>System information</returns>
    /// <response code="200">System information retrieved successfully</response>
    [HttpGet("info")]
    [ProducesResponseType(typeof(SystemInfoDto), 200)]
    [Produces("application/json")]
    public async Task<ActionResult<SystemInfoDto>> GetSystemInfoAsync()
    {
        // Same call as the deployment-info endpoint, but this action has no [Authorize] and no
        // catch, so a failure here propagates to the framework.
        var deploymentInfo = await _environmentInfoAppService.GetDeploymentInfoAsync();
        var documentSubjectThemes = GetDocumentSubjectThemes();

        // Themes are filtered to enabled ones and ordered by SortOrder, with case-insensitive Id
        // as the tie-break; their string fields are trimmed. Preview slot keys are trimmed, blanks
        // are dropped and duplicates are removed ignoring case, keeping the first: [" Hero ",
        // "hero", " "] becomes ["Hero"].
        var systemInfo = new SystemInfoDto
        {
            IsContainer = EnvironmentDetector.IsContainerEnvironment(),
            GitHubClientId = GetGitHubClientId(),
            FeedbackLink = _configuration["Feedback:Link"],
            DiscordLink = GetDiscordLink(),
            FeedbackEnabled = GetFeedbackEnabled(),
            DeploymentInfo = deploymentInfo,
            DefaultExecutorType = GetDefaultExecutorType(),
            DefaultDocumentSubjectThemeId = documentSubjectThemes.DefaultThemeId,
            DocumentSubjectThemes = documentSubjectThemes.Themes
                .Where(theme => theme.Enabled)
                .OrderBy(theme => theme.SortOrder)
                .ThenBy(theme => theme.Id, StringComparer.OrdinalIgnoreCase)
                .Select(theme => new DocumentSubjectThemeDto
                {
                    Id = theme.Id.Trim(),
                    DisplayNameKey = theme.DisplayNameKey.Trim(),
                    DescriptionKey = theme.DescriptionKey.Trim(),
                    SortOrder = theme.SortOrder,
                    PreviewSlotKeys = theme.PreviewSlotKeys
                        .Select(slot => slot.Trim())
                        .Where(slot => !string.IsNullOrWhiteSpace(slot))
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList()
                })
                .ToList()
        };

        return Ok(systemInfo);
    }

    /// <summary>
    /// Gets container deployment settings
    /// </summary>
    /// <returns>Container settings</returns>
    /// <response code="200">Container settings retrieved successfully</response>
    [HttpGet("container-settings")]
    [ProducesResponseType(typeof(ContainerSettingsDto), 200)]
    [Produces("application/json")]
    public ActionResult<ContainerSettingsDto> GetContainerSettings()
    {
        // Both values come from the same options instance, so they describe one consistent
        // configuration.
        var settings = new ContainerSettingsDto
        {
            MountPath = _containerOptions.Value.MountPath,
            FirstRunCheckEnabled = _containerOptions.Value.FirstRunCheckEnabled
        };

        _logger.LogDebug("Container settings retrieved: MountPath={MountPath}, FirstRunCheckEnabled={FirstRunCheckEnabled}",
            settings.MountPath, settings.FirstRunCheckEnabled);

        return Ok(settings);
    }

    /// <summary>
    /// Gets the GitHub OAuth Client ID from configuration
    /// </summary>
    /// <returns>GitHub Client ID or null if not configured</returns>
    private string? GetGitHubClientId()
    {
        var clientId = _configuration["GitHub:ClientId"];
        
        // A whitespace-only value counts as unset, and the warning is logged on every info request
        // while the key is missing.
        if (string.IsNullOrWhiteSpace(clientId))
        {
            _logger.LogWarning("GitHub OAuth Client ID is not configured. Please set 'GitHub:ClientId' in configuration.");
            return null;
        }

        // Returned untrimmed, unlike the Discord link.
        return clientId;
    }

    private bool GetFeedbackEnabled()
    {
        var configuredValue = _configuration["Feedback:Enabled"];
        // Defaults to true when the key is missing or not a boolean word; bool.TryParse ignores
        // case and surrounding whitespace. For example, "False" gives false, while "0" or "no"
        // fails to parse and gives true.
        return bool.TryParse(configuredValue, out var feedbackEnabled) ? feedbackEnabled : true;
    }

    private string? GetDiscordLink()
    {
        var discordLink = _configuration["Community:DiscordLink"];

        // Blank values become null so clients can simply hide the link.
        return string.IsNullOrWhiteSpace(discordLink)
            ? null
            : discordLink.Trim();
    }

    private AIProviderType? GetDefaultExecutorType()
    {
        // Trimmed first, so " OpenAI " and "OpenAI" are treated the same.
        var configuredExecutorType = _configuration["AI:Service:DefaultExecutorType"]?.Trim();
        if (string.IsNullOrWhiteSpace(configuredExecutorType))
        {
            return null;
        }

        // The parse ignores case. Enum.TryParse also accepts numeric strings.
        if (Enum.TryParse<AIProviderType>(configuredExecutorType, true, out var executorType))
        {
            return executorType;
        }

        // An unrecognised name is logged and reported as no default instead of failing the whole
        // info response.
        _logger.LogWarning(
            "System info is configured with unsupported AI:Service:DefaultExecutorType value {ConfiguredValue}",
            configuredExecutorType);

        return null;
    }

    private DocumentSubjectThemesConfiguration GetDocumentSubjectThemes()
    {
        return _documentSubjectThemesOptions.Value;
    }

    /// <summary>
    /// Gets deployment information
    /// Requires authentication
    /// </summary>
    /// <returns>Deployment information</returns>
    /// <response code="200">Deployment information retrieved successfully</response>
    /// <response code="401">Unauthorized</response>
    [HttpGet("deployment-info")]
    [Authorize]
    [ProducesResponseType(typeof(DeploymentInfoDto), 200)]
    [Produces("application/json")]
    public async Task<ActionResult<DeploymentInfoDto>> GetDeploymentInfoAsync()
    {
        // The try block only adds logging; the exception is still rethrown.
        try
        {
            var deploymentInfo = await _environmentInfoAppService.GetDeploymentInfoAsync();

            return Ok(deploymentInfo);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to retrieve deployment information");
            // A bare throw keeps the original stack trace, so the framework's error handling still
            // produces the response.
            throw;
        }
    }

    /// <summary>
    /// Serves a cached promote image; the promote URLs that GetPromotes hands out point here.
    /// </summary>
    /// <response code="404">No image for the key</response>
    [HttpGet("promotes/images/{key}")]
    public async Task<IActionResult> GetPromoteImageAsync(string key, CancellationToken cancellationToken)
    {
        // A null result becomes 404. Otherwise the file is served with its last-modified time and
        // ETag, so ASP.NET Core can answer conditional requests without resending the body.
        var image = await _promoteRelayService.GetImageAsync(key, cancellationToken);
        return image == null
            ? NotFound()
            : PhysicalFile(image.Path, image.ContentType, image.LastModifiedUtc, new Microsoft.Net.Http.Headers.EntityTagHeaderValue(image.ETag));
    }

    /// <summary>
    /// Gets the RSS news feed
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>RSS feed items</returns>
    /// <response code="200">RSS feed retrieved successfully</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("rss/feed")]
    [ProducesResponseType(typeof(RssFeedResponseDto), 200)]
    [ProducesResponseType(500)]
    [Produces("application/json")]
    public async Task<ActionResult<RssFeedResponseDto>> GetRssFeed(CancellationToken cancellationToken)
    {
        try
        {
            // Only the cancellation token is passed; the service's other optional parameters keep
            // their defaults.
            var feedResponse = await _rssFeedService.GetFeedItemsAsync(cancellationToken: cancellationToken);
            return Ok(feedResponse);
        }
        catch (Exception ex)
        {
            // Every exception is caught here, including cancellation. It is logged and replaced
            // with an empty item list stamped with the current UTC time, so clients always receive
            // 200.
            _logger.LogError(ex, "Error retrieving RSS feed");
            return Ok(new RssFeedResponseDto
            {
                Items = new List<RssFeedItemDto>(),
                LastUpdated = DateTime.UtcNow
            });
        }
    }
}
