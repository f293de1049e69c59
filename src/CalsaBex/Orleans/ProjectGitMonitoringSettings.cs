/*
 * Holds the process-wide git auto-refresh policy, an enabled flag plus a cap on monitored
 * repositories, and loads it lazily once from a configured initializer, from the git config store,
 * or from defaults. EnsureInitializedAsync lets concurrent callers share one initialization task
 * and drops that task on failure so a later call retries. ExecuteSerializedUpdateAsync runs one
 * update at a time, initializes first, saves, then applies the saved values. Each apply raises
 * PolicyChanged and, on a real change or on initialization, increments a generation counter that
 * TryAdmitAutomaticWork returns alongside its admit decision.
 */
using Microsoft.Extensions.DependencyInjection;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Orleans;

public sealed class ProjectGitMonitoringSettings : IProjectGitMonitoringPolicy
{
    /// <summary>
    /// Cap in effect before initialization, and the cap chosen when neither an initializer nor a
    /// root provider is available.
    /// </summary>
    public const int DefaultMaxMonitoredRepositories = 15;

    private readonly IRootServiceProvider? _rootServiceProvider;
    /// <summary>
    /// Guards _initializer and _initializationTask. EnsureInitializedAsync reads IsInitialized,
    /// which takes _stateSync, while holding this lock, so the order is this lock first, then
    /// _stateSync; never take them in reverse.
    /// </summary>
    private readonly object _initializationSync = new();
    /// <summary>
    /// Guards _initialized, _enabled and _generation so they are read and written together.
    /// </summary>
    private readonly object _stateSync = new();
    /// <summary>
    /// Single-slot gate: only one ExecuteSerializedUpdateAsync body runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _updateGate = new(1, 1);
    private Func<CancellationToken, Task<(bool Enabled, int MaxMonitoredRepositories)>>? _initializer;
    private Task? _initializationTask;
    private bool _initialized;
    private bool _enabled;
    private long _generation;
    /// <summary>
    /// Written with Volatile.Write inside _stateSync but read with Volatile.Read outside any lock
    /// by MaxMonitoredRepositories.
    /// </summary>
    private int _maxMonitoredRepositories = DefaultMaxMonitoredRepositories;

    public ProjectGitMonitoringSettings(IRootServiceProvider? rootServiceProvider = null)
    {
        _rootServiceProvider = rootServiceProvider;
    }

    public event Action<bool, long>? PolicyChanged;

    /// <summary>
    /// The initializer is stored only while initialization has neither finished nor started; after
    /// that the call is silently ignored. Before that, a later call replaces an earlier one.
    /// </summary>
    public void ConfigureInitializer(Func<CancellationToken, Task<(bool Enabled, int MaxMonitoredRepositories)>> initializer)
    {
        ArgumentNullException.ThrowIfNull(initializer);
        lock (_initializationSync)
        {
            if (!_initialized && _initializationTask is null)
            {
                _initializer = initializer;
            }
        }
    }

    /// <summary>
    /// Returns without effect if an initializer is already set or initialization has begun;
    /// otherwise it installs an initializer that reads the git config through rootServiceProvider.
    /// </summary>
    public void ConfigureInitializer(IRootServiceProvider rootServiceProvider)
    {
        ArgumentNullException.ThrowIfNull(rootServiceProvider);
        lock (_initializationSync)
        {
            if (_initializer is not null || _initialized || _initializationTask is not null)
            {
                return;
            }
        }

        ConfigureInitializer(cancellationToken => LoadFromGitConfigAsync(rootServiceProvider, cancellationToken));
    }

    /// <summary>
    /// Read without a lock; it can change between two reads while an update applies.
    /// </summary>
    public int MaxMonitoredRepositories => Volatile.Read(ref _maxMonitoredRepositories);

    public bool IsInitialized
    {
        get { lock (_stateSync) return _initialized; }
    }

    public bool IsEnabled
    {
        // Reports false until initialization completes, whatever _enabled holds.
        get { lock (_stateSync) return _initialized && _enabled; }
    }

    public long Generation
    {
        get { lock (_stateSync) return _generation; }
    }

