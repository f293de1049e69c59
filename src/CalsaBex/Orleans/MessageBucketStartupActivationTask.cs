/*
 * Warms up a message-bucket grain for every unarchived session when the Orleans silo starts.
 * Execute reads all sessions through a unit-of-work call on the root service provider, which uses
 * the db service at the end of the file. It drops archived sessions and repeated ids, then starts
 * one activation call per remaining session without awaiting it, so the startup task returns
 * before activations finish. A failed session query is logged and the warmup is skipped.
 * Cancellation is logged and rethrown. Each started call logs its own completion, cancellation or
 * failure.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans.Runtime;
using CalsaBex.DomainServices;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans;

internal sealed class MessageBucketStartupActivationTask : IStartupTask
{
    private readonly IRootServiceProvider _rootServiceProvider;
    private readonly global::Orleans.IGrainFactory _grainFactory;
    private readonly ILogger<MessageBucketStartupActivationTask> _logger;

    public MessageBucketStartupActivationTask(
        IRootServiceProvider rootServiceProvider,
        global::Orleans.IGrainFactory grainFactory,
        ILogger<MessageBucketStartupActivationTask> logger)
    {
        _rootServiceProvider = rootServiceProvider;
        _grainFactory = grainFactory;
        _logger = logger;
    }

    public async Task Execute(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Running Orleans startup task for MessageBucket activation warmup");

        List<Session> sessions;
        try
        {
            sessions = await _rootServiceProvider.RunInUoWAsync<MessageBucketStartupActivationTaskDbService, List<Session>>(
                async dbService =>
                {
                    return await dbService.GetSessionsAsync();
                });
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Cancellation is rethrown so the host sees the startup task as cancelled. Any other
            // failure, handled below, only skips the warmup and lets startup go on.
            _logger.LogInformation("MessageBucket startup warmup cancelled during session enumeration.");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "MessageBucket startup warmup skipped because session enumeration failed.");
            return;
        }

        // Example: with 6 sessions, 2 of them archived and one id appearing twice among the other
        // 4, archivedSkippedCount is 2 and sessionIds holds 3 ids.
        var archivedSkippedCount = sessions.Count(session => session.Status == CalsaBex.Models.SessionStatus.Archived);
        var sessionIds = sessions
            .Where(session => session.Status != CalsaBex.Models.SessionStatus.Archived)
            .Select(session => session.Id)
            .Distinct()
            .ToList();

        if (sessionIds.Count == 0)
        {
            _logger.LogInformation(
                "MessageBucket startup warmup found no unarchived sessions to activate. ArchivedSkippedCount={ArchivedSkippedCount}, TotalSessionCount={TotalSessionCount}.",
                archivedSkippedCount,
                sessions.Count);
            return;
        }

        var scheduledCount = 0;
        try
        {
            foreach (var sessionId in sessionIds)
            {
                // Checked before each call is started, so that on cancellation scheduledCount
                // tells how many calls were already started.
                cancellationToken.ThrowIfCancellationRequested();
                scheduledCount++;

                // The returned task is discarded. EnsureActivatedAsync catches every exception
                // itself, so no fault escapes unobserved from these detached calls.
                _ = EnsureActivatedAsync(sessionId, cancellationToken);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            _logger.LogInformation(
                "MessageBucket startup warmup cancelled after scheduling {ScheduledCount}/{CandidateCount} unarchived sessions. ArchivedSkippedCount={ArchivedSkippedCount}, TotalSessionCount={TotalSessionCount}.",
                scheduledCount,
                sessionIds.Count,
                archivedSkippedCount,
                sessions.Count);
            throw;
        }

        // ScheduledCount here counts calls started, not activations completed; completion is
        // logged per session by EnsureActivatedAsync.
        _logger.LogInformation(
            "MessageBucket startup warmup scheduled for {ScheduledCount}/{CandidateCount} unarchived sessions. ArchivedSkippedCount={ArchivedSkippedCount}, TotalSessionCount={TotalSessionCount}.",
            scheduledCount,
            sessionIds.Count,
            archivedSkippedCount,
            sessions.Count);
    }

    /// <summary>
    /// Never throws: cancellation and any grain failure are logged for this one session, so one bad
    /// session does not affect the others.
    /// </summary>
    private async Task EnsureActivatedAsync(CalsaBex.Models.SessionId sessionId, CancellationToken cancellationToken)
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            await _grainFactory.GetMessageBucketGrain(sessionId).EnsureActivatedAsync();
            _logger.LogInformation(
                "MessageBucket startup warmup completed for session {SessionId}.",
                sessionId);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            _logger.LogInformation(
                "MessageBucket startup warmup cancelled for session {SessionId}.",
                sessionId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "MessageBucket startup warmup failed for session {SessionId}.",
                sessionId);
        }
    }
}

[AutoConstructor]
internal partial class MessageBucketStartupActivationTaskDbService : DomainService
{
    private readonly ISessionRepository _sessionRepository;

    /// <summary>
    /// Returns every session, archived ones included. Execute does the filtering and counts the
    /// archived ones for its log lines.
    /// </summary>
    internal async Task<List<Session>> GetSessionsAsync()
    {
        return await _sessionRepository.GetListAsync();
    }
}
