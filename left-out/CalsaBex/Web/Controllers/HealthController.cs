namespace CalsaBex.Web.Controllers;

using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.Orleans;
using CalsaBex.Models;
using CalsaBex.Web.Services;

[ApiController]
[Route("api/health")]
[AutoConstructor]
public partial class HealthController : ControllerBase
{
    private readonly IConfiguration _configuration;
    private readonly IGrainFactory _grainFactory;
    private readonly IAIProviderFactory _providerFactory;
    private readonly ICliVersionService _cliVersionService;
    private readonly IAgentCliRuntimeEnvironmentResolver _runtimeEnvironmentResolver;
    private readonly ILogger<HealthController> _logger;

    /// <summary>
    /// Health check timeout in seconds.
    /// </summary>
    private static readonly TimeSpan HealthCheckTimeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Checks the health of all registered AI CLI channels.
    /// </summary>
    /// <returns>A combined health status containing all AI CLI channels.</returns>
    /// <response code="200">Returns the health status of all AI CLI providers.</response>
    [HttpGet("dual-monitoring")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DualMonitoringHealthDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<DualMonitoringHealthDto>> GetDualMonitoringHealth(
        [FromQuery] string? executorIds = null,
        CancellationToken cancellationToken = default)
    {
        var stopwatch = Stopwatch.StartNew();
        var runtimeEnvironment = await _runtimeEnvironmentResolver.ResolveAsync(cancellationToken);
        var requestedIds = ParseRequestedExecutorIds(executorIds);
        var healthDescriptors = FilterDescriptors(
            AgentCliMonitoringRegistry.GetRegisteredDescriptors(),
            requestedIds);

        Dictionary<string, Task<HealthStatusDto>> healthTasks;
        IReadOnlyDictionary<CalsaBex.Models.AIProviderType, string?> versionsByProvider;
        // The runtime environment scope must stay open until every check and the version lookup
        // has finished, because the tasks are started inside it and may read it after their first
        // await. Leaving the block before awaiting them would let later steps run without the
        // resolved environment.
        using (AgentCliRuntimeEnvironmentScope.Push(runtimeEnvironment))
        {
            // Starting every check before awaiting any of them runs them concurrently, so the
            // total wait is about the slowest check (at most 30 seconds each) rather than the sum.
            // The ordinal comparer means a channel matches a task only when its CliId has exactly
            // the same casing.
            healthTasks = healthDescriptors.ToDictionary(
                descriptor => descriptor.CliId,
                descriptor => CheckHealthAsync(descriptor, cancellationToken),
                StringComparer.Ordinal);

            // The version lookup runs alongside the health checks rather than after them. Unlike
            // the checks, it has no catch here, so a fault in it fails the whole request.
            var versionLookupTask = _cliVersionService.GetCliVersionsAsync(
                healthDescriptors.Select(descriptor => descriptor.ProviderType),
                cancellationToken);

            // Every health task catches its own exceptions and returns an Unhealthy result, so
            // this wait does not throw on a failing CLI, and the .Result reads below never block.
            // Cancellation is the exception: a cancelled WaitAsync rethrows inside the catch-all,
            // so it too becomes an Unhealthy result rather than an aborted request.
            await Task.WhenAll(healthTasks.Values);
            var versions = await versionLookupTask;
            versionsByProvider = versions;
        }

        stopwatch.Stop();

        // Channel descriptors depend on configuration and on the resolved runtime environment, so
        // they are fetched after the checks, using the same requested-id filter.
        var channelDescriptors = FilterDescriptors(
            AgentCliMonitoringRegistry.GetChannelDescriptors(_configuration, runtimeEnvironment),
            requestedIds);
        // A channel descriptor with no matching registered health task is dropped from the
        // response instead of being reported as unknown. The registered list and the channel list
        // are filtered separately and can differ.
        var channels = channelDescriptors
            .Where(descriptor => healthTasks.ContainsKey(descriptor.CliId))
            .Select(descriptor => MapChannelDto(
                descriptor,
                healthTasks[descriptor.CliId].Result,
                GetVersionOrDefault(versionsByProvider, descriptor.ProviderType)))
            .OrderBy(channel => channel.DisplayOrder)
            .ToList();

        // An empty channel list counts as Healthy, for example when the executorIds filter matches
        // nothing. Only an explicit Unhealthy channel turns the overall status to Unhealthy.
        var overallHealthy = !channels.Any(channel => channel.Status == HealthStatus.Unhealthy);
        var overallStatus = overallHealthy ? HealthStatus.Healthy : HealthStatus.Unhealthy;

        // The top-level per-CLI fields are filled only when no executorIds filter was given. With
        // any filter they are always null, even for a requested "claude-code", and callers must
        // read Channels instead.
        var ccResult = requestedIds is null && healthTasks.ContainsKey("claude-code")
            ? CreateHealthDtoWithVersion(healthTasks["claude-code"].Result, GetVersionOrDefault(versionsByProvider, AIProviderType.ClaudeHelper))
            : null;
        var codexResult = requestedIds is null && healthTasks.ContainsKey("codex")
            ? CreateHealthDtoWithVersion(healthTasks["codex"].Result, GetVersionOrDefault(versionsByProvider, AIProviderType.Codex))
            : null;
        var copilotResult = requestedIds is null && healthTasks.ContainsKey("copilot")
            ? CreateHealthDtoWithVersion(healthTasks["copilot"].Result, GetVersionOrDefault(versionsByProvider, AIProviderType.Copilot))
            : null;

        _logger.LogInformation(
            "AI monitoring health check completed. CC: {CCStatus}, Codex: {CodexStatus}, Copilot: {CopilotStatus}, Channels: {ChannelCount}, Overall: {OverallStatus}, ResponseTime: {ResponseTime}ms",
            ccResult?.Status,
            codexResult?.Status,
            copilotResult?.Status,
            channels.Count,
            overallStatus,
            stopwatch.ElapsedMilliseconds);

        return Ok(new DualMonitoringHealthDto
        {
            ClaudeCode = ccResult,
            Codex = codexResult,
            Copilot = copilotResult,
            Channels = channels,
            OverallStatus = overallStatus,
            CheckedAtUtc = DateTime.UtcNow
        });
    }

    /// <summary>
    /// Returns basic service information without upstream dependency checks.
    /// </summary>
    /// <returns>Basic service identity information.</returns>
    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(BasicHealthStatusDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(BasicHealthStatusDto), StatusCodes.Status500InternalServerError)]
    public IActionResult GetHealth()
    {
        // The basic liveness check touches no dependency and always answers healthy while the
        // process can serve requests.
        _logger.LogInformation("Health check requested");

        return Ok(new BasicHealthStatusDto
        {
            Status = "healthy",
            Timestamp = DateTime.UtcNow,
            Service = "Tallatia"
        });
    }

