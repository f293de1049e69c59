/*
 * Returns the usage snapshot currently held by the injected monitor as it stands; no usage is
 * computed per request.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/system/token-monitor")]
[AutoConstructor]
public partial class TokenMonitorController : AbpControllerBase
{
    private readonly ITokenMonitorUsageMonitor _tokenMonitorUsageMonitor;

    [HttpGet("usage")]
    [ProducesResponseType(typeof(TokenMonitorUsageSnapshotDto), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public ActionResult<TokenMonitorUsageSnapshotDto> GetUsage()
    {
        return Ok(_tokenMonitorUsageMonitor.Latest);
    }
}
