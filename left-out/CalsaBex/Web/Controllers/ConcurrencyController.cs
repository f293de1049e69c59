/*
 * Reports how many sessions are running against the licensed concurrency limit, and separately the
 * limit alone. GetStatus loads every session from the repository and keeps those the runtime-state
 * predicate counts as active. It then builds a response DTO for each through the session app
 * service and flattens them into summary entries, returned alongside the limit and the license
 * flag. Both actions catch any exception, log it with the fixed user ID and return 500.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.LicenseClients;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Web.Controllers;

[Route("api/concurrency")]
[AutoConstructor]
public partial class ConcurrencyController : AbpControllerBase, ITransientDependency
{
    /// <summary>
    /// Injected through the constructor that [AutoConstructor] generates for this partial class;
    /// ITransientDependency also registers the controller as transient with ABP's dependency
    /// injection.
    /// </summary>
    private readonly ISessionRepository _sessionRepository;
    private readonly ILicenseService _licenseService;
    private readonly ISessionAppService _sessionAppService;
    private readonly ILogger<ConcurrencyController> _logger;

    [HttpGet("status")]
    [ProducesResponseType(typeof(ConcurrencyStatusDto), 200)]
    [Produces("application/json")]
    public async Task<ActionResult<ConcurrencyStatusDto>> GetStatus()
    {
        // OSS Edition uses "default" user ID (no authentication system)
        var userId = "default";

        // userId is used only in the error log; no call below filters sessions by it, so the
        // counts cover all sessions.
        try
        {
            // Get configured max concurrent limit from license service
            var maxLimit = await _licenseService.GetMaxConcurrentSessionsAsync();
            var hasLicense = await _licenseService.HasValidLicenseAsync();

            // Get sessions that are actually running
            var activeSessions = (await _sessionRepository.GetListAsync())
                .Where(SessionRuntimeState.IsActiveForSummary)
                .ToList();

            // Map sessions to summary DTOs with Orleans live state when available
            var sessionSummaries = (activeSessions.Count == 0
                    ? Array.Empty<SessionResponseDto>()
                    : await Task.WhenAll(activeSessions.Select(session => _sessionAppService.BuildSessionResponseDtoAsync(session))))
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

            // Each active session yields exactly one summary, because Task.WhenAll returns results
            // in input order and nothing is filtered afterward; for example, 5 stored sessions
            // with 2 active give CurrentActiveCount 2. A failure while building any one DTO fails
            // the whole request through the catch below.
            var status = new ConcurrencyStatusDto
            {
                CurrentActiveCount = sessionSummaries.Count,
                MaxConcurrentLimit = maxLimit,
                HasLicense = hasLicense,
                ActiveSessions = sessionSummaries
            };

            return Ok(status);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get concurrency status for user {UserId}", userId);
            return StatusCode(500, new { error = "Failed to get concurrency status" });
        }
    }

    [HttpGet("limit")]
    [ProducesResponseType(typeof(int), 200)]
    [Produces("application/json")]
    public async Task<ActionResult<int>> GetLimit()
    {
        // OSS Edition uses "default" user ID (no authentication system)
        var userId = "default";

        try
        {
            // Get configured max concurrent limit from license service
            var maxLimit = await _licenseService.GetMaxConcurrentSessionsAsync();
            // Returns the same value as MaxConcurrentLimit in the status response, without loading
            // any sessions.
            return Ok(maxLimit);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get concurrency limit for user {UserId}", userId);
            return StatusCode(500, new { error = "Failed to get concurrency limit" });
        }
    }
}
