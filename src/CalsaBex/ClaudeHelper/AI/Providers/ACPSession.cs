/*
 * Wraps one agent session: the host side sends prompts and model or mode changes through the agent
 * client, and the agent calls back into the same object to report updates, ask for permission,
 * read or write files, and run terminal commands. Each update is put in a queue, and a semaphore
 * is released once per item; ReceiveUpdatesAsync drains that queue while OnSessionUpdate is raised
 * for each update. Terminals are child processes kept under a numeric id in three maps that hold
 * the process, the captured output and the output limit. Disposal runs once and releases manager
 * state, the client, the terminals and the agent process, in that order.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AcpImp;
using ImageContentBlock = CalsaBex.ClaudeHelper.AcpImp.ImageContentBlock;
using TextContentBlock = CalsaBex.ClaudeHelper.AcpImp.TextContentBlock;
using CalsaBex.ClaudeHelper.Utils;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Represents an active ACP session implementing IAcpAgentCallback for handling agent requests
/// </summary>
public sealed class ACPSession : IACPSession, IAcpAgentCallback
{
    private readonly IAcpAgentClient _agentClient;
    private readonly Process _process;
    private readonly ILogger<ACPSession> _logger;
    private readonly Func<ACPSessionReleaseReason, ValueTask>? _managerCleanupCallback;
    /// <summary>
    /// Filled by EnqueueNotification and drained by ReceiveUpdatesAsync; _notificationSignal's
    /// count tracks how many items are waiting here.
    /// </summary>
    private readonly ConcurrentQueue<SessionNotification> _notificationQueue;
    private readonly SemaphoreSlim _notificationSignal;
    /// <summary>
    /// The three terminal maps share one key, the id from CreateTerminalAsync; all three are filled
    /// together when a terminal starts and emptied together when it is released.
    /// </summary>
    private readonly ConcurrentDictionary<string, Process> _terminals = new();
    private readonly ConcurrentDictionary<string, StringBuilder> _terminalOutputs = new();
    private readonly ConcurrentDictionary<string, ulong> _terminalByteLimits = new();
    /// <summary>
    /// Separate one-slot locks stop two concurrent Ensure calls from both seeing a stale current id
    /// and sending the change twice.
    /// </summary>
    private readonly SemaphoreSlim _modelStateLock = new(1, 1);
    private readonly SemaphoreSlim _modeStateLock = new(1, 1);

    /// <summary>
    /// Incremented before use, so the first terminal id is "1", the next "2", and so on across the
    /// session's life.
    /// </summary>
    private int _nextTerminalId;
    private string? _sessionId;
    private SessionModelState? _modelState;
    private SessionModeState? _modeState;
    /// <summary>
    /// 0 while live, 1 after disposal; it is switched with Interlocked.Exchange so that only the
    /// first DisposeAsync call does the cleanup.
    /// </summary>
    private int _isDisposed;

    /// <summary>
    /// Returns an empty string rather than null until a session id has been set.
    /// </summary>
    public string SessionId => _sessionId ?? string.Empty;

    public string OrleansSessionId { get; }
    public int Port { get; init; }
    public Process Process => _process;
    public string WorkingDirectory { get; init; }
    public DateTime CreatedAt { get; init; }
    /// <summary>
    /// A session built without its own process (process null) counts as active for as long as it is
    /// not disposed.
    /// </summary>
    public bool IsActive => _isDisposed == 0 && (_process is null || !_process.HasExited);
    public SessionModelState? ModelState => _modelState;
    public SessionModeState? ModeState => _modeState;

    /// <summary>
    /// Event fired when session update is received
    /// </summary>
    public event Func<SessionNotification, Task>? OnSessionUpdate;

    /// <summary>
    /// Only agentClient is null-checked; the other arguments are stored as given, and the cleanup
    /// callback, if present, runs first during disposal.
    /// </summary>
    internal ACPSession(
        IAcpAgentClient agentClient,
        string sessionId,
        string orleansSessionId,
        int port,
        Process process,
        string workingDirectory,
        ILogger<ACPSession> logger,
        Func<ACPSessionReleaseReason, ValueTask>? managerCleanupCallback = null)
    {
        _agentClient = agentClient ?? throw new ArgumentNullException(nameof(agentClient));
        _sessionId = sessionId;
        OrleansSessionId = orleansSessionId;
        _process = process;
        _logger = logger;
        _managerCleanupCallback = managerCleanupCallback;
        _notificationQueue = new ConcurrentQueue<SessionNotification>();
        _notificationSignal = new SemaphoreSlim(0);
        Port = port;
        WorkingDirectory = workingDirectory;
        CreatedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// A session whose agent process belongs to the transport, not to the session.
    /// </summary>
    internal ACPSession(IAcpAgentClient agentClient, string? workingDirectory, ILogger<ACPSession> logger)
        : this(agentClient, string.Empty, string.Empty, 0, null!, workingDirectory ?? string.Empty, logger)
    {
    }

    internal void SetSessionId(string sessionId)
    {
        _sessionId = sessionId;
    }

    internal void SetModelState(SessionModelState modelState)
    {
        _modelState = modelState;
    }

    internal void SetModeState(SessionModeState modeState)
    {
        _modeState = modeState;
    }

    /// <summary>
    /// A blank modelId is treated as "no preference" and returns at once without checking the
    /// session; otherwise the agent is called only when the id differs from the cached current
    /// model.
    /// </summary>
    public async Task EnsureSessionModelAsync(string modelId, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();

        if (string.IsNullOrWhiteSpace(modelId))
        {
            return;
        }

        if (string.IsNullOrEmpty(_sessionId))
        {
            throw new InvalidOperationException("No active session. Session not created yet.");
        }

        await _modelStateLock.WaitAsync(cancellationToken);
        try
        {
            // Ordinal comparison, so "Model-A" and "model-a" count as different and trigger a set
            // request.
            if (string.Equals(_modelState?.CurrentModelId, modelId, StringComparison.Ordinal))
            {
                _logger.LogDebug("ACP session {SessionId} already uses model {ModelId}", _sessionId, modelId);
                return;
            }

            _logger.LogInformation("Setting ACP session {SessionId} model to {ModelId}", _sessionId, modelId);
            await _agentClient.SetSessionModelAsync(
                new SetSessionModelRequest
                {
                    SessionId = _sessionId!,
                    ModelId = modelId
                },
                cancellationToken);

            // The cache is updated only after the agent call returns, so an exception leaves the
            // previous current id in place; with no earlier state, a new one starts with an empty
            // list of available models.
            _modelState = _modelState is null
                ? new SessionModelState
                {
                    CurrentModelId = modelId,
                    AvailableModels = Array.Empty<ModelInfo>()
                }
                : _modelState.Value with { CurrentModelId = modelId };
        }
        finally
        {
            _modelStateLock.Release();
        }
    }

    /// <summary>
    /// Mirrors EnsureSessionModelAsync for modes: a blank id is a no-op, an equal cached id skips
    /// the call, and the cache changes only after the agent accepts the request.
    /// </summary>
    public async Task EnsureSessionModeAsync(string modeId, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();

        if (string.IsNullOrWhiteSpace(modeId))
        {
            return;
        }

        if (string.IsNullOrEmpty(_sessionId))
        {
            throw new InvalidOperationException("No active session. Session not created yet.");
        }

        await _modeStateLock.WaitAsync(cancellationToken);
        try
        {
            if (string.Equals(_modeState?.CurrentModeId, modeId, StringComparison.Ordinal))
            {
                _logger.LogDebug("ACP session {SessionId} already uses mode {ModeId}", _sessionId, modeId);
                return;
            }

            _logger.LogInformation("Setting ACP session {SessionId} mode to {ModeId}", _sessionId, modeId);
            await _agentClient.SetSessionModeAsync(
                new SetSessionModeRequest
                {
                    SessionId = _sessionId!,
                    ModeId = modeId
                },
                cancellationToken);

            _modeState = _modeState is null
                ? new SessionModeState
                {
                    CurrentModeId = modeId,
                    AvailableModes = Array.Empty<SessionMode>()
                }
                : _modeState.Value with { CurrentModeId = modeId };
        }
        finally
        {
            _modeStateLock.Release();
        }
    }

    /// <summary>
    /// Sends a prompt to the agent and waits for completion
    /// </summary>
    public async Task<PromptResponse> SendPromptAsync(string prompt, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();

        if (string.IsNullOrEmpty(_sessionId))
        {
            throw new InvalidOperationException("No active session. Session not created yet.");
        }

        _logger.LogInformation("Sending prompt to session {SessionId}", _sessionId);

        // The prompt is sent as a single text block; an empty string is passed through unchanged.
        var request = new PromptRequest
        {
            SessionId = _sessionId,
            Prompt =
            [
                new TextContentBlock { Text = prompt }
            ]
        };

        var response = await _agentClient.PromptAsync(request, cancellationToken);

        // If the prompt completed with EndTurn, broadcast completion event
        if (response.StopReason == StopReason.EndTurn)
        {
            EnqueueNotification(new SessionNotification
            {
                SessionId = _sessionId,
                Update = new PromptCompletedSessionUpdate
                {
                    StopReason = response.StopReason
                }
            });
        }

        return response;
    }

    /// <summary>
    /// Reads session updates in real-time
    /// </summary>
    public async IAsyncEnumerable<SessionNotification> ReceiveUpdatesAsync([EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ThrowIfDisposed();

        // Each wait consumes one release made by EnqueueNotification, so one dequeue follows each
        // wait; cancellation makes WaitAsync throw and ends enumeration with
        // OperationCanceledException.
        while (!cancellationToken.IsCancellationRequested && _isDisposed == 0)
        {
            await _notificationSignal.WaitAsync(cancellationToken);
            if (_notificationQueue.TryDequeue(out var notification))
            {
                yield return notification;
            }
        }
    }

    /// <summary>
    /// Enqueues a notification and fires the event
    /// </summary>
    private void EnqueueNotification(SessionNotification notification)
    {
        // Enqueue before Release so that a woken reader always finds the item; the reverse order
        // could let TryDequeue run on an empty queue.
        _notificationQueue.Enqueue(notification);
        _notificationSignal.Release();
        // The handler's Task is not awaited, so the caller (the agent callback or SendPromptAsync)
        // continues without waiting for subscribers.
        OnSessionUpdate?.Invoke(notification);
    }

    /// <summary>
    /// Gets the agent client (exposed for ACPSessionManager to dispose it)
    /// </summary>
    internal IAcpAgentClient AgentClient => _agentClient;

    public ValueTask DisposeAsync()
    {
        return DisposeAsync(ACPSessionReleaseReason.SessionDispose);
    }

    internal async ValueTask DisposeAsync(ACPSessionReleaseReason releaseReason)
    {
        // Marks the session disposed before any cleanup, so callbacks arriving during teardown hit
        // ThrowIfDisposed, and a second or concurrent call returns at once.
        if (Interlocked.Exchange(ref _isDisposed, 1) != 0)
        {
            return;
        }

        _logger.LogDebug("Disposing ACPSession {SessionId} via {ReleaseReason}", _sessionId, releaseReason);

        // The manager's callback runs first and gets the release reason; its failure is logged and
        // does not stop the remaining cleanup.
        if (_managerCleanupCallback is not null)
        {
            try
            {
                await _managerCleanupCallback(releaseReason);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error releasing manager-owned state for session {SessionId}", _sessionId);
            }
        }

        // Each of these steps catches and logs its own errors, so a failure in one does not skip
        // the later ones.
        await DisposeAgentClientAsync();
        await DisposeTerminalResourcesAsync();
        await DisposeManagedProcessAsync();

        try
        {
            // Clearing the event drops every subscriber, so notifications queued or raised after
            // this point go nowhere.
            OnSessionUpdate = null;
            _notificationQueue.Clear();
            _notificationSignal.Dispose();
            _modelStateLock.Dispose();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error releasing notification resources for session {SessionId}", _sessionId);
        }
    }

    private async Task DisposeAgentClientAsync()
    {
        try
        {
            // Async disposal is preferred when the client offers both interfaces; a client that
            // offers neither is left as is.
            if (_agentClient is IAsyncDisposable asyncDisposable)
            {
                await asyncDisposable.DisposeAsync();
            }
            else if (_agentClient is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error disposing agent client for session {SessionId}", _sessionId);
        }
    }

    private async Task DisposeTerminalResourcesAsync()
    {
        // Iterates a snapshot so entries can be removed from the live map inside the loop.
        foreach (var (terminalId, process) in _terminals.ToArray())
        {
            _terminals.TryRemove(terminalId, out _);
            _terminalOutputs.TryRemove(terminalId, out _);
            _terminalByteLimits.TryRemove(terminalId, out _);

            await ReleaseTerminalProcessAsync(terminalId, process, CancellationToken.None);
        }

        // Clears again after the loop because a reader task's GetOrAdd can re-create an output or
        // limit entry for an id that was just removed.
        _terminalOutputs.Clear();
        _terminalByteLimits.Clear();
    }

    private async Task DisposeManagedProcessAsync()
    {
        // Null for sessions built with the transport-owned constructor, whose process is not this
        // object's to stop.
        if (_process is null)
        {
            return;
        }

        try
        {
            if (!_process.HasExited)
            {
                // First asks the process to close, waits up to 5 seconds, then kills the whole
                // tree and waits up to another 5 seconds; the handle is disposed in every case.
                _process.CloseMainWindow();
                if (!_process.WaitForExit(5000))
                {
                    _logger.LogWarning("Process {Pid} did not exit gracefully, killing", _process.Id);
                    _process.Kill(entireProcessTree: true);
                    _process.WaitForExit(5000);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error stopping process for session {SessionId}", _sessionId);
        }
        finally
        {
            try
            {
                _process.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error disposing process handle for session {SessionId}", _sessionId);
            }
        }
    }

    /// <summary>
    /// Shared by ReleaseTerminalAsync and disposal: kills the process tree if it is still running,
    /// waits for exit, and disposes the handle even if the kill or wait throws.
    /// </summary>
    private async Task ReleaseTerminalProcessAsync(string terminalId, Process process, CancellationToken cancellationToken)
    {
        try
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
                await process.WaitForExitAsync(cancellationToken);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error stopping terminal {TerminalId} for session {SessionId}", terminalId, _sessionId);
        }
        finally
        {
            try
            {
                process.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error disposing terminal {TerminalId} for session {SessionId}", terminalId, _sessionId);
            }
        }
    }

    private void ThrowIfDisposed()
    {
        if (_isDisposed != 0)
        {
            throw new ObjectDisposedException(nameof(ACPSession));
        }
    }

    #region IAcpAgentCallback Implementation

    /// <summary>
    /// Handles permission requests from the agent (auto-approve for now)
    /// </summary>
    public ValueTask<RequestPermissionResponse> RequestPermissionAsync(
        RequestPermissionRequest request,
        CancellationToken cancellationToken = default)
    {
        // Every request is answered with an allow choice; the order of preference is AllowAlways,
        // then AllowOnce, then the first option listed, then the literal "allow" when the list is
        // empty.
        ThrowIfDisposed();

        // Auto-approve AllowAlways if present, otherwise AllowOnce
        var allowAlwaysOption = request.Options.FirstOrDefault(o => o.Kind == PermissionOptionKind.AllowAlways);
        if (allowAlwaysOption?.OptionId is not null)
        {
            return ValueTask.FromResult(new RequestPermissionResponse
            {
                Outcome = new SelectedRequestPermissionOutcome { OptionId = allowAlwaysOption.OptionId }
            });
        }

        var allowOnceOption = request.Options.FirstOrDefault(o => o.Kind == PermissionOptionKind.AllowOnce);
        var optionId = allowOnceOption?.OptionId
            ?? request.Options.FirstOrDefault()?.OptionId
            ?? "allow";

        var response = new RequestPermissionResponse
        {
            Outcome = new SelectedRequestPermissionOutcome { OptionId = optionId }
        };

        return ValueTask.FromResult(response);
    }

    /// <summary>
    /// Handles session update notifications from the agent
    /// </summary>
    public ValueTask SessionNotificationAsync(
        SessionNotification notification,
        CancellationToken cancellationToken = default)
    {
        // Throws once disposed, so updates that arrive after teardown are not queued.
        ThrowIfDisposed();

        EnqueueNotification(notification);

        return default;
    }

    /// <summary>
    /// Handles writing text files (from agent to client)
    /// </summary>
    public async ValueTask<WriteTextFileResponse> WriteTextFileAsync(
        WriteTextFileRequest request,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        _logger.LogInformation("Writing text file: {Path}", request.Path);

        try
        {
            // Missing parent folders are created first; a bare file name has no directory part and
            // writes into the process's current directory.
            var directory = Path.GetDirectoryName(request.Path);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Overwrites any existing file; errors are logged and rethrown so the agent receives
            // the failure.
            await File.WriteAllTextAsync(request.Path, request.Content, cancellationToken);
            _logger.LogDebug("Successfully wrote text file: {Path}", request.Path);

            return new WriteTextFileResponse();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error writing text file: {Path}", request.Path);
            throw;
        }
    }

    /// <summary>
    /// Handles reading text files (from client to agent)
    /// </summary>
    public async ValueTask<ReadTextFileResponse> ReadTextFileAsync(
        ReadTextFileRequest request,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        _logger.LogInformation("Reading text file: {Path}", request.Path);

        try
        {
            if (!File.Exists(request.Path))
            {
                throw new FileNotFoundException($"File not found: {request.Path}");
            }

            var lines = await File.ReadAllLinesAsync(request.Path, cancellationToken);
            var startIndex = request.Line.HasValue ? (int)request.Line.Value : 0;

            // Handle optional line range
            if (startIndex > 0)
            {
                if (startIndex >= lines.Length)
                {
                    return new ReadTextFileResponse { Content = string.Empty };
                }
                lines = lines.Skip(startIndex).ToArray();
            }

            if (request.Limit.HasValue)
            {
                var limit = (int)request.Limit.Value;
                lines = lines.Take(limit).ToArray();
            }

            // Lines are rejoined with '\n' whatever the file's own line endings were, and the
            // logged size is a character count.
            var content = string.Join('\n', lines);
            _logger.LogDebug("Successfully read text file: {Path} ({Bytes} bytes)", request.Path, content.Length);

            return new ReadTextFileResponse { Content = content };
        }
        catch (FileNotFoundException)
        {
            _logger.LogWarning("File not found: {Path}", request.Path);
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error reading text file: {Path}", request.Path);
            throw;
        }
    }

    /// <summary>
    /// Handles creating terminal processes
    /// </summary>
    public ValueTask<CreateTerminalResponse> CreateTerminalAsync(
        CreateTerminalRequest request,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        // The id is taken before the process starts, so a failed start still consumes a number.
        var terminalId = Interlocked.Increment(ref _nextTerminalId).ToString();

        _logger.LogInformation("Creating terminal {TerminalId}: {Command} {Args}", terminalId, request.Command, CommandUtil.SerializeArguments(request.Args));

        try
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = request.Command,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            // Arguments go through the argument list, not a single string, so each one reaches the
            // process as a separate argument.
            CommandUtil.ApplyArgumentList(startInfo, request.Args);

            if (!string.IsNullOrEmpty(request.Cwd))
            {
                startInfo.WorkingDirectory = request.Cwd;
            }

            // Environment entries are applied in order, so a later duplicate name overwrites an
            // earlier one.
            foreach (var envVar in request.Env)
            {
                startInfo.Environment[envVar.Name] = envVar.Value;
            }

            var process = Process.Start(startInfo);
            if (process is null)
            {
                throw new InvalidOperationException($"Failed to start process: {request.Command}");
            }

            // The maps are filled before the readers start so that their GetOrAdd calls find this
            // buffer and limit rather than creating defaults; a null OutputByteLimit means no
            // limit.
            _terminals[terminalId] = process;
            _terminalOutputs[terminalId] = new StringBuilder();
            _terminalByteLimits[terminalId] = request.OutputByteLimit ?? ulong.MaxValue;

            // Capture output asynchronously
            _ = Task.Run(() => ReadOutputAsync(terminalId, process, process.StandardOutput, false));
            _ = Task.Run(() => ReadOutputAsync(terminalId, process, process.StandardError, true));

            _logger.LogDebug("Created terminal {TerminalId} with PID {Pid}", terminalId, process.Id);

            return ValueTask.FromResult(new CreateTerminalResponse
            {
                TerminalId = terminalId
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating terminal: {Command}", request.Command);
            throw;
        }
    }

    /// <summary>
    /// Reads output from terminal process
    /// </summary>
    private async Task ReadOutputAsync(string terminalId, Process process, StreamReader reader, bool isStdErr)
    {
        // Defaults cover a reader that starts after the terminal's entries have been removed.
        var outputBuffer = _terminalOutputs.GetOrAdd(terminalId, _ => new StringBuilder());
        var byteLimit = _terminalByteLimits.GetOrAdd(terminalId, ulong.MaxValue);

        try
        {
            var buffer = new char[4096];
            // Each reader keeps its own running total, so the limit is applied to stdout and
            // stderr separately, counted in characters read.
            ulong totalBytes = 0;
            int bytesRead;

            while ((bytesRead = await reader.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                // For example with a limit of 10 and 8 already kept, a read of 4 keeps 2 and sets
                // the total to 10; every later read keeps nothing but the loop still drains the
                // stream until it ends.
                if (totalBytes + (ulong)bytesRead > byteLimit)
                {
                    var remaining = byteLimit - totalBytes;
                    if (remaining > 0)
                    {
                        // The buffer itself is the lock object, shared with the other reader and
                        // with TerminalOutputAsync, because StringBuilder is not thread-safe.
                        lock (outputBuffer)
                        {
                            outputBuffer.Append(buffer, 0, (int)remaining);
                        }
                    }
                    totalBytes = byteLimit;
                    continue;
                }

                lock (outputBuffer)
                {
                    outputBuffer.Append(buffer, 0, bytesRead);
                }
                totalBytes += (ulong)bytesRead;
            }
        }
        catch (Exception ex)
        {
            // Read errors end this reader quietly; whatever output has already been collected
            // stays available.
            _logger.LogWarning(ex, "Error reading output for terminal {TerminalId}", terminalId);
        }
    }

    /// <summary>
    /// Handles getting terminal output
    /// </summary>
    public ValueTask<TerminalOutputResponse> TerminalOutputAsync(
        TerminalOutputRequest request,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        _logger.LogDebug("Getting output for terminal {TerminalId}", request.TerminalId);

        if (!_terminals.TryGetValue(request.TerminalId, out var process))
        {
            throw new ArgumentException($"Terminal not found: {request.TerminalId}");
        }

        if (!_terminalOutputs.TryGetValue(request.TerminalId, out var outputBuffer))
        {
            throw new ArgumentException($"Output buffer not found for terminal: {request.TerminalId}");
        }

        if (!_terminalByteLimits.TryGetValue(request.TerminalId, out var byteLimit))
        {
            byteLimit = ulong.MaxValue;
        }

        string output;
        // The snapshot is taken under the same lock the readers use, so the text never reflects a
        // half-finished append.
        lock (outputBuffer)
        {
            output = outputBuffer.ToString();
        }
        // Reported as truncated when the text has reached the limit, for example exactly 10
        // characters against a limit of 10; an unlimited terminal is never reported as truncated.
        var truncated = (ulong)output.Length >= byteLimit && byteLimit != ulong.MaxValue;

        TerminalExitStatus? exitStatus = null;
        // Exit status is included only once the process has ended; while it runs the response
        // carries output only.
        if (process.HasExited)
        {
            exitStatus = new TerminalExitStatus
            {
                ExitCode = (uint)(process.ExitCode >= 0 ? process.ExitCode : 256 + process.ExitCode)
            };
        }

        _logger.LogDebug("Returning {Bytes} bytes for terminal {TerminalId} (Truncated: {Truncated})",
            output.Length, request.TerminalId, truncated);

        return ValueTask.FromResult(new TerminalOutputResponse
        {
            Output = output,
            Truncated = truncated,
            ExitStatus = exitStatus
        });
    }

    /// <summary>
    /// Handles releasing terminal process
    /// </summary>
    public async ValueTask<ReleaseTerminalResponse> ReleaseTerminalAsync(
        ReleaseTerminalRequest request,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        _logger.LogInformation("Releasing terminal {TerminalId}", request.TerminalId);

        // Removing the entry first makes later output, wait and kill requests for this id fail
        // with ArgumentException while the process is being stopped.
        if (!_terminals.TryRemove(request.TerminalId, out var process))
        {
            throw new ArgumentException($"Terminal not found: {request.TerminalId}");
        }

        _terminalOutputs.TryRemove(request.TerminalId, out _);
        _terminalByteLimits.TryRemove(request.TerminalId, out _);

        // The caller's token can cancel the wait for exit, but the handle is still disposed in the
        // finally block.
        await ReleaseTerminalProcessAsync(request.TerminalId, process, cancellationToken);

        _logger.LogDebug("Released terminal {TerminalId}", request.TerminalId);

        return new ReleaseTerminalResponse();
    }

    /// <summary>
    /// Handles waiting for terminal to exit
    /// </summary>
    public async ValueTask<WaitForTerminalExitResponse> WaitForTerminalExitAsync(
        WaitForTerminalExitRequest request,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        _logger.LogDebug("Waiting for terminal {TerminalId} to exit", request.TerminalId);

        if (!_terminals.TryGetValue(request.TerminalId, out var process))
        {
            throw new ArgumentException($"Terminal not found: {request.TerminalId}");
        }

        try
        {
            await process.WaitForExitAsync(cancellationToken);
            // Same mapping as TerminalOutputAsync: a code of -1 is reported as 255, non-negative
            // codes as they are.
            var exitCode = process.ExitCode >= 0 ? (uint)process.ExitCode : (uint)(256 + process.ExitCode);

            _logger.LogDebug("Terminal {TerminalId} exited with code {ExitCode}", request.TerminalId, exitCode);

            return new WaitForTerminalExitResponse
            {
                ExitCode = exitCode
            };
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("Wait for terminal {TerminalId} was cancelled", request.TerminalId);
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error waiting for terminal {TerminalId} to exit", request.TerminalId);
            throw;
        }
    }

    /// <summary>
    /// Handles killing a terminal command without releasing it
    /// </summary>
    public ValueTask<KillTerminalCommandResponse> KillTerminalCommandAsync(
        KillTerminalCommandRequest request,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        _logger.LogDebug("Killing terminal {TerminalId}", request.TerminalId);

        if (!_terminals.TryGetValue(request.TerminalId, out var process))
        {
            throw new ArgumentException($"Terminal not found: {request.TerminalId}");
        }

        // Unlike ReleaseTerminalAsync, the entries stay in place, so output and exit status can
        // still be read after the kill.
        try
        {
            if (!process.HasExited)
            {
                // Kill does not wait for exit; callers that need the final code use
                // WaitForTerminalExitAsync.
                process.Kill(entireProcessTree: true);
                _logger.LogDebug("Killed terminal {TerminalId}", request.TerminalId);
            }
            else
            {
                _logger.LogDebug("Terminal {TerminalId} already exited", request.TerminalId);
            }

            return ValueTask.FromResult(new KillTerminalCommandResponse());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error killing terminal {TerminalId}", request.TerminalId);
            throw;
        }
    }

    /// <summary>
    /// Handles extension requests (not implemented)
    /// </summary>
    public ValueTask<JsonElement> ExtMethodAsync(
        string method,
        JsonElement request,
        CancellationToken cancellationToken = default)
    {
        // Every extension method name is answered with NotImplementedException, disposed or not
        // after the check.
        ThrowIfDisposed();
        throw new NotImplementedException($"ExtMethod '{method}' is not implemented.");
    }

    /// <summary>
    /// Handles extension notifications (no-op by default)
    /// </summary>
    public ValueTask ExtNotificationAsync(
        string method,
        JsonElement notification,
        CancellationToken cancellationToken = default)
    {
        // Extension notifications are accepted and ignored whatever their method name.
        ThrowIfDisposed();
        return default;
    }

    #endregion
}
