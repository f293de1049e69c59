/*
 * Exposes per-user session background images over HTTP for upload, listing, content streaming and
 * deletion. Each action delegates to ISessionBackgroundImageAppService with the caller's user id.
 * Only upload is gated on the turbo-engine DLC feature, and a disabled feature returns 403 before
 * the file is looked at. Business errors thrown by the service are logged and turned into status
 * codes by MapBusinessException, so failures reach the client as an ErrorDto carrying the message
 * and the error code.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Web.Dlc;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Users;
using Volo.Abp.Validation;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// HTTP endpoints for Turbo session background image uploads and content serving.
/// </summary>
[ApiController]
[Route("api/session-background-images")]
[DisableValidation]
public class SessionBackgroundImageController : AbpControllerBase
{
    private const string TurboEngineDlcId = "calsabex.turbo-engine";
    private const string FeatureKey = "session-background-images";
    /// <summary>
    /// 10 × 1024 × 1024 = 10,485,760 bytes, the largest request body the upload action accepts,
    /// multipart overhead included.
    /// </summary>
    private const long MaxRequestSize = 10 * 1024 * 1024L;

    private readonly ISessionBackgroundImageAppService _sessionBackgroundImageAppService;
    private readonly IDlcFeatureAccessService _dlcFeatureAccessService;
    private readonly ICurrentUser _currentUser;
    private readonly ILogger<SessionBackgroundImageController> _logger;

    /// <summary>
    /// Creates a new <see cref="SessionBackgroundImageController"/>.
    /// </summary>
    public SessionBackgroundImageController(
        ISessionBackgroundImageAppService sessionBackgroundImageAppService,
        IDlcFeatureAccessService dlcFeatureAccessService,
        ICurrentUser currentUser,
        ILogger<SessionBackgroundImageController> logger)
    {
        _sessionBackgroundImageAppService = sessionBackgroundImageAppService;
        _dlcFeatureAccessService = dlcFeatureAccessService;
        _currentUser = currentUser;
        _logger = logger;
    }

    /// <summary>
    /// POST /api/session-background-images/upload
    /// Upload a background image for the current user.
    /// </summary>
    [HttpPost("upload")]
    [Consumes("multipart/form-data")]
    [RequestSizeLimit(MaxRequestSize)]
    [ProducesResponseType(typeof(SessionBackgroundImageDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(DlcFeatureDisabledErrorDto), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<SessionBackgroundImageDto>> Upload(
        [FromForm] UploadSessionBackgroundImageFormRequest input,
        CancellationToken cancellationToken)
    {
        // The DLC check runs first, so a missing file on a disabled feature still yields 403, not
        // 400.
        var rejection = await TryRejectInactiveDlcAsync(cancellationToken).ConfigureAwait(false);
        if (rejection is not null)
        {
            return rejection;
        }

        if (input.File is null || input.File.Length == 0)
        {
            return BadRequest(new ErrorDto { Error = "Background image file is required." });
        }

        try
        {
            await using var stream = input.File.OpenReadStream();
            await using var memoryStream = new MemoryStream();
            // The whole upload is buffered in memory and copied again by ToArray, so peak memory
            // is roughly twice the file size, bounded by the request limit.
            await stream.CopyToAsync(memoryStream, cancellationToken).ConfigureAwait(false);

            // A missing content type is sent as application/octet-stream, and the declared length
            // is passed alongside the bytes.
            var result = await _sessionBackgroundImageAppService.UploadAsync(
                    CurrentUserId,
                    memoryStream.ToArray(),
                    input.File.FileName,
                    input.File.ContentType ?? "application/octet-stream",
                    input.File.Length,
                    cancellationToken)
                .ConfigureAwait(false);

            return Ok(result);
        }
        catch (UserFriendlyException ex)
        {
            // UserFriendlyException derives from BusinessException in ABP, so this catch must stay
            // above the general one to keep its plain 400 instead of the code mapping.
            _logger.LogWarning(ex, "Rejected request to upload session background image.");
            return BadRequest(new ErrorDto { Error = ex.Message });
        }
        catch (BusinessException ex)
        {
            return MapBusinessException(ex, "upload session background image");
        }
    }

    /// <summary>
    /// GET /api/session-background-images
    /// List all background images for the current user.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(SessionBackgroundImageListDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<SessionBackgroundImageListDto>> List(CancellationToken cancellationToken)
    {
        // List has no DLC check, so existing images stay listable whatever the feature state.
        var result = await _sessionBackgroundImageAppService.ListAsync(CurrentUserId, cancellationToken)
            .ConfigureAwait(false);
        return Ok(result);
    }

    /// <summary>
    /// GET /api/session-background-images/{imageId}/content
    /// Serve the background image content.
    /// </summary>
    [HttpGet("{imageId}/content")]
    public async Task<IActionResult> GetContent(
        string imageId,
        [FromQuery] bool preview = false,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var result = await _sessionBackgroundImageAppService.GetContentAsync(
                    CurrentUserId,
                    imageId,
                    preview,
                    cancellationToken)
                .ConfigureAwait(false);

            // A null result means no image for this user and id, and it is answered as 404 with
            // the same code the NotFound business error uses.
            if (result is null)
            {
                return NotFound(new ErrorDto
                {
                    Error = "Background image not found.",
                    ErrorCode = "CalsaBex.SessionBackgroundImage.NotFound"
                });
            }

            // The private directive keeps shared caches from storing per-user images, and browsers
            // may reuse the response for 300 seconds (five minutes).
            Response.Headers.CacheControl = "private, max-age=300";

            // The stream is not disposed here, because the returned file result owns it and closes
            // it after writing the response. FileShare.Read lets concurrent requests read the same
            // file.
            var stream = new FileStream(result.PhysicalPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // Range processing lets clients request byte ranges and receive 206 partial responses.
            return File(
                stream,
                result.ContentType,
                result.DownloadName,
                enableRangeProcessing: true);
        }
        catch (BusinessException ex)
        {
            return MapBusinessException(ex, "get session background image content");
        }
    }

    /// <summary>
    /// DELETE /api/session-background-images/{imageId}
    /// Delete a background image for the current user.
    /// </summary>
    [HttpDelete("{imageId}")]
    public async Task<IActionResult> Delete(string imageId, CancellationToken cancellationToken)
    {
        try
        {
            await _sessionBackgroundImageAppService.DeleteAsync(CurrentUserId, imageId, cancellationToken)
                .ConfigureAwait(false);
            return NoContent();
        }
        catch (BusinessException ex)
        {
            return MapBusinessException(ex, "delete session background image");
        }
    }

    /// <summary>
    /// Formats the user's Guid in the hyphenated D form (xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx). It
    /// is null when no user id is present and is passed on as is.
    /// </summary>
    private string? CurrentUserId => _currentUser.Id?.ToString("D");

    /// <summary>
    /// Returns null when the feature is allowed and otherwise a ready 403 result carrying the
    /// guard's error DTO, so callers only test for null.
    /// </summary>
    private async Task<ObjectResult?> TryRejectInactiveDlcAsync(CancellationToken cancellationToken)
    {
        var guard = await _dlcFeatureAccessService
            .GuardFeatureAsync(TurboEngineDlcId, FeatureKey, cancellationToken)
            .ConfigureAwait(false);
        return guard.IsAllowed ? null : StatusCode(StatusCodes.Status403Forbidden, guard.ToErrorDto());
    }

    private ObjectResult MapBusinessException(BusinessException exception, string operationName)
    {
        _logger.LogWarning(
            exception,
            "Rejected request to {OperationName}.",
            operationName);

        // Codes not listed fall back to 400, so only NotOwner (403), NotFound (404) and
        // AvifUnavailable (503) differ from the default.
        var statusCode = exception.Code switch
        {
            "CalsaBex.SessionBackgroundImage.NotOwner" => StatusCodes.Status403Forbidden,
            "CalsaBex.SessionBackgroundImage.NotFound" => StatusCodes.Status404NotFound,
            "CalsaBex.SessionBackgroundImage.InvalidFileType" => StatusCodes.Status400BadRequest,
            "CalsaBex.SessionBackgroundImage.FileTooLarge" => StatusCodes.Status400BadRequest,
            "CalsaBex.SessionBackgroundImage.QuotaExceeded" => StatusCodes.Status400BadRequest,
            "CalsaBex.SessionBackgroundImage.AvifUnavailable" => StatusCodes.Status503ServiceUnavailable,
            "CalsaBex.SessionBackgroundImage.ProcessingFailed" => StatusCodes.Status400BadRequest,
            _ => StatusCodes.Status400BadRequest
        };

        // The exception's code is echoed as ErrorCode so clients can branch on it rather than on
        // the message text.
        return StatusCode(statusCode, new ErrorDto
        {
            Error = exception.Message,
            ErrorCode = exception.Code
        });
    }
}
