/*
 * Accepts a brand logo upload for the frontend configuration, gated by a DLC feature check. The
 * steps run in order: the feature guard, then the file-presence check, then the service call. The
 * service call is wrapped by HandleRequestAsync, which maps exceptions to HTTP results. A disabled
 * feature yields 403 with the guard's error DTO, a missing file or a rejected request yields 400
 * with a message, and any other failure yields 500 with a message built from the operation name.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.Web.Dlc;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Validation;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/frontend-config")]
public class FrontendConfigController : AbpControllerBase
{
    /// <summary>
    /// The DLC id and feature key passed to the access guard for the logo upload.
    /// </summary>
    private const string TurboEngineDlcId = "calsabex.turbo-engine";
    private const string FrontendBrandingLogoFeatureKey = "frontend-config.branding.logo";

    private readonly FrontendConfigAppService _frontendConfigAppService;
    private readonly IDlcFeatureAccessService _dlcFeatureAccessService;
    private readonly ILogger<FrontendConfigController> _logger;

    public FrontendConfigController(
        FrontendConfigAppService frontendConfigAppService,
        IDlcFeatureAccessService dlcFeatureAccessService,
        ILogger<FrontendConfigController> logger)
    {
        _frontendConfigAppService = frontendConfigAppService;
        _dlcFeatureAccessService = dlcFeatureAccessService;
        _logger = logger;
    }

    /// <summary>
    /// The body and multipart limits are raised to long.MaxValue so the framework does not reject
    /// large uploads; any size limit is left to the app service.
    /// </summary>
    [HttpPost("branding/logo")]
    [Consumes("multipart/form-data")]
    [DisableValidation]
    [RequestFormLimits(MultipartBodyLengthLimit = long.MaxValue)]
    [RequestSizeLimit(long.MaxValue)]
    [ProducesResponseType(typeof(FrontendConfigResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(DlcFeatureDisabledErrorDto), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FrontendConfigResponseDto>> UploadBrandLogo(
        [FromForm] UploadFrontendBrandLogoFormRequest input,
        CancellationToken cancellationToken)
    {
        // The guard runs before the file check, so a disabled feature answers 403 even when the
        // upload is empty.
        var rejection = await TryRejectInactiveDlcAsync(
            TurboEngineDlcId,
            FrontendBrandingLogoFeatureKey,
            cancellationToken);

        if (rejection is not null)
        {
            return rejection;
        }

        // A missing file and a zero-length file are both rejected before any stream is opened.
        if (input.File is null || input.File.Length == 0)
        {
            return BadRequest(new ErrorDto { Error = "Brand logo file is required." });
        }

        // The stream is disposed only after HandleRequestAsync completes, because that call is
        // awaited inside the using scope. A missing content type is sent as
        // application/octet-stream.
        await using var stream = input.File.OpenReadStream();
        return await HandleRequestAsync(
            () => _frontendConfigAppService.UploadBrandLogoAsync(
                stream,
                input.File.FileName,
                input.File.ContentType ?? "application/octet-stream",
                cancellationToken),
            "upload frontend brand logo");
    }

    /// <summary>
    /// Returns null when the feature is allowed, so callers continue. Otherwise it logs and returns
    /// a 403 result built from the guard's error DTO. The log uses the DLC id from the guard's
    /// snapshot rather than the dlcId argument.
    /// </summary>
    private async Task<ObjectResult?> TryRejectInactiveDlcAsync(
        string dlcId,
        string featureKey,
        CancellationToken cancellationToken)
    {
        var guard = await _dlcFeatureAccessService.GuardFeatureAsync(
            dlcId,
            featureKey,
            cancellationToken);

        if (guard.IsAllowed)
        {
            return null;
        }

        _logger.LogInformation(
            "Rejected request for {FeatureKey} because DLC {DlcId} is {Status}.",
            featureKey,
            guard.Snapshot.DlcId,
            guard.Snapshot.Status);

        return StatusCode(StatusCodes.Status403Forbidden, guard.ToErrorDto());
    }

    /// <summary>
    /// UserFriendlyException and BusinessException become 400 responses carrying the exception
    /// message. The general Exception catch must stay last or it would swallow those cases.
    /// operationName is also used in the logs and the 500 message, for example "Failed to upload
    /// frontend brand logo.".
    /// </summary>
    private async Task<ActionResult<FrontendConfigResponseDto>> HandleRequestAsync(
        Func<Task<FrontendConfigResponseDto>> action,
        string operationName)
    {
        try
        {
            var response = await action();
            return Ok(response);
        }
        catch (UserFriendlyException ex)
        {
            _logger.LogWarning(ex, "Rejected request to {OperationName}.", operationName);
            return BadRequest(CreateError(ex));
        }
        catch (BusinessException ex)
        {
            _logger.LogWarning(ex, "Rejected request to {OperationName}.", operationName);
            return BadRequest(CreateError(ex));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to {OperationName}.", operationName);
            return StatusCode(StatusCodes.Status500InternalServerError, new ErrorDto
            {
                Error = $"Failed to {operationName}."
            });
        }
    }

    /// <summary>
    /// Exposes the exception message directly, so it is used only for the exception types meant to
    /// be shown to users.
    /// </summary>
    private static ErrorDto CreateError(Exception exception)
    {
        return new ErrorDto
        {
            Error = exception.Message
        };
    }
}
