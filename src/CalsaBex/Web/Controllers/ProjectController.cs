/*
 * Serves a rendered preview file for one entry of a project's design site index. The project app
 * service resolves the project id, slug and theme to a file on disk plus cache metadata, and the
 * controller copies that metadata into response headers before returning the file. Known business
 * error codes become 400, 404, 502 or 504 responses with an ErrorDto body; any other exception is
 * not caught here.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using System;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/[controller]")]
public class ProjectController(
    IProjectAppService projectAppService,
    ILogger<ProjectController> logger) : AbpControllerBase
{
    private const string ProjectNotFoundCode = "PCode.Project.NotFound";

    [HttpGet("{id:guid}/design-md/site-index/{slug}/preview")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status502BadGateway)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status504GatewayTimeout)]
    public async Task<IActionResult> GetDesignSitePreviewAsync(
        Guid id,
        string slug,
        [FromQuery] string theme = "light",
        CancellationToken cancellationToken = default)
    {
        try
        {
            // theme defaults to light. The service decides which slugs and themes are valid and
            // reports a rejection through the codes caught below, which are compared ordinally, so
            // case must match exactly.
            var result = await projectAppService.GetDesignSitePreviewAsync(id, slug, theme, cancellationToken);
            // Headers are set before the file result is returned so that they go out with that
            // response.
            ApplyCacheHeaders(result.CacheControl, result.ETag, result.LastModified, result.Expires);
            return PhysicalFile(result.FilePath, result.ContentType);
        }
        catch (Volo.Abp.BusinessException exception) when (string.Equals(exception.Code, ProjectNotFoundCode, StringComparison.Ordinal))
        {
            logger.LogInformation(exception, "Project {ProjectId} was not found when loading design site preview {Slug}", id, slug);
            return NotFound(CreateError(exception.Message, exception.Code));
        }
        catch (Volo.Abp.BusinessException exception) when (
            string.Equals(exception.Code, "PCode.Project.DesignSite.InvalidSlug", StringComparison.Ordinal) ||
            string.Equals(exception.Code, "PCode.Project.DesignSite.InvalidPreviewTheme", StringComparison.Ordinal))
        {
            // An invalid slug and an invalid theme are both client input problems, so both map to
            // 400.
            logger.LogInformation(exception, "Rejected design site preview request for project {ProjectId}: {Slug} ({Theme})", id, slug, theme);
            return BadRequest(CreateError(exception.Message, exception.Code));
        }
        catch (Volo.Abp.BusinessException exception) when (string.Equals(exception.Code, "PCode.Project.DesignSite.EntryUnavailable", StringComparison.Ordinal))
        {
            // A preview entry that is unavailable is treated like a missing project: a 404 that
            // carries the service's message and code.
            logger.LogInformation(exception, "Design site preview entry was unavailable for project {ProjectId}: {Slug}", id, slug);
            return NotFound(CreateError(exception.Message, exception.Code));
        }
        catch (Volo.Abp.BusinessException exception) when (string.Equals(exception.Code, "PCode.Project.DesignSite.UpstreamTimeout", StringComparison.Ordinal))
        {
            // Upstream timeouts and failures are logged as warnings, while the client-side cases
            // are logged at information level. They map to 504 and 502 respectively.
            logger.LogWarning(exception, "Design site preview timed out for project {ProjectId}: {Slug}", id, slug);
            return StatusCode(StatusCodes.Status504GatewayTimeout, CreateError(exception.Message, exception.Code));
        }
        catch (Volo.Abp.BusinessException exception) when (
            string.Equals(exception.Code, "PCode.Project.DesignSite.InvalidPayload", StringComparison.Ordinal) ||
            string.Equals(exception.Code, "PCode.Project.DesignSite.UpstreamFailure", StringComparison.Ordinal))
        {
            logger.LogWarning(exception, "Design site preview failed for project {ProjectId}: {Slug}", id, slug);
            return StatusCode(StatusCodes.Status502BadGateway, CreateError(exception.Message, exception.Code));
        }
    }

    private void ApplyCacheHeaders(string? cacheControl, string? etag, string? lastModified, string? expires)
    {
        SetOptionalHeader("Cache-Control", cacheControl);
        SetOptionalHeader("ETag", etag);
        SetOptionalHeader("Last-Modified", lastModified);
        SetOptionalHeader("Expires", expires);
    }

    private void SetOptionalHeader(string headerName, string? value)
    {
        // Null or blank values are skipped, so a header is never written empty and any value
        // already set is left as it was.
        if (!string.IsNullOrWhiteSpace(value))
        {
            Response.Headers[headerName] = value;
        }
    }

    private static ErrorDto CreateError(string? message, string? errorCode = null)
    {
        return new ErrorDto
        {
            Error = message,
            ErrorCode = errorCode
        };
    }
}
