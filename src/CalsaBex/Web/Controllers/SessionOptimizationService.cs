using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Service for handling description optimization operations for sessions
/// Encapsulates business logic related to description optimization and session status management
/// </summary>
[AutoConstructor]
public partial class SessionOptimizationService : DomainService
{
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<SessionOptimizationService> _logger;

    /// <summary>
    /// Sets the session status to Optimized
    /// </summary>
    /// <param name="sessionId">Session ID (strongly typed)</param>
    public async Task SetStatusOptimizedAsync(SessionId sessionId)
    {
        _logger.LogInformation("Setting optimized status for session {SessionId}", sessionId);

        // Only Status is set on the command; the grain's handling of the other fields decides what
        // else changes.
        var command = new SessionUpdateCommand
        {
            Status = SessionStatus.ProposalOptimized
        };
        await _grainFactory.GetSessionGrain(sessionId).UpdateSessionAsync(command);
    }

    /// <summary>
    /// Sets the session status to Optimizing
    /// </summary>
    /// <param name="sessionId">Session ID (strongly typed)</param>
    public async Task SetStatusOptimizingAsync(SessionId sessionId)
    {
        _logger.LogInformation("Setting optimization status for session {SessionId}", sessionId);

        var command = new SessionUpdateCommand
        {
            Status = SessionStatus.Optimizing
        };
        await _grainFactory.GetSessionGrain(sessionId).UpdateSessionAsync(command);
    }

    /// <summary>
    /// Returns whether the proposal can enter the single-message manual description optimization flow.
    /// Terminal and dependency states are intentionally excluded.
    /// </summary>
    public bool CanStartManualDescriptionOptimization(SessionStatus status)
    {
        // Only Drafting, ProposalOptimized and OptimizationFailed may start a manual optimization;
        // every other status is refused.
        return status is SessionStatus.Drafting
            or SessionStatus.ProposalOptimized
            or SessionStatus.OptimizationFailed;
    }

    /// <summary>
    /// Atomically claims the session for manual description optimization and returns the previous status.
    /// </summary>
    public async Task<SessionStatus> StartManualDescriptionOptimizationAsync(SessionId sessionId)
    {
        // The returned previous status must be kept and passed to either Complete or Recover, so
        // the session can be restored to the state it had before the claim.
        return await _grainFactory.GetSessionGrain(sessionId).StartManualDescriptionOptimizationAsync();
    }

    /// <summary>
    /// Completes the single-message manual description optimization flow.
    /// </summary>
    public async Task CompleteManualDescriptionOptimizationAsync(
        SessionId sessionId,
        string optimizedDescription,
        SessionStatus previousStatus)
    {
        await _grainFactory.GetSessionGrain(sessionId).CompleteManualDescriptionOptimizationAsync(
            optimizedDescription,
            previousStatus);
    }

    /// <summary>
    /// Restores the session after manual description optimization fails.
    /// </summary>
    public async Task RecoverManualDescriptionOptimizationAsync(
        SessionId sessionId,
        SessionStatus previousStatus)
    {
        // Pass the status returned by StartManualDescriptionOptimizationAsync, not the current
        // one, which is still the claimed state.
        await _grainFactory.GetSessionGrain(sessionId).RecoverManualDescriptionOptimizationAsync(previousStatus);
    }

    /// <summary>
    /// Triggers optimization for title, description, and chief complaint.
    /// </summary>
    public async Task<ProposalOptimizationBundleResponseDto> OptimizeProposalBundleAsync(
        SessionId sessionId,
        ProposalOptimizationBundleRequestDto request,
        string correlationId,
        string source = "manual")
    {
        _logger.LogInformation("Triggering bundled proposal optimization for session {SessionId}", sessionId);

        // A missing session surfaces as the same PCode.Session.NotFound code whether it comes from
        // the grain or from here, logged at Warning.
        var session = await TryGetSessionSnapshotAsync(sessionId);
        if (session is null)
        {
            throw new BusinessException(
                "PCode.Session.NotFound",
                $"Session '{sessionId.Value}' not found",
                logLevel: LogLevel.Warning);
        }

        // A blank request title falls back to the stored session title; every other field is
        // copied unchanged. Any field added to the DTO must be added here too, or it is silently
        // dropped.
        var requestWithSessionTitle = new ProposalOptimizationBundleRequestDto
        {
            Title = string.IsNullOrWhiteSpace(request.Title) ? session.Title : request.Title,
            Description = request.Description,
            IsDefaultTitle = request.IsDefaultTitle,
            OptimizationDirection = request.OptimizationDirection,
            OriginalChiefComplaint = request.OriginalChiefComplaint,
            ScenarioSettings = request.ScenarioSettings,
            ProposalContentLanguage = request.ProposalContentLanguage
        };

        var bundleGrain = _grainFactory.GetProposalDescriptionGrain(sessionId);
        return await bundleGrain.OptimizeProposalBundleAsync(
            sessionId,
            requestWithSessionTitle,
            correlationId,
            source);
    }

    /// <summary>
    /// Checks if a session has already been optimized
    /// </summary>
    /// <param name="sessionId">Session ID (strongly typed)</param>
    public async Task<bool> IsProposalOptimizedAsync(SessionId sessionId)
    {
        // A missing session counts as not optimized, so the idempotency check lets the caller
        // proceed instead of failing.
        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
            return await sessionGrain.IsProposalOptimizedAsync();
        }
        catch (BusinessException ex) when (ex.Code == "PCode.Session.NotFound")
        {
            _logger.LogInformation("Session {SessionId} not found during idempotency check", sessionId);
            return false;
        }
    }

    /// <summary>
    /// Turns the grain's not-found exception into null; other exceptions still propagate.
    /// </summary>
    private async Task<SessionResponseDto?> TryGetSessionSnapshotAsync(SessionId sessionId)
    {
        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
            return await sessionGrain.GetSessionResponseAsync();
        }
        catch (BusinessException ex) when (ex.Code == "PCode.Session.NotFound")
        {
            return null;
        }
    }
}
