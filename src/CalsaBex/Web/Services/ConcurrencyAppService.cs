/*
 * Builds a concurrency snapshot from three sources: the license's session limit, the sessions
 * currently counted as active, and the overclock grain's state. The same snapshot also drives
 * overclock activation. Every public method goes through BuildConcurrencyStatusAsync. That method
 * loads all sessions, keeps the active ones and turns each into a summary in parallel, with a
 * per-session timeout. The number of those summaries is the active count used both for display and
 * for the overclock gate. Activation builds a status, hands its facts to the grain, then builds a
 * second status so the returned result reflects the grain's outcome.
 */
using System.Collections.Concurrent;
using System.Reflection;
using CalsaBex.DomainServices;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.LicenseClients;
using CalsaBex.Models;
using CalsaBex.Orleans;
using global::Orleans;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Volo.Abp.Domain.Repositories;

namespace CalsaBex.Web.Services;

/// <summary>
/// Application service for querying concurrency status and session counts.
/// This service aggregates session information and license limits to provide
/// accurate concurrency metrics for the management UI.
///
/// Overclock support:
/// - Reads the overclock state from the concurrency overclock grain.
/// - Trigger operations delegate to the strict-capacity activation path of the concurrency overclock grain.
/// </summary>
public sealed class ConcurrencyAppService : IConcurrencyAppService
{
    private readonly ISessionRepository _sessionRepository;
    private readonly ILicenseService _licenseService;
    private readonly ISessionAppService _sessionAppService;
    private readonly IGrainFactory _grainFactory;
    private readonly IConfiguration _configuration;
    private readonly ILogger<ConcurrencyAppService> _logger;
    /// <summary>
    /// Both settings are read on every summary build and clamped to at least 1, so zero or negative
    /// values mean one worker and a one-second timeout.
    /// </summary>
    internal const string StatusBuildParallelismKey = "Concurrency:StatusBuildParallelism";
    internal const string StatusBuildTimeoutSecondsKey = "Concurrency:StatusBuildTimeoutSeconds";
    internal const int DefaultStatusBuildParallelism = 4;
    internal const int DefaultStatusBuildTimeoutSeconds = 10;

