/*
 * Holds the result type of a model lookup, a resolver that never resolves anything, and an
 * in-memory runtime status store. The store copies snapshots under a lock on both write and read,
 * so callers never share the stored instance.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace CalsaBex.ClaudeHelper.AI.Providers;

public sealed class OpenCodeResolvedModel
{
    public string QualifiedModelId { get; init; } = string.Empty;
    public string ProviderId { get; init; } = string.Empty;
    public string ModelId { get; init; } = string.Empty;
}

/// <summary>
/// Returns null for every input, including null, as an already completed task, which means no model
/// is ever resolved.
/// </summary>
public sealed class NullOpenCodeModelCatalogResolver : IOpenCodeModelCatalogResolver
{
    public Task<OpenCodeResolvedModel?> ResolveAsync(string? rawModel, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<OpenCodeResolvedModel?>(null);
    }
}

internal sealed class InMemoryOpenCodeRuntimeStatusStore : IOpenCodeRuntimeStatusStore
{
    private readonly Lock _snapshotLock = new();
    private OpenCodeRuntimeStatusSnapshot _snapshot = new();

    /// <summary>
    /// A copy is returned, so a caller that mutates the result does not change the stored snapshot.
    /// The cancellation token is not consulted.
    /// </summary>
    public Task<OpenCodeRuntimeStatusSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        lock (_snapshotLock)
        {
            return Task.FromResult(CloneSnapshot(_snapshot));
        }
    }

    /// <summary>
    /// The argument is copied before it is stored, so later edits by the caller do not reach the
    /// store.
    /// </summary>
    public Task SetSnapshotAsync(OpenCodeRuntimeStatusSnapshot snapshot, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        lock (_snapshotLock)
        {
            _snapshot = CloneSnapshot(snapshot);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Copies member by member into a new instance; any reference-typed values are shared, not
    /// deep-copied.
    /// </summary>
    private static OpenCodeRuntimeStatusSnapshot CloneSnapshot(OpenCodeRuntimeStatusSnapshot snapshot)
    {
        return new OpenCodeRuntimeStatusSnapshot
        {
            Status = snapshot.Status,
            LastAttemptedAt = snapshot.LastAttemptedAt,
            LastSucceededAt = snapshot.LastSucceededAt,
            BaseUri = snapshot.BaseUri,
            ExecutionProfile = snapshot.ExecutionProfile,
            OwnsRuntime = snapshot.OwnsRuntime,
            WorkingDirectory = snapshot.WorkingDirectory,
            LastError = snapshot.LastError,
            LifecycleStage = snapshot.LifecycleStage
        };
    }
}
