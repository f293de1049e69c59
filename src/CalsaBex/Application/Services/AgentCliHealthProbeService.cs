/*
 * Probes one registered agent CLI and returns a monitoring snapshot that combines connectivity
 * health, the resolved executable path and a version string. ProbeAsync looks up the descriptor
 * and resolves the runtime environment once. It then runs a connectivity check chosen by the
 * descriptor's strategy, either a health-check grain ping or a provider ping. Next it resolves the
 * executable path and reads the version inside a runtime-environment scope, and MapChannelDto
 * flattens the result into the channel DTO. Failures and timeouts inside either check become
 * Unhealthy results instead of exceptions. CreatePendingSnapshot builds the Checking placeholder
 * used while a probe is still running.
 */
using System.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Orleans;
using CalsaBex.Web.Services;
using TallaTia.Libs.Core.Environment;

namespace CalsaBex.Application.Services;

[AutoConstructor]
public partial class AgentCliHealthProbeService
{
    private readonly IConfiguration _configuration;
    private readonly IGrainFactory _grainFactory;
    private readonly IAIProviderFactory _providerFactory;
    private readonly ICliVersionService _cliVersionService;
    private readonly IRuntimeEnvironmentResolver _runtimeEnvironmentResolver;
    private readonly ILogger<AgentCliHealthProbeService> _logger;
    private readonly AgentCliLocator _agentCliLocator;

    /// <summary>
    /// Caps the grain ping, the provider lookup and the provider ping through WaitAsync. When it
    /// elapses, WaitAsync throws TimeoutException, and the check's catch block reports that as
    /// Unhealthy. The provider path applies the limit separately to GetProviderAsync and PingAsync,
    /// so that path can wait about 60 seconds in total.
    /// </summary>
    private static readonly TimeSpan HealthCheckTimeout = TimeSpan.FromSeconds(30);

    public async Task<AgentCliMonitoringChannelDto> ProbeAsync(
        string cliId,
        CancellationToken cancellationToken = default)
    {
        // Unregistered ids are rejected here, while CreatePendingSnapshot still builds a
        // placeholder for them.
        if (!AgentCliMonitoringRegistry.TryGetDescriptor(cliId, out var descriptor))
        {
            throw new ArgumentException(
                $"The cliId '{cliId}' is not registered for monitoring.",
                nameof(cliId));
        }

        // Resolved once and reused for path resolution, the version scope and
        // VerifyResolvedPathAsync, so all three work against the same environment.
        var runtimeEnvironment = await _runtimeEnvironmentResolver
            .ResolveAsync(cancellationToken);

        // Connectivity is checked before the path is resolved. The returned HealthStatusDto is
        // then mutated to carry the path, which MapChannelDto copies out.
        var health = await CheckConnectivityHealthAsync(descriptor, cancellationToken);

        var resolvedExecutablePath = descriptor.ResolveExecutablePath(
            _configuration,
            runtimeEnvironment,
            _agentCliLocator);
        // Neither check method sets ResolvedExecutablePath, so without this assignment the channel
        // DTO would always report a null path.
        health.ResolvedExecutablePath = resolvedExecutablePath;

        string? version;
        // The pushed environment stays in effect only until the using block ends, which covers
        // every version call below.
        using (AgentCliRuntimeEnvironmentScope.Push(runtimeEnvironment))
        {
            // Keep the existing version probe as a fallback for older display paths,
            // but let the monitoring dialog show this as metadata instead of blocking
            // connectivity validation when a CLI prints more than the version number.
            version = string.IsNullOrWhiteSpace(resolvedExecutablePath)
                ? await _cliVersionService.GetCliVersionAsync(descriptor.ProviderType, cancellationToken)
                : await _cliVersionService.GetCliVersionAsync(
                    descriptor.ProviderType,
                    resolvedExecutablePath,
                    cancellationToken);
            // There are three outcomes. If a version was found, nothing more runs. If the version
            // is empty but a path exists, the path is verified as a second attempt, and a
            // still-empty result is logged at debug level with its failure category. If the
            // version is empty and no path was resolved, a warning is logged.
            if (string.IsNullOrWhiteSpace(version) && !string.IsNullOrWhiteSpace(resolvedExecutablePath))
            {
                var cliResult = await _agentCliLocator.VerifyResolvedPathAsync(
                    descriptor.ProviderType,
                    resolvedExecutablePath,
                    runtimeEnvironment,
                    cancellationToken);
                version = cliResult.Version;
                if (string.IsNullOrWhiteSpace(version))
                {
                    _logger.LogDebug(
                        "CLI version probe failed for {CliId} with failure category {FailureCategory}",
                        descriptor.CliId,
                        cliResult.VersionFailure);
                }
            }
            else if (string.IsNullOrWhiteSpace(version))
            {
                _logger.LogWarning(
                    "CLI executable discovery failed for {CliId}; no executable path was resolved",
                    descriptor.CliId);
            }
        }

        // The version may still be null here. It is passed separately from health and has no
        // effect on Status.
        return MapChannelDto(descriptor, health, version);
    }

