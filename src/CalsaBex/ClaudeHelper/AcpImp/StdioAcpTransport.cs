/*
 * Runs an external tool as a child process and exchanges newline-delimited JSON with it over its
 * standard input and output. ConnectAsync must run first: it starts the process, keeps reading
 * stderr, starts a background loop that pushes each JSON-looking stdout line into an unbounded
 * channel, and then waits a fixed delay to see whether the process survived. SendMessageAsync
 * writes one line to stdin, and ReceiveMessagesAsync drains the shared channel. DisconnectAsync
 * and DisposeAsync stop the process, and disposal completes the channel so readers finish.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Channels;
using TallaTia.Libs.Core.Process;
using TallaTia.Libs.Providers.Runtime;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.Utils;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// Stdio transport implementation for ACP
/// Starts external process and communicates via standard input/output
/// </summary>
public sealed class StdioAcpTransport : IAcpTransport
{
    private readonly ILogger<StdioAcpTransport>? _logger;
    private readonly string _executablePath;
    private readonly string _arguments;
    /// <summary>
    /// This is a fixed delay that ConnectAsync always waits out, not a maximum wait; it defaults to
    /// one second.
    /// </summary>
    private readonly TimeSpan _startupTimeout;
    private readonly Dictionary<string, string> _environmentVariables;
    private readonly ICliResourceLimitProvider? _resourceLimitProvider;
    private readonly CgroupScopeCapabilityProbe _cgroupScopeProbe;
    private readonly ICliProcessOwnershipTracker? _processOwnershipTracker;


    /// <summary>
    /// Passing false means writers emit no byte-order mark, so nothing precedes the first JSON line
    /// the tool reads.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(false);

    private Process? _process;
    private StreamWriter? _stdin;
    private StreamReader? _stdout;
    /// <summary>
    /// Because the channel is unbounded, the background loop never waits for a consumer, and lines
    /// pile up in memory until someone reads them.
    /// </summary>
    private readonly Channel<string> _messageChannel = Channel.CreateUnbounded<string>();
    /// <summary>
    /// An int rather than a bool so DisposeAsync can flip it atomically with Interlocked.Exchange;
    /// 1 means disposal has begun.
    /// </summary>
    private int _isDisposed;
    /// <summary>
    /// Set only by DisposeAsync and never reset, so DisconnectAsync can tell its own internal call
    /// from a call made after disposal.
    /// </summary>
    private bool _disposing;
    private Task? _receiveTask;

    /// <summary>
    /// False before ConnectAsync, after the process exits, and from the moment disposal starts.
    /// </summary>
    public bool IsConnected => _process is { HasExited: false } && _isDisposed == 0;

    /// <summary>
    /// Indicates whether authentication is required before creating a session.
    /// </summary>
    public bool NeedsAuth => false;

    /// <summary>
    /// Only executablePath is required; a null arguments string becomes empty, and a null
    /// environment map is tolerated because CreateStartInfo checks for null before using it.
    /// </summary>
    public StdioAcpTransport(
        string executablePath,
        string arguments,
        Dictionary<string, string>? environmentVariables,
        TimeSpan? startupTimeout = null,
        ILogger<StdioAcpTransport>? logger = null,
        ICliResourceLimitProvider? resourceLimitProvider = null,
        CgroupScopeCapabilityProbe? cgroupScopeProbe = null,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
    {
        _executablePath = executablePath ?? throw new ArgumentNullException(nameof(executablePath));
        _arguments = arguments ?? string.Empty;
        _startupTimeout = startupTimeout ?? TimeSpan.FromSeconds(1);
        _environmentVariables = environmentVariables!;
        _logger = logger;
        _resourceLimitProvider = resourceLimitProvider;
        _cgroupScopeProbe = cgroupScopeProbe ?? CgroupScopeCapabilityProbe.Default;
        _processOwnershipTracker = processOwnershipTracker;
    }

    /// <summary>
    /// Start process and establish connection
    /// </summary>
    public async Task ConnectAsync(CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();

        _logger?.LogDebug("Starting stdio transport process: {Executable} {Arguments}",
            _executablePath, _arguments);

        var startInfo = CreateStartInfo();

        _process = new Process { StartInfo = startInfo };

        // Stderr is read continuously so the tool never waits on a full pipe; lines are kept only
        // until startup has been checked.
        var startupStderr = new StringBuilder();
        // The handler stays attached for the life of the process, so later stderr lines still
        // drain the pipe but are dropped once this flag is cleared under the same lock.
        var captureStderr = true;
        _process.ErrorDataReceived += (_, e) =>
        {
            if (e.Data == null)
                return;
            lock (startupStderr)
            {
                if (captureStderr)
                    startupStderr.AppendLine(e.Data);
            }
        };

        if (!_process.Start())
        {
            throw new InvalidOperationException($"Failed to start process: {_executablePath}");
        }

        // Reading starts only after Start succeeds, because BeginErrorReadLine throws on a process
        // that has not been started.
        _process.BeginErrorReadLine();

        _logger?.LogInformation("Started stdio transport process with PID: {Pid}", _process.Id);
        if (_processOwnershipTracker is not null)
        {
            await _processOwnershipTracker.TrackAsync(_process, _executablePath, null);
        }

        _stdin = _process.StandardInput;
        _stdout = _process.StandardOutput;

        // The token given to ConnectAsync also bounds the receive loop, so cancelling it after a
        // successful connect stops all reading from stdout.
        _receiveTask = Task.Run(() => ReceiveInBackground(cancellationToken), cancellationToken);

        // Wait for process to stabilize
        await Task.Delay(_startupTimeout, cancellationToken);

        // If the process is still running after the delay, startup counts as successful even if it
        // exits a moment later.
        if (_process.HasExited)
        {
            // Waiting for exit also waits for the redirected streams to end, so the collected
            // stderr lines are complete.
            await _process.WaitForExitAsync(cancellationToken);
            string output;
            lock (startupStderr)
            {
                output = startupStderr.ToString();
            }
            // The exception message carries everything the process wrote to stderr during startup,
            // which is usually the only clue to why it failed.
            throw new InvalidOperationException($"Process exited unexpectedly during startup: {output}");
        }

        lock (startupStderr)
        {
            captureStderr = false;
            startupStderr.Clear();
        }

        _logger?.LogInformation("Stdio transport connected successfully");
    }

    internal ProcessStartInfo CreateStartInfo()
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = CommandUtil.GetOptimallyQualifiedTargetFilePath(_executablePath),
            Arguments = _arguments,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,

            StandardInputEncoding = Utf8NoBom,
            StandardOutputEncoding = Utf8NoBom
        };

        // Runtime environment settings go on first, so the custom variables in the loop below can
        // override any key they share.
        CommandUtil.ApplyRuntimeEnvironment(startInfo);

        // Set custom environment variables
        if (_environmentVariables != null && _environmentVariables.Count > 0)
        {
            foreach (var kvp in _environmentVariables)
            {
                // Entries with a null value are skipped rather than cleared, and only keys are
                // logged so values stay out of logs.
                if (kvp.Value != null)
                {
                    startInfo.Environment[kvp.Key] = kvp.Value;
                    _logger?.LogDebug("Setting environment variable: {Key}", kvp.Key);
                }
            }
        }

        var limits = _resourceLimitProvider?.GetCurrent();
        if (limits is not null)
        {
            // ProcessStartInfo rejects a start where both Arguments and ArgumentList are set, so
            // when either capability is present the string is cleared and its pieces are moved
            // into ArgumentList.
            if (_cgroupScopeProbe.GetCapability().Supported ||
                _cgroupScopeProbe.GetCpuCapability().Supported)
            {
                startInfo.Arguments = string.Empty;
                foreach (var argument in SplitArguments(_arguments))
                {
                    startInfo.ArgumentList.Add(argument);
                }
            }

            CgroupScopeLauncher.Apply(startInfo, limits, _cgroupScopeProbe, _logger);
        }

        return startInfo;
    }

    /// <summary>
    /// Splits a command-line argument string into individual arguments without re-escaping.
    /// Handles quoted strings and backslash escapes.
    /// </summary>
    internal static List<string> SplitArguments(string arguments)
    {
        // Example: the input a "b c" x\\\\"y z" yields a, then b c, then x\\y z. The four
        // backslashes before the quote collapse to two, and the quote then opens a quoted span. An
        // empty pair of quotes yields an empty argument.
        var result = new List<string>();
        var i = 0;

        while (i < arguments.Length)
        {
            // Skip whitespace
            while (i < arguments.Length && (arguments[i] == ' ' || arguments[i] == '\t'))
                i++;

            if (i >= arguments.Length)
                break;

            var current = new StringBuilder();
            var inQuotes = false;

            while (i < arguments.Length)
            {
                // Count preceding backslashes
                var backslashCount = 0;
                while (i < arguments.Length && arguments[i] == '\\')
                {
                    i++;
                    backslashCount++;
                }

                if (backslashCount > 0)
                {
                    // When the run of backslashes ends at the end of the string, control drops to
                    // the else branch and they are kept as they are.
                    if (i < arguments.Length && arguments[i] == '"')
                    {
                        // Backslashes before a quote: half the backslashes + quote handling
                        current.Append('\\', backslashCount / 2);
                        // With an odd count, the last backslash escapes the quote, which becomes
                        // literal text. With an even count, the quote is left at i and the next
                        // pass treats it as a delimiter.
                        if (backslashCount % 2 != 0)
                        {
                            // Odd backslashes: one more escape — append literal quote
                            current.Append('"');
                            i++;
                        }
                    }
                    else
                    {
                        // Backslashes not before a quote: preserve as-is
                        current.Append('\\', backslashCount);
                    }
                    continue;
                }

                var c = arguments[i];

                if (c == '"')
                {
                    // Toggle quote state (unescaped quotes)
                    if (inQuotes && i < arguments.Length - 1 && arguments[i + 1] == '"')
                    {
                        // Doubled quote inside quotes: literal quote
                        current.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                    i++;
                    continue;
                }

                // Whitespace inside quotes is appended like any other character, so a quoted span
                // can hold spaces and tabs.
                if ((c == ' ' || c == '\t') && !inQuotes)
                {
                    // Unquoted space terminates the argument
                    break;
                }

                current.Append(c);
                i++;
            }

            result.Add(current.ToString());
        }

        return result;
    }

    /// <summary>
    /// Send JSON string to external process
    /// </summary>
    public async Task SendMessageAsync(string json, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        EnsureConnected();

        _logger?.LogDebug("Stdio sending: {Message}", TruncateMessage(json, 500));

        // The line break ends the message for the receiver. The write itself ignores the token,
        // but the flush honors it.
        await _stdin!.WriteLineAsync(json);
        await _stdin.FlushAsync(cancellationToken);
    }

    /// <summary>
    /// Receive messages from standard output
    /// Each line is a complete JSON message
    /// </summary>
    public async IAsyncEnumerable<string> ReceiveMessagesAsync(
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();

        // Messages are shared through one channel, so with several concurrent readers each line
        // reaches only one of them. Enumeration ends when the channel completes, and it rethrows
        // if the channel was completed with an error.
        await foreach (var message in _messageChannel.Reader.ReadAllAsync(cancellationToken))
        {
            yield return message;
        }
    }

    /// <summary>
    /// Disconnect transport
    /// Gracefully terminate external process
    /// </summary>
    public async Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        // Only the disposed and disposing flags are checked, so calling this before ConnectAsync
        // just does nothing because _process is null.
        if (_isDisposed == 1 && !_disposing)
            return;

        _logger?.LogDebug("Disconnecting stdio transport");

        try
        {
            // An empty line is written before stdin is closed. Closing the pipe gives the tool
            // end-of-file, which serves as its signal to shut down.
            if (_stdin != null && _process?.HasExited == false)
            {
                // Close standard input to notify process to end
                await _stdin.WriteLineAsync();
                _stdin.Close();
            }

            // Wait for process to end (maximum 5 seconds)
            if (_process?.HasExited == false)
            {
                // The five-second limit is linked with the caller's token, so cancelling either
                // one leads to a forced kill instead of returning early.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token);

                try
                {
                    await _process.WaitForExitAsync(linkedCts.Token);
                }
                catch (OperationCanceledException)
                {
                    _logger?.LogWarning("Process did not exit gracefully, killing");
                    // Killing the whole tree also ends any children the tool spawned, which a
                    // plain Kill would leave running.
                    _process.Kill(entireProcessTree: true);
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, so callers never see a failure from DisconnectAsync.
            _logger?.LogError(ex, "Error during stdio transport disconnect");
        }
    }

    /// <summary>
    /// Asynchronously release resources
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Interlocked.Exchange makes sure only the first caller disposes; the flag is set before
        // DisconnectAsync, and _disposing lets DisconnectAsync still run its body.
        if (Interlocked.Exchange(ref _isDisposed, 1) == 1)
            return;

        _disposing = true;

        await DisconnectAsync();

        // The streams are disposed after DisconnectAsync, because it still needs stdin to send the
        // closing line.
        _stdin?.Dispose();
        _stdout?.Dispose();

        if (_process != null)
        {
            try
            {
                // This is a second chance to stop the process if DisconnectAsync failed or skipped
                // it; the wait is capped at one second.
                if (!_process.HasExited)
                {
                    _process.Kill(entireProcessTree: true);
                    _process.WaitForExit(1000);
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error killing process during disposal");
            }
        }

        // Completing the channel afterwards ends any pending ReceiveMessagesAsync loops; if the
        // receive loop already completed it, the call has no effect.
        _process?.Dispose();

        // Complete message channel
        _messageChannel.Writer.TryComplete();
    }

    /// <summary>
    /// Runs until stdout ends, the connect token is cancelled, or a read fails. Every exit path
    /// completes the channel so readers are not left waiting.
    /// </summary>
    private async Task ReceiveInBackground(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested && _stdout != null)
            {
                // Read stdout asynchronously (avoid blocking native Win32 pipe wait outside cancellation-token control)
                var line = await _stdout.ReadLineAsync(cancellationToken);
                if (line == null)
                {
                    // Process has exited, standard output ended
                    break;
                }

                _logger?.LogDebug("Stdio received: {Message}", TruncateMessage(line, 500));

                // Trimming only decides whether to skip a line; the original line, leading
                // whitespace included, is what gets forwarded.
                var trimmed = line.TrimStart();
                if (string.IsNullOrWhiteSpace(trimmed) || trimmed.StartsWith("//", StringComparison.Ordinal))
                {
                    continue;
                }

                // Only lines starting with { or [ are forwarded, so banners or log text the tool
                // prints on stdout never reach the JSON consumer.
                if (trimmed[0] is not ('{' or '['))
                {
                    _logger?.LogDebug(
                        "Skipping non-JSON stdio line from provider: {Message}",
                        TruncateMessage(line, 500));
                    continue;
                }

                await _messageChannel.Writer.WriteAsync(line, cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (IOException ex) when (IsExpectedShutdownIOException(ex, cancellationToken))
        {
            _logger?.LogDebug("Stopping stdio receive loop during shutdown: {Message}", ex.Message);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error reading from stdout");
            if (!cancellationToken.IsCancellationRequested)
            {
                // Completing with the exception makes readers' enumeration throw it. On
                // cancellation the channel is instead completed normally in finally.
                _messageChannel.Writer.TryComplete(ex);
            }
        }
        finally
        {
            // TryComplete returns false without effect when the channel was already completed with
            // an error above.
            _messageChannel.Writer.TryComplete();
        }
    }

    private void ThrowIfDisposed()
    {
        if (_isDisposed == 1)
            throw new ObjectDisposedException(nameof(StdioAcpTransport));
    }

    private void EnsureConnected()
    {
        if (!IsConnected)
            throw new InvalidOperationException("Stdio transport is not connected. Call ConnectAsync first.");
    }

    private static string TruncateMessage(string message, int maxLength = 500)
    {
        // Example: a 600-character message becomes its first 500 characters followed by the
        // truncated marker.
        return message.Length > maxLength
            ? message.Substring(0, maxLength) + "... (truncated)"
            : message;
    }

    private bool IsExpectedShutdownIOException(IOException exception, CancellationToken cancellationToken)
    {
        // Because && binds tighter than ||, the socket check is a single clause. A null or exited
        // process, cancellation, or disposal each makes the read error count as expected on its
        // own.
        return cancellationToken.IsCancellationRequested ||
               _process?.HasExited != false ||
               _isDisposed == 1 ||
               exception.InnerException is System.Net.Sockets.SocketException socketException &&
               socketException.SocketErrorCode is System.Net.Sockets.SocketError.OperationAborted or System.Net.Sockets.SocketError.Interrupted;
    }
}
