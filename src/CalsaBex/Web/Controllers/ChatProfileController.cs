/*
 * Handles a multipart PUT that updates the current user's chat profile. It passes the form's
 * nickname, avatar-removal flag and optional avatar file (stream, name, content type and length)
 * to ChatProfileAppService. DisableValidation skips ABP's automatic model validation, leaving the
 * checks to the service. A UserFriendlyException becomes a 400 response carrying its message. Any
 * other failure is logged and becomes a 500 response with a fixed message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Validation;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/profile/chat")]
[DisableValidation]
public class ChatProfileController : AbpControllerBase
{
    private readonly ChatProfileAppService _chatProfileAppService;
    private readonly ILogger<ChatProfileController> _logger;

    public ChatProfileController(
        ChatProfileAppService chatProfileAppService,
        ILogger<ChatProfileController> logger)
    {
        _chatProfileAppService = chatProfileAppService;
        _logger = logger;
    }

    [HttpPut]
    [Consumes("multipart/form-data")]
    [ProducesResponseType(typeof(ChatProfileDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<ChatProfileDto>> UpdateCurrent(
        [FromForm] UpdateChatProfileFormRequest request)
    {
        try
        {
            // The stream is null when no file was sent, and the length then falls back to zero.
            // Because the call is awaited inside the using scope, the stream stays open until the
            // service finishes.
            await using var avatarStream = request.AvatarFile?.OpenReadStream();
            var response = await _chatProfileAppService.UpdateCurrentAsync(
                request.Nickname,
                request.RemoveAvatar,
                avatarStream,
                request.AvatarFile?.FileName,
                request.AvatarFile?.ContentType,
                request.AvatarFile?.Length ?? 0L);

            return Ok(response);
        }
        catch (Volo.Abp.UserFriendlyException ex)
        {
            _logger.LogWarning(ex, "Failed to update chat profile: {Message}", ex.Message);
            return BadRequest(new ErrorDto { Error = ex.Message });
        }
        catch (Exception ex)
        {
            // The client gets a fixed message so that internal exception details stay in the log.
            _logger.LogError(ex, "Failed to update current chat profile.");
            return StatusCode(500, new ErrorDto
            {
                Error = "Failed to save chat profile. Please try again."
            });
        }
    }
}