    /// <summary>
    /// Checks the health of an AI CLI provider using a descriptor-specific strategy.
    /// </summary>
    /// <param name="descriptor">The registered monitoring descriptor.</param>
    /// <param name="cancellationToken">Cancellation token for the health check.</param>
    /// <returns>Health status result.</returns>
    private Task<HealthStatusDto> CheckHealthAsync(
        AgentCliMonitoringDescriptor descriptor,
        CancellationToken cancellationToken = default)
    {
        // A strategy value other than Grain or Provider throws synchronously while the task
        // dictionary is being built. That escapes the endpoint rather than becoming an Unhealthy
        // result.
        return descriptor.Strategy switch
        {
            AgentCliMonitoringStrategy.Grain => CheckClaudeCodeHealthAsync(cancellationToken),
            AgentCliMonitoringStrategy.Provider => CheckProviderHealthAsync(descriptor, cancellationToken),
            _ => throw new ArgumentOutOfRangeException(nameof(descriptor))
        };
    }

    /// <summary>
    /// Checks the Claude Code CLI health via Orleans AIGrain.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for the health check.</param>
    /// <returns>Health status result.</returns>
    /// <remarks>
    /// Uses the AIGrain 'default' grain key for health checks.
    /// No session ID, project path, or user context is included.
    /// </remarks>
    private async Task<HealthStatusDto> CheckClaudeCodeHealthAsync(CancellationToken cancellationToken = default)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            // Use AIGrain 'default' key for health checks
            var grain = _grainFactory.GetGrain<IAIGrain>("default");
            // WaitAsync bounds only the wait. On timeout or cancellation the grain call keeps
            // running, and its result is ignored.
            var result = await grain.PingAsync()
                .WaitAsync(HealthCheckTimeout, cancellationToken);

            stopwatch.Stop();
            var responseTimeMs = stopwatch.ElapsedMilliseconds;

            _logger.LogInformation(
                "Claude Code health check completed. Status: {Status}, ResponseTime: {ResponseTime}ms",
                result.IsHealthy ? "Healthy" : "Unhealthy",
                responseTimeMs);

            return new HealthStatusDto
            {
                Status = result.IsHealthy ? HealthStatus.Healthy : HealthStatus.Unhealthy,
                ResponseTimeMs = responseTimeMs,
                LastCheckTime = result.Timestamp.ToUniversalTime(),
                Error = result.IsHealthy ? null : result.Message
            };
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            var responseTimeMs = stopwatch.ElapsedMilliseconds;
            _logger.LogError(
                ex,
                "Claude Code health check failed after {ResponseTime}ms",
                responseTimeMs);

