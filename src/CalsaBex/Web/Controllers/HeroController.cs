/*
 * Accepts multipart image uploads for two purposes. One is an agent CLI icon, which goes to the
 * hero app service. The other is a custom avatar, which is first stored through the storage
 * service and then registered with a shared Orleans grain that holds the avatar library. Both
 * endpoints reject a missing or empty file with a user-facing error before they open the stream.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using Orleans;
using System;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Validation;
using CalsaBex.Application;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/[controller]")]
public class HeroController(
    IHeroAppService heroAppService,
    IHeroCustomAvatarStorageService heroCustomAvatarStorageService,
    IGrainFactory grainFactory) : AbpControllerBase
{
    [HttpPut("hero-settings/agent-clis/{id}/icon")]
    [Consumes("multipart/form-data")]
    [DisableValidation]
    [ProducesResponseType(typeof(AgentCliIconDto), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public async Task<ActionResult<AgentCliIconDto>> UpdateAgentCliIconAsync(string id, [FromForm] HeroCustomAvatarUploadFormRequest request, CancellationToken cancellationToken = default)
    {
        // Request validation is turned off for this action, so the file is checked here by hand.
        // Length <= 0 catches an empty form part as well as a null file.
        if (request.File == null || request.File.Length <= 0)
        {
            throw new Volo.Abp.UserFriendlyException("Agent CLI icon file is required.");
        }

        // await using disposes the upload stream once the method ends, so the service must finish
        // reading it before its task completes.
        await using var stream = request.File.OpenReadStream();
        var result = await heroAppService.SetAgentCliIconAsync(
            id,
            stream,
            request.File.FileName,
            request.File.ContentType ?? "application/octet-stream",
            request.File.Length,
            cancellationToken);

        return Ok(result);
    }
    [HttpPost("custom-avatar-uploads")]
    [Consumes("multipart/form-data")]
    [DisableValidation]
    [ProducesResponseType(typeof(HeroCustomAvatarDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<HeroCustomAvatarDto>> UploadCustomAvatarAsync([FromForm] HeroCustomAvatarUploadFormRequest request, CancellationToken cancellationToken = default)
    {
        if (request.File == null || request.File.Length <= 0)
        {
            throw new Volo.Abp.UserFriendlyException("Custom avatar file is required.");
        }

        await using var stream = request.File.OpenReadStream();
        var storedAvatar = await heroCustomAvatarStorageService.UploadAsync(
            stream,
            request.File.FileName,
            request.File.ContentType ?? "application/octet-stream",
            request.File.Length,
            cancellationToken);

        // Registration runs only after storage succeeds, so the grain receives the stored avatar
        // description rather than the raw upload. A failed store throws before the library is
        // touched.
        var library = grainFactory.GetSharedCustomAvatarLibraryGrain();
        var registered = await library.RegisterUploadAsync(storedAvatar);
        return Ok(registered);
    }
}
