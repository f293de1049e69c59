/*
 * Answers the former marketplace routes with 410 Gone and a JSON body that points callers to the
 * standalone platform. The body echoes the legacy route template and, for the detail route, the
 * requested catalog id.
 */
using Microsoft.AspNetCore.Mvc;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Deprecated compatibility shell for the in-app Trait Marketplace.
/// The marketplace experience has moved to the standalone Trait platform.
/// </summary>
[ApiController]
[Route("api/trait-marketplace")]
public class TraitMarketplaceController : AbpControllerBase
{
    /// <summary>
    /// The platform address is returned to callers in every deprecation body.
    /// </summary>
    private const string TraitPlatformUrl = "https://trait.example";

    [HttpGet]
    [ProducesResponseType(StatusCodes.Status410Gone)]
    public IActionResult GetListAsync(CancellationToken cancellationToken = default)
    {
        // A cancelled request throws OperationCanceledException here instead of returning the 410
        // body.
        cancellationToken.ThrowIfCancellationRequested();
        return CreateDeprecatedResponse("/api/trait-marketplace");
    }

    [HttpGet("{traitCatalogId}")]
    [ProducesResponseType(StatusCodes.Status410Gone)]
    public IActionResult GetDetailAsync(string traitCatalogId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The route template is passed literally, placeholder included, and the actual id is sent
        // in its own field.
        return CreateDeprecatedResponse(
            "/api/trait-marketplace/{traitCatalogId}",
            traitCatalogId);
    }

    private static ObjectResult CreateDeprecatedResponse(
        string legacyEndpoint,
        string? traitCatalogId = null)
    {
        // The statusCode field in the body is informational only; the real HTTP status is the one
        // set on the ObjectResult below.
        return new ObjectResult(new
        {
            error = "Trait Marketplace endpoint deprecated",
            message = "The in-app Trait Marketplace has moved to the standalone Trait platform.",
            traitPlatformUrl = TraitPlatformUrl,
            legacyEndpoint,
            traitCatalogId,
            statusCode = StatusCodes.Status410Gone
        })
        {
            // Without this assignment the ObjectResult would be sent with the default 200 status.
            StatusCode = StatusCodes.Status410Gone
        };
    }
}
