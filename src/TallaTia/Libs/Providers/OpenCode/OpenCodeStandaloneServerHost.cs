/*
 * Runs at most one "opencode serve" process per host instance on a loopback port and hands out its
 * address. EnsureStartedAsync and StopAsync share one semaphore, so concurrent callers share a
 * single start and a stop cannot overlap it. A start picks a free port, launches the process in
 * the resolved environment and polls the port until it accepts TCP connections, the process exits
 * or the timeout passes. The stored process and address stay until StopAsync or DisposeAsync
 * clears them.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.OpenCode;

/// <summary>
/// Owns one standalone "opencode serve" process on loopback for the host's lifetime: started on
/// first use, in the environment the runtime resolver gives, and stopped when the host is disposed.
/// </summary>
public sealed class OpenCodeStandaloneServerHost : IAsyncDisposable
{
    private readonly IRuntimeEnvironmentResolver? _runtimeEnvironmentResolver;
    private readonly ICliProcessOwnershipTracker? _processOwnershipTracker;
    /// <summary>
    /// Guards _process and _baseAddress during a start or a stop.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private Process? _process;
    private Uri? _baseAddress;

    public OpenCodeStandaloneServerHost(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
    {
        _runtimeEnvironmentResolver = runtimeEnvironmentResolver;
        _processOwnershipTracker = processOwnershipTracker;
    }

    /// <summary>
    /// Returns the server's address, starting the server first when it is not running.
    /// </summary>
    public async Task<Uri> EnsureStartedAsync(
        string executablePath,
        TimeSpan startupTimeout,
        CancellationToken cancellationToken = default,
        IReadOnlyDictionary<string, string>? environmentVariables = null,
        string? workingDirectory = null)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The stored address is reused only while the process is alive. After the process
            // exits, the next call starts a new one on a new port.
            if (_process is { HasExited: false } && _baseAddress is not null)
            {
                return _baseAddress;
            }

            // Binding port 0 makes the operating system choose a free loopback port. The listener
            // is disposed at once, which leaves the port for the server to bind.
            var port = FreeLoopbackPort();
            var environment = await CliEnvironment.ResolveAsync(_runtimeEnvironmentResolver, environmentVariables, cancellationToken).ConfigureAwait(false);
            var process = await CliProcessLauncher.StartAsync(_processOwnershipTracker, executablePath, ["serve", "--hostname", "127.0.0.1", "--port", port.ToString()], workingDirectory, environment).ConfigureAwait(false);
            // Example: a 120-second timeout with the 100 ms delay below allows roughly a thousand
            // connect probes, fewer if connects take time.
            var deadline = DateTime.UtcNow + startupTimeout;
            while (!await AcceptsConnectionsAsync(port, cancellationToken).ConfigureAwait(false))
            {
                // When the process has exited or the deadline has passed, the process is stopped
                // and an exception is thrown. It is never stored, so the next call tries again
                // from scratch.
                if (process.HasExited || DateTime.UtcNow > deadline)
                {
                    await CliProcessLauncher.StopAsync(process, TimeSpan.FromSeconds(2)).ConfigureAwait(false);
                    throw new InvalidOperationException($"opencode serve did not start listening on port {port} within {startupTimeout}.");
                }

                await Task.Delay(100, cancellationToken).ConfigureAwait(false);
            }

            // The process and address are stored only after the port has answered.
            _process = process;
            _baseAddress = new Uri($"http://127.0.0.1:{port}/");
            return _baseAddress;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Stops the running server, if any; the next <see cref="EnsureStartedAsync"/> starts a new one.
    /// </summary>
    public async Task StopAsync()
    {
        // Takes no cancellation token, so a stop always waits for a start in progress to finish.
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_process is { } process)
            {
                await CliProcessLauncher.StopAsync(process, TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                process.Dispose();
                _process = null;
                _baseAddress = null;
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Does not take the gate and leaves _baseAddress set. After the gate is disposed, a later
        // EnsureStartedAsync or StopAsync throws ObjectDisposedException.
        if (_process is { } process)
        {
            await CliProcessLauncher.StopAsync(process, TimeSpan.FromSeconds(5)).ConfigureAwait(false);
            process.Dispose();
            _process = null;
        }

        _gate.Dispose();
    }

    private static int FreeLoopbackPort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// Any SocketException, such as a refused connection, counts as not listening yet; cancellation
    /// propagates to the caller.
    /// </summary>
    private static async Task<bool> AcceptsConnectionsAsync(int port, CancellationToken cancellationToken)
    {
        using var client = new TcpClient();
        try
        {
            await client.ConnectAsync(IPAddress.Loopback, port, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