    /// <summary>
    /// For an unknown id, the trimmed cliId fills both CliId and DisplayName and DisplayOrder is
    /// int.MaxValue, so the placeholder has the largest possible order value. Both branches report
    /// Checking with IsProbeRunning set.
    /// </summary>
    public AgentCliMonitoringChannelDto CreatePendingSnapshot(string cliId)
    {
        if (!AgentCliMonitoringRegistry.TryGetDescriptor(cliId, out var descriptor))
        {
            return new AgentCliMonitoringChannelDto
            {
                CliId = cliId.Trim(),
                DisplayName = cliId.Trim(),
                DisplayOrder = int.MaxValue,
                Status = HealthStatus.Checking,
                LastCheckTime = DateTime.UtcNow,
                ValidationMode = "connectivity",
                IsProbeRunning = true
            };
        }

        // ResolvedExecutablePath is null because no path resolution has run yet for a pending
        // snapshot.
        return new AgentCliMonitoringChannelDto
        {
            CliId = descriptor.CliId,
            DisplayName = descriptor.DisplayName,
            ProviderType = descriptor.ProviderType,
            DisplayOrder = descriptor.DisplayOrder,
            Status = HealthStatus.Checking,
            LastCheckTime = DateTime.UtcNow,
            ValidationMode = "connectivity",
            ResolvedExecutablePath = null,
            IsProbeRunning = true
        };
    }

    private Task<HealthStatusDto> CheckConnectivityHealthAsync(
        AgentCliMonitoringDescriptor descriptor,
        CancellationToken cancellationToken = default)
    {
        // An unknown strategy throws synchronously from this non-async method, outside the try
        // blocks of the check methods, so ProbeAsync propagates it.
        return descriptor.Strategy switch
        {
            AgentCliMonitoringStrategy.Grain => CheckClaudeCodeHealthAsync(cancellationToken),
            AgentCliMonitoringStrategy.Provider => CheckProviderHealthAsync(descriptor, cancellationToken),
            _ => throw new ArgumentOutOfRangeException(nameof(descriptor))
        };
    }

    /// <summary>
    /// Checks Claude Code health using the domain grain.
    /// </summary>
    private async Task<HealthStatusDto> CheckClaudeCodeHealthAsync(
        CancellationToken cancellationToken = default)
    {
        var stopwatch = Stopwatch.StartNew();

        try
        {
            // WaitAsync ends the wait after HealthCheckTimeout or on cancellation. It only stops
            // waiting and does not stop the grain call itself.
            var healthGrain = _grainFactory.GetHealthCheckAIGrain();

            // Perform the lightweight Claude Code readiness probe.
            var result = await healthGrain.PingAsync(null).WaitAsync(HealthCheckTimeout, cancellationToken);

            stopwatch.Stop();

            // The grain's timestamp is converted to UTC. Error is filled only when the grain
            // reports unhealthy.
            return new HealthStatusDto
            {
                Status = result.IsHealthy ? HealthStatus.Healthy : HealthStatus.Unhealthy,
                ResponseTimeMs = stopwatch.ElapsedMilliseconds,
                LastCheckTime = result.Timestamp.ToUniversalTime(),
                Error = result.IsHealthy ? null : result.Message,
                ValidationMode = result.ValidationMode,
                CheckedModel = result.CheckedModel,
                ValidationPassed = result.ValidationPassed,
                ExpectedResponse = result.ExpectedResponse,
                ActualResponse = result.ActualResponse,
                NormalizedResponse = result.NormalizedResponse
            };
        }
        catch (Exception ex)
        {
            // Timeouts, cancellation and grain failures all end up here. The elapsed time so far
            // is reported, and LastCheckTime is the current time because no grain timestamp
            // exists.
            stopwatch.Stop();

            _logger.LogError(ex,
                "Claude Code readiness probe failed after {ResponseTimeMs}ms",
                stopwatch.ElapsedMilliseconds);

            return new HealthStatusDto
            {
                Status = HealthStatus.Unhealthy,
                ResponseTimeMs = stopwatch.ElapsedMilliseconds,
                LastCheckTime = DateTime.UtcNow,
                Error = ex.Message,
                ValidationMode = "connectivity"
            };
        }
    }

