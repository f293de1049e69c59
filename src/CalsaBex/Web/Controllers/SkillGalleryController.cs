/*
 * Serves skill inventory, gallery browsing, installation and provider-list operations under
 * api/skills. Most actions pass the request and cancellation token straight to
 * ISkillGalleryOperationsAppService and return its result unchanged. Only two actions add logic of
 * their own. The built-in skill detail action maps a null result to 404 and a
 * UserFriendlyException to 500. The install stream relays the service's async event sequence to
 * the client as server-sent events, serialized with the JSON options captured at construction.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using System.Text.Json;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// No [ApiController] attribute is applied. Binding sources come from the explicit [FromBody] and
/// [FromQuery] attributes, and invalid model state does not produce an automatic 400.
/// </summary>
[Route("api/skills")]
public class SkillGalleryController : AbpControllerBase
{
    private readonly ISkillGalleryOperationsAppService _skillGalleryAppService;
    private readonly JsonSerializerOptions _jsonSerializerOptions;

    public SkillGalleryController(
        ISkillGalleryOperationsAppService skillGalleryAppService,
        IOptions<JsonOptions> jsonOptions)
    {
        _skillGalleryAppService = skillGalleryAppService;
        // Uses the MVC JSON serializer options, so streamed event payloads get the same naming
        // policy and converters as normal action results.
        _jsonSerializerOptions = jsonOptions.Value.JsonSerializerOptions;
    }

    [HttpGet("local")]
    [ProducesResponseType(typeof(LocalSkillInventoryResponseDto), StatusCodes.Status200OK)]
    public Task<LocalSkillInventoryResponseDto> GetLocalSkills(CancellationToken cancellationToken)
    {
        return _skillGalleryAppService.GetLocalSkillsAsync(cancellationToken);
    }

    [HttpGet("local/built-in/{slug}")]
    [ProducesResponseType(typeof(BuiltInSkillDetailDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<BuiltInSkillDetailDto>> GetBuiltInSkillDetail(
        string slug,
        CancellationToken cancellationToken)
    {
        try
        {
            var detail = await _skillGalleryAppService.GetBuiltInSkillDetailAsync(slug, cancellationToken);
            // A null detail means the slug is not a built-in skill and becomes a 404 with a fixed
            // message; any non-null detail is returned with 200.
            return detail is null
                ? NotFound(new ErrorDto
                {
                    Error = "This skill is not a built-in skill, so its details are not available."
                })
                : Ok(detail);
        }
        catch (UserFriendlyException ex)
        {
            // Only UserFriendlyException is mapped here, to a 500 carrying its message; other
            // exceptions leave the action uncaught.
            return StatusCode(StatusCodes.Status500InternalServerError, new ErrorDto
            {
                Error = ex.Message
            });
        }
    }

    [HttpPost("local/uninstall")]
    [ProducesResponseType(typeof(UninstallLocalSkillResultDto), StatusCodes.Status200OK)]
    public Task<UninstallLocalSkillResultDto> UninstallLocalSkill(
        [FromBody] UninstallLocalSkillRequestDto input,
        CancellationToken cancellationToken)
    {
        return _skillGalleryAppService.UninstallLocalSkillAsync(input, cancellationToken);
    }

    [HttpPost("local/built-in/availability")]
    [ProducesResponseType(typeof(SetBuiltInSkillAvailabilityResultDto), StatusCodes.Status200OK)]
    public Task<SetBuiltInSkillAvailabilityResultDto> SetBuiltInSkillAvailability(
        [FromBody] SetBuiltInSkillAvailabilityRequestDto input,
        CancellationToken cancellationToken)
    {
        return _skillGalleryAppService.SetBuiltInSkillAvailabilityAsync(input, cancellationToken);
    }

    [HttpGet("gallery")]
    [ProducesResponseType(typeof(SkillGalleryResponseDto), StatusCodes.Status200OK)]
    public Task<SkillGalleryResponseDto> GetSkillGallery(
        [FromQuery] string? query,
        CancellationToken cancellationToken)
    {
        // A missing query arrives as null and is forwarded without defaulting or trimming.
        return _skillGalleryAppService.GetSkillGalleryAsync(query, cancellationToken);
    }

    [HttpGet("gallery/detail")]
    [ProducesResponseType(typeof(SkillGalleryDetailDto), StatusCodes.Status200OK)]
    public Task<SkillGalleryDetailDto> GetSkillGalleryDetail(
        [FromQuery] string? id,
        [FromQuery] string? source,
        CancellationToken cancellationToken)
    {
        // Both id and source are optional and forwarded as-is; any lookup rules belong to the
        // service.
        return _skillGalleryAppService.GetSkillGalleryDetailAsync(id, source, cancellationToken);
    }

    [HttpGet("gallery/install-context")]
    [ProducesResponseType(typeof(SkillGalleryInstallContextDto), StatusCodes.Status200OK)]
    public Task<SkillGalleryInstallContextDto> GetSkillGalleryInstallContext(
        [FromQuery] string? id,
        [FromQuery] string? source,
        CancellationToken cancellationToken)
    {
        return _skillGalleryAppService.GetSkillGalleryInstallContextAsync(id, source, cancellationToken);
    }

    [HttpGet("providers/trusted")]
    [ProducesResponseType(typeof(TrustedSkillProviderListResponseDto), StatusCodes.Status200OK)]
    public Task<TrustedSkillProviderListResponseDto> GetTrustedSkillProviders(CancellationToken cancellationToken)
    {
        return _skillGalleryAppService.GetTrustedSkillProvidersAsync(cancellationToken);
    }

    [HttpPost("providers/trusted")]
    [ProducesResponseType(typeof(TrustedSkillProviderListResponseDto), StatusCodes.Status200OK)]
    public Task<TrustedSkillProviderListResponseDto> UpsertTrustedSkillProvider(
        [FromBody] UpsertTrustedSkillProviderRequestDto input,
        CancellationToken cancellationToken)
    {
        return _skillGalleryAppService.UpsertTrustedSkillProviderAsync(input, cancellationToken);
    }

    [HttpDelete("providers/trusted")]
    [ProducesResponseType(typeof(TrustedSkillProviderListResponseDto), StatusCodes.Status200OK)]
    public Task<TrustedSkillProviderListResponseDto> DeleteTrustedSkillProvider(
        [FromBody] DeleteTrustedSkillProviderRequestDto input,
        CancellationToken cancellationToken)
    {
        // This DELETE reads the provider to remove from the request body, not from the route or
        // query.
        return _skillGalleryAppService.DeleteTrustedSkillProviderAsync(input, cancellationToken);
    }

    [HttpPost("providers/trusted/reset")]
    [ProducesResponseType(typeof(TrustedSkillProviderListResponseDto), StatusCodes.Status200OK)]
    public Task<TrustedSkillProviderListResponseDto> ResetTrustedSkillProviders(CancellationToken cancellationToken)
    {
        return _skillGalleryAppService.ResetTrustedSkillProvidersAsync(cancellationToken);
    }

    [HttpPost("gallery/install")]
    [ProducesResponseType(typeof(InstallSkillResultDto), StatusCodes.Status200OK)]
    public Task<InstallSkillResultDto> InstallSkill(
        [FromBody] InstallSkillRequestDto input,
        CancellationToken cancellationToken)
    {
        return _skillGalleryAppService.InstallSkillAsync(input, cancellationToken);
    }

    /// <summary>
    /// The four query values are packed into the same InstallSkillRequestDto that the POST install
    /// action takes as a body.
    /// </summary>
    [HttpGet("gallery/install/stream")]
    [Produces("text/event-stream")]
    public async Task StreamInstallSkill(
        [FromQuery] string? id,
        [FromQuery] string? source,
        [FromQuery] string? skillSlug,
        [FromQuery] string? version,
        CancellationToken cancellationToken)
    {
        // Headers must be set before the first write, because writing starts the response. After
        // that point an exception can no longer change the 200 status.
        Response.StatusCode = StatusCodes.Status200OK;
        Response.ContentType = "text/event-stream";
        Response.Headers.CacheControl = "no-cache";
        // X-Accel-Buffering "no" is the header that tells nginx-style reverse proxies not to
        // buffer the response, so events reach the client as they are written.
        Response.Headers.Append("X-Accel-Buffering", "no");

        await foreach (var streamEvent in _skillGalleryAppService.StreamInstallSkillAsync(
                           new InstallSkillRequestDto
                           {
                               Id = id,
                               Source = source,
                               SkillSlug = skillSlug,
                               Version = version,
                           },
                           cancellationToken))
        {
            // Each event is framed as an "event:" line with its type, then a "data:" line with the
            // whole event as JSON, then a blank line that ends the event. For example, EventType
            // "progress" gives "event: progress\ndata: {...}\n\n".
            await Response.WriteAsync($"event: {streamEvent.EventType}\n", cancellationToken);
            await Response.WriteAsync($"data: {JsonSerializer.Serialize(streamEvent, _jsonSerializerOptions)}\n\n", cancellationToken);
            // Flushing after every event pushes it out at once rather than when a buffer fills.
            // Cancellation, passed to the service and to every write, ends the loop with an
            // exception.
            await Response.Body.FlushAsync(cancellationToken);
        }
    }
}
