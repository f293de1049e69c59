using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Services;
using CalsaBex.Application.DTOs;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Controller for managing Claude Code prompts
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class PromptsController : ControllerBase
{
    private readonly IPromptsAppService _promptsAppService;
    private readonly ILogger<PromptsController> _logger;

    public PromptsController(
        IPromptsAppService promptsAppService,
        ILogger<PromptsController> logger)
    {
        // Both dependencies are required; a missing one fails at construction rather than on the
        // first request.
        _promptsAppService = promptsAppService ?? throw new ArgumentNullException(nameof(promptsAppService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// 获取提示列表，支持按tag筛选
    /// </summary>
    /// <param name="tag">
    /// 可选的tag筛选参数
    /// - null 或空: 返回所有有效提示
    /// - "Image": 仅返回包含 "Image" tag 且在 Image 类别下的提示
    /// </param>
    /// <returns>返回匹配的提示列表</returns>
    [HttpGet]
    [ProducesResponseType(typeof(List<PromptDTO>), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public async Task<ActionResult<List<PromptDTO>>> GetPrompts(
        [FromQuery] string? tag)
    {
        try
        {
            // A null or empty tag returns every valid prompt; filtering rules live in the app
            // service, this action only passes the raw query value through.
            var result = await _promptsAppService.GetPromptsListAsync(tag);
            return Ok(result);
        }
        catch (Exception ex)
        {
            // Every failure is logged and answered with a generic 500 body, so callers never see
            // exception details from listing.
            _logger.LogError(ex, "Error getting prompts list");
            return StatusCode(StatusCodes.Status500InternalServerError, new { error = "Failed to retrieve prompts list" });
        }
    }

    /// <summary>
    /// Generates and persists the shared welcome-page image bundle for one or more visuals.
    /// </summary>
    /// <param name="request">Request body containing the visual identifiers to process.</param>
    /// <returns>Per-visual outcomes and summary counts for the requested refresh.</returns>
    [HttpPost("images/refresh")]
    [ProducesResponseType(typeof(PromptImageRefreshResponseDto), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public async Task<ActionResult<PromptImageRefreshResponseDto>> RefreshPromptImages(
        [FromBody] PromptImageRefreshRequest request)
    {
        try
        {
            // The response carries per-visual outcomes, so partial failure inside the refresh
            // still returns 200; only an exception escaping the service becomes a 500.
            var response = await _promptsAppService.RefreshPromptImagesAsync(request);
            return Ok(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error refreshing prompt images");
            return StatusCode(StatusCodes.Status500InternalServerError, new { error = "Failed to refresh prompt images" });
        }
    }
}
