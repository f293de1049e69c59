/*
 * Starts a background rewrite of a session's description by the AI grain and returns a task id at
 * once, without waiting for the result. The action first checks that the session exists, has a
 * project path and is not tracked as already optimizing. It then queues work that moves the
 * session into the optimizing state, asks the AI grain for a new description, and stores the
 * result, each state change through RunInUoWAsync. If a step after entering that state throws, the
 * earlier stable status is restored, and failures are only logged, since the caller already has
 * its response.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.Web.WebSocket;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// 会话控制器
/// 提供会话管理相关的 REST API
/// </summary>
public partial class SessionsController : AbpControllerBase
{
    [HttpPost("{sessionId}/optimize")]
    public async Task<ActionResult<StartDescriptionOptimizationResultDto>> OptimizeDescription(
        string sessionId,
        OptimizeDescriptionRequestDto request)
    {
        // The first 12 of the 32 hex digits of a new Guid, used to tie this request's log entries
        // and error bodies together.
        var correlationId = Guid.NewGuid().ToString("N")[..12];
        var sessionIdValue = SessionId.Create(sessionId);

        var session = await _sessionManager.GetAsync(sessionIdValue, allowHistorical: false);
        if (session == null)
        {
            return NotFound();
        }

        var projectPath = await _sessionManager.GetProjectPathAsync(session);
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            _logger.LogWarning(
                "Skip optimize because project path is missing. SessionId={SessionId}, CorrelationId={CorrelationId}",
                sessionIdValue.Value,
                correlationId);

            return BadRequest(new
            {
                errorCode = "PROPOSAL_OPTIMIZE_PROJECT_PATH_MISSING",
                message = "Project path is unavailable",
                correlationId
            });
        }

        // Only a tracked status of Optimizing is rejected with 409; a session that is not tracked
        // (null) passes the check.
        var trackedSession = _rateLimitService.PeekTrackedSession(sessionIdValue);
        if (trackedSession?.OptimizationStatus == SessionStatus.Optimizing)
        {
            return StatusCode(
                StatusCodes.Status409Conflict,
                new
                {
                    errorCode = "PROPOSAL_OPTIMIZE_IN_PROGRESS",
                    message = "Proposal is still optimizing",
                    correlationId
                });
        }

        var taskId = Guid.NewGuid().ToString("N");

        // The task is discarded, so the response goes out before this work finishes, and every
        // exception must be caught inside it.
        _ = Task.Run(async () =>
        {
            // Fallback value, replaced by the status that the start call returns.
            var previousStableStatus = session.Status;
            var didEnterOptimizingState = false;
            // Updated before each step, so the error log names the step that threw.
            var failureStage = "start";

            try
            {
                failureStage = "set_optimizing";
                previousStableStatus = await _rootServiceProvider.RunInUoWAsync(service =>
                    service.StartManualDescriptionOptimizationAsync(sessionIdValue));
                // Set only after the start call succeeds, so rollback runs only when the
                // optimizing state was really entered.
                didEnterOptimizingState = true;

                failureStage = "ai_optimize";
                var aiGrain = _grainFactory.GetAIGrain();
                var originalChiefComplaint = GetOriginalChiefComplaintFromSessionMetadata(session.Metadata);

                var optimizedDescription = await aiGrain.OptimizeDescriptionAsync(
                    session.Title,
                    request.Description,
                    projectPath,
                    request.IsDefaultTitle,
                    request.EnableMemoryOptimization,
                    request.OptimizationDirection,
                    originalChiefComplaint);

                failureStage = "persist_optimized";
                // The status captured at start is passed on so that completion can return the
                // session to it.
                await _rootServiceProvider.RunInUoWAsync(service =>
                    service.CompleteManualDescriptionOptimizationAsync(
                        sessionIdValue,
                        optimizedDescription,
                        previousStableStatus));
            }
            catch (Exception ex)
            {
                // If failure came before entering the optimizing state, there is nothing to undo
                // and only the error is logged.
                if (didEnterOptimizingState)
                {
                    try
                    {
                        await _rootServiceProvider.RunInUoWAsync(service =>
                            service.RecoverManualDescriptionOptimizationAsync(
                                sessionIdValue,
                                previousStableStatus));
                    }
                    catch (Exception rollbackEx)
                    {
                        // A failed rollback is logged on its own with stage "rollback"; the
                        // original error is still logged below.
                        _logger.LogError(
                            rollbackEx,
                            "Manual optimize rollback failed. SessionId={SessionId}, TaskId={TaskId}, Stage={Stage}, ErrorCode={ErrorCode}, CorrelationId={CorrelationId}",
                            sessionId,
                            taskId,
                            "rollback",
                            "PROPOSAL_OPTIMIZE_ROLLBACK_FAILED",
                            correlationId);
                    }
                }

                _logger.LogError(
                    ex,
                    "Failed to optimize description. SessionId={SessionId}, TaskId={TaskId}, Stage={Stage}, ErrorCode={ErrorCode}, CorrelationId={CorrelationId}",
                    sessionId,
                    taskId,
                    failureStage,
                    "PROPOSAL_OPTIMIZE_TASK_FAILED",
                    correlationId);
            }
        });

        // AlreadyInProgress is always false here, because the in-progress case has already
        // returned 409.
        return Ok(new StartDescriptionOptimizationResultDto
        {
            TaskId = taskId,
            AlreadyInProgress = false,
            ErrorCode = null
        });
    }
}
