using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application;

/// <summary>
/// Runs once at start, before serving: a session that the previous process left running (active flag
/// set, or a transient status) has no run behind it any more, so it is re-based to a resting state.
/// </summary>
public class SessionRuntimeStartupResetInitializer : ITransientDependency
{
    private readonly ISessionRepository _sessionRepository;
    private readonly ILogger<SessionRuntimeStartupResetInitializer> _logger;

    public SessionRuntimeStartupResetInitializer(
        ISessionRepository sessionRepository,
        ILogger<SessionRuntimeStartupResetInitializer> logger)
    {
        _sessionRepository = sessionRepository;
        _logger = logger;
    }

    /// <summary>
    /// An executing run settles as a cancelled one (Executing becomes Completed) and the active flag is
    /// cleared; a session is counted as normalized when its status or flag changed.
    /// </summary>
    public async Task<SessionRuntimeStartupResetResult> InitializeAsync(CancellationToken cancellationToken = default)
    {
        var sessions = await _sessionRepository.GetListAsync(cancellationToken: cancellationToken);
        var candidates = sessions
            .Where(session => session.IsActive || SessionRuntimeState.IsTransient(session.Status))
            .ToList();

        var normalizedCount = 0;
        foreach (var session in candidates)
        {
            var previousStatus = session.Status;
            var previousIsActive = session.IsActive;
            if (SessionRuntimeState.IsTransient(session.Status))
            {
                session.Cancel();
            }

            session.SetIsActive(false);
            if (session.Status == previousStatus && session.IsActive == previousIsActive)
            {
                continue;
            }

            await _sessionRepository.UpdateAsync(session, autoSave: true, cancellationToken: cancellationToken);
            normalizedCount++;
            _logger.LogInformation(
                "Session {SessionId} runtime state re-based at startup: {PreviousStatus}/{PreviousIsActive} -> {CurrentStatus}/{CurrentIsActive}",
                session.Id.Value,
                previousStatus,
                previousIsActive,
                session.Status,
                session.IsActive);
        }

        _logger.LogInformation("Session runtime startup reset finished. Normalized={NormalizedCount}", normalizedCount);
        return new SessionRuntimeStartupResetResult(candidates.Count, normalizedCount);
    }
}

/// <summary>How many sessions were found left running, and how many of them were changed.</summary>
public sealed record SessionRuntimeStartupResetResult(int CandidateCount, int NormalizedCount);
