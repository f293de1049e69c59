/*
 * Keeps the old SOUL Marketplace routes answering. Each action only checks its cancellation token
 * and returns a 410 Gone body that points to the standalone Soul platform, and no catalog or
 * favorites data is read or changed.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/soul-marketplace")]
public class SoulMarketplaceController : AbpControllerBase
{
    /// <summary>
    /// This address is placed in every deprecation body as soulPlatformUrl.
    /// </summary>
    private const string SoulPlatformUrl = "https://soul.example";

    [HttpGet("items")]
    [ProducesResponseType(StatusCodes.Status410Gone)]
    public IActionResult GetListAsync(CancellationToken cancellationToken = default)
    {
        // An already cancelled request throws OperationCanceledException before any response is
        // built.
        cancellationToken.ThrowIfCancellationRequested();
        return CreateDeprecatedResponse("/api/soul-marketplace/items");
    }

    [HttpGet("items/{soulCatalogId}")]
    [ProducesResponseType(StatusCodes.Status410Gone)]
    public IActionResult GetDetailAsync(string soulCatalogId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // legacyEndpoint is the route template text with its braces, not the requested path; the
        // actual id is reported separately as soulCatalogId.
        return CreateDeprecatedResponse("/api/soul-marketplace/items/{soulCatalogId}", soulCatalogId: soulCatalogId);
    }

    [HttpGet("favorites")]
    [ProducesResponseType(StatusCodes.Status410Gone)]
    public IActionResult GetFavoritesAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return CreateDeprecatedResponse(
            "/api/soul-marketplace/favorites",
            capability: "SOUL favorites in the main app have been retired.");
    }

    [HttpPost("favorites/{soulCatalogId}")]
    [ProducesResponseType(StatusCodes.Status410Gone)]
    public IActionResult ToggleFavoriteAsync(string soulCatalogId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return CreateDeprecatedResponse(
            "/api/soul-marketplace/favorites/{soulCatalogId}",
            capability: "SOUL favorites in the main app have been retired.",
            soulCatalogId: soulCatalogId);
    }

    private static ObjectResult CreateDeprecatedResponse(
        string legacyEndpoint,
        string? capability = null,
        string? soulCatalogId = null)
    {
        // The anonymous object's properties form the JSON body. soulCatalogId is null on the
        // routes that have no id, and capability falls back to the general move message when none
        // is given.
        return new ObjectResult(new
        {
            error = "SOUL Marketplace endpoint deprecated",
            capability = capability ?? "The in-app SOUL Marketplace has moved to the standalone Soul platform.",
            soulPlatformUrl = SoulPlatformUrl,
            legacyEndpoint,
            soulCatalogId,
            statusCode = StatusCodes.Status410Gone
        })
        {
            // The 410 is set on the ObjectResult itself so that the HTTP status matches the
            // statusCode field repeated in the body.
            StatusCode = StatusCodes.Status410Gone
        };
    }
}
