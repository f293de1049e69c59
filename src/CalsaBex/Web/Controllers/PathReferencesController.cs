/*
 * Exposes GET api/path-references/candidates, which returns whatever IPathReferenceService
 * produces and forwards the request's cancellation token. Unlike the other controllers, it has no
 * try/catch, so any failure propagates out of the action.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Web.Services;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/path-references")]
[AutoConstructor]
public partial class PathReferencesController : AbpControllerBase
{
    private readonly IPathReferenceService _pathReferenceService;

    [HttpGet("candidates")]
    [ProducesResponseType(typeof(PathReferenceCandidatesResponseDto), 200)]
    [Produces("application/json")]
    public async Task<PathReferenceCandidatesResponseDto> GetCandidates(CancellationToken cancellationToken)
    {
        return await _pathReferenceService.GetCandidatesAsync(cancellationToken);
    }
}
