/*
 * Handles images tied to a session: uploading a file into a session, downloading a stored image by
 * id, and streaming a local image that the session app service resolves from a path. Each endpoint
 * first calls RequireAccessibleOwnerAsync, which turns the access service's business errors into
 * NotFound, Forbid or BadRequest results. Only the upload endpoint accepts a session draft that
 * does not exist yet. Failures on the local-image endpoint arrive as BusinessException codes and
 * are mapped to HTTP statuses with an ErrorDto body.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.DTOs;
using CalsaBex.Web.Services;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Users;
using Volo.Abp.Validation;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/[controller]")]
[DisableValidation]
public class ImagesController(
    IImagesDomainService imagesDomainService,
    IImageAccessAppService imageAccessAppService,
    ILogger<ImagesController> logger,
    ISessionAppService sessionAppService) : AbpControllerBase
{
    private readonly IImagesDomainService _imagesDomainService = imagesDomainService;
    private readonly IImageAccessAppService _imageAccessAppService = imageAccessAppService;
    private readonly ISessionAppService _sessionAppService = sessionAppService;
    private readonly ILogger<ImagesController> _logger = logger;

    /// <summary>
    /// Applied through RequestSizeLimit on Upload, so the whole multipart body is capped at 50 ×
    /// 1024 × 1024 = 52,428,800 bytes, not just the file part.
    /// </summary>
    private const long MaxRequestSize = 50 * 1024 * 1024; // 50MB

    /// <summary>
    /// Resolved per request from the request's service provider. It is null when there is no
    /// HttpContext, no ICurrentUser service or no user id, and that null is passed on to the access
    /// check and the upload.
    /// </summary>
    private Guid? CurrentUserId => HttpContext?.RequestServices?.GetService<ICurrentUser>()?.Id;

    [HttpPost("upload")]
    [RequestSizeLimit(MaxRequestSize)]
    [Consumes("multipart/form-data")]
    [DisableValidation]
    public async Task<ActionResult<ImageUploadResponseDto>> Upload([FromForm] UploadImageFormRequest input)
    {
        var file = input.File;
        var sessionId = input.SessionId;

        if (file == null || file.Length == 0)
        {
            throw new Volo.Abp.UserFriendlyException("No file provided");
        }

        if (string.IsNullOrWhiteSpace(sessionId))
        {
            throw new Volo.Abp.UserFriendlyException("Session ID is required");
        }

        // allowMissingDraft is true here, so an upload may target a session draft that has not
        // been created yet. Both read endpoints pass false.
        var (_, accessError) = await RequireAccessibleOwnerAsync(sessionId, allowMissingDraft: true);
        if (accessError is not null)
        {
            return accessError;
        }

        _logger.LogInformation(
            "Uploading image: {FileName}, Size: {Size}, Session: {SessionId}",
            file.FileName, file.Length, sessionId);

        // Validate the image
        var contentType = file.ContentType ?? "application/octet-stream";
        // Validation sees only the file name, declared content type and length, and runs before
        // the stream is opened. A failure is raised as a user-facing error that carries the
        // service's message.
        var validation = _imagesDomainService.ValidateImage(file.FileName, contentType, file.Length);
        if (!validation.IsValid)
        {
            throw new Volo.Abp.UserFriendlyException(validation.ErrorMessage);
        }

        // Read the stream
        await using var stream = file.OpenReadStream();

        // Upload the image
        var result = await _imagesDomainService.UploadImageAsync(
            stream, sessionId, file.FileName, contentType, CurrentUserId);

        _logger.LogInformation("Image uploaded successfully: {ImageId}", result.ImageId);
        return Ok(result);
    }

    [HttpGet("{sessionId}/{imageId}/content")]
    public async Task<IActionResult> GetImageContent(string sessionId, string imageId)
    {
        var (_, accessError) = await RequireAccessibleOwnerAsync(sessionId, allowMissingDraft: false);
        if (accessError is not null)
        {
            return accessError;
        }

        var image = await _imagesDomainService.ResolveImageReferenceAsync(sessionId, imageId);
        // A missing record and a record whose file is gone from disk both give 404, so a stale
        // storage path ends as a plain not-found.
        if (image is null || !System.IO.File.Exists(image.StoragePath))
        {
            return NotFound();
        }

        // The stream is not disposed here; the File result takes ownership and closes it after
        // writing the response. FileShare.Read lets other readers open the same file at the same
        // time.
        var stream = new FileStream(image.StoragePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        // When no file name is stored, the name is built from the image id plus the storage path's
        // extension. For example, id abc with a path ending in .png downloads as abc.png.
        var downloadName = string.IsNullOrWhiteSpace(image.FileName)
            ? image.ImageId + Path.GetExtension(image.StoragePath)
            : image.FileName;

        return File(stream, image.ContentType ?? "application/octet-stream", downloadName, enableRangeProcessing: true);
    }

    [HttpGet("{sessionId}/local-content")]
    public async Task<IActionResult> GetLocalImageContent(string sessionId, [FromQuery] string path, CancellationToken cancellationToken)
    {
        var (_, accessError) = await RequireAccessibleOwnerAsync(sessionId, allowMissingDraft: false);
        if (accessError is not null)
        {
            return accessError;
        }

        // The session id must parse as a GUID to build a SessionId. A non-GUID value gets the same
        // 404 body as an unknown session.
        if (!Guid.TryParse(sessionId, out var parsedSessionId))
        {
            return LocalImageError(StatusCodes.Status404NotFound, "PCode.Session.NotFound", "Session was not found.");
        }

        try
        {
            var content = await _sessionAppService.GetLocalImageContentAsync(Models.SessionId.New(parsedSessionId), path, cancellationToken);
            // nosniff and private, no-store stop content sniffing and caching of local files. The
            // disposition is inline and carries the name in both the plain and the encoded
            // filename* forms.
            Response.Headers["X-Content-Type-Options"] = "nosniff";
            Response.Headers.CacheControl = "private, no-store";
            Response.Headers.ContentDisposition = new Microsoft.Net.Http.Headers.ContentDispositionHeaderValue("inline")
            {
                FileName = content.FileName,
                FileNameStar = content.FileName
            }.ToString();
            // Range processing is off, so the whole image is always sent. The result disposes the
            // content stream when it is done.
            return new FileStreamResult(content.Content, content.ContentType)
            {
                EnableRangeProcessing = false
            };
        }
        catch (Volo.Abp.BusinessException exception)
        {
            _logger.LogInformation("Rejected session local image request with error code {ErrorCode}.", exception.Code);
            return MapLocalImageError(exception.Code);
        }
    }

    /// <summary>
    /// A code that is unknown or null falls through to a generic 400, so every caught
    /// BusinessException on this path becomes a client error. For example, TooLarge maps to 413 and
    /// UnsupportedFormat maps to 415.
    /// </summary>
    private IActionResult MapLocalImageError(string? code)
    {
        return code switch
        {
            "PCode.Session.LocalImage.InvalidPath" =>
                LocalImageError(StatusCodes.Status400BadRequest, code, "The local image path is invalid."),
            "PCode.VsCodeServer.ChatLocalPathOutsideAllowedRoots" =>
                LocalImageError(StatusCodes.Status400BadRequest, code, "The local image path is outside the session's allowed locations."),
            "PCode.Session.NotFound" =>
                LocalImageError(StatusCodes.Status404NotFound, code, "Session was not found."),
            "PCode.Session.LocalImage.NotFound" =>
                LocalImageError(StatusCodes.Status404NotFound, code, "The local image was not found."),
            "PCode.Session.LocalImage.UnsupportedFormat" =>
                LocalImageError(StatusCodes.Status415UnsupportedMediaType, code, "The local file is not a supported image."),
            "PCode.Session.LocalImage.TooLarge" =>
                LocalImageError(StatusCodes.Status413PayloadTooLarge, code, "The local image exceeds the 50 MiB limit."),
            _ => LocalImageError(StatusCodes.Status400BadRequest, code, "The local image request is invalid.")
        };
    }

    private ObjectResult LocalImageError(int statusCode, string? code, string message)
    {
        return StatusCode(statusCode, new ErrorDto { Error = message, ErrorCode = code });
    }

    /// <summary>
    /// In the code shown, the Session element of the returned tuple is always null. Callers read
    /// only Error, which is null when access is granted. A business code other than the three
    /// handled here is not caught and propagates.
    /// </summary>
    private async Task<(Session? Session, ActionResult? Error)> RequireAccessibleOwnerAsync(string sessionId, bool allowMissingDraft)
    {
        try
        {
            await _imageAccessAppService.EnsureAccessAsync(sessionId, allowMissingDraft, CurrentUserId);
            return (null, null);
        }
        catch (Volo.Abp.BusinessException exception) when (exception.Code == "PCode.Images.NotFound")
        {
            return (null, NotFound());
        }
        catch (Volo.Abp.BusinessException exception) when (exception.Code == "PCode.Images.Forbidden")
        {
            return (null, Forbid());
        }
        catch (Volo.Abp.BusinessException exception) when (exception.Code == "PCode.Images.InvalidSessionId")
        {
            return (
                null,
                BadRequest(new
                {
                    error = "Session ID must be a valid GUID."
                }));
        }
    }
}
