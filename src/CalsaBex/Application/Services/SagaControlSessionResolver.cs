/*
 * Maps each requested Saga id of one project to the Session that controls it. A Saga's execution
 * lock file is checked first, and its owner counts only if that Session exists and belongs to the
 * same project. Sagas left without such an owner fall back to a single pass over the project's
 * Sessions, which picks the newest Session whose metadata marks it as that Saga's master. Read and
 * lookup failures are logged and leave the affected Sagas out of the result instead of throwing;
 * cancellation still propagates.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.Domain.Entities;

namespace CalsaBex.Application.Services;

/// <summary>
/// Derives dispatch ownership from registered Sessions and local Saga markers.
/// </summary>
public sealed class SagaControlSessionResolver
{
    /// <summary>
    /// Largest execute.lock accepted, in bytes; a larger file is treated as having no owner rather
    /// than as an error.
    /// </summary>
    public const int LockLimit = 4096;

    private readonly ISessionRepository _sessions;
    private readonly ILogger<SagaControlSessionResolver> _logger;

    public SagaControlSessionResolver(ISessionRepository sessions, ILogger<SagaControlSessionResolver> logger)
    {
        _sessions = sessions;
        _logger = logger;
    }

    /// <summary>
    /// Returns only the Saga ids that got an owner, keyed ordinally, with the owning Session id as
    /// value; an empty input returns at once without touching the disk or the repository.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, string>> ResolveAsync(
        Project project,
        IReadOnlyCollection<string> sagaIds,
        CancellationToken cancellationToken = default)
    {
        var resolved = new Dictionary<string, string>(StringComparer.Ordinal);
        if (sagaIds.Count == 0) return resolved;

        var projectId = project.Id.Value;
        string projectPath, root;
        // Root and project path are resolved once and reused for every lock read; a missing root
        // or a failure reading it leaves every requested Saga unowned.
        try
        {
            var sagaRoot = SagaPathContainment.ResolveSagaRoot(project.Path);
            if (sagaRoot is null) return resolved;
            root = sagaRoot;
            projectPath = SagaPathContainment.ResolveProjectPath(project.Path);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(
                "Control sessions of project {ProjectId} are unresolved: the Saga root could not be read ({ErrorType})",
                projectId, ex.GetType().Name);
            return resolved;
        }

        var withoutLock = new List<string>();
        foreach (var sagaId in sagaIds)
        {
            // Locks are checked one Saga at a time; a usable lock wins, and that Saga is then
            // never looked up by master mark.
            var owner = await LockOwnerSessionAsync(project, projectPath, root, sagaId, cancellationToken);
            if (owner is not null) resolved[sagaId] = owner;
            else withoutLock.Add(sagaId);
        }
        if (withoutLock.Count == 0) return resolved;

        // Only Sagas without a lock owner reach the Session scan, so the repository query is
        // skipped when every Saga has a usable lock.
        var marked = await MasterMarksAsync(project, withoutLock, cancellationToken);
        foreach (var sagaId in withoutLock)
            if (marked.TryGetValue(sagaId, out var owner)) resolved[sagaId] = owner;
        return resolved;
    }

    // Execution lock: {"ownerSession":"<Session GUID>"}. Anything malformed or
    // unknown is absent; a stale owner is never promoted to a control session.
    private async Task<string?> LockOwnerSessionAsync(
        Project project, string projectPath, string root, string sagaId, CancellationToken ct)
    {
        string ownerId;
        try
        {
            // A failing id check lands in the catch below, so an invalid id is logged and treated
            // as having no lock instead of surfacing a business error.
            SagaFileReader.ValidateId(sagaId);
            var bytes = await ReadBoundedAsync(SagaPathContainment.ContainedPath(projectPath, root, [sagaId, "runtime", "execute.lock"]), LockLimit, ct);
            if (bytes is null) return null;
            var lockFile = JsonSerializer.Deserialize<ExecutionLockOwner>(bytes);
            if (!Guid.TryParse(lockFile?.OwnerSession, out var owner)) return null;
            // Any Guid form that Guid.TryParse accepts is normalised to lowercase hyphenated text
            // before the lookup, e.g. 0123456789ABCDEF0123456789ABCDEF becomes
            // 01234567-89ab-cdef-0123-456789abcdef.
            ownerId = owner.ToString("D");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(
                "Execution lock of Saga {SagaId} in project {ProjectId} is not usable ({ErrorType})",
                sagaId, project.Id.Value, ex.GetType().Name);
            return null;
        }

        try
        {
            var session = await _sessions.FindAsync(SessionId.From(ownerId), false, ct);
            // An owner that is unknown or belongs to another project yields null, which sends the
            // Saga to the master-mark fallback.
            return session is not null && session.ProjectId == project.Id ? session.Id.Value : null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(
                "Lock owner of Saga {SagaId} in project {ProjectId} could not be checked ({ErrorType})",
                sagaId, project.Id.Value, ex.GetType().Name);
            return null;
        }
    }

    // One bounded project read; at most one matching Session per Saga.
    private async Task<Dictionary<string, string>> MasterMarksAsync(
        Project project, IReadOnlyCollection<string> sagaIds, CancellationToken ct)
    {
        var wanted = sagaIds.ToHashSet(StringComparer.Ordinal);
        var newest = new Dictionary<string, (string SessionId, DateTime Created)>(StringComparer.Ordinal);
        try
        {
            var sessions = await _sessions.GetSessionsByProjectIdsAsync([project.Id]);
            foreach (var session in sessions)
            {
                // Sessions without a master mark, or marking a Saga that was not asked for, are
                // skipped.
                var masterSagaId = SessionUserMetadata.ReadMasterSagaId(session.Metadata);
                if (masterSagaId is null || !wanted.Contains(masterSagaId)) continue;
                var sessionId = session.Id.Value;
                // Ties on CreationTime go to the ordinally greater Session id, so the choice does
                // not depend on repository order; e.g. two marks created at the same instant with
                // ids a1… and b2… keep b2….
                if (!newest.TryGetValue(masterSagaId, out var current) ||
                    session.CreationTime > current.Created ||
                    (session.CreationTime == current.Created && string.CompareOrdinal(sessionId, current.SessionId) > 0))
                    newest[masterSagaId] = (sessionId, session.CreationTime);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(
                "Master sessions of project {ProjectId} could not be read ({ErrorType})",
                project.Id.Value, ex.GetType().Name);
            // One failed query drops the fallback for every remaining Saga at once.
            return new Dictionary<string, string>();
        }
        return newest.ToDictionary(pair => pair.Key, pair => pair.Value.SessionId, StringComparer.Ordinal);
    }

    /// <summary>
    /// Reads into a buffer one byte longer than the limit so that a file that grows after the
    /// Length check is still caught: with 4096, reading 4097 bytes returns null. An oversized,
    /// missing file or directory yields null; other I/O errors reach the caller's catch.
    /// </summary>
    private static async Task<byte[]?> ReadBoundedAsync(string path, int limit, CancellationToken ct)
    {
        try
        {
            // Sharing read, write and delete lets the lock be read while its holder still has it
            // open or is removing it.
            await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete, 4096, useAsync: true);
            if (stream.Length > limit) return null;
            var bytes = new byte[limit + 1];
            var size = 0;
            while (size < bytes.Length)
            {
                var read = await stream.ReadAsync(bytes.AsMemory(size), ct);
                if (read == 0) break;
                size += read;
            }
            // The range copies only the bytes actually read.
            return size > limit ? null : bytes[..size];
        }
        catch (FileNotFoundException) { return null; }
        catch (DirectoryNotFoundException) { return null; }
    }

    /// <summary>
    /// Only ownerSession is bound; other JSON properties are ignored, and a missing one leaves
    /// OwnerSession null.
    /// </summary>
    private sealed record ExecutionLockOwner(
        [property: JsonPropertyName("ownerSession")] string? OwnerSession);

}
