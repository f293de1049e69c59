namespace CalsaBex.Application.Contracts;

/// <summary>
/// Versioned runtime boundary for automatic repository observation.
/// </summary>
public interface IProjectGitMonitoringPolicy
{
    /// <summary>
    /// Callers should check this, or await EnsureInitializedAsync, before relying on IsEnabled or
    /// Generation.
    /// </summary>
    bool IsInitialized { get; }

    bool IsEnabled { get; }

    long Generation { get; }

    Task EnsureInitializedAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// On success the admitted generation is returned, so later work can be compared against the
    /// current Generation.
    /// </summary>
    bool TryAdmitAutomaticWork(out long generation);

    /// <summary>
    /// Persistence commit and generation publication are one operation: concurrent updates can neither
    /// interleave nor publish an older preference after a newer one has committed.
    /// </summary>
    Task<T> ExecuteSerializedUpdateAsync<T>(
        Func<Task<T>> save,
        Func<T, (bool Enabled, int MaxMonitoredRepositories)> getPreference,
        CancellationToken cancellationToken = default);
}