    public ConcurrencyAppService(
        ISessionRepository sessionRepository,
        ILicenseService licenseService,
        ISessionAppService sessionAppService,
        IGrainFactory grainFactory,
        IConfiguration configuration,
        ILogger<ConcurrencyAppService> logger)
    {
        _sessionRepository = sessionRepository;
        _licenseService = licenseService;
        _sessionAppService = sessionAppService;
        _grainFactory = grainFactory;
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>
    /// Gets the current concurrency status including active sessions and limits.
    /// </summary>
    /// <returns>Current concurrency status.</returns>
    [Obfuscation(Feature = "ultra", Exclude = false)]
    public Task<ConcurrencyStatusDto> GetStatusAsync()
    {
        return BuildConcurrencyStatusAsync();
    }

    /// <summary>
    /// Gets the current concurrent session limit.
    /// </summary>
    /// <returns>The maximum allowed concurrent sessions (including overclock when active).</returns>
    [Obfuscation(Feature = "ultra", Exclude = false)]
    public async Task<int> GetLimitAsync()
    {
        // Runs the full status build, including every active-session summary, and keeps only the
        // effective limit, which is the base limit plus any active boost.
        var status = await BuildConcurrencyStatusAsync();
        return status.EffectiveConcurrentLimit;
    }

    /// <summary>
    /// Activates overclock through the strict-capacity concurrency overclock grain.
    /// </summary>
    /// <remarks>
    /// The activation gate is intentionally evaluated inside the concurrency overclock grain using
    /// the server-computed factual capacity posture. The DTO includes those facts for
    /// caller diagnostics, but callers cannot bypass the limit condition.
    /// </remarks>
    public async Task<ConcurrencyOverclockTriggerResultDto> ActivateOverclockAsync()
    {
        // This first status supplies the active count, base limit and eligibility that the grain
        // checks; the status attached below is built again after the grain call.
        var status = await BuildConcurrencyStatusAsync();
        var result = await _grainFactory.GetConcurrencyOverclockGrain().TryActivateConcurrencyOverclockAsync(
            new ConcurrencyOverclockActivationCommandDto
            {
                CurrentActiveCount = status.CurrentActiveCount,
                BaseConcurrentLimit = status.BaseConcurrentLimit,
                IsEligible = IsOverclockEligible(status.EffectiveConcurrencySource)
            });

        // Attach the latest status so callers always have current state
        result.Status = await BuildConcurrencyStatusAsync();

        return result;
    }

    private async Task<List<SessionSummaryDto>> BuildActiveSessionListAsync(
        IReadOnlyList<Session> activeSnapshot)
    {
        // An empty snapshot returns before configuration is read or any build task is started.
        if (activeSnapshot.Count == 0)
        {
            return [];
        }

        var maxDegreeOfParallelism = Math.Max(1,
            _configuration.GetValue(StatusBuildParallelismKey, DefaultStatusBuildParallelism));
        var timeout = TimeSpan.FromSeconds(Math.Max(1,
            _configuration.GetValue(
                StatusBuildTimeoutSecondsKey,
                DefaultStatusBuildTimeoutSeconds)));
        // Each worker writes only its own index, so the result keeps the snapshot's order
        // whichever builds finish first, and no locking is needed.
        var summaries = new SessionSummaryDto[activeSnapshot.Count];

        await Parallel.ForEachAsync(
            Enumerable.Range(0, activeSnapshot.Count),
            new ParallelOptions
            {
                MaxDegreeOfParallelism = maxDegreeOfParallelism
            },
            async (index, _) =>
            {
                summaries[index] = await BuildActiveSessionSummaryAsync(
                    activeSnapshot[index],
                    timeout);
            });

        return summaries.ToList();
    }

    private async Task<SessionSummaryDto> BuildActiveSessionSummaryAsync(
        Session session,
        TimeSpan timeout)
    {
        var buildTask = _sessionAppService.BuildSessionResponseDtoAsync(session);
        // Whichever finishes first wins, the build or the delay; the build is not cancelled when
        // the delay wins and keeps running in the background.
        var completed = await Task.WhenAny(buildTask, Task.Delay(timeout));
        if (!ReferenceEquals(completed, buildTask))
        {
            // Only a late build that faults is logged; a late success is discarded because a
            // summary has already been returned for that session.
            _ = buildTask.ContinueWith(
                task => _logger.LogWarning(
                    task.Exception,
                    "Late summary build failed for session {SessionId}",
                    session.Id.Value),
                TaskContinuationOptions.OnlyOnFaulted);
            _logger.LogWarning(
                "Session {SessionId} summary build exceeded {TimeoutSeconds}s; returning the summary without the chat hero",
                session.Id.Value,
                timeout.TotalSeconds);

            // The fallback is filled from the stored session alone, so executor type, chat hero
            // and stage maps stay at their defaults.
            return new SessionSummaryDto
            {
                SessionId = session.Id.Value,
                Title = session.Title,
                Status = session.Status.ToString(),
                IsActive = SessionRuntimeState.IsActiveForSummary(session)
            };
        }

        // The build has already completed here, so this await returns at once; if it faulted
        // within the timeout, the exception propagates and fails the whole status build.
        var dto = await buildTask;
        return new SessionSummaryDto
        {
            SessionId = dto.SessionId.Value,
            Title = dto.Title,
            Status = dto.Status.ToString(),
            IsActive = dto.IsActive,
            ChatExecutorType = dto.ChatExecutorType,
            ChatHero = dto.ChatHero,
            StageExecutorMap = dto.StageExecutorMap,
            StageHeroSelectionMap = dto.StageHeroSelectionMap
        };
    }

    [Obfuscation(Feature = "ultra", Exclude = false)]
    private async Task<ConcurrencyStatusDto> BuildConcurrencyStatusAsync()
    {
        var licenseInfo = await _licenseService.GetLicenseInfoAsync();

        // Get all sessions from the repository
        var allSessions = await _sessionRepository.GetListAsync();
        // The same IsActiveForSummary predicate marks fallback summaries active, so the active
        // count equals the number of sessions passing this filter.
        var activeSessions = allSessions
            .Where(SessionRuntimeState.IsActiveForSummary)
            .ToList();

        var dtos = await BuildActiveSessionListAsync(activeSessions);

        // Read overclock state from the concurrency overclock grain
        var overclockGrain = _grainFactory.GetConcurrencyOverclockGrain();
        var state = await overclockGrain.GetConcurrencyOverclockStateAsync();

        // Negative license limits are clamped to 0. The boost counts only while the grain reports
        // overclock active: a base of 3 with an active boost of 2 gives 5. An inactive state
        // leaves it at 3, though its BoostAmount is still reported below.
        var baseLimit = Math.Max(0, licenseInfo.MaxConcurrentSessions);
        var boost = state.IsActive ? state.BoostAmount : 0;
        var effectiveLimit = baseLimit + boost;

        var isEligible = IsOverclockEligible(licenseInfo.EffectiveConcurrencySource);

        // The reason code is null only when overclock may be triggered; CanTriggerOverclock is
        // derived from that single value.
        var disabledReasonCode = ResolveOverclockDisabledReasonCode(
            state,
            dtos.Count,
            baseLimit,
            isEligible);

        // Guidance is flagged once the grain's total overclock count reaches 5.
        return new ConcurrencyStatusDto
        {
            CurrentActiveCount = dtos.Count,
            MaxConcurrentLimit = effectiveLimit,
            BaseConcurrentLimit = baseLimit,
            EffectiveConcurrentLimit = effectiveLimit,
            HasLicense = licenseInfo.HasValidLicense,
            ActiveSessions = dtos,
            EffectiveConcurrencySource = licenseInfo.EffectiveConcurrencySource,
            EffectiveConcurrencyMetadata = licenseInfo.EffectiveConcurrencyMetadata
                ?? new Dictionary<string, string>(),
            IsOverclockActive = state.IsActive,
            OverclockBoostAmount = state.BoostAmount,
            OverclockActiveUntilUtc = state.ActiveUntilUtc,
            OverclockCooldownUntilUtc = state.CooldownUntilUtc,
            OverclockTotalCount = state.TotalCount,
            CanTriggerOverclock = disabledReasonCode == null,
            OverclockDisabledReasonCode = disabledReasonCode,
            ShowTurboEngineGuidance = state.TotalCount >= 5,
            TurboEngineGuidanceProductKey = "tallatia-plus",
            TurboEngineGuidanceProductType = "bundle"
        };
    }

    private static bool IsOverclockEligible(string? effectiveConcurrencySource)
    {
        // Eligible sources are "baseline" or "fallback" in any letter case, or a null, empty or
        // whitespace source; any other source is reported as "ineligible".
        return string.Equals(effectiveConcurrencySource, "baseline", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(effectiveConcurrencySource, "fallback", StringComparison.OrdinalIgnoreCase) ||
               string.IsNullOrWhiteSpace(effectiveConcurrencySource);
    }

    private static string? ResolveOverclockDisabledReasonCode(
        ConcurrencyOverclockStateDto state,
        int currentActiveCount,
        int baseConcurrentLimit,
        bool isEligible)
    {
        // Checks run in a fixed order and the first failing one names the reason: ineligible, then
        // active, then cooldown, then not-at-limit.
        if (!isEligible)
        {
            return "ineligible";
        }

        if (state.IsActive)
        {
            return "active";
        }

        // Any cooldown timestamp blocks triggering here; it is not compared with the current time.
        if (state.CooldownUntilUtc.HasValue)
        {
            return "cooldown";
        }

        // Triggering is allowed only once the active count reaches the base limit, not the boosted
        // one: with a base of 3, 3 active sessions give null and 2 give "not-at-limit"; a base of
        // 0 always allows it.
        return currentActiveCount >= baseConcurrentLimit ? null : "not-at-limit";
    }
}
