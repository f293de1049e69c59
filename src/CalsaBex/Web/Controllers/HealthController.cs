/*
 * Serves HTTP health endpoints for the AgentCLI channels: a dependency-free liveness reply, a
 * multi-channel snapshot, and a single-channel check. Channel descriptors come from
 * AgentCliMonitoringRegistry, resolved against a runtime environment that is fetched once per
 * request. Without forceRefresh or a model, a channel's status depends only on whether its
 * executable path resolves. Otherwise each channel is probed through either the health-check grain
 * or an AI provider, inside an AgentCliRuntimeEnvironmentScope pushed with that environment. Probe
 * methods catch every exception and return an Unhealthy HealthStatusDto, so a failing channel
 * never fails the request; MapChannelDto then copies the result into a channel DTO.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.Web.Services;
using TallaTia.Libs.Core.Environment;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Health check endpoints for monitoring service availability
/// </summary>
[ApiController]
[Route("api/health")]
[AutoConstructor]
public partial class HealthController : ControllerBase
{
    /// <summary>
    /// Caps each grain and provider call through WaitAsync. When 30 seconds pass, WaitAsync throws
    /// TimeoutException, which the probe's catch block turns into an Unhealthy result. WaitAsync
    /// only stops waiting; the awaited operation itself keeps running.
    /// </summary>
    private static readonly TimeSpan HealthCheckTimeout = TimeSpan.FromSeconds(30);
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Used only to reach the health-check AI grain for channels whose strategy is Grain.
    /// </summary>
    private readonly IGrainFactory _grainFactory;
    private readonly IAIProviderFactory _providerFactory;
    private readonly CalsaBex.Application.Services.ICliVersionService _cliVersionService;
    /// <summary>
    /// Supplies the environment map that drives descriptor lookup, executable path resolution and
    /// the scope pushed around probes.
    /// </summary>
    private readonly IRuntimeEnvironmentResolver _runtimeEnvironmentResolver;
    private readonly ILogger<HealthController> _logger;

    /// <summary>
    /// GET /api/health/dual-monitoring
    /// Returns the current AgentCLI monitoring snapshot for the registered channels
    /// </summary>
    [HttpGet("dual-monitoring")]
    [ProducesResponseType(typeof(DualMonitoringHealthDto), 200)]
    [Produces("application/json")]
    public async Task<ActionResult<DualMonitoringHealthDto>> GetDualMonitoringHealth([FromQuery] string? executorIds = null, [FromQuery] bool forceRefresh = false, CancellationToken cancellationToken = default)
    {
        // The environment is resolved first because the registry needs it both to build the
        // descriptor list and to resolve executable paths.
        var runtimeEnvironment = await _runtimeEnvironmentResolver.ResolveAsync(cancellationToken);
        // A null result means no filter, and the response is then the full inventory. An empty set
        // is not null: "executorIds= , " yields an empty set, so no channel is returned.
        var requestedIds = ParseRequestedExecutorIds(executorIds);
        // Ids the registry does not know are dropped without error, so a filter that matches
        // nothing yields an empty channel list.
        var executableDescriptors = FilterDescriptors(
            AgentCliMonitoringRegistry.GetChannelDescriptors(_configuration, runtimeEnvironment),
            requestedIds);
        // With forceRefresh, every descriptor is probed at once; each call pushes its own scope
        // and builds a one-item snapshot. Without it, no process or network call is made, and each
        // channel is only Healthy or Unhealthy according to its executable path.
        var channelChecks = forceRefresh
            ? await Task.WhenAll(executableDescriptors.Select(descriptor => GetMonitoringChannelAsync(descriptor, runtimeEnvironment, cancellationToken: cancellationToken)))
            : executableDescriptors.Select(descriptor => CreateAvailabilityChannel(descriptor, runtimeEnvironment)).ToArray();
        // DisplayOrder fixes the output order because the concurrent probes finish in no set
        // order.
        var orderedChannels = channelChecks
            .OrderBy(channel => channel.DisplayOrder)
            .ToList();

        // Precedence is Unhealthy, then Degraded or probe running, then Healthy, with Degraded as
        // the fallback. For [Healthy, Degraded] the result is Degraded, and for [Healthy,
        // Unhealthy] it is Unhealthy. An empty list matches no branch and ends as Degraded.
        var overallStatus = orderedChannels.Any(channel => channel.Status == HealthStatus.Unhealthy)
            ? HealthStatus.Unhealthy
            : orderedChannels.Any(channel => channel.Status == HealthStatus.Degraded || channel.IsProbeRunning)
                ? HealthStatus.Degraded
                : orderedChannels.Any(channel => channel.Status == HealthStatus.Healthy)
                    ? HealthStatus.Healthy
                    : HealthStatus.Degraded;

        // The named ClaudeCode, Codex and Copilot fields are filled only for the unfiltered
        // inventory. With any executorIds they stay null, even when those channels appear in
        // Channels.
        var isFullInventory = requestedIds == null;
        // The keys compare case-insensitively, so two channels whose CliId differs only in case
        // make ToDictionary throw an ArgumentException.
        var channelMap = orderedChannels.ToDictionary(channel => channel.CliId, StringComparer.OrdinalIgnoreCase);
        // Each named field gets a fresh HealthStatusDto copy carrying the channel's own Version,
        // so it shares no instance with the entry in Channels.
        var claudeCode = isFullInventory && channelMap.ContainsKey("claude-code")
            ? CreateHealthDtoWithVersion(channelMap["claude-code"], channelMap["claude-code"].Version)
            : null;
        var codex = isFullInventory && channelMap.ContainsKey("codex")
            ? CreateHealthDtoWithVersion(channelMap["codex"], channelMap["codex"].Version)
            : null;
        var copilot = isFullInventory && channelMap.ContainsKey("copilot")
            ? CreateHealthDtoWithVersion(channelMap["copilot"], channelMap["copilot"].Version)
            : null;

        // In a filtered request the three named statuses are null and are logged as such; the
        // channel count still reflects what was returned.
        _logger.LogInformation(
            "AI monitoring snapshot read completed. CC: {CCStatus}, Codex: {CodexStatus}, Copilot: {CopilotStatus}, Channels: {ChannelCount}, Overall: {OverallStatus}",
            claudeCode?.Status,
            codex?.Status,
            copilot?.Status,
            orderedChannels.Count,
            overallStatus);

        // CheckedAtUtc is the time the response was assembled. Each channel's LastCheckTime holds
        // its own probe or availability time.
        return Ok(new DualMonitoringHealthDto
        {
            ClaudeCode = claudeCode,
            Codex = codex,
            Copilot = copilot,
            Channels = orderedChannels,
            OverallStatus = overallStatus,
            CheckedAtUtc = DateTime.UtcNow
        });
    }

    /// <summary>
    /// Returns a filtered monitoring result for a single AgentCLI channel.
    /// </summary>
    /// <param name="cliId">Channel identifier.</param>
    [HttpGet("agent-cli/{cliId}")]
    [ProducesResponseType(typeof(AgentCliMonitoringChannelDto), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [Produces("application/json")]
    public async Task<ActionResult<AgentCliMonitoringChannelDto>> GetAgentCliMonitoringChannel(
        [FromRoute] string cliId,
        [FromQuery] string? model = null,
        [FromQuery] bool forceRefresh = false,
        CancellationToken cancellationToken = default)
    {
        // The id is checked before the environment is resolved, so an unregistered cliId returns
        // 400 without that work.
        if (!AgentCliMonitoringRegistry.TryGetDescriptor(cliId, out var descriptor))
        {
            return BadRequest(new ProblemDetails
            {
                Title = "Unknown Agent CLI channel",
                Detail = $"The cliId '{cliId}' is not registered for monitoring.",
                Status = StatusCodes.Status400BadRequest
            });
        }

        var runtimeEnvironment = await _runtimeEnvironmentResolver.ResolveAsync(cancellationToken);
        // A null or whitespace model gives only the path-based availability result. Any other
        // model runs a ping-pong validation against that model.
        var channel = string.IsNullOrWhiteSpace(model)
            ? CreateAvailabilityChannel(descriptor, runtimeEnvironment)
            : await GetMonitoringChannelAsync(descriptor, runtimeEnvironment, model, cancellationToken);
        // The "(none)" and "connectivity" fallbacks apply only to this log line, not to the
        // returned channel.
        _logger.LogInformation(
            "Single AgentCLI monitoring snapshot completed. CliId: {CliId}, Status: {Status}, ResponseTime: {ResponseTime}ms, Model: {Model}, ValidationMode: {ValidationMode}",
            channel.CliId,
            channel.Status,
            channel.ResponseTimeMs,
            channel.CheckedModel ?? "(none)",
            channel.ValidationMode ?? "connectivity");
        return Ok(channel);
    }

    /// <summary>
    /// GET /api/health
    /// Basic health check endpoint (no external dependencies)
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(BasicHealthStatusDto), 200)]
    [ProducesResponseType(typeof(BasicHealthStatusDto), 500)]
    [Produces("application/json")]
    public IActionResult GetHealth()
    {
        // No grain, provider or registry is touched here, so this reply reflects only that the web
        // process is serving requests.
        _logger.LogInformation("Health check requested");

        return Ok(new BasicHealthStatusDto
        {
            Status = "healthy",
            Timestamp = DateTime.UtcNow,
            Service = "Tallatia"
        });
    }

    /// <summary>
    /// Picks the connectivity probe for a descriptor. The method is not async, so the throw for an
    /// unknown strategy escapes directly from the call rather than as a faulted task.
    /// </summary>
    private Task<HealthStatusDto> CheckConnectivityHealthAsync(
        AgentCliMonitoringDescriptor descriptor,
        CancellationToken cancellationToken = default)
    {
        // Only the Grain (Claude Code) and Provider strategies are supported. Any other strategy throws
        // ArgumentOutOfRangeException.
        return descriptor.Strategy switch
        {
            AgentCliMonitoringStrategy.Grain => CheckClaudeCodeHealthAsync(model: null, cancellationToken),
            AgentCliMonitoringStrategy.Provider => CheckProviderHealthAsync(descriptor, cancellationToken),
            _ => throw new ArgumentOutOfRangeException(nameof(descriptor))
        };
    }

    /// <summary>
    /// Model-aware counterpart of the connectivity switch. The Grain path forwards the model to the
    /// grain, while the Provider path sends a ping prompt and expects pong. An unknown strategy
    /// throws synchronously here as well.
    /// </summary>
    private Task<HealthStatusDto> CheckModelValidationHealthAsync(
        AgentCliMonitoringDescriptor descriptor,
        string model,
        CancellationToken cancellationToken = default)
    {
        return descriptor.Strategy switch
        {
            AgentCliMonitoringStrategy.Grain => CheckClaudeCodeHealthAsync(model, cancellationToken),
            AgentCliMonitoringStrategy.Provider => CheckProviderModelHealthAsync(descriptor, model, cancellationToken),
            _ => throw new ArgumentOutOfRangeException(nameof(descriptor))
        };
    }

    /// <summary>
    /// Builds one probed channel. Without a model it reuses the batch routine with a single
    /// descriptor. With a model it looks up the version and then runs the validation, one after the
    /// other.
    /// </summary>
    private async Task<AgentCliMonitoringChannelDto> GetMonitoringChannelAsync(
        AgentCliMonitoringDescriptor descriptor,
        IReadOnlyDictionary<string, string> runtimeEnvironment,
        string? model = null,
        CancellationToken cancellationToken = default)
    {
        // The path is resolved outside any scope, directly from configuration and the environment
        // map. The shown probe results never carry a path, so it is attached afterwards.
        var resolvedExecutablePath = AgentCliMonitoringRegistry.ResolveExecutablePath(_configuration, descriptor, runtimeEnvironment);

        if (string.IsNullOrWhiteSpace(model))
        {
            // The one-item snapshot always has an entry for this CliId, so the indexer below
            // cannot miss. A provider with no reported version maps to a null Version.
            var snapshot = await CheckMonitoringDescriptorsAsync([descriptor], runtimeEnvironment, cancellationToken);
            return MapChannelDto(
                descriptor,
                snapshot.HealthByCliId[descriptor.CliId],
                GetVersionOrDefault(snapshot.VersionsByProvider, descriptor.ProviderType));
        }

        string version;
        HealthStatusDto health;
        // The version lookup and the model validation both run inside the runtime-environment
        // scope.
        using (AgentCliRuntimeEnvironmentScope.Push(runtimeEnvironment))
        {
            // Here the version lookup completes before the probe starts. The batch path runs both
            // at the same time.
            version = await _cliVersionService.GetCliVersionAsync(descriptor.ProviderType, cancellationToken);
            health = await CheckModelValidationHealthAsync(descriptor, model, cancellationToken);
        }

        // The probe result is built without a path, so the path resolved before probing is written
        // onto it here.
        health.ResolvedExecutablePath = resolvedExecutablePath;
        return MapChannelDto(descriptor, health, version);
    }

    /// <summary>
    /// Availability-only channel: it starts no process and calls no grain or provider. A blank
    /// resolved path gives Unhealthy with the error "&lt;DisplayName&gt; executable not found.".
    /// Version and all probe fields stay empty, and SnapshotVersion is 0.
    /// </summary>
    private AgentCliMonitoringChannelDto CreateAvailabilityChannel(
        AgentCliMonitoringDescriptor descriptor,
        IReadOnlyDictionary<string, string> runtimeEnvironment)
    {
        var resolvedExecutablePath = AgentCliMonitoringRegistry.ResolveExecutablePath(_configuration, descriptor, runtimeEnvironment);
        var isAvailable = !string.IsNullOrWhiteSpace(resolvedExecutablePath);

        return new AgentCliMonitoringChannelDto
        {
            CliId = descriptor.CliId,
            DisplayName = descriptor.DisplayName,
            ProviderType = descriptor.ProviderType,
            DisplayOrder = descriptor.DisplayOrder,
            Status = isAvailable ? HealthStatus.Healthy : HealthStatus.Unhealthy,
            ResponseTimeMs = null,
            LastCheckTime = DateTime.UtcNow,
            Error = isAvailable ? null : $"{descriptor.DisplayName} executable not found.",
            Version = null,
            ResolvedExecutablePath = resolvedExecutablePath,
            ValidationMode = "connectivity",
            CheckedModel = null,
            ValidationPassed = null,
            ExpectedResponse = null,
            ActualResponse = null,
            NormalizedResponse = null,
            IsProbeRunning = false,
            IsStale = false,
            IsRecovered = false,
            SnapshotVersion = 0,
            ProbeStartedAtUtc = null,
            ProbeFinishedAtUtc = null,
            ProbeReason = null
        };
    }

    /// <summary>
    /// Probes a set of descriptors concurrently and looks up their CLI versions. It returns health
    /// keyed by CliId, versions keyed by provider type and resolved paths keyed by CliId.
    /// </summary>
    private async Task<MonitoringSnapshot> CheckMonitoringDescriptorsAsync(
        IReadOnlyList<AgentCliMonitoringDescriptor> descriptors,
        IReadOnlyDictionary<string, string> runtimeEnvironment,
        CancellationToken cancellationToken = default)
    {
        Dictionary<string, Task<HealthStatusDto>> healthTasks;
        IReadOnlyDictionary<AIProviderType, string> versionsByProvider;

        // The awaits sit inside the using block, so the scope is disposed only after every probe
        // and the version lookup have completed.
        using (AgentCliRuntimeEnvironmentScope.Push(runtimeEnvironment))
        {
            // Each value is a running task as soon as ToDictionary invokes the selector, so all
            // probes overlap. A duplicate CliId makes ToDictionary throw before any await.
            healthTasks = descriptors.ToDictionary(
                descriptor => descriptor.CliId,
                descriptor => CheckConnectivityHealthAsync(descriptor, cancellationToken),
                StringComparer.Ordinal);

            // The provider types can repeat when several descriptors share one. This lookup runs
            // alongside the probes instead of after them.
            var versionLookupTask = _cliVersionService.GetCliVersionsAsync(
                descriptors.Select(descriptor => descriptor.ProviderType),
                cancellationToken);

            // Each probe method wraps its work in a catch-all and returns a result, so this wait
            // normally does not fault.
            await Task.WhenAll(healthTasks.Values);
            versionsByProvider = await versionLookupTask;
        }

        // Every task has already completed at this point, so reading Result returns at once and
        // does not block.
        var healthByCliId = healthTasks.ToDictionary(
            entry => entry.Key,
            entry => entry.Value.Result,
            StringComparer.Ordinal);
        // Paths are resolved after the scope has closed, from configuration and the environment
        // map alone.
        var resolvedPathsByCliId = descriptors.ToDictionary(
            descriptor => descriptor.CliId,
            descriptor => AgentCliMonitoringRegistry.ResolveExecutablePath(_configuration, descriptor, runtimeEnvironment),
            StringComparer.Ordinal);

        // Both dictionaries are built from the same descriptors with the same comparer, so every
        // health entry receives its path.
        foreach (var (cliId, resolvedPath) in resolvedPathsByCliId)
        {
            if (healthByCliId.TryGetValue(cliId, out var health))
            {
                health.ResolvedExecutablePath = resolvedPath;
            }
        }

        return new MonitoringSnapshot(healthByCliId, versionsByProvider, resolvedPathsByCliId);
    }

    /// <summary>
    /// Probes through the health-check grain. A whitespace-only model trims to empty and counts as
    /// no model, so the grain receives a null request, which means a plain connectivity ping.
    /// </summary>
    private async Task<HealthStatusDto> CheckClaudeCodeHealthAsync(string? model = null, CancellationToken cancellationToken = default)
    {
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        var checkedModel = model?.Trim();
        var isModelAware = !string.IsNullOrWhiteSpace(checkedModel);

        try
        {
            // Ping the health check AI grain with actual request to test AI execution
            var response = await _grainFactory.GetHealthCheckAIGrain().PingAsync(isModelAware ? new HealthCheckRequest
            {
                Model = checkedModel
            } : null).WaitAsync(HealthCheckTimeout, cancellationToken);
            // The measured time covers the whole wait for the grain's reply, up to the timeout.
            stopwatch.Stop();

            var responseTimeMs = stopwatch.ElapsedMilliseconds;

            _logger.LogInformation(
                "Claude Code health check completed. Status: {Status}, ResponseTime: {ResponseTime}ms",
                response.IsHealthy ? "Healthy" : "Unhealthy",
                responseTimeMs);

            // The grain's timestamp is converted to UTC; ToUniversalTime treats a value of
            // Unspecified kind as local time. The validation fields are passed through from the
            // grain's reply unchanged.
            return new HealthStatusDto
            {
                Status = response.IsHealthy ? HealthStatus.Healthy : HealthStatus.Unhealthy,
                ResponseTimeMs = responseTimeMs,
                LastCheckTime = response.Timestamp.ToUniversalTime(),
                Error = response.IsHealthy ? null : response.Message,
                ValidationMode = response.ValidationMode,
                CheckedModel = response.CheckedModel,
                ValidationPassed = response.ValidationPassed,
                ExpectedResponse = response.ExpectedResponse,
                ActualResponse = response.ActualResponse,
                NormalizedResponse = response.NormalizedResponse
            };
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            var responseTimeMs = stopwatch.ElapsedMilliseconds;

            _logger.LogError(ex, "Claude Code health check failed after {ResponseTime}ms", responseTimeMs);

            // Timeouts, cancellation and grain failures all end here as Unhealthy; cancellation is
            // not rethrown. The validation fields are rebuilt locally: with a model the mode is
            // "ping-pong", ValidationPassed is false and ExpectedResponse is "pong". Without a
            // model the mode is "connectivity" and those fields stay null.
            return new HealthStatusDto
            {
                Status = HealthStatus.Unhealthy,
                ResponseTimeMs = responseTimeMs,
                LastCheckTime = DateTime.UtcNow,
                Error = ex.Message,
                ValidationMode = isModelAware ? "ping-pong" : "connectivity",
                CheckedModel = checkedModel,
                ValidationPassed = isModelAware ? false : null,
                ExpectedResponse = isModelAware ? "pong" : null
            };
        }
    }

    /// <summary>
    /// Connectivity probe for a provider-backed channel. It runs the provider's own ping and maps
    /// the outcome to Healthy or Unhealthy.
    /// </summary>
    private async Task<HealthStatusDto> CheckProviderHealthAsync(AgentCliMonitoringDescriptor descriptor, CancellationToken cancellationToken = default)
    {
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();

        try
        {
            // A provider reported as missing from configuration short-circuits to null, so
            // GetProviderAsync is never called for it.
            var provider = _providerFactory.IsMissingFromConfiguration(descriptor.ProviderType)
                ? null
                : await _providerFactory.GetProviderAsync(descriptor.ProviderType).WaitAsync(HealthCheckTimeout, cancellationToken);

            // A null provider, whether missing from configuration or returned as null by the
            // factory, gives Unhealthy with the descriptor's NotConfiguredMessage. ValidationMode
            // is left null on this result.
            if (provider is null)
            {
                stopwatch.Stop();
                _logger.LogWarning("{ProviderName} provider not configured", descriptor.DisplayName);

                return new HealthStatusDto
                {
                    Status = HealthStatus.Unhealthy,
                    ResponseTimeMs = stopwatch.ElapsedMilliseconds,
                    LastCheckTime = DateTime.UtcNow,
                    Error = descriptor.NotConfiguredMessage
                };
            }

            // The token reaches PingAsync and also WaitAsync, so cancellation stops the wait even
            // if the provider ignores the token.
            var testResult = await provider.PingAsync(cancellationToken).WaitAsync(HealthCheckTimeout, cancellationToken);
            stopwatch.Stop();

            var responseTimeMs = stopwatch.ElapsedMilliseconds;

            _logger.LogInformation(
                "{ProviderName} health check completed. Success: {Success}, ResponseTime: {ResponseTime}ms",
                descriptor.DisplayName,
                testResult.Success,
                responseTimeMs);

            // When the provider reports no mode, ValidationMode falls back to "connectivity".
            // LastCheckTime is the provider's own timestamp converted to UTC.
            return new HealthStatusDto
            {
                Status = testResult.Success ? HealthStatus.Healthy : HealthStatus.Unhealthy,
                ResponseTimeMs = responseTimeMs,
                LastCheckTime = testResult.Timestamp.UtcDateTime,
                Error = testResult.Success ? null : testResult.ErrorMessage,
                ValidationMode = testResult.ValidationMode ?? "connectivity",
                CheckedModel = testResult.CheckedModel,
                ValidationPassed = testResult.ValidationPassed,
                ExpectedResponse = testResult.ExpectedResponse,
                ActualResponse = testResult.ActualResponse,
                NormalizedResponse = testResult.NormalizedResponse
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

            // Any exception, including a timeout, becomes Unhealthy with the exception message in
            // "connectivity" mode.
            return new HealthStatusDto
            {
                Status = HealthStatus.Unhealthy,
                ResponseTimeMs = responseTimeMs,
                LastCheckTime = DateTime.UtcNow,
                Error = ex.Message,
                ValidationMode = "connectivity"
            };
        }
    }

    /// <summary>
    /// Model-aware provider probe. It asks the given model to answer "ping" with exactly "pong" and
    /// checks the normalized reply.
    /// </summary>
    private async Task<HealthStatusDto> CheckProviderModelHealthAsync(
        AgentCliMonitoringDescriptor descriptor,
        string model,
        CancellationToken cancellationToken = default)
    {
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // Callers pass a model only after an IsNullOrWhiteSpace check, so Trim here always has a
        // non-null value.
        var checkedModel = model.Trim();

        try
        {
            // No configuration check is made first; an unconfigured provider is caught by the null
            // check below or by the catch block.
            var provider = await _providerFactory.GetProviderAsync(descriptor.ProviderType)
                .WaitAsync(HealthCheckTimeout, cancellationToken);

            if (provider is null)
            {
                stopwatch.Stop();
                return CreatePingPongHealthStatus(
                    HealthStatus.Unhealthy,
                    stopwatch.ElapsedMilliseconds,
                    DateTime.UtcNow,
                    checkedModel,
                    validationPassed: false,
                    error: descriptor.NotConfiguredMessage);
            }

            // Temperature 0, a 32-token limit, no allowed tools and no session keep the call small
            // and limit the reply to a short answer. The working directory is the temp path with a
            // trailing separator trimmed, so "/tmp/" becomes "/tmp".
            var response = await provider.ExecuteAsync(new AIRequest
            {
                Prompt = "ping",
                SystemMessage = "You are a health check probe. Reply with exactly pong. Do not add quotes, markdown, punctuation, or any extra words.",
                Temperature = 0.0f,
                MaxTokens = 32,
                Model = checkedModel,
                CessionId = null,
                WorkingDirectory = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar),
                AllowedTools = Array.Empty<string>(),
                PermissionMode = PermissionMode.Default,
                LanguagePreference = null
            }, cancellationToken).WaitAsync(HealthCheckTimeout, cancellationToken);

            stopwatch.Stop();
            // Validation compares the normalized text rather than the raw reply. Both texts are
            // kept in the result, and both go into the failure message.
            var normalizedResponse = HealthCheckPingPongProbe.NormalizeResponse(response.Content);
            var validationPassed = HealthCheckPingPongProbe.IsExpectedResponse(normalizedResponse);

            // On success LastCheckTime is the provider's completion time. The failure paths use
            // the current time instead.
            return CreatePingPongHealthStatus(
                validationPassed ? HealthStatus.Healthy : HealthStatus.Unhealthy,
                stopwatch.ElapsedMilliseconds,
                response.CompletedAt.UtcDateTime,
                checkedModel,
                validationPassed,
                response.Content,
                normalizedResponse,
                validationPassed ? null : HealthCheckPingPongProbe.BuildFailureMessage(response.Content, normalizedResponse));
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            _logger.LogError(
                ex,
                "{ProviderName} model-aware health check failed for model {Model} after {ResponseTime}ms",
                descriptor.DisplayName,
                checkedModel,
                stopwatch.ElapsedMilliseconds);

            // A timeout, cancellation or provider error becomes a failed ping-pong result with the
            // exception message and no response text.
            return CreatePingPongHealthStatus(
                HealthStatus.Unhealthy,
                stopwatch.ElapsedMilliseconds,
                DateTime.UtcNow,
                checkedModel,
                validationPassed: false,
                error: ex.Message);
        }
    }

    /// <summary>
    /// Splits a comma-separated id list, trimming entries and dropping empty ones, into a
    /// case-insensitive set. For example, "codex, Copilot,,CODEX" yields two ids. Null or
    /// whitespace input returns null, meaning no filter.
    /// </summary>
    private static HashSet<string>? ParseRequestedExecutorIds(string? executorIds)
    {
        if (string.IsNullOrWhiteSpace(executorIds))
        {
            return null;
        }

        return executorIds
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A null filter returns the registry list itself. Otherwise the matching descriptors are
    /// returned in the registry's order.
    /// </summary>
    private static IReadOnlyList<AgentCliMonitoringDescriptor> FilterDescriptors(
        IReadOnlyList<AgentCliMonitoringDescriptor> descriptors,
        HashSet<string>? requestedIds)
    {
        if (requestedIds == null)
        {
            return descriptors;
        }

        return descriptors.Where(descriptor => requestedIds.Contains(descriptor.CliId)).ToList();
    }

    /// <summary>
    /// A provider type absent from the version map gives null rather than throwing.
    /// </summary>
    private static string? GetVersionOrDefault(
        IReadOnlyDictionary<AIProviderType, string> versionsByProvider,
        AIProviderType providerType)
    {
        return versionsByProvider.TryGetValue(providerType, out var version) ? version : null;
    }

    /// <summary>
    /// Copies every health field into a channel DTO, adding the descriptor's identity and display
    /// order. Version comes from the argument, not from health.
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

    /// <summary>
    /// Returns a new HealthStatusDto with every field copied and Version replaced by the argument.
    /// </summary>
    private static HealthStatusDto CreateHealthDtoWithVersion(HealthStatusDto health, string? version)
    {
        return new HealthStatusDto
        {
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

    /// <summary>
    /// Builds a ping-pong result with ValidationMode "ping-pong", ExpectedResponse "pong" and
    /// SnapshotVersion 0. The probe-state fields keep their defaults, so IsProbeRunning is whatever
    /// HealthStatusDto defaults it to.
    /// </summary>
    private static HealthStatusDto CreatePingPongHealthStatus(
        HealthStatus status,
        long? responseTimeMs,
        DateTime lastCheckTime,
        string checkedModel,
        bool validationPassed,
        string? actualResponse = null,
        string? normalizedResponse = null,
        string? error = null)
    {
        return new HealthStatusDto
        {
            Status = status,
            ResponseTimeMs = responseTimeMs,
            LastCheckTime = lastCheckTime,
            Error = error,
            ValidationMode = "ping-pong",
            CheckedModel = checkedModel,
            ValidationPassed = validationPassed,
            ExpectedResponse = "pong",
            ActualResponse = actualResponse,
            NormalizedResponse = normalizedResponse,
            SnapshotVersion = 0
        };
    }

    /// <summary>
    /// Output of one batch probe: health and resolved paths keyed ordinally by CliId, and versions
    /// keyed by provider type.
    /// </summary>
    private sealed record MonitoringSnapshot(
        IReadOnlyDictionary<string, HealthStatusDto> HealthByCliId,
        IReadOnlyDictionary<AIProviderType, string> VersionsByProvider,
        IReadOnlyDictionary<string, string> ResolvedPathsByCliId);
}
