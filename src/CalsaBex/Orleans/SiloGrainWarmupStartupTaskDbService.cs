/*
 * Supplies the ids that the silo warmup turns into grain targets: every project id, and a bounded
 * list of recent, inactive session ids. Both methods load the full repository list and filter in
 * memory.
 */
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans;

[AutoConstructor]
internal partial class SiloGrainWarmupStartupTaskDbService : DomainService
{
    private readonly IProjectRepository _projectRepository;
    private readonly ISessionRepository _sessionRepository;

    internal async Task<List<ProjectId>> GetProjectIdsAsync()
    {
        var projects = await _projectRepository.GetListAsync();
        return projects.Select(project => project.Id).ToList();
    }

    internal async Task<List<SessionId>> GetRecentSessionIdsAsync(int limit)
    {
        // Sessions active for summary are dropped. The rest are ordered by LastMessageAt, then
        // LastModificationTime; a session with neither sorts last.
        var sessions = await _sessionRepository.GetListAsync();
        return sessions
            .Where(session => !SessionRuntimeState.IsActiveForSummary(session))
            .OrderByDescending(session => session.LastMessageAt ?? session.LastModificationTime ?? DateTime.MinValue)
            .Take(limit)
            .Select(session => session.Id)
            .ToList();
    }
}
