/*
 * Serves stored custom avatar images at a requested size through three routes: shared, per-hero
 * and draft. All three look up content through the storage service by the avatar or upload token
 * alone. A token or size that the service cannot resolve gives a 404; otherwise the file is sent
 * with the content type the service reports.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application;
using System;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
public class HeroCustomAvatarAssetsController(IHeroCustomAvatarStorageService heroCustomAvatarStorageService) : AbpControllerBase
{
    [HttpGet("/api/hero-custom-avatar-assets/shared/{avatarId}/{size:int}")]
    public async Task<IActionResult> GetSharedAvatarAsync(string avatarId, int size, CancellationToken cancellationToken = default)
    {
        var descriptor = await heroCustomAvatarStorageService.ResolveContentAsync(avatarId, size, cancellationToken);
        if (descriptor == null)
        {
            return NotFound();
        }

        return PhysicalFile(descriptor.PhysicalPath, descriptor.ContentType);
    }

    /// <summary>
    /// heroId only takes part in route matching. The lookup ignores it and delegates to the shared
    /// route with the upload token.
    /// </summary>
    [HttpGet("/api/hero-custom-avatar-assets/heroes/{heroId:guid}/{uploadToken}/{size:int}")]
    public Task<IActionResult> GetHeroAvatarAsync(Guid heroId, string uploadToken, int size, CancellationToken cancellationToken = default)
    {
        return GetSharedAvatarAsync(uploadToken, size, cancellationToken);
    }

    /// <summary>
    /// draftToken is likewise unused in the lookup. The body repeats the shared route's
    /// resolve-then-serve steps with uploadToken.
    /// </summary>
    [HttpGet("/api/hero-custom-avatar-assets/drafts/{draftToken}/{uploadToken}/{size:int}")]
    public async Task<IActionResult> GetDraftAvatarAsync(string draftToken, string uploadToken, int size, CancellationToken cancellationToken = default)
    {
        var descriptor = await heroCustomAvatarStorageService.ResolveContentAsync(uploadToken, size, cancellationToken);
        if (descriptor == null)
        {
            return NotFound();
        }

        return PhysicalFile(descriptor.PhysicalPath, descriptor.ContentType);
    }
}
