/*
 * Serves unattended-hours settings read from the frontend config store and caches the parsed
 * result until the store raises Saved. Each save bumps a generation counter. GetAsync compares
 * that counter before and after its read, so settings loaded while a save happened are returned
 * but never cached. Read failures other than cancellation yield Off, and are logged only when the
 * exception type differs from the last logged one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public sealed class UnattendedHoursProvider : IUnattendedHoursProvider, ISingletonDependency
{
    private readonly IFrontendConfigStore _frontendConfig;
    private readonly ILogger<UnattendedHoursProvider> _logger;
    /// <summary>
    /// Guards _cached, _generation and _lastFailure; the store read itself runs outside the lock.
    /// </summary>
    private readonly object _gate = new();
    private UnattendedHoursSettings? _cached;
    private long _generation;
    private string? _lastFailure;

    public UnattendedHoursProvider(IFrontendConfigStore frontendConfig, ILogger<UnattendedHoursProvider> logger)
    {
        _frontendConfig = frontendConfig;
        _logger = logger;
        frontendConfig.Saved += OnSaved;
    }

    public async Task<UnattendedHoursSettings> GetAsync(CancellationToken cancellationToken = default)
    {
        long generation;
        lock (_gate)
        {
            if (_cached is not null)
            {
                return _cached;
            }
            // Captured before the await so that a save during the read can be detected afterwards.
            generation = _generation;
        }

        UnattendedHoursSettings settings;
        try
        {
            var envelope = await _frontendConfig.GetAsync(cancellationToken);
            settings = UnattendedHoursRules.Read(envelope.Snapshot?.GeneralSettings.UnattendedHours);
            lock (_gate)
            {
                // A successful read resets the failure signature, so a later repeat of an earlier
                // failure type is logged again.
                _lastFailure = null;
            }
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            LogFailureOnce(exception);
            // Off is not cached, so the next call reads the store again.
            return UnattendedHoursSettings.Off;
        }

        lock (_gate)
        {
            // A differing generation means OnSaved ran during the read; the result may predate
            // that save, so it is returned without caching.
            if (generation == _generation)
            {
                _cached = settings;
            }
        }

        return settings;
    }

    private void OnSaved(FrontendConfigSnapshotDto _)
    {
        lock (_gate)
        {
            _cached = null;
            _generation++;
        }
    }

    private void LogFailureOnce(Exception exception)
    {
        // Failures are compared by exception type name only, so a run of the same type logs a
        // single warning.
        var signature = exception.GetType().FullName ?? "Exception";
        lock (_gate)
        {
            if (string.Equals(_lastFailure, signature, StringComparison.Ordinal))
            {
                return;
            }

            _lastFailure = signature;
        }

        _logger.LogWarning(exception, "Unattended hours could not be read; quota confirmation keeps its configured behavior.");
    }
}
