/*
 * Exposes skill management over HTTP under api/skills. It covers listing and uninstalling local
 * skills, searching the gallery and reading details, managing trusted providers, generating and
 * installing recommendations, and installing skills. Every action except StreamInstallSkill
 * forwards its bound input and the request's cancellation token to ISkillGalleryAppService and
 * returns the result as JSON. StreamInstallSkill instead writes the service's install events as
 * Server-Sent Events, serializing each one with JSON options taken from MVC configuration in the
 * constructor.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Volo.Abp.AspNetCore.Mvc;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Skill 管理 API - 查看已安装 skills、删除已安装 skill，以及搜索/安装 skills
/// </summary>
[Route("api/skills")]
public class SkillGalleryController : AbpControllerBase
{
    /// <summary>
    /// Every action delegates to this service, and the controller adds no logic of its own besides
    /// the streaming framing.
    /// </summary>
    private readonly ISkillGalleryAppService _skillGalleryAppService;
    /// <summary>
    /// Captured once in the constructor and reused for every streamed event.
    /// </summary>
    private readonly System.Text.Json.JsonSerializerOptions _jsonSerializerOptions;

    public SkillGalleryController(
        ISkillGalleryAppService skillGalleryAppService,
        Microsoft.Extensions.Options.IOptions<JsonOptions> jsonOptions)
    {
        _skillGalleryAppService = skillGalleryAppService;
        // Taking JsonSerializerOptions from the MVC JsonOptions makes streamed event payloads use
        // the same naming and converters as the JSON that MVC writes for the other actions.
        _jsonSerializerOptions = jsonOptions.Value.JsonSerializerOptions;
    }

    [HttpGet("local")]
    [ProducesResponseType(typeof(LocalSkillInventoryResponseDto), 200)]
    public async Task<LocalSkillInventoryResponseDto> GetLocalSkills(CancellationToken cancellationToken)
    {
        // MVC binds the CancellationToken parameter to the request-aborted token, so a client
        // disconnect cancels the service call.
        return await _skillGalleryAppService.GetLocalSkillsAsync(cancellationToken);
    }

    [HttpPost("local/uninstall")]
    [ProducesResponseType(typeof(UninstallLocalSkillResultDto), 200)]
    public async Task<UninstallLocalSkillResultDto> UninstallLocalSkill(
        [FromBody] UninstallLocalSkillRequestDto input,
        CancellationToken cancellationToken)
    {
        return await _skillGalleryAppService.UninstallLocalSkillAsync(input, cancellationToken);
    }

    [HttpGet("gallery")]
    [ProducesResponseType(typeof(SkillGalleryResponseDto), 200)]
    public async Task<SkillGalleryResponseDto> GetSkillGallery(
        [FromQuery] string? query,
        CancellationToken cancellationToken)
    {
        return await _skillGalleryAppService.GetSkillGalleryAsync(query, cancellationToken);
    }

    [HttpGet("gallery/detail")]
    [ProducesResponseType(typeof(SkillGalleryDetailDto), 200)]
    public async Task<SkillGalleryDetailDto> GetSkillGalleryDetail(
        [FromQuery] string id,
        [FromQuery] string source,
        CancellationToken cancellationToken)
    {
        return await _skillGalleryAppService.GetSkillGalleryDetailAsync(id, source, cancellationToken);
    }

    [HttpGet("providers/trusted")]
    [ProducesResponseType(typeof(TrustedSkillProviderListResponseDto), 200)]
    public async Task<TrustedSkillProviderListResponseDto> GetTrustedSkillProviders(
        CancellationToken cancellationToken)
    {
        return await _skillGalleryAppService.GetTrustedSkillProvidersAsync(cancellationToken);
    }

    [HttpPost("providers/trusted")]
    [ProducesResponseType(typeof(TrustedSkillProviderListResponseDto), 200)]
    public async Task<TrustedSkillProviderListResponseDto> UpsertTrustedSkillProvider(
        [FromBody] UpsertTrustedSkillProviderRequestDto input,
        CancellationToken cancellationToken)
    {
        return await _skillGalleryAppService.UpsertTrustedSkillProviderAsync(input, cancellationToken);
    }

    /// <summary>
    /// This DELETE reads its input from the request body, so clients must send a JSON body rather
    /// than query parameters.
    /// </summary>
    [HttpDelete("providers/trusted")]
    [ProducesResponseType(typeof(TrustedSkillProviderListResponseDto), 200)]
    public async Task<TrustedSkillProviderListResponseDto> DeleteTrustedSkillProvider(
        [FromBody] DeleteTrustedSkillProviderRequestDto input,
        CancellationToken cancellationToken)
    {
        return await _skillGalleryAppService.DeleteTrustedSkillProviderAsync(input, cancellationToken);
    }

    /// <summary>
    /// Takes no input, and like the other trusted-provider actions it returns the full provider
    /// list.
    /// </summary>
    [HttpPost("providers/trusted/reset")]
    [ProducesResponseType(typeof(TrustedSkillProviderListResponseDto), 200)]
    public async Task<TrustedSkillProviderListResponseDto> ResetTrustedSkillProviders(
        CancellationToken cancellationToken)
    {
        return await _skillGalleryAppService.ResetTrustedSkillProvidersAsync(cancellationToken);
    }

    /// <summary>
    /// Non-streaming install, in which the whole result arrives in one response, unlike
    /// StreamInstallSkill.
    /// </summary>
    [HttpPost("gallery/install")]
    [ProducesResponseType(typeof(InstallSkillResultDto), 200)]
    public async Task<InstallSkillResultDto> InstallSkill(
        [FromBody] InstallSkillRequestDto input,
        CancellationToken cancellationToken)
    {
        return await _skillGalleryAppService.InstallSkillAsync(input, cancellationToken);
    }

    [HttpGet("recommendations/config")]
    [ProducesResponseType(typeof(SkillRecommendationConfigDto), 200)]
    public async Task<SkillRecommendationConfigDto> GetRecommendationConfig(
        [FromQuery] string? locale,
        CancellationToken cancellationToken)
    {
        return await _skillGalleryAppService.GetRecommendationConfigAsync(locale, cancellationToken);
    }

    [HttpPost("recommendations/generate")]
    [ProducesResponseType(typeof(SkillRecommendationResponseDto), 200)]
    public async Task<SkillRecommendationResponseDto> GenerateRecommendations(
        [FromBody] GenerateSkillRecommendationsRequestDto input,
        CancellationToken cancellationToken)
    {
        return await _skillGalleryAppService.GenerateSkillRecommendationsAsync(input, cancellationToken);
    }

    [HttpPost("recommendations/install")]
    [ProducesResponseType(typeof(InstallRecommendedSkillsResponseDto), 200)]
    public async Task<InstallRecommendedSkillsResponseDto> InstallRecommendations(
        [FromBody] InstallRecommendedSkillsRequestDto input,
        CancellationToken cancellationToken)
    {
        return await _skillGalleryAppService.InstallRecommendedSkillsAsync(input, cancellationToken);
    }

    /// <summary>
    /// Takes all input from the query string and builds the InstallSkillRequestDto itself. This
    /// suits clients such as the browser EventSource API, which can only send GET requests without
    /// a body.
    /// </summary>
    [HttpGet("gallery/install/stream")]
    [Produces("text/event-stream")]
    public async Task StreamInstallSkill(
        [FromQuery] string id,
        [FromQuery] string source,
        [FromQuery] string? skillSlug,
        [FromQuery] string? version,
        CancellationToken cancellationToken)
    {
        // Status and headers are set before the first write, because the first WriteAsync starts
        // the response and headers cannot change after that.
        Response.StatusCode = StatusCodes.Status200OK;
        Response.ContentType = "text/event-stream";
        // no-cache keeps intermediaries from storing the stream, and X-Accel-Buffering: no asks an
        // nginx proxy to pass events through without buffering.
        Response.Headers.CacheControl = "no-cache";
        Response.Headers.Append("X-Accel-Buffering", "no");

        await foreach (var streamEvent in _skillGalleryAppService.StreamInstallSkillAsync(new InstallSkillRequestDto
        {
            Id = id,
            Source = source,
            SkillSlug = skillSlug,
            Version = version
        }, cancellationToken))
        {
            // Each event is framed as an event line naming EventType, then a data line with the
            // JSON, then a blank line that ends the event. The JSON must stay on one line, so
            // serializer options with indentation enabled would break the framing.
            await Response.WriteAsync($"event: {streamEvent.EventType}\n", cancellationToken);
            await Response.WriteAsync(
                $"data: {System.Text.Json.JsonSerializer.Serialize(streamEvent, _jsonSerializerOptions)}\n\n",
                cancellationToken);
            // Flushing after each event pushes it to the client at once instead of waiting for the
            // buffer to fill. When the service's sequence ends, the method returns and the
            // response completes without any closing event.
            await Response.Body.FlushAsync(cancellationToken);
        }
    }
}