    private async Task<HealthStatusDto> CheckProviderHealthAsync(
        AgentCliMonitoringDescriptor descriptor,
        CancellationToken cancellationToken = default)
    {
        var stopwatch = Stopwatch.StartNew();

        try
        {
            // When the provider is missing from configuration, GetProviderAsync is skipped
            // entirely. Both that case and a null provider from the factory lead to the
            // NotConfiguredMessage result below.
            var provider = _providerFactory.IsMissingFromConfiguration(descriptor.ProviderType)
                ? null
                : await _providerFactory.GetProviderAsync(descriptor.ProviderType).WaitAsync(HealthCheckTimeout, cancellationToken);

            if (provider == null)
            {
                stopwatch.Stop();

                return new HealthStatusDto
                {
                    Status = HealthStatus.Unhealthy,
                    ResponseTimeMs = stopwatch.ElapsedMilliseconds,
                    LastCheckTime = DateTime.UtcNow,
                    Error = descriptor.NotConfiguredMessage,
                    ValidationMode = "connectivity"
                };
            }

            var result = await provider.PingAsync(cancellationToken).WaitAsync(HealthCheckTimeout, cancellationToken);
            stopwatch.Stop();

            // Unlike the grain path, a null ValidationMode from the provider falls back to
            // "connectivity".
            return new HealthStatusDto
            {
                Status = result.Success ? HealthStatus.Healthy : HealthStatus.Unhealthy,
                ResponseTimeMs = stopwatch.ElapsedMilliseconds,
                LastCheckTime = result.Timestamp.UtcDateTime,
                Error = result.Success ? null : result.ErrorMessage,
                ValidationMode = result.ValidationMode ?? "connectivity",
                CheckedModel = result.CheckedModel,
                ValidationPassed = result.ValidationPassed,
                ExpectedResponse = result.ExpectedResponse,
                ActualResponse = result.ActualResponse,
                NormalizedResponse = result.NormalizedResponse
            };
        }
        catch (Exception ex)
        {
            // The provider's DisplayName is logged, so failures from different providers can be
            // told apart in the log.
            stopwatch.Stop();

            _logger.LogError(ex,
                "{ProviderName} readiness probe failed after {ResponseTimeMs}ms",
                descriptor.DisplayName,
                stopwatch.ElapsedMilliseconds);

            return new HealthStatusDto
            {
                Status = HealthStatus.Unhealthy,
                ResponseTimeMs = stopwatch.ElapsedMilliseconds,
                LastCheckTime = DateTime.UtcNow,
                Error = ex.Message,
                ValidationMode = "connectivity"
            };
        }
    }

    /// <summary>
    /// Probe-lifecycle fields such as IsProbeRunning, IsStale, IsRecovered, SnapshotVersion and the
    /// probe timestamps are copied from health. Neither check method sets them, so from ProbeAsync
    /// they carry HealthStatusDto's defaults.
    /// </summary>
    private static AgentCliMonitoringChannelDto MapChannelDto(
        AgentCliMonitoringDescriptor descriptor,
        HealthStatusDto health,
        string? version)
    {
        return new AgentCliMonitoringChannelDto
        {
            CliId = descriptor.CliId,
            DisplayName = descriptor.DisplayName,
            ProviderType = descriptor.ProviderType,
            DisplayOrder = descriptor.DisplayOrder,
            Status = health.Status,
            ResponseTimeMs = health.ResponseTimeMs,
            LastCheckTime = health.LastCheckTime,
            Error = health.Error,
            Version = version,
            ResolvedExecutablePath = health.ResolvedExecutablePath,
            ValidationMode = health.ValidationMode,
            CheckedModel = health.CheckedModel,
            ValidationPassed = health.ValidationPassed,
            ExpectedResponse = health.ExpectedResponse,
            ActualResponse = health.ActualResponse,
            NormalizedResponse = health.NormalizedResponse,
            IsProbeRunning = health.IsProbeRunning,
            IsStale = health.IsStale,
            IsRecovered = health.IsRecovered,
            SnapshotVersion = health.SnapshotVersion,
            ProbeStartedAtUtc = health.ProbeStartedAtUtc,
            ProbeFinishedAtUtc = health.ProbeFinishedAtUtc,
            ProbeReason = health.ProbeReason
        };
    }
}
