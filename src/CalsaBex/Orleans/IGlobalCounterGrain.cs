using CalsaBex.DomainServices;

namespace CalsaBex.Orleans;

/// <summary>
/// Grain interface for global counters using primary key string.
/// </summary>
[Alias("CalsaBex.Orleans.IGlobalCounterGrain")]
public interface IGlobalCounterGrain : IGrainWithStringKey, IResettableGrain
{
    /// <summary>
    /// Applies a counter mutation and returns the mutation result.
    /// </summary>
    [AlwaysInterleave]
    [Alias("IncrementAsync")]
    Task<GlobalCounterMutationResult> IncrementAsync(GlobalCounterMutation mutation);

    /// <summary>
    /// Returns the current counter snapshot.
    /// </summary>
    [AlwaysInterleave]
    [Alias("GetSnapshotAsync")]
    Task<GlobalCounterSnapshot> GetSnapshotAsync();
}
