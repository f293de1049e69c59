/*
 * Builds a read-only overview of Sagas across registered projects. It picks either one project or
 * every project with a non-blank path, and lists each project's Saga directories in parallel. Each
 * Saga becomes an entry with its snapshot counts and goal excerpt, and control session ids are
 * attached afterwards. Results land in a ProjectRead slot indexed like the project list, so the
 * output keeps project order whatever order the parallel reads finish in. Unreadable projects
 * become failure records, and projects with more Sagas than the entry limit are reported as
 * truncated instead of failing the call.
 */
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Sagas;
using CalsaBex.DomainServices;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace CalsaBex.Application.Services;

[RemoteService(IsEnabled = false)]
public class SagaOverviewAppService(
    IProjectRepository projectRepository,
    SagaFileReader reader,
    SagaGoalExcerptReader goals,
    SagaControlSessionResolver controlSessions,
    ILogger<SagaOverviewAppService> logger) : ApplicationService, ISagaOverviewAppService
{
    /// <summary>
    /// Caps the entries kept per project; Saga ids are sorted before reading, so the same first ids
    /// are kept on every call.
    /// </summary>
    public const int ProjectEntryLimit = 200;
    public const int ProjectParallelism = 4;

    public async Task<SagaOverviewListDto> ListAsync(
        Guid? projectId,
        CancellationToken cancellationToken = default)
        {
            var projects = await ResolveProjectsAsync(projectId);
            var reads = new ProjectRead[projects.Count];
            // Each delegate writes only its own array slot, so no locking is needed and order
            // follows the project list.
            await Parallel.ForEachAsync(Enumerable.Range(0, projects.Count),
                new ParallelOptions { MaxDegreeOfParallelism = ProjectParallelism, CancellationToken = cancellationToken },
                async (index, token) => reads[index] = await ReadProjectAsync(projects[index], token));
            // Session lookup runs only after all reads finish, one project at a time, and skips
            // failed projects, whose entry list is empty anyway.
            for (var index = 0; index < reads.Length; index++)
            {
                if (!reads[index].Failed)
                {
                    await AttachControlSessionsAsync(projects[index], reads[index].Entries, cancellationToken);
                }
            }
            // Every failure carries the kind "unreadable", whether the Saga root escaped the
            // project or could not be listed.
            return new SagaOverviewListDto(
                [.. reads.SelectMany(read => read.Entries)],
                [.. reads.Where(read => read.Failed).Select(read => new SagaOverviewProjectFailureDto(read.ProjectId, "unreadable"))],
                [.. reads.Where(read => read.Truncated).Select(read => read.ProjectId)]);
        }

        private async Task<IReadOnlyList<Project>> ResolveProjectsAsync(Guid? projectId)
        {
            // A scoped id must name an existing project or NotFound is thrown; that project is
            // returned without the blank-path filter applied to the unscoped list.
            if (projectId is { } scoped)
            {
                var project = await projectRepository.FindAsync(Models.ProjectId.From(scoped));
                if (project is null)
                {
                    throw new BusinessException("PCode.Project.NotFound", $"Project '{scoped}' was not found.");
                }
                return [project];
            }
            return [.. (await projectRepository.GetListAsync())
                .Where(project => !string.IsNullOrWhiteSpace(project.Path))];
        }

        private async Task AttachControlSessionsAsync(Project project, List<SagaOverviewEntryDto> entries, CancellationToken cancellationToken)
        {
            // Only entries without an ErrorKind are looked up; entries whose id gets no match keep
            // a null session.
            var sagaIds = entries
                .Where(entry => entry.ErrorKind is null)
                .Select(entry => entry.SagaId)
                .ToList();
            var resolved = await controlSessions.ResolveAsync(project, sagaIds, cancellationToken);
            for (var index = 0; index < entries.Count; index++)
            {
                var entry = entries[index];
                if (entry.ErrorKind is null && resolved.TryGetValue(entry.SagaId, out var sessionId))
                {
                    // Entries are records, so the updated copy replaces the original in the same
                    // list slot.
                    entries[index] = entry with { ControlSessionId = sessionId };
                }
            }
        }

        private async Task<ProjectRead> ReadProjectAsync(Project project, CancellationToken cancellationToken)
        {
            var projectId = project.Id.Value;
            List<string> sagaIds;
            try
            {
                var sagasPath = SagaPathContainment.ResolveSagaRoot(project.Path);
                // A missing sagas directory yields an empty, non-failed read, so a project without
                // Sagas just contributes nothing.
                if (sagasPath is null)
                {
                    return new ProjectRead(projectId, [], false, false);
                }
                // The lazy enumeration is materialised inside the try, so errors raised while
                // iterating are caught below too; names failing ValidateId are dropped and the
                // rest sorted ordinally.
                sagaIds =
                [
                    .. Directory.EnumerateDirectories(sagasPath)
                        .Select(Path.GetFileName)
                        .Where(IsSagaId)
                        .Order(StringComparer.Ordinal)
                ];
            }
            catch (BusinessException exception) when (exception.Code == "PCode.Saga.UnsafePath")
            {
                logger.LogDebug(exception, "Saga root of project {ProjectId} resolves outside the project", projectId);
                return new ProjectRead(projectId, [], false, true);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException)
            {
                logger.LogDebug(exception, "Saga root of project {ProjectId} could not be read", projectId);
                return new ProjectRead(projectId, [], false, true);
            }
            var entries = new List<SagaOverviewEntryDto>();
            var truncated = false;
            foreach (var sagaId in sagaIds)
            {
                // The limit is checked before reading the next id, so truncated is set only when a
                // 201st candidate exists; with exactly 200 Sagas it stays false. Ids that read as
                // not found add nothing and do not count toward the limit.
                if (entries.Count == ProjectEntryLimit)
                {
                    truncated = true;
                    break;
                }
                var entry = await ReadSagaAsync(project, sagaId, cancellationToken);
                if (entry is not null)
                {
                    entries.Add(entry);
                }
            }
            return new ProjectRead(projectId, entries, truncated, false);
        }

        private async Task<SagaOverviewEntryDto?> ReadSagaAsync(Project project, string sagaId, CancellationToken cancellationToken)
        {
            var projectId = project.Id.Value;
            try
            {
                var summary = await reader.ReadAsync(project.Path, sagaId, cancellationToken);
                var goal = await goals.ReadAsync(project.Path, sagaId, cancellationToken);
                var snapshot = summary.Snapshot;
                // Without a snapshot the entry keeps its goal excerpt, but its third flag is false
                // and all state and count fields are null.
                if (snapshot is null)
                {
                    return new SagaOverviewEntryDto(
                        projectId, sagaId, false, null, null, null, null, null, goal.Text, goal.Truncated);
                }
                var counts = new SagaOverviewCountsDto(
                    snapshot.Counts.Total,
                    snapshot.Counts.Done,
                    snapshot.Counts.Blocked,
                    snapshot.Counts.Pending);
                return new SagaOverviewEntryDto(
                    projectId, sagaId, true, snapshot.State, snapshot.Revision,
                    snapshot.UpdatedAt, snapshot.Note, counts, goal.Text, goal.Truncated);
            }
            catch (BusinessException exception) when (exception.Code == "PCode.Saga.NotFound")
            {
                // A Saga reported as not found is left out instead of appearing as an error entry.
                return null;
            }
            catch (BusinessException exception) when (ErrorKindOf(exception.Code) is { } kind)
            {
                // Only codes that ErrorKindOf maps become error entries; any other
                // BusinessException code fails the filter and propagates out of ListAsync.
                logger.LogDebug(exception, "Could not read Saga {SagaId} for project {ProjectId}", sagaId, projectId);
                return ErrorEntry(projectId, sagaId, kind);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // Raw IO and access errors that reach this point are shown as unreadable.
                logger.LogDebug(exception, "Could not read Saga {SagaId} for project {ProjectId}", sagaId, projectId);
                return ErrorEntry(projectId, sagaId, "unreadable");
            }
        }

        /// <summary>
        /// An error entry carries no state, counts or goal text; only the ids and ErrorKind are
        /// set.
        /// </summary>
        private static SagaOverviewEntryDto ErrorEntry(Guid projectId, string sagaId, string errorKind) =>
            new(projectId, sagaId, false, null, null, null, null, null, null, false, ErrorKind: errorKind);

        /// <summary>
        /// Returns null for unlisted codes, including PCode.Saga.NotFound, which the caller handles
        /// before this filter.
        /// </summary>
        private static string? ErrorKindOf(string code) => code switch
        {
            "PCode.Saga.InvalidData" => "malformed",
            "PCode.Saga.TooLarge" => "oversized",
            "PCode.Saga.UnsafePath" or "PCode.Saga.ReadFailed" or "PCode.Saga.InvalidId" => "unreadable",
            _ => null
        };

        /// <summary>
        /// Uses ValidateId's exception as the test, so the reader's own id rules decide which
        /// directories count as Sagas.
        /// </summary>
        private static bool IsSagaId(string? name)
        {
            try
            {
                SagaFileReader.ValidateId(name!);
                return true;
            }
            catch (BusinessException)
            {
                return false;
            }
        }

    /// <summary>
    /// Failed marks a project whose Saga root escaped it or could not be listed; Entries is then
    /// empty.
    /// </summary>
    private sealed record ProjectRead(
        Guid ProjectId, List<SagaOverviewEntryDto> Entries, bool Truncated, bool Failed);
}
