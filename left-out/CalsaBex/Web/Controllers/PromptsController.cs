/*
 * Exposes HTTP endpoints under api/Prompts, and each one forwards its call to the injected prompts
 * application service, then turns the service's result or exception into a status code. Every
 * action wraps its service call in try/catch: unexpected exceptions are logged with the prompt id
 * and become a 500 with a generic error object, while a null or false result from the service
 * becomes a 404. SavePrompt maps ArgumentException to 400 with the exception message, and
 * PreviewPrompt does the same for InvalidOperationException. The controller keeps no state beyond
 * its two injected dependencies, so its actions can be called in any order.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.DTOs;
using CalsaBex.Application.Services;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Prompts management API controller
/// 提示词管理 API 控制器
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
        // A missing dependency throws here when the controller is constructed, rather than later
        // as a null reference inside a request.
        _promptsAppService = promptsAppService ?? throw new ArgumentNullException(nameof(promptsAppService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Get prompts list, optionally filtered by tag
    /// 获取提示词列表，可选按标签过滤
    /// </summary>
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(List<PromptDTO>))]
    [Produces("application/json")]
    public async Task<ActionResult<List<PromptDTO>>> GetPrompts([FromQuery] string? tag)
    {
        try
        {
            // The tag is null when the query string omits it and is passed to the service
            // unchanged.
            var result = await _promptsAppService.GetPromptsListAsync(tag);
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting prompts list");
            // Only a fixed message goes to the client; the exception itself is written to the log
            // alone.
            return StatusCode(500, new { error = "Failed to retrieve prompts list" });
        }
    }

    /// <summary>
    /// Refresh prompt image references to the latest synced version.
    /// </summary>
    [HttpPost("images/refresh")]
    [ProducesResponseType(200, Type = typeof(PromptImageRefreshResponseDto))]
    [Produces("application/json")]
    public async Task<ActionResult<PromptImageRefreshResponseDto>> RefreshPromptImages(
        [FromBody] PromptImageRefreshRequest request)
    {
        try
        {
            // The request bound from the JSON body is passed on without any checks in the
            // controller.
            var result = await _promptsAppService.RefreshPromptImagesAsync(request);
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error refreshing prompt images");
            return StatusCode(500, new { error = "Failed to refresh prompt images" });
        }
    }

    /// <summary>
    /// Get complete prompt detail by ID
    /// 获取指定 ID 的完整提示词详情
    /// </summary>
    [HttpGet("{id}")]
    [ProducesResponseType(200, Type = typeof(PromptDetailDTO))]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public async Task<ActionResult<PromptDetailDTO>> GetPrompt(string id)
    {
        try
        {
            var result = await _promptsAppService.GetPromptAsync(id);
            // A null result means the service found no prompt for this id, so the client gets a
            // 404 that echoes the id instead of an empty 200.
            if (result == null)
            {
                return NotFound(new { error = $"Prompt '{id}' not found" });
            }

            return Ok(result);
        }
        catch (Exception ex)
        {
            // The PromptId placeholder keeps the id as a structured log property, not only as text
            // in the message.
            _logger.LogError(ex, "Error getting prompt: {PromptId}", id);
            return StatusCode(500, new { error = $"Failed to retrieve prompt '{id}'" });
        }
    }

    /// <summary>
    /// Save prompt to override layer with validation
    /// 保存提示词到覆盖层，带校验
    /// </summary>
    [HttpPost("{id}")]
    [ProducesResponseType(200, Type = typeof(PromptDetailDTO))]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public async Task<ActionResult<PromptDetailDTO>> SavePrompt(
        string id,
        [FromBody] SavePromptRequest request)
    {
        try
        {
            var result = await _promptsAppService.SavePromptAsync(id, request);
            return Ok(result);
        }
        catch (ArgumentException ex)
        {
            // ArgumentNullException and ArgumentOutOfRangeException derive from ArgumentException,
            // so they also land here. Their messages are returned to the client verbatim as the
            // 400 error text.
            _logger.LogWarning(ex, "Validation error saving prompt: {PromptId}", id);
            return BadRequest(new { error = ex.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving prompt: {PromptId}", id);
            return StatusCode(500, new { error = $"Failed to save prompt '{id}'" });
        }
    }

    /// <summary>
    /// Delete override layer for a prompt (reset to base)
    /// 删除提示词覆盖层（重置为基础）
    /// </summary>
    [HttpDelete("{id}/override")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteOverride(string id)
    {
        try
        {
            var result = await _promptsAppService.DeleteOverrideAsync(id);
            // False means no override existed for the id. Success returns 204 with no body.
            if (!result)
            {
                return NotFound(new { error = $"No override found for prompt '{id}'" });
            }

            return NoContent();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting override for prompt: {PromptId}", id);
            return StatusCode(500, new { error = $"Failed to delete override for prompt '{id}'" });
        }
    }

    /// <summary>
    /// Validate prompt before saving
    /// 保存前校验提示词
    /// </summary>
    [HttpPost("{id}/validate")]
    [ProducesResponseType(200, Type = typeof(ValidationResult))]
    [Produces("application/json")]
    public async Task<ActionResult<ValidationResult>> ValidatePrompt(
        string id,
        [FromBody] SavePromptRequest request)
    {
        try
        {
            // Validation findings come back as a 200 with a ValidationResult. This action has no
            // separate ArgumentException branch, so such an exception gives 500 here, where
            // SavePrompt gives 400.
            var result = await _promptsAppService.ValidatePromptAsync(id, request);
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error validating prompt: {PromptId}", id);
            return StatusCode(500, new { error = $"Failed to validate prompt '{id}'" });
        }
    }

    /// <summary>
    /// Preview prompt with sample data (placeholder)
    /// 使用示例数据预览提示词（占位符）
    /// </summary>
    [HttpPost("{id}/preview")]
    [ProducesResponseType(200, Type = typeof(string))]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public async Task<ActionResult<string>> PreviewPrompt(
        string id,
        [FromBody] object sampleData)
    {
        try
        {
            var preview = await _promptsAppService.PreviewPromptAsync(id, sampleData);
            // The body is an object with a single preview property rather than a bare string.
            return Ok(new { preview });
        }
        catch (InvalidOperationException ex)
        {
            // An InvalidOperationException from preview is treated as a client error, and its
            // message is returned with a 400.
            _logger.LogWarning(ex, "Preview error for prompt: {PromptId}", id);
            return BadRequest(new { error = ex.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error previewing prompt: {PromptId}", id);
            return StatusCode(500, new { error = $"Failed to preview prompt '{id}'" });
        }
    }

    /// <summary>
    /// Undo last save operation (revert to previous override)
    /// 撤销上次保存操作（回退到之前的覆盖层）
    /// </summary>
    [HttpPost("{id}/undo")]
    [ProducesResponseType(200, Type = typeof(PromptDetailDTO))]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public async Task<ActionResult<PromptDetailDTO>> UndoPrompt(string id)
    {
        try
        {
            var result = await _promptsAppService.UndoPromptAsync(id);
            // A null result means the service had no earlier override to restore, which is
            // reported as a 404.
            if (result == null)
            {
                return NotFound(new { error = $"No backup found for prompt '{id}'" });
            }

            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error undoing prompt: {PromptId}", id);
            return StatusCode(500, new { error = $"Failed to undo prompt '{id}'" });
        }
    }
}
