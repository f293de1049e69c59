/*
 * Starts, tracks, probes and stops child code-server processes, one per instance id. StartAsync
 * resolves the executable, picks a random free port from the configured range, spawns the process
 * and polls its /healthz endpoint until it answers. Each child is recorded in a concurrent map
 * keyed by instance id, and HasExited, ReadLastHeartbeatAsync and StopAsync find children only
 * through that map. StopAsync removes the entry before killing the process. On non-Windows systems
 * shutdown first sends SIGTERM, then escalates to a process-tree kill after a grace period.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Serialization;
using Volo.Abp;

namespace CalsaBex.DomainServices;

/// <summary>
/// Process-based runtime for transient child <c>code-server</c> instances.
/// </summary>
public sealed class CodeServerInstanceProcessHost(
    IConfiguration configuration,
    IOptions<VsCodeServerOptions> options,
    ILogger<CodeServerInstanceProcessHost> logger) : ICodeServerInstanceProcessHost
{
    /// <summary>
    /// Total time a fresh child has to answer /healthz. At 250 ms between probes and up to 2 s per
    /// probe, that allows roughly 9 to 80 probes.
    /// </summary>
    private static readonly TimeSpan StartupTimeout = TimeSpan.FromSeconds(20);
    private static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(2);
    /// <summary>
    /// How long a SIGTERM'd child may take to exit before KillAsync force-kills it.
    /// </summary>
    private static readonly TimeSpan GracefulStopTimeout = TimeSpan.FromSeconds(5);
    private const int MaxStartAttempts = 3;
    private const int MaxPortPicks = 50;

    /// <summary>
    /// Ordinal keys, so instance ids that differ only by case are separate children.
    /// </summary>
    private readonly ConcurrentDictionary<string, ManagedChild> _children = new(StringComparer.Ordinal);
    /// <summary>
    /// One client shared by every probe. Its 2 s timeout surfaces as an OperationCanceledException
    /// even though the caller's token is not cancelled.
    /// </summary>
    private readonly HttpClient _probeClient = new()
    {
        Timeout = ProbeTimeout
    };

    /// <inheritdoc />
    public async Task<int> StartAsync(CodeServerStartRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var managed = options.Value.ManagedInstances;
        var resolution = VsCodeServerExecutableSupportResolver.Resolve(managed.ExecutablePath, runtimeEnvironment: null);
        if (!resolution.IsSupported || resolution.ResolvedExecutablePath is null)
        {
            throw new BusinessException(
                "PCode.VsCodeServer.Unavailable",
                resolution.FailureReason ?? "Managed Code Server executable is unavailable.");
        }

        // The user data directory is root/instances/{InstanceId}. All start attempts for an id
        // reuse it, and CreateDirectory does nothing if it already exists.
        var root = VsCodeServerRuntimePathHelper.ResolveWorkspaceDirectory(configuration, "code-server");
        var userDataDirectory = Path.Combine(
            root,
            "instances",
            request.InstanceId);

        Directory.CreateDirectory(userDataDirectory);

        // The port can be grabbed between allocation and code-server's own bind, so a start that
        // dies before becoming ready retries with another port instead of failing outright.
        for (var attempt = 1; attempt <= MaxStartAttempts; attempt++)
        {
            var port = AllocatePort(managed, request.Host);
            var process = Spawn(resolution.ResolvedExecutablePath, request, port, userDataDirectory);
            // The child is registered before it is ready, so HasExited and heartbeat reads can see
            // it during startup. A later start for the same id overwrites the entry.
            _children[request.InstanceId] = new ManagedChild(port, process, request.Host);

            if (await WaitUntilReadyAsync(request.Host, port, process, cancellationToken))
            {
                logger.LogInformation("Started managed Code Server instance {InstanceId} on port {Port}.", request.InstanceId, port);
                return port;
            }

            _children.TryRemove(request.InstanceId, out _);
            // A child that is still running but never became ready is killed, and retrying stops.
            // Only a child that exited on its own leads to another port.
            if (!process.HasExited)
            {
                await KillAsync(process, cancellationToken);
                break;
            }

            logger.LogWarning(
                "Managed Code Server instance {InstanceId} exited during startup on port {Port} (attempt {Attempt}); retrying with another port.",
                request.InstanceId,
                port,
                attempt);
        }

        throw new BusinessException(
            "PCode.VsCodeServer.Unavailable",
            "Managed Code Server instance did not become ready.");
    }

    /// <inheritdoc />
    public bool HasExited(string instanceId)
    {
        // An id that is unknown or already removed counts as exited.
        return !_children.TryGetValue(instanceId, out var child) || child.Process.HasExited;
    }

    /// <inheritdoc />
    public async Task<DateTimeOffset?> ReadLastHeartbeatAsync(string instanceId, CancellationToken cancellationToken = default)
    {
        if (!_children.TryGetValue(instanceId, out var child))
        {
            return null;
        }

        try
        {
            var probeHost = ResolveProbeHost(child.Host);
            var uri = new UriBuilder(Uri.UriSchemeHttp, probeHost, child.Port)
            {
                Path = "/healthz"
            }.Uri;
            var payload = await _probeClient.GetFromJsonAsync<HealthzPayload>(uri, cancellationToken);
            // lastHeartbeat is Unix milliseconds, so 1700000000000 maps to a UTC time. A zero,
            // negative or absent value yields null.
            return payload is { LastHeartbeat: > 0 }
                ? DateTimeOffset.FromUnixTimeMilliseconds(payload.LastHeartbeat)
                : null;
        }
        catch (Exception exception) when (!cancellationToken.IsCancellationRequested)
        {
            logger.LogWarning(exception, "Could not read heartbeat from managed Code Server instance {InstanceId}.", instanceId);
            return null;
        }
    }

    /// <inheritdoc />
    public async Task StopAsync(string instanceId, CancellationToken cancellationToken = default)
    {
        // The entry is removed before the kill, so when StopAsync runs concurrently for one id
        // only one call kills the process. Unknown ids are a no-op.
        if (!_children.TryRemove(instanceId, out var child))
        {
            return;
        }

        await KillAsync(child.Process, cancellationToken);
        logger.LogInformation("Stopped managed Code Server instance {InstanceId}.", instanceId);
    }

    private Process Spawn(string executablePath, CodeServerStartRequest request, int port, string userDataDirectory)
    {
        var startInfo = new ProcessStartInfo(executablePath)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        };

        startInfo.ArgumentList.Add("--host");
        startInfo.ArgumentList.Add(request.Host);
        startInfo.ArgumentList.Add("--port");
        startInfo.ArgumentList.Add(port.ToString());
        startInfo.ArgumentList.Add("--user-data-dir");
        startInfo.ArgumentList.Add(userDataDirectory);
        startInfo.ArgumentList.Add("--disable-telemetry");
        startInfo.ArgumentList.Add("--disable-update-check");
        startInfo.ArgumentList.Add("--auth");
        startInfo.ArgumentList.Add(NormalizeAuthMode(request.AuthMode));

        // The token mode passes the trimmed secret as --connection-token, and the password mode
        // passes it through the PASSWORD environment variable. Any other mode, or a blank secret,
        // adds nothing further.
        if (string.Equals(NormalizeAuthMode(request.AuthMode), "token", StringComparison.Ordinal)
            && !string.IsNullOrWhiteSpace(request.Secret))
        {
            startInfo.ArgumentList.Add("--connection-token");
            startInfo.ArgumentList.Add(request.Secret.Trim());
        }
        else if (string.Equals(NormalizeAuthMode(request.AuthMode), "password", StringComparison.Ordinal)
            && !string.IsNullOrWhiteSpace(request.Secret))
        {
            startInfo.Environment["PASSWORD"] = request.Secret.Trim();
        }

        var process = Process.Start(startInfo);
        if (process is null)
        {
            throw new BusinessException(
                "PCode.VsCodeServer.Unavailable",
                "Managed Code Server process could not be started.");
        }

        process.OutputDataReceived += (_, args) => LogOutput(request.InstanceId, args.Data);
        process.ErrorDataReceived += (_, args) => LogOutput(request.InstanceId, args.Data);
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    private void LogOutput(string instanceId, string? line)
    {
        if (!string.IsNullOrWhiteSpace(line))
        {
            logger.LogDebug("code-server[{InstanceId}]: {Line}", instanceId, line);
        }
    }

    private async Task<bool> WaitUntilReadyAsync(
        string bindHost,
        int port,
        Process process,
        CancellationToken cancellationToken)
    {
        var deadline = DateTimeOffset.UtcNow + StartupTimeout;
        var uri = new UriBuilder(Uri.UriSchemeHttp, ResolveProbeHost(bindHost), port)
        {
            Path = "/healthz"
        }.Uri;

        // Each pass first checks whether the child has died, then probes. A non-success status, a
        // refused connection or a probe timeout waits 250 ms and tries again until the deadline.
        while (DateTimeOffset.UtcNow < deadline)
        {
            if (process.HasExited)
            {
                return false;
            }

            try
            {
                using var response = await _probeClient.GetAsync(uri, cancellationToken);
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
            }
            catch (HttpRequestException)
            {
                // The port is not listening yet.
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                // The probe timed out before the child answered.
            }

            // Cancelling the caller's token here throws instead of returning false.
            await Task.Delay(TimeSpan.FromMilliseconds(250), cancellationToken);
        }

        return false;
    }

    private static int AllocatePort(VsCodeServerManagedInstancesOptions managed, string bindHost)
    {
        // The range is inclusive: start 8000 and end 8009 give 10 ports, and candidates run from
        // 8000 to 8009. If end is below start, the count clamps to 1, so only the start port is
        // tried.
        var portCount = Math.Max(1, managed.PortRangeEnd - managed.PortRangeStart + 1);

        // Picks are random with replacement, so a small range may test the same port more than
        // once within the 50 tries.
        for (var attempt = 0; attempt < MaxPortPicks; attempt++)
        {
            var candidate = managed.PortRangeStart + Random.Shared.Next(portCount);
            if (IsPortFree(bindHost, candidate))
            {
                return candidate;
            }
        }

        throw new BusinessException(
            "PCode.VsCodeServer.Unavailable",
            $"No free port was found in the managed Code Server range {managed.PortRangeStart}-{managed.PortRangeEnd}.");
    }

    private static bool IsPortFree(string bindHost, int port)
    {
        var address = IPAddress.TryParse(bindHost, out var parsed) ? parsed : IPAddress.Loopback;

        try
        {
            // A brief bind-and-release test. Another process can still take the port before
            // code-server binds it, which is why StartAsync retries.
            var listener = new TcpListener(address, port);
            listener.Start();
            listener.Stop();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    private static async Task KillAsync(Process process, CancellationToken cancellationToken)
    {
        if (process.HasExited)
        {
            return;
        }

        // Windows skips the graceful step and goes straight to the tree kill.
        if (!OperatingSystem.IsWindows())
        {
            // Give code-server a chance to flush and shut down before escalating.
            var startInfo = new ProcessStartInfo("kill")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            startInfo.ArgumentList.Add("-TERM");
            startInfo.ArgumentList.Add(process.Id.ToString());
            using (Process.Start(startInfo))
            {
                using var graceful = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // The grace timer is linked to the caller's token, so either one ends the wait.
                // Only a grace timeout falls through to the hard kill; caller cancellation
                // propagates.
                graceful.CancelAfter(GracefulStopTimeout);
                try
                {
                    await process.WaitForExitAsync(graceful.Token);
                    return;
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    // Fall through to a hard kill.
                }
            }
        }

        // Rechecked because the child may have exited during the grace period.
        if (!process.HasExited)
        {
            process.Kill(entireProcessTree: true);
            await process.WaitForExitAsync(cancellationToken);
        }
    }

    private static string NormalizeAuthMode(string? authMode)
    {
        // Null or blank gives "none", and " Token " becomes "token", so the comparisons in Spawn
        // are exact ordinal matches.
        return string.IsNullOrWhiteSpace(authMode) ? "none" : authMode.Trim().ToLowerInvariant();
    }

    private static string ResolveProbeHost(string host)
    {
        return host is "0.0.0.0" or "::" or "[::]" ? "127.0.0.1" : host;
    }

    private sealed record ManagedChild(int Port, Process Process, string Host);

    /// <summary>
    /// Maps the /healthz JSON fields "status" and "lastHeartbeat". A missing lastHeartbeat
    /// deserializes as 0.
    /// </summary>
    private sealed record HealthzPayload(
        [property: JsonPropertyName("status")] string Status,
        [property: JsonPropertyName("lastHeartbeat")] long LastHeartbeat);
}
