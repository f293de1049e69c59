/*
 * Routes session status changes and AI-generated text through Orleans grains: a session grain
 * holds each session's status, description, title and proposal name, and an AI grain produces the
 * optimized description, title and proposal name. Each generation method reads a session snapshot,
 * takes a path from it, asks the AI grain, then writes the result back to the session grain. A
 * session-not-found business code turns the snapshot read into null and ends the operation with a
 * warning and no write. Three retry wrappers run the generation methods up to three times, ten
 * seconds apart, and report the outcome as a bool.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.Domain.Services;


namespace CalsaBex.Web.Controllers;

/// <summary>
/// Session status optimization service.
/// Uses Orleans grain to persist status, state change visible to all devices.
/// Title and description are optimized with retry mechanism (3 tries, 10s interval).
/// </summary>
internal class SessionOptimizationService : DomainService
{
    /// <summary>
    /// Counts total attempts, not retries after the first: with 3, a wrapper makes one call plus at
    /// most two more.
    /// </summary>
    private const int MaxRetryAttempts = 3;
    /// <summary>
    /// Applied only between attempts, never after the last failure, so three failed attempts wait 2
    /// × 10 = 20 seconds in addition to the calls themselves.
    /// </summary>
    private const int RetryDelaySeconds = 10;
    
    /// <summary>
    /// The only instance state besides the constants; session data lives in the grains, and each
    /// method looks its grain up again by id.
    /// </summary>
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<SessionOptimizationService> _logger;

    public SessionOptimizationService(IGrainFactory grainFactory, ILogger<SessionOptimizationService> logger)
    {
        _grainFactory = grainFactory;
        _logger = logger;
    }

    public async Task SetStatusOptimizedAsync(SessionId sessionId)
    {
        _logger.LogInformation("Setting optimized status for session {SessionId}", sessionId);
        // The command sets only Status.
        await _grainFactory.GetSessionGrain(sessionId).UpdateSessionAsync(new SessionUpdateCommand { Status = SessionStatus.Optimized });
    }

    public async Task SetStatusOptimizingAsync(SessionId sessionId)
    {
        _logger.LogInformation("Setting optimization status for session {SessionId}", sessionId);
        // Writes OptimizingDescription, one of the statuses that
        // CanStartManualDescriptionOptimization rejects.
        await _grainFactory.GetSessionGrain(sessionId).UpdateSessionAsync(new SessionUpdateCommand { Status = SessionStatus.OptimizingDescription });
    }

    /// <summary>
    /// Makes no grain call and only inspects the passed value; every status other than these three,
    /// OptimizingDescription included, yields false.
    /// </summary>
    public bool CanStartManualDescriptionOptimization(SessionStatus status)
    {
        return status == SessionStatus.Active
            || status == SessionStatus.Optimized
            || status == SessionStatus.OptimizationFailed;
    }

    /// <summary>
    /// The grain decides and returns the status; its type matches the previousStatus parameter that
    /// the Complete and Recover methods below hand back to the grain.
    /// </summary>
    public async Task<SessionStatus> StartManualDescriptionOptimizationAsync(SessionId sessionId)
    {
        var grain = _grainFactory.GetSessionGrain(sessionId);
        return await grain.StartManualDescriptionOptimizationAsync();
    }

    /// <summary>
    /// Passes straight through to the grain, which receives both the new description and the
    /// earlier status.
    /// </summary>
    public async Task CompleteManualDescriptionOptimizationAsync(SessionId sessionId, string optimizedDescription, SessionStatus previousStatus)
    {
        var grain = _grainFactory.GetSessionGrain(sessionId);
        await grain.CompleteManualDescriptionOptimizationAsync(optimizedDescription, previousStatus);
    }

    /// <summary>
    /// Passes straight through to the grain with only the earlier status, with no description.
    /// </summary>
    public async Task RecoverManualDescriptionOptimizationAsync(SessionId sessionId, SessionStatus previousStatus)
    {
        var grain = _grainFactory.GetSessionGrain(sessionId);
        await grain.RecoverManualDescriptionOptimizationAsync(previousStatus);
    }

    /// <summary>
    /// A missing session makes this return normally without a write, so
    /// OptimizeDescriptionWithRetryAsync counts that case as success; exceptions from the AI or
    /// session grain propagate to the caller.
    /// </summary>
    public async Task OptimizeSessionDescriptionAsync(SessionId sessionId, string title, string chiefComplaint, bool isDefaultTitle = false)
    {
        _logger.LogInformation(
            "Triggering async optimization for proposal session {SessionId}",
            sessionId);

        // The snapshot is used only to choose the path passed to the AI grain; title and complaint
        // come from the arguments.
        var snapshot = await TryGetSessionSnapshotAsync(sessionId);
        if (snapshot == null)
        {
            _logger.LogWarning("Session {SessionId} not found during async optimization", sessionId);
            return;
        }

        var aiGrain = _grainFactory.GetAIGrain();
        var optimized = await aiGrain.OptimizeDescriptionAsync(
            title,
            chiefComplaint,
            ResolveProjectPath(snapshot),
            isDefaultTitle,
            preserveTitle: true
        );

        // Only Description is written; the title argument reaches the AI grain with preserveTitle
        // set and is not stored here.
        await _grainFactory.GetSessionGrain(sessionId).UpdateSessionAsync(new SessionUpdateCommand { Description = optimized });

        _logger.LogInformation(
            "Async optimization completed for proposal session {SessionId}",
            sessionId);
    }

    /// <summary>
    /// A not-found session reads as "not optimized" (false); any other exception propagates.
    /// </summary>
    public async Task<bool> IsProposalOptimizedAsync(SessionId sessionId)
    {
        try
        {
            return await _grainFactory.GetSessionGrain(sessionId).IsProposalOptimizedAsync();
        }
        catch (BusinessException ex) when (ex.Code == "PCode.Session.NotFound")
        {
            _logger.LogWarning("Session {SessionId} not found during idempotency check", sessionId);
            return false;
        }
    }


    /// <summary>
    /// Execute session description optimization async, with retry mechanism
    /// Returns true for success, false for failure (only logs errors, doesn't throw exception)
    /// </summary>
    public async Task<bool> OptimizeDescriptionWithRetryAsync(SessionId sessionId, string title, string chiefComplaint, bool isDefaultTitle = false)
    {
        // Trace with every attempt throwing: attempt 1 warns and waits 10s, attempt 2 warns and
        // waits 10s, attempt 3 warns and logs the final error, then the loop ends and false is
        // returned.
        for (int attempt = 1; attempt <= MaxRetryAttempts; attempt++)
        {
            try
            {
                await OptimizeSessionDescriptionAsync(sessionId, title, chiefComplaint, isDefaultTitle);
                // Also reached when the session was missing, since OptimizeSessionDescriptionAsync
                // returns normally in that case.
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(
                    "Description optimization attempt {Attempt}/{MaxAttempts} failed for session {SessionId}: {Error}",
                    attempt, MaxRetryAttempts, sessionId, ex.Message);

                if (attempt < MaxRetryAttempts)
                {
                    _logger.LogInformation("Waiting {RetryDelaySeconds} seconds before retry...", RetryDelaySeconds);
                    await Task.Delay(TimeSpan.FromSeconds(RetryDelaySeconds));
                }
                else
                {
                    _logger.LogError(
                        "Description optimization failed after {MaxAttempts} attempts for session {SessionId}",
                        MaxRetryAttempts, sessionId);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Execute proposal name generation async, with retry mechanism
    /// Returns true for success, false for failure (only logs errors, doesn't throw exception)
    /// </summary>
    public async Task<bool> GenerateProposalNameWithRetryAsync(SessionId sessionId)
    {
        // Same attempt, delay and logging sequence as the description wrapper, driving
        // GenerateProposalNameAsync.
        for (int attempt = 1; attempt <= MaxRetryAttempts; attempt++)
        {
            try
            {
                await GenerateProposalNameAsync(sessionId);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(
                    "Proposal name generation attempt {Attempt}/{MaxAttempts} failed for session {SessionId}: {Error}",
                    attempt, MaxRetryAttempts, sessionId, ex.Message);

                if (attempt < MaxRetryAttempts)
                {
                    _logger.LogInformation("Waiting {RetryDelaySeconds} seconds before retry...", RetryDelaySeconds);
                    await Task.Delay(TimeSpan.FromSeconds(RetryDelaySeconds));
                }
                else
                {
                    _logger.LogError(
                        "Proposal name generation failed after {MaxAttempts} attempts for session {SessionId}",
                        MaxRetryAttempts, sessionId);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Generate proposal name via AI Grain and set it to the proposal session
    /// </summary>
    public async Task GenerateProposalNameAsync(SessionId sessionId)
    {
        _logger.LogInformation("Triggering async proposal name generation for session {SessionId}", sessionId);

        // Unlike the other generators, the AI input here comes entirely from the stored session
        // rather than from arguments.
        var snapshot = await TryGetSessionSnapshotAsync(sessionId);
        if (snapshot == null)
        {
            _logger.LogWarning("Session {SessionId} not found during proposal name generation", sessionId);
            return;
        }

        var aiGrain = _grainFactory.GetAIGrain();
        // A null stored description is sent as an empty string; the title is sent as stored.
        var proposalName = await aiGrain.GenerateProposalNameAsync(
            snapshot.Title,
            snapshot.Description ?? string.Empty,
            ResolveProjectPath(snapshot)
        );

        var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
        // Stored through the dedicated proposal-name call rather than through an update command.
        await sessionGrain.SetProposalNameAsync(proposalName);

        _logger.LogInformation("Proposal name generation completed for session {SessionId}, name: {ProposalName}", sessionId, proposalName);
    }

    /// <summary>
    /// Failures from the AI grain or the title update are caught and logged inside this method, so
    /// it returns normally for them; only exceptions from the snapshot read other than not-found
    /// leave it.
    /// </summary>
    public async Task GenerateTitleAsync(SessionId sessionId, string originalTitle, string description)
    {
        _logger.LogInformation("Triggering async title generation for session {SessionId}", sessionId);

        // A missing session returns before the try block, so no title is written and no error is
        // logged.
        var snapshot = await TryGetSessionSnapshotAsync(sessionId);
        if (snapshot == null)
        {
            _logger.LogWarning("Session {SessionId} not found during title generation", sessionId);
            return;
        }

        try
        {
            var aiGrain = _grainFactory.GetAIGrain();
            var newTitle = await aiGrain.GenerateTitleAsync(originalTitle, description, ResolveProjectPath(snapshot));
            var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
            await sessionGrain.UpdateSessionAsync(new SessionUpdateCommand { Title = newTitle });

            _logger.LogInformation("Title generation completed for session {SessionId}, new title: {NewTitle}", sessionId, newTitle);
        }
        catch (Exception ex)
        {
            // The title is not changed here, so the session keeps whatever title it held before
            // the call.
            _logger.LogError(ex, "Failed to generate title for session {SessionId}, keeping original title", sessionId);
        }
    }

    /// <summary>
    /// Execute title generation async, with retry mechanism
    /// Returns true for success, false for failure (only logs errors, doesn't throw exception)
    /// </summary>
    public async Task<bool> GenerateTitleWithRetryAsync(SessionId sessionId, string originalTitle, string description)
    {
        // Because GenerateTitleAsync handles its own generation failures, another attempt here
        // happens only when an exception escapes that method, such as a failed snapshot read.
        for (int attempt = 1; attempt <= MaxRetryAttempts; attempt++)
        {
            try
            {
                await GenerateTitleAsync(sessionId, originalTitle, description);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(
                    "Title generation attempt {Attempt}/{MaxAttempts} failed for session {SessionId}: {Error}",
                    attempt, MaxRetryAttempts, sessionId, ex.Message);

                if (attempt < MaxRetryAttempts)
                {
                    _logger.LogInformation("Waiting {RetryDelaySeconds} seconds before retry...", RetryDelaySeconds);
                    await Task.Delay(TimeSpan.FromSeconds(RetryDelaySeconds));
                }
                else
                {
                    _logger.LogError(
                        "Title generation failed after {MaxAttempts} attempts for session {SessionId}",
                        MaxRetryAttempts, sessionId);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Maps only the session-not-found business code to null; other business exceptions and errors
    /// propagate, and inside a retry wrapper they cause another attempt.
    /// </summary>
    private async Task<SessionResponseDto?> TryGetSessionSnapshotAsync(SessionId sessionId)
    {
        try
        {
            return await _grainFactory.GetSessionGrain(sessionId).GetSessionResponseAsync();
        }
        catch (BusinessException ex) when (ex.Code == "PCode.Session.NotFound")
        {
            return null;
        }
    }

    /// <summary>
    /// Prefers WorkingDirectory unless it is null, empty or whitespace: WorkingDirectory "  " with
    /// ProjectPath "/p" yields "/p", and the result is null when both are missing.
    /// </summary>
    private static string? ResolveProjectPath(SessionResponseDto snapshot)
    {
        return string.IsNullOrWhiteSpace(snapshot.WorkingDirectory)
            ? snapshot.ProjectPath
            : snapshot.WorkingDirectory;
    }
}
