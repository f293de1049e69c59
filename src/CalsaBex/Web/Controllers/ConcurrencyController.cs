/*
 * Serves the concurrency status, limit and overclock endpoints under api/concurrency by building a
 * fresh status on every request. Each status combines the license's session limit, the
 * repository's active sessions and the state held by the concurrency overclock grain. The
 * controller stores no state of its own between calls. The overclock POST builds a status, passes
 * its counts and eligibility to the grain, then builds the status again so the reply shows the
 * result of the activation. Any exception is logged and returned as a 500 with a generic error
 * body.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.LicenseClients;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Controller for concurrency information.
/// </summary>
[Route("api/concurrency")]
public class ConcurrencyController(
    ISessionRepository sessionRepository,
    ILicenseService licenseService,
    ISessionAppService sessionAppService,
    IGrainFactory grainFactory,
    ILogger<ConcurrencyController> logger) : AbpControllerBase, ITransientDependency
{
    /// <summary>
    /// Gets the current concurrency status.
    /// </summary>
    [HttpGet("status")]
    [ProducesResponseType(typeof(ConcurrencyStatusDto), 200)]
    [Produces("application/json")]
    [Obfuscation(Feature = "ultra", Exclude = false)]
    public async Task<ActionResult<ConcurrencyStatusDto>> GetStatus()
    {
        try
        {
            var status = await BuildConcurrencyStatusAsync();
            return Ok(status);
        }
        catch (Exception ex)
        {
            // The UserId placeholder is filled with the literal "default", not with the caller's
            // identity.
            logger.LogError(ex, "Failed to get concurrency status for user {UserId}", "default");
            return StatusCode(500, new { error = "Failed to get concurrency status" });
        }
    }

    /// <summary>
    /// Gets the current concurrency limit.
    /// </summary>
    [HttpGet("limit")]
    [ProducesResponseType(typeof(int), 200)]
    [Produces("application/json")]
    [Obfuscation(Feature = "ultra", Exclude = false)]
    public async Task<ActionResult<int>> GetLimit()
    {
        try
        {
            var status = await BuildConcurrencyStatusAsync();
            // Returns the boosted limit, which is the license base plus any active overclock
            // boost, not the bare license value.
            return Ok(status.EffectiveConcurrentLimit);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to get concurrency limit for user {UserId}", "default");
            return StatusCode(500, new { error = "Failed to get concurrency limit" });
        }
    }

    /// <summary>
    /// Triggers an overclock through the grain and returns the grain's result with a refreshed
    /// status attached.
    /// </summary>
    [HttpPost("overclock")]
    [ProducesResponseType(typeof(ConcurrencyOverclockTriggerResultDto), 200)]
    [Produces("application/json")]
    [Obfuscation(Feature = "ultra", Exclude = false)]
    public async Task<ActionResult<ConcurrencyOverclockTriggerResultDto>> ActivateOverclock()
    {
        try
        {
            // Built first so the grain receives the current active count and the unboosted base
            // limit.
            var status = await BuildConcurrencyStatusAsync();
            var grain = grainFactory.GetConcurrencyOverclockGrain();
            // Eligibility is derived from the license source with the same rule the status uses.
            var result = await grain.TryActivateConcurrencyOverclockAsync(new ConcurrencyOverclockActivationCommandDto
            {
                CurrentActiveCount = status.CurrentActiveCount,
                BaseConcurrentLimit = status.BaseConcurrentLimit,
                IsEligible = IsOverclockEligible(status.EffectiveConcurrencySource)
            });
            // Rebuilt after activation so IsOverclockActive, the boosted limit and the reason code
            // reflect the grain's new state. Reusing the first status would report the values from
            // before activation.
            result.Status = await BuildConcurrencyStatusAsync();
            return Ok(result);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to activate concurrency overclock for user {UserId}", "default");
            return StatusCode(500, new { error = "Failed to activate concurrency overclock" });
        }
    }

    /// <summary>
    /// Called once by each GET endpoint and twice by the overclock endpoint, and each call reads
    /// the license, the sessions and the grain again.
    /// </summary>
    private async Task<ConcurrencyStatusDto> BuildConcurrencyStatusAsync()
    {
        var licenseInfo = await licenseService.GetLicenseInfoAsync();
        // Loads every session and filters them in memory, so only sessions that pass
        // IsActiveForSummary count toward the limit.
        var activeSessions = (await sessionRepository.GetListAsync())
            .Where(session => session.IsActiveForSummary())
            .ToList();
        // With no active sessions an empty array is used. Otherwise each session's response DTO is
        // built concurrently, and WhenAll returns the results in the order of the sessions.
        var activeSessionSummaries = activeSessions.Count == 0
            ? []
            : await Task.WhenAll(activeSessions.Select(session => sessionAppService.BuildSessionResponseDtoAsync(session)));
        var activeSessionList = activeSessionSummaries
            .Select(summary => new SessionSummaryDto
            {
                SessionId = summary.SessionId.Value,
                Title = summary.Title,
                Status = summary.Status.ToString(),
                IsActive = summary.IsActive,
                ChatExecutorType = summary.ChatExecutorType,
                ChatHero = summary.ChatHero,
                StageExecutorMap = summary.StageExecutorMap,
                StageHeroSelectionMap = summary.StageHeroSelectionMap
            })
            .ToList();
        // The grain state read here drives both the boost and the reason code for this status.
        var overclockState = await grainFactory.GetConcurrencyOverclockGrain().GetConcurrencyOverclockStateAsync();
        // A negative license limit is clamped to zero, so -1 becomes 0.
        var effectiveConcurrentLimit = Math.Max(0, licenseInfo.MaxConcurrentSessions);
        // The boost is added only while the overclock is active. With a base of 3 and an active
        // boost of 2 the limit is 5; when inactive it stays 3 whatever BoostAmount holds.
        var boostedLimit = effectiveConcurrentLimit + (overclockState.IsActive ? overclockState.BoostAmount : 0);
        var isOverclockEligible = IsOverclockEligible(licenseInfo.EffectiveConcurrencySource);
        // Judged against the unboosted base limit, not the boosted one.
        var overclockDisabledReasonCode = ResolveOverclockDisabledReasonCode(
            overclockState,
            activeSessionList.Count,
            effectiveConcurrentLimit,
            isOverclockEligible);

        // MaxConcurrentLimit and EffectiveConcurrentLimit both carry the boosted value, while
        // BaseConcurrentLimit keeps the unboosted one. CanTriggerOverclock is true exactly when no
        // reason code was produced. Guidance shows once the overclock has been used five or more
        // times, with a fixed product key and type.
        return new ConcurrencyStatusDto
        {
            CurrentActiveCount = activeSessionList.Count,
            MaxConcurrentLimit = boostedLimit,
            BaseConcurrentLimit = effectiveConcurrentLimit,
            EffectiveConcurrentLimit = boostedLimit,
            HasLicense = licenseInfo.HasValidLicense,
            ActiveSessions = activeSessionList,
            EffectiveConcurrencySource = licenseInfo.EffectiveConcurrencySource,
            EffectiveConcurrencyMetadata = licenseInfo.EffectiveConcurrencyMetadata ?? new Dictionary<string, string>(),
            IsOverclockActive = overclockState.IsActive,
            OverclockBoostAmount = overclockState.BoostAmount,
            OverclockActiveUntilUtc = overclockState.ActiveUntilUtc,
            OverclockCooldownUntilUtc = overclockState.CooldownUntilUtc,
            OverclockTotalCount = overclockState.TotalCount,
            CanTriggerOverclock = overclockDisabledReasonCode == null,
            OverclockDisabledReasonCode = overclockDisabledReasonCode,
            ShowTurboEngineGuidance = overclockState.TotalCount >= 5,
            TurboEngineGuidanceProductKey = "tallatia-plus",
            TurboEngineGuidanceProductType = "bundle"
        };
    }

    /// <summary>
    /// Eligible when the source is "baseline" or "fallback", compared case-insensitively, or when
    /// it is null, empty or whitespace. Any other non-blank source is ineligible.
    /// </summary>
    private static bool IsOverclockEligible(string? effectiveConcurrencySource)
    {
        return string.Equals(effectiveConcurrencySource, "baseline", StringComparison.OrdinalIgnoreCase)
               || string.Equals(effectiveConcurrencySource, "fallback", StringComparison.OrdinalIgnoreCase)
               || string.IsNullOrWhiteSpace(effectiveConcurrencySource);
    }

    /// <summary>
    /// Checks run in priority order and the first match wins, so null means an overclock can be
    /// triggered. When eligible, inactive and with no cooldown, 2 active sessions of a base of 3
    /// gives "not-at-limit", while 3 of 3 gives null.
    /// </summary>
    private static string? ResolveOverclockDisabledReasonCode(
        ConcurrencyOverclockStateDto state,
        int currentActiveCount,
        int baseConcurrentLimit,
        bool isEligible)
    {
        if (!isEligible)
        {
            return "ineligible";
        }

        if (state.IsActive)
        {
            return "active";
        }

        // Only checks that a cooldown time is set; it is not compared with the current time.
        if (state.CooldownUntilUtc.HasValue)
        {
            return "cooldown";
        }

        // Allowed only once the active count reaches the base limit; counts above the base also
        // pass.
        if (currentActiveCount < baseConcurrentLimit)
        {
            return "not-at-limit";
        }

        return null;
    }
}
