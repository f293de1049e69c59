/*
 * Reads and replaces one whole OpenCodeRuntimeStatusSnapshot asynchronously; neither call takes a
 * key, so callers share one snapshot.
 */
namespace CalsaBex.ClaudeHelper.AI.Providers;

public interface IOpenCodeRuntimeStatusStore
{
    Task<OpenCodeRuntimeStatusSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);
    Task SetSnapshotAsync(OpenCodeRuntimeStatusSnapshot snapshot, CancellationToken cancellationToken = default);
}
