/*
 * Exposes hero management over HTTP under api/hero. Each action binds route, query or body values,
 * awaits one call on the injected IHeroAppService and wraps what it returns, so the business rules
 * sit behind that service. Most actions answer 200 with the service result. Hero delete, setting
 * the default hero and primary-profession enablement answer 204 with no body. The only check made
 * here is that deleting a secondary profession needs a primaryProfessionId query value; every
 * other input is passed through as bound.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// With ApiController, complex parameters such as CreateHeroDto bind from the body without
/// FromBody. A request that fails model binding or validation gets a 400 before the action runs.
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class HeroController(IHeroAppService heroAppService) : AbpControllerBase
{
    [HttpGet]
    public async Task<ActionResult<List<HeroDto>>> GetListAsync()
    {
        var result = await heroAppService.GetListAsync();
        return Ok(result);
    }

    /// <summary>
    /// The guid constraint stops literal segments such as "dungeons" or "realtime-dashboard" from
    /// matching here, so those GETs reach their own actions instead.
    /// </summary>
    [HttpGet("{id:guid}")]
    public async Task<ActionResult<HeroDto>> GetAsync(Guid id)
    {
        var result = await heroAppService.GetAsync(id);
        return Ok(result);
    }

    [HttpPost]
    public async Task<ActionResult<HeroDto>> CreateAsync(CreateHeroDto input)
    {
        var result = await heroAppService.CreateAsync(input);
        return Ok(result);
    }

    [HttpPost("batch-create")]
    public async Task<ActionResult<List<HeroDto>>> BatchCreateAsync(BatchCreateHeroDto input)
    {
        // Answers with the list the service returns for the whole batch, not one hero per request.
        var result = await heroAppService.BatchCreateAsync(input);
        return Ok(result);
    }

    [HttpPut("{id:guid}")]
    public async Task<ActionResult<HeroDto>> UpdateAsync(Guid id, UpdateHeroDto input)
    {
        var result = await heroAppService.UpdateAsync(id, input);
        return Ok(result);
    }

    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> DeleteAsync(Guid id)
    {
        await heroAppService.DeleteAsync(id);
        return NoContent();
    }

    /// <summary>
    /// POST with no body: the route id names the hero to copy, and the response is whatever DTO the
    /// service returns for the copy.
    /// </summary>
    [HttpPost("{id:guid}/clone")]
    public async Task<ActionResult<HeroDto>> CloneAsync(Guid id)
    {
        var result = await heroAppService.CloneAsync(id);
        return Ok(result);
    }

    /// <summary>
    /// limit is 5 when the query string omits it and is passed on unchecked, so zero or negative
    /// values reach the service as sent. The CancellationToken is bound to the request being
    /// aborted by the client.
    /// </summary>
    [HttpGet("realtime-dashboard")]
    public async Task<ActionResult<HeroRealtimeDashboardDto>> GetRealtimeDashboardAsync([FromQuery] int limit = 5, CancellationToken cancellationToken = default)
    {
        var result = await heroAppService.GetRealtimeDashboardAsync(limit, cancellationToken);
        return Ok(result);
    }

    [HttpGet("status-bar-history")]
    public async Task<ActionResult<HeroStatusBarHistorySnapshotDto>> GetStatusBarHistoryAsync(CancellationToken cancellationToken)
    {
        var result = await heroAppService.GetStatusBarHistoryAsync(cancellationToken);
        return Ok(result);
    }

    [HttpGet("dungeons")]
    public async Task<ActionResult<List<HeroDungeonRosterDto>>> GetDungeonsAsync()
    {
        var result = await heroAppService.GetDungeonsAsync();
        return Ok(result);
    }

    [HttpGet("dungeons/selectable-heroes")]
    public async Task<ActionResult<List<HeroDungeonSelectableHeroDto>>> GetDungeonSelectableHeroesAsync()
    {
        var result = await heroAppService.GetDungeonSelectableHeroesAsync();
        return Ok(result);
    }

    /// <summary>
    /// scriptKey is an unconstrained string segment, unlike the guid ids above, so any non-empty
    /// value reaches the service.
    /// </summary>
    [HttpPut("dungeons/{scriptKey}")]
    public async Task<ActionResult<HeroDungeonRosterDto>> SaveDungeonRosterAsync(string scriptKey, [FromBody] SaveHeroDungeonRosterDto input)
    {
        var result = await heroAppService.SaveDungeonRosterAsync(scriptKey, input);
        return Ok(result);
    }

    [HttpPost("hero-settings/secondary-professions")]
    [ProducesResponseType(typeof(HeroSystemSettingsDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<HeroSystemSettingsDto>> CreateSecondaryProfessionAsync(
        [FromBody] CreateHeroSecondaryProfessionDto input,
        CancellationToken cancellationToken = default)
    {
        var result = await heroAppService.CreateSecondaryProfessionAsync(input, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// secondaryProfessionId is a plain string route value, not a guid, and is passed to the
    /// service without checks.
    /// </summary>
    [HttpPut("hero-settings/secondary-professions/{secondaryProfessionId}")]
    [ProducesResponseType(typeof(UpdateHeroSecondaryProfessionResultDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<UpdateHeroSecondaryProfessionResultDto>> UpdateSecondaryProfessionAsync(
        string secondaryProfessionId,
        [FromBody] UpdateHeroSecondaryProfessionDto input,
        CancellationToken cancellationToken = default)
    {
        var result = await heroAppService.UpdateSecondaryProfessionAsync(secondaryProfessionId, input, cancellationToken);
        return Ok(result);
    }

    [HttpPost("hero-settings/secondary-professions/{secondaryProfessionId}/sync")]
    [ProducesResponseType(typeof(SyncHeroSecondaryProfessionResultDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<SyncHeroSecondaryProfessionResultDto>> SyncSecondaryProfessionAsync(
        string secondaryProfessionId,
        [FromBody] SyncHeroSecondaryProfessionDto input,
        CancellationToken cancellationToken = default)
    {
        var result = await heroAppService.SyncSecondaryProfessionAsync(secondaryProfessionId, input, cancellationToken);
        return Ok(result);
    }

    [HttpDelete("hero-settings/secondary-professions/{secondaryProfessionId}")]
    [ProducesResponseType(typeof(HeroSystemSettingsDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<HeroSystemSettingsDto>> DeleteSecondaryProfessionAsync(
        string secondaryProfessionId,
        [FromQuery] string primaryProfessionId,
        CancellationToken cancellationToken = default)
    {
        // Null, empty and whitespace-only values are all refused. For example,
        // ?primaryProfessionId=%20 gets a 400 with this message and the service is never called.
        if (string.IsNullOrWhiteSpace(primaryProfessionId))
        {
            return BadRequest("Primary profession id is required.");
        }

        var result = await heroAppService.DeleteSecondaryProfessionAsync(secondaryProfessionId, primaryProfessionId, cancellationToken);
        return Ok(result);
    }

    [HttpGet("hero-settings/special-emergency-team")]
    public async Task<ActionResult<HeroSpecialEmergencyTeamDto>> GetSpecialEmergencyTeamAsync()
    {
        var result = await heroAppService.GetSpecialEmergencyTeamAsync();
        return Ok(result);
    }

    [HttpPut("hero-settings/special-emergency-team")]
    public async Task<ActionResult<HeroSpecialEmergencyTeamDto>> UpdateSpecialEmergencyTeamAsync([FromBody] UpdateHeroSpecialEmergencyTeamDto input)
    {
        var result = await heroAppService.UpdateSpecialEmergencyTeamAsync(input);
        return Ok(result);
    }

    /// <summary>
    /// The result is a bare string wrapped in 200 rather than a DTO.
    /// </summary>
    [HttpGet("hero-settings/default-hero")]
    public async Task<ActionResult<string>> GetDefaultHeroAsync()
    {
        var result = await heroAppService.GetDefaultHeroAsync();
        return Ok(result);
    }

    [HttpPut("hero-settings/default-hero")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [Produces("application/json")]
    public async Task<IActionResult> SetDefaultHeroAsync([FromBody] UpdateDefaultHeroDto input)
    {
        await heroAppService.SetDefaultHeroAsync(input);
        return NoContent();
    }

    /// <summary>
    /// The hero id comes from the route, while each property of QueryHeroHistoryInput is read from
    /// the query string.
    /// </summary>
    [HttpGet("{id:guid}/history")]
    public async Task<ActionResult<HeroHistoryQueryResultDto>> QueryHistoryAsync(Guid id, [FromQuery] QueryHeroHistoryInput input)
    {
        var result = await heroAppService.QueryHistoryAsync(id, input);
        return Ok(result);
    }

    [HttpPut("hero-settings/primary-professions/{id}")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [Produces("application/json")]
    public async Task<IActionResult> UpdatePrimaryProfessionEnablementAsync(string id, [FromBody] UpdateHeroPrimaryProfessionEnablementDto input)
    {
        await heroAppService.UpdatePrimaryProfessionEnablementAsync(id, input);
        return NoContent();
    }

    /// <summary>
    /// Install takes only the route id and no body; the service result is returned with 200.
    /// </summary>
    [HttpPost("hero-settings/primary-professions/{id}/install")]
    [ProducesResponseType(typeof(InstallHeroPrimaryProfessionResultDto), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public async Task<ActionResult<InstallHeroPrimaryProfessionResultDto>> InstallPrimaryProfessionAsync(string id, CancellationToken cancellationToken = default)
    {
        var result = await heroAppService.InstallPrimaryProfessionAsync(id, cancellationToken);
        return Ok(result);
    }
}
