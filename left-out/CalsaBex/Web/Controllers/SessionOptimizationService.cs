/*
 * Passes session status changes and proposal optimization requests to Orleans grains, each looked
 * up by the session id. The status setters send a SessionUpdateCommand that carries only a new
 * status. The manual description flow is split into start, complete and recover calls: start
 * returns a SessionStatus, and complete and recover each take a previous status from the caller.
 * Bundled optimization first reads a session snapshot to fill in a missing title, then hands the
 * request to the proposal description grain. The two lookup paths turn the
 * "PCode.Session.NotFound" business error into null or false instead of letting it escape.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Session optimization service using AutoConstructor source generator.
/// Handles session optimization operations by delegating to Orleans grains.
/// </summary>
[AutoConstructor]
public partial class SessionOptimizationService : DomainService
{
    // Dependencies are injected via [AutoConstructor] generated constructor
    // No manual constructor needed - the source generator creates it automatically
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<SessionOptimizationService> _logger;

    public async Task SetStatusOptimizedAsync(SessionId sessionId)
    {
        _logger.LogInformation("Setting optimized status for session {SessionId}", sessionId);

        // Only Status is set on the command, so the update carries no other field values from this
        // service.
        var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
        await sessionGrain.UpdateSessionAsync(new SessionUpdateCommand { Status = SessionStatus.Optimized });
    }

    public async Task SetStatusOptimizingAsync(SessionId sessionId)
    {
        _logger.LogInformation("Setting optimization status for session {SessionId}", sessionId);
        var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
        await sessionGrain.UpdateSessionAsync(new SessionUpdateCommand { Status = SessionStatus.Optimizing });
    }

    /// <summary>
    /// This check makes no grain call. It is true only for Created, Optimized or ProposalExecuted,
    /// so any other status, such as Optimizing, returns false.
    /// </summary>
    public bool CanStartManualDescriptionOptimization(SessionStatus status)
        => status is SessionStatus.Created or SessionStatus.Optimized or SessionStatus.ProposalExecuted;

    public async Task<SessionStatus> StartManualDescriptionOptimizationAsync(SessionId sessionId)
    {
        var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
        // The grain's reply is returned unchanged; this service does not check it against
        // CanStartManualDescriptionOptimization.
        return await sessionGrain.StartManualDescriptionOptimizationAsync();
    }

    public async Task CompleteManualDescriptionOptimizationAsync(
        SessionId sessionId,
        string optimizedDescription,
        SessionStatus previousStatus)
    {
        var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
        // Both the new description and previousStatus go to the grain as given, with no checks
        // here.
        await sessionGrain.CompleteManualDescriptionOptimizationAsync(
            optimizedDescription,
            previousStatus);
    }

    public async Task RecoverManualDescriptionOptimizationAsync(SessionId sessionId, SessionStatus previousStatus)
    {
        var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
        // The caller supplies the status to restore; this service does not store or look up any
        // earlier status.
        await sessionGrain.RecoverManualDescriptionOptimizationAsync(previousStatus);
    }

    public async Task<ProposalOptimizationBundleResponseDto> OptimizeProposalBundleAsync(
        SessionId sessionId,
        ProposalOptimizationBundleRequestDto request,
        string correlationId,
        string source = "manual")
    {
        _logger.LogInformation("Triggering bundled proposal optimization for session {SessionId}", sessionId);

        // A null snapshot is rethrown as a BusinessException with the not-found code and the
        // session id in the message. This covers both a not-found error from the grain and a null
        // grain response.
        var session = await TryGetSessionSnapshotAsync(sessionId)
            ?? throw new BusinessException("PCode.Session.NotFound", $"Session '{sessionId.Value}' not found");

        // The request is rebuilt field by field, and only Title can change. A null, empty or
        // whitespace title is replaced by the session's stored title, so Title "  " with session
        // title "Intro" sends "Intro". Any field of the request not listed here is not copied.
        var normalizedRequest = new ProposalOptimizationBundleRequestDto
        {
            Title = string.IsNullOrWhiteSpace(request.Title) ? session.Title : request.Title,
            Description = request.Description,
            IsDefaultTitle = request.IsDefaultTitle,
            OptimizationDirection = request.OptimizationDirection,
            OriginalChiefComplaint = request.OriginalChiefComplaint,
            ScenarioSettings = request.ScenarioSettings,
            ProposalContentLanguage = request.ProposalContentLanguage
        };

        // The proposal grain is keyed by the same session id, and the id is also passed as an
        // argument.
        var proposalGrain = _grainFactory.GetProposalDescriptionGrain(sessionId);
        return await proposalGrain.OptimizeProposalBundleAsync(
            sessionId,
            normalizedRequest,
            correlationId,
            source);
    }

    /// <summary>
    /// Idempotency check for proposal optimization.
    /// Returns false (not optimized) if session doesn't exist,
    /// allowing new proposal creation to proceed.
    /// </summary>
    public async Task<bool> IsProposalOptimizedAsync(SessionId sessionId)
    {
        // Only the not-found business code is caught. Other exceptions from the grain, including
        // other BusinessException codes, reach the caller.
        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
            return await sessionGrain.IsProposalOptimizedAsync();
        }
        catch (BusinessException ex) when (ex.Code == "PCode.Session.NotFound")
        {
            _logger.LogInformation(
                "Session {SessionId} not found during idempotency check",
                sessionId);
            // A missing session counts as not optimized.
            return false;
        }
    }

    /// <summary>
    /// Gives null only for the not-found code; any other failure is thrown to the caller.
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
