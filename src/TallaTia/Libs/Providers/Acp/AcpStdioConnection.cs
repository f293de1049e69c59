/*
 * Starts a tool process through CliProcessLauncher and speaks JSON-RPC over its standard input and
 * output. A background read loop, started in the constructor, parses each stdout line and sorts it
 * into an agent request, a notification or a response. Outgoing requests get an increasing numeric
 * id and a TaskCompletionSource in _pending, which the read loop completes. Writes pass through a
 * one-slot semaphore so lines from concurrent senders never interleave. When output ends or
 * reading fails, every pending request fails with one shared exception; DisposeAsync closes stdin,
 * stops the process, cancels the reader and awaits it.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.Acp;

/// <summary>
/// JSON-RPC 2.0 over an ACP tool's stdio, one message a line. Requests the client sends wait for
/// the response with the same id; requests and notifications the agent sends go to the handlers.
/// </summary>
public sealed class AcpStdioConnection : IAsyncDisposable
{
    private readonly Process _process;
    /// <summary>
    /// Keyed by request id: InvokeAsync adds an entry before writing and removes it in its finally,
    /// and the read loop completes it.
    /// </summary>
    private readonly ConcurrentDictionary<long, TaskCompletionSource<JsonElement>> _pending = new();
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private readonly CancellationTokenSource _readerCancellation = new();
    private readonly Task _readerTask;
    private readonly Task<string> _stderrTask;
    /// <summary>
    /// Incremented before use, so the first request id is 1.
    /// </summary>
    private long _nextId;
    /// <summary>
    /// 0 until the first DisposeAsync call swaps it to 1, which makes later calls return at once.
    /// </summary>
    private int _isDisposed;

    private AcpStdioConnection(
        Process process,
        Func<string, JsonElement, CancellationToken, Task<JsonNode?>> requestHandler,
        Func<string, JsonElement, Task> notificationHandler)
    {
        _process = process;
        RequestHandler = requestHandler;
        NotificationHandler = notificationHandler;
        // Standard error is collected on its own from the start, so ReadErrorOutputAsync can await
        // its whole text later.
        _stderrTask = process.StandardError.ReadToEndAsync();
        // The reader runs before any request is sent, so no response can arrive with nobody
        // reading.
        _readerTask = Task.Run(() => ReadLoopAsync(_readerCancellation.Token));
    }

    private Func<string, JsonElement, CancellationToken, Task<JsonNode?>> RequestHandler { get; }

    private Func<string, JsonElement, Task> NotificationHandler { get; }

    public static async Task<AcpStdioConnection> StartAsync(
        ICliProcessOwnershipTracker? processOwnershipTracker,
        string executablePath,
        IEnumerable<string> arguments,
        string? workingDirectory,
        IReadOnlyDictionary<string, string>? environmentVariables,
        Func<string, JsonElement, CancellationToken, Task<JsonNode?>> requestHandler,
        Func<string, JsonElement, Task> notificationHandler)
    {
        var process = await CliProcessLauncher.StartAsync(processOwnershipTracker, executablePath, arguments, workingDirectory, environmentVariables).ConfigureAwait(false);
        return new AcpStdioConnection(process, requestHandler, notificationHandler);
    }

    public async Task<JsonElement> InvokeAsync(string method, object? parameters, TimeSpan? timeout, CancellationToken cancellationToken)
    {
        // Interlocked gives concurrent callers distinct ids.
        var id = Interlocked.Increment(ref _nextId);
        // RunContinuationsAsynchronously keeps the caller's continuation off the read loop's
        // thread, so caller code cannot hold up reading.
        var completion = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Registered before the write so that a fast response already finds its entry.
        _pending[id] = completion;

        try
        {
            var request = new JsonObject
            {
                ["jsonrpc"] = "2.0",
                ["id"] = id,
                ["method"] = method,
                ["params"] = parameters is null ? null : JsonSerializer.SerializeToNode(parameters),
            };
            await WriteAsync(request, cancellationToken).ConfigureAwait(false);

            using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // A null or non-positive timeout means only the caller's token ends the wait.
            if (timeout is { } limit && limit > TimeSpan.Zero)
            {
                timeoutSource.CancelAfter(limit);
            }

            try
            {
                return await completion.Task.WaitAsync(timeoutSource.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                // Cancellation that did not come from the caller's token must be the timeout; with
                // a 30 second limit the message ends "within 00:00:30". The caller's own
                // cancellation passes through unchanged.
                throw new TimeoutException($"ACP method '{method}' got no answer within {timeout}.");
            }
        }
        finally
        {
            // A response arriving after a timeout finds no entry and is dropped by the read loop.
            _pending.TryRemove(id, out _);
        }
    }

    /// <summary>
    /// Carries no id, so nothing waits for an answer; the task ends once the line is written and
    /// flushed.
    /// </summary>
    public Task NotifyAsync(string method, object? parameters, CancellationToken cancellationToken)
    {
        var notification = new JsonObject
        {
            ["jsonrpc"] = "2.0",
            ["method"] = method,
            ["params"] = parameters is null ? null : JsonSerializer.SerializeToNode(parameters),
        };
        return WriteAsync(notification, cancellationToken);
    }

    /// <summary>
    /// The tool's standard error so far, for failure messages; complete once the tool exited.
    /// </summary>
    public async Task<string> ReadErrorOutputAsync(TimeSpan wait)
    {
        // Yields an empty string unless standard error has reached its end within the wait, which
        // happens only once the tool closes it.
        var finished = await Task.WhenAny(_stderrTask, Task.Delay(wait)).ConfigureAwait(false);
        return finished == _stderrTask ? (await _stderrTask.ConfigureAwait(false)).Trim() : string.Empty;
    }

    private async Task WriteAsync(JsonObject message, CancellationToken cancellationToken)
    {
        // ToJsonString writes without indentation, so each message fits on one line.
        var line = message.ToJsonString();
        await _writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await _process.StandardInput.WriteLineAsync(line.AsMemory(), cancellationToken).ConfigureAwait(false);
            await _process.StandardInput.FlushAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    private async Task ReadLoopAsync(CancellationToken cancellationToken)
    {
        Exception? failure = null;
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // Null means the tool closed its output, which ends the loop.
                var line = await _process.StandardOutput.ReadLineAsync(cancellationToken).ConfigureAwait(false);
                if (line is null)
                {
                    break;
                }

                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                JsonElement message;
                try
                {
                    using var document = JsonDocument.Parse(line);
                    // Cloned because the parsed document is disposed at the end of this block.
                    message = document.RootElement.Clone();
                }
                catch (JsonException)
                {
                    // Tools sometimes print log lines on stdout; they are not protocol messages.
                    continue;
                }

                if (message.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                // Both method and id make a request from the agent, method alone a notification,
                // and id alone a response to one of ours.
                var hasMethod = message.TryGetProperty("method", out var methodElement) && methodElement.ValueKind == JsonValueKind.String;
                var hasId = message.TryGetProperty("id", out var idElement) && idElement.ValueKind is JsonValueKind.Number or JsonValueKind.String;
                var parameters = message.TryGetProperty("params", out var paramsElement) ? paramsElement : default;

                if (hasMethod && hasId)
                {
                    // Agent requests run on the thread pool so a slow handler does not stop the
                    // loop from reading responses that handler might itself await.
                    _ = Task.Run(() => AnswerRequestAsync(idElement.Clone(), methodElement.GetString()!, parameters, cancellationToken), cancellationToken);
                }
                else if (hasMethod)
                {
                    // Notifications are awaited inline, so they are handled one at a time in
                    // arrival order.
                    await NotificationHandler(methodElement.GetString()!, parameters).ConfigureAwait(false);
                }
                else if (hasId && idElement.ValueKind == JsonValueKind.Number && idElement.TryGetInt64(out var id)
                         && _pending.TryGetValue(id, out var completion))
                {
                    // Only numeric ids with a pending entry reach here; an error object fails the
                    // waiting call with AcpRemoteException.
                    if (message.TryGetProperty("error", out var error) && error.ValueKind == JsonValueKind.Object)
                    {
                        var errorMessage = error.TryGetProperty("message", out var messageElement) ? messageElement.GetString() : error.GetRawText();
                        // A missing or non-integer code becomes 0.
                        var code = error.TryGetProperty("code", out var codeElement) && codeElement.TryGetInt32(out var parsedCode) ? parsedCode : 0;
                        completion.TrySetException(new AcpRemoteException(code, errorMessage ?? "ACP error"));
                    }
                    else
                    {
                        // Without a result property the caller gets a default JsonElement whose
                        // ValueKind is Undefined.
                        completion.TrySetResult(message.TryGetProperty("result", out var result) ? result : default);
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            // Cancellation leaves failure null, so disposal also fails pending calls with
            // AcpConnectionClosedException.
            failure = exception;
        }

        // The tool closed its output: nothing pending can be answered any more.
        var stderr = await ReadErrorOutputAsync(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
        var closed = failure ?? new AcpConnectionClosedException(string.IsNullOrEmpty(stderr)
            ? "The ACP tool closed its output."
            : $"The ACP tool closed its output: {stderr}");
        // Entries stay in the dictionary; each waiting InvokeAsync removes its own in its finally.
        foreach (var completion in _pending.Values)
        {
            completion.TrySetException(closed);
        }
    }

    /// <summary>
    /// Runs the request handler and always answers, with the result or with an error built from the
    /// thrown exception.
    /// </summary>
    private async Task AnswerRequestAsync(JsonElement id, string method, JsonElement parameters, CancellationToken cancellationToken)
    {
        JsonObject response;
        try
        {
            var result = await RequestHandler(method, parameters, cancellationToken).ConfigureAwait(false);
            // The id is copied from its raw JSON, so a string or number id goes back exactly as
            // the agent sent it.
            response = new JsonObject
            {
                ["jsonrpc"] = "2.0",
                ["id"] = JsonNode.Parse(id.GetRawText()),
                ["result"] = result,
            };
        }
        catch (Exception exception)
        {
            // NotSupportedException maps to the JSON-RPC "method not found" code -32601 and any
            // other exception to "internal error" -32603.
            response = new JsonObject
            {
                ["jsonrpc"] = "2.0",
                ["id"] = JsonNode.Parse(id.GetRawText()),
                ["error"] = new JsonObject
                {
                    ["code"] = exception is NotSupportedException ? -32601 : -32603,
                    ["message"] = exception.Message,
                },
            };
        }

        try
        {
            await WriteAsync(response, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or ObjectDisposedException or OperationCanceledException)
        {
            // The tool is gone; there is nobody left to answer.
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Only the first call does the shutdown work.
        if (Interlocked.Exchange(ref _isDisposed, 1) != 0)
        {
            return;
        }

        try
        {
            // Closing stdin lets the tool see the end of input before StopAsync gives it two
            // seconds.
            _process.StandardInput.Close();
        }
        catch (Exception exception) when (exception is IOException or InvalidOperationException)
        {
        }

        await CliProcessLauncher.StopAsync(_process, TimeSpan.FromSeconds(2)).ConfigureAwait(false);
        // Cancelled after the stop, so the read loop ends through end of stream or this
        // cancellation, either way failing anything still pending.
        _readerCancellation.Cancel();
        try
        {
            await _readerTask.ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }

        _readerCancellation.Dispose();
        _writeLock.Dispose();
        _process.Dispose();
    }
}

/// <summary>
/// Carries the code from the error object of a JSON-RPC response, or 0 when there was none.
/// </summary>
public sealed class AcpRemoteException(int code, string message) : Exception(message)
{
    public int Code { get; } = code;
}

/// <summary>
/// Used for calls still pending when the tool's output ended, with its standard error appended when
/// available.
/// </summary>
public sealed class AcpConnectionClosedException(string message) : Exception(message);