            return new HealthStatusDto
            {
                Status = HealthStatus.Unhealthy,
                ResponseTimeMs = responseTimeMs,
                LastCheckTime = DateTime.UtcNow,
                Error = ex.Message
            };
        }
    }

    /// <summary>
    /// Checks provider health using AIProviderFactory.GetProviderAsync.
    /// </summary>
    /// <param name="descriptor">The registered monitoring descriptor.</param>
    /// <param name="cancellationToken">Cancellation token for the health check.</param>
    /// <returns>Health status result.</returns>
    private async Task<HealthStatusDto> CheckProviderHealthAsync(
        AgentCliMonitoringDescriptor descriptor,
        CancellationToken cancellationToken = default)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            // Get the provider from factory with timeout
            var provider = await _providerFactory.GetProviderAsync(descriptor.ProviderType)
                .WaitAsync(HealthCheckTimeout, cancellationToken);

            // A null provider means the CLI is not configured. It is reported as Unhealthy with
            // the descriptor's message, not treated as an exception.
            if (provider == null)
            {
                stopwatch.Stop();
                _logger.LogInformation(
                    "{ProviderName} provider not configured",
                    descriptor.DisplayName);

                return new HealthStatusDto
                {
                    Status = HealthStatus.Unhealthy,
                    ResponseTimeMs = stopwatch.ElapsedMilliseconds,
                    LastCheckTime = DateTime.UtcNow,
                    Error = descriptor.NotConfiguredMessage
                };
            }

            var result = await provider.PingAsync(cancellationToken)
                .WaitAsync(HealthCheckTimeout, cancellationToken);

            stopwatch.Stop();
            var responseTimeMs = stopwatch.ElapsedMilliseconds;

            _logger.LogInformation(
                "{ProviderName} health check completed. Success: {Success}, ResponseTime: {ResponseTime}ms",
                descriptor.DisplayName,
                result.Success,
                responseTimeMs);

            return new HealthStatusDto
            {
                Status = result.Success ? HealthStatus.Healthy : HealthStatus.Unhealthy,
                ResponseTimeMs = responseTimeMs,
                LastCheckTime = result.Timestamp.UtcDateTime,
                Error = result.Success ? null : result.ErrorMessage
            };
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            var responseTimeMs = stopwatch.ElapsedMilliseconds;
            _logger.LogError(
                ex,
                "{ProviderName} health check failed after {ResponseTime}ms",
                descriptor.DisplayName,
                responseTimeMs);

            return new HealthStatusDto
            {
                Status = HealthStatus.Unhealthy,
                ResponseTimeMs = responseTimeMs,
                LastCheckTime = DateTime.UtcNow,
                Error = ex.Message
            };
        }
    }

    /// <summary>
    /// Parses an optional comma-delimited executor ID filter from the query string.
    /// </summary>
    /// <param name="executorIds">Comma-delimited executor IDs.</param>
    /// <returns>Requested executor IDs or null when no filter was provided.</returns>
    private static HashSet<string>? ParseRequestedExecutorIds(string? executorIds)
    {
        // Null, empty or whitespace input means no filter, so every descriptor is checked.
        if (string.IsNullOrWhiteSpace(executorIds))
        {
            return null;
        }

        // Split empty entries are removed. For example, " codex, ,Copilot " yields {"codex",
        // "Copilot"}, matched ignoring case, and duplicates collapse. An input made only of commas
        // gives an empty set, not null, so the filter is still active and matches nothing.
        return executorIds
            .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Filters monitoring descriptors to the requested executor IDs when a query filter is present.
    /// </summary>
    /// <param name="descriptors">Available monitoring descriptors.</param>
    /// <param name="requestedIds">Requested executor IDs.</param>
    /// <returns>Filtered descriptors.</returns>
    private static IReadOnlyList<AgentCliMonitoringDescriptor> FilterDescriptors(
        IReadOnlyList<AgentCliMonitoringDescriptor> descriptors,
        HashSet<string>? requestedIds)
    {
        // With no filter, the registry list is returned as it is, without a copy.
        if (requestedIds is null)
        {
            return descriptors;
        }

        return descriptors
            .Where(descriptor => requestedIds.Contains(descriptor.CliId))
            .ToList();
    }

    /// <summary>
    /// Resolves a version string for the given provider type with null-coalescing semantics.
    /// </summary>
    /// <param name="versionsByProvider">Cached version dictionary.</param>
    /// <param name="providerType">Provider type to look up.</param>
    /// <returns>Version string or null if unavailable.</returns>
    private static string? GetVersionOrDefault(
        IReadOnlyDictionary<CalsaBex.Models.AIProviderType, string?> versionsByProvider,
        CalsaBex.Models.AIProviderType providerType)
    {
        // Returns null both when the provider is missing from the lookup and when it is present
        // with a null version.
        return versionsByProvider.TryGetValue(providerType, out var version) ? version : null;
    }

    /// <summary>
    /// Maps a descriptor and health state to the generic monitoring channel DTO.
    /// </summary>
    /// <param name="descriptor">Registered monitoring descriptor.</param>
    /// <param name="health">Computed health status.</param>
    /// <returns>Generic monitoring channel DTO.</returns>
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
            Version = version
        };
    }

    /// <summary>
    /// Creates a legacy top-level health DTO with the specified version.
    /// </summary>
    /// <param name="health">Existing health status.</param>
    /// <param name="version">Version string to include.</param>
    /// <returns>Health DTO with version populated.</returns>
    private static HealthStatusDto CreateHealthDtoWithVersion(HealthStatusDto health, string? version)
    {
        // Returns a new object, so the cached task result used for the channel DTO is never
        // mutated.
        return new HealthStatusDto
        {
            Status = health.Status,
            ResponseTimeMs = health.ResponseTimeMs,
            LastCheckTime = health.LastCheckTime,
            Error = health.Error,
            Version = version
        };
    }
}
