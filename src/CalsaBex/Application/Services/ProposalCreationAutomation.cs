/*
 * Runs creation-time optimization for a proposal session in up to four attempts, then optionally
 * requests planning. Each attempt calls the injected initialize delegate with a copy of the
 * command carrying the attempt number and a final-attempt flag. A false result or a thrown
 * exception counts as a failure, and a growing wait follows before the next try. Planning is
 * requested only after a successful optimization. Failures of initialize and startPlanning are
 * logged and reported in the returned result record.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Models;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// Attempts runs from 1 to 4. PlanningRequested is true only when the startPlanning call returned
/// without throwing.
/// </summary>
public sealed record ProposalCreationAutomationResult(
    bool Optimized,
    int Attempts,
    bool PlanningRequested);

public sealed class ProposalCreationAutomation
{
    /// <summary>
    /// The length of this array sets the attempt count to one more than the number of delays. Three
    /// delays give four attempts and at most 30 seconds of waiting in total.
    /// </summary>
    private static readonly TimeSpan[] RetryDelays =
    [
        TimeSpan.FromSeconds(5),
        TimeSpan.FromSeconds(10),
        TimeSpan.FromSeconds(15)
    ];

    private readonly Func<ProposalSessionInitializationCommand, Task<bool>> _initialize;
    private readonly Func<SessionId, Task> _startPlanning;
    private readonly Func<Task<bool>> _isPlanningEnabled;
    private readonly Func<TimeSpan, Task> _delay;
    private readonly ILogger _logger;

    public ProposalCreationAutomation(
        Func<ProposalSessionInitializationCommand, Task<bool>> initialize,
        Func<SessionId, Task> startPlanning,
        Func<Task<bool>> isPlanningEnabled,
        Func<TimeSpan, Task> delay,
        ILogger logger)
    {
        _initialize = initialize;
        _startPlanning = startPlanning;
        _isPlanningEnabled = isPlanningEnabled;
        _delay = delay;
        _logger = logger;
    }

    public async Task<ProposalCreationAutomationResult> RunAsync(
        ProposalSessionInitializationCommand command,
        bool startPlanningAfterOptimization)
    {
        var maxAttempts = RetryDelays.Length + 1;
        var optimized = false;
        var attempts = 0;

        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            attempts = attempt;
            // Only the attempt number and the final-attempt flag differ from the caller's command,
            // so attempt 4 of 4 is sent with IsFinalAttempt true.
            var attemptCommand = command with
            {
                Attempt = attempt,
                IsFinalAttempt = attempt == maxAttempts
            };

            try
            {
                optimized = await _initialize(attemptCommand);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "Proposal creation optimization attempt {Attempt}/{MaxAttempts} threw for session {SessionId}",
                    attempt,
                    maxAttempts,
                    command.SessionId);
                optimized = false;
            }

            if (optimized)
            {
                break;
            }

            if (attempt < maxAttempts)
            {
                // After failed attempt n the wait is RetryDelays[n - 1]: 5 seconds after attempt 1
                // and 15 after attempt 3. No wait follows the last attempt.
                await _delay(RetryDelays[attempt - 1]);
            }
        }

        if (!optimized)
        {
            _logger.LogError(
                "Proposal creation optimization failed after {Attempts} attempts for session {SessionId}; planning not started",
                attempts,
                command.SessionId);
            return new ProposalCreationAutomationResult(false, attempts, false);
        }

        // The enabled check is awaited only when the caller asked for planning.
        if (!startPlanningAfterOptimization || !await _isPlanningEnabled())
        {
            return new ProposalCreationAutomationResult(true, attempts, false);
        }

        try
        {
            await _startPlanning(command.SessionId);
            return new ProposalCreationAutomationResult(true, attempts, true);
        }
        catch (Exception ex)
        {
            // A planning failure does not undo the optimization, so Optimized stays true while
            // PlanningRequested is false.
            _logger.LogError(ex,
                "Failed to request planning after creation-time optimization for session {SessionId}",
                command.SessionId);
            return new ProposalCreationAutomationResult(true, attempts, false);
        }
    }
}