    /// <summary>
    /// The first caller starts InitializeCoreAsync with its own token, and concurrent callers await
    /// that same task, so they also share that token. If the task fails, it is cleared so the next
    /// call starts a new attempt, and the exception is rethrown to the caller.
    /// </summary>
    public async Task EnsureInitializedAsync(CancellationToken cancellationToken = default)
    {
        Task initializationTask;
        lock (_initializationSync)
        {
            if (IsInitialized)
            {
                return;
            }

            initializationTask = _initializationTask ?? (_initializationTask = InitializeCoreAsync(cancellationToken));
        }

        try
        {
            await initializationTask;
        }
        catch
        {
            lock (_initializationSync)
            {
                // Clears the task only if it is still the one this caller awaited, so a newer
                // attempt started by another caller is left alone.
                if (ReferenceEquals(_initializationTask, initializationTask))
                {
                    _initializationTask = null;
                }
            }

            throw;
        }
    }

    /// <summary>
    /// The generation and the decision are read under one lock, so they describe the same state.
    /// Before initialization this returns false.
    /// </summary>
    public bool TryAdmitAutomaticWork(out long generation)
    {
        lock (_stateSync)
        {
            generation = _generation;
            return _initialized && _enabled;
        }
    }

    /// <summary>
    /// Waits for the gate, ensures initialization, then calls save. getPreference takes the enabled
    /// flag and cap out of the saved result, and those values are applied. If save or
    /// initialization throws, nothing is applied and the gate is still released.
    /// </summary>
    public async Task<T> ExecuteSerializedUpdateAsync<T>(
        Func<Task<T>> save,
        Func<T, (bool Enabled, int MaxMonitoredRepositories)> getPreference,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(save);
        ArgumentNullException.ThrowIfNull(getPreference);

        await _updateGate.WaitAsync(cancellationToken);
        try
        {
            // Persisted settings must be initialized before a direct update; otherwise
            // startup could later overwrite the newer local/persisted value.
            await EnsureInitializedAsync(cancellationToken);
            var saved = await save();
            var preference = getPreference(saved);
            ApplyPersistedPreference(preference.Enabled, preference.MaxMonitoredRepositories);
            return saved;
        }
        finally
        {
            _updateGate.Release();
        }
    }

    /// <summary>
    /// Chooses the preference in this order: the configured initializer; the defaults (enabled, 15)
    /// when there is no root provider; otherwise the git config. The apply call passes initialize:
    /// true, which always raises the generation.
    /// </summary>
    private async Task InitializeCoreAsync(CancellationToken cancellationToken)
    {
        (bool Enabled, int MaxMonitoredRepositories) preference;
        if (_initializer is not null)
        {
            preference = await _initializer(cancellationToken);
        }
        else if (_rootServiceProvider is null)
        {
            preference = (true, DefaultMaxMonitoredRepositories);
        }
        else
        {
            preference = await LoadFromGitConfigAsync(_rootServiceProvider, cancellationToken);
        }

        ApplyPersistedPreference(preference.Enabled, preference.MaxMonitoredRepositories, initialize: true);
    }

    private static async Task<(bool Enabled, int MaxMonitoredRepositories)> LoadFromGitConfigAsync(
        IRootServiceProvider rootServiceProvider,
        CancellationToken cancellationToken)
    {
        // A fresh async scope supplies IGitConfigStore and is disposed once this method returns.
        await using var scope = rootServiceProvider.CreateAsyncScope();
        var document = await scope.ServiceProvider.GetRequiredService<IGitConfigStore>().LoadAsync(cancellationToken);
        return (
            document.Monitoring.AutoRefreshEnabled,
            document.Monitoring.MaxMonitoredRepositories);
    }

    private void ApplyPersistedPreference(bool enabled, int maxMonitoredRepositories, bool initialize = false)
    {
        // The cap is clamped to at least 1. For example, 0 or -3 becomes 1, while 20 stays 20.
        var normalizedMaximum = Math.Max(1, maxMonitoredRepositories);
        long generation;
        lock (_stateSync)
        {
            if (initialize)
            {
                _initialized = true;
            }

            var maximumChanged = Volatile.Read(ref _maxMonitoredRepositories) != normalizedMaximum;
            Volatile.Write(ref _maxMonitoredRepositories, normalizedMaximum);
            // Example: state false/15/generation 0; initializing with (true, 15) gives generation
            // 1. Applying (true, 15) again leaves it at 1. Applying (true, 20) gives 2. The cap
            // itself is stored even when the generation does not move.
            if (_enabled != enabled || maximumChanged || initialize)
            {
                _enabled = enabled;
                _generation++;
            }

            generation = _generation;
        }

        // Raised after the lock is released, so handlers never run under _stateSync. It fires on
        // every apply, even when nothing changed, with the generation captured inside the lock.
        PolicyChanged?.Invoke(enabled, generation);
    }
}
