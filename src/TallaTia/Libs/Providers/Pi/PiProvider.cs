/*
 * Runs pi as a child process that speaks its JSON-lines RPC protocol, and turns its output into a
 * stream of CliMessages. ExecuteAsync starts the process, sends get_state and then prompt, and
 * yields the messages that a background PiRun reader writes into an unbounded channel. PiRun owns
 * the stdin writer, shared under one semaphore by the prompt, steering commands and answers to
 * pi's questions, and it tracks pending steers by command id. The reader stops after agent_end or
 * a refused command, or reports an error if pi exits first. Afterwards ExecuteAsync rejects
 * unanswered steers, cancels the reader and stops the process.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Core.Transport;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.Pi;

/// <summary>
/// Runs pi in RPC mode ("pi --mode rpc"): commands go in as JSON lines on stdin ("get_state",
/// "prompt", "steer", "extension_ui_response") and pi's events come out as JSON lines. The events
/// are normalized into <see cref="CliMessage"/>s: "session.started" / "session.resumed"
/// (session_id, resumeMode), "assistant" and "assistant.thought" (text, delta), "tool_call" /
/// "tool_call_update", "extension_ui_request" (the raw request), "error" (error) and, last,
/// "terminal.completed" (session_id, usage).
/// </summary>
public sealed class PiProvider : ICliProvider<PiOptions>
{
    public const string DefaultExecutable = "pi";

    private readonly IRuntimeEnvironmentResolver? _runtimeEnvironmentResolver;
    private readonly string _pingExecutable;
    private readonly ICliProcessOwnershipTracker? _processOwnershipTracker;

    public PiProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string pingExecutable = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
    {
        _runtimeEnvironmentResolver = runtimeEnvironmentResolver;
        _pingExecutable = pingExecutable;
        _processOwnershipTracker = processOwnershipTracker;
    }

    /// <summary>
    /// The arguments always start with "--mode rpc"; blank values are dropped and the rest are
    /// trimmed. --no-session suppresses --session, and --no-tools suppresses --no-builtin-tools.
    /// Example: Model " m " with NoSession gives --mode rpc --model m --no-session. ExtraArguments
    /// go last, untrimmed.
    /// </summary>
    public static IReadOnlyList<string> BuildArguments(PiOptions options)
    {
        var arguments = new List<string> { "--mode", "rpc" };
        AddValue(arguments, "--provider", options.Provider);
        AddValue(arguments, "--model", options.Model);
        AddValue(arguments, "--thinking", options.Thinking);
        AddValue(arguments, "--session-dir", options.SessionDirectory);
        if (options.NoSession)
        {
            arguments.Add("--no-session");
        }
        else
        {
            AddValue(arguments, "--session", options.SessionId);
        }

        if (options.DisableAllTools)
        {
            arguments.Add("--no-tools");
        }
        else if (options.DisableBuiltinTools)
        {
            arguments.Add("--no-builtin-tools");
        }

        arguments.AddRange(options.ExtraArguments);
        return arguments;
    }

    public async IAsyncEnumerable<CliMessage> ExecuteAsync(
        PiOptions options,
        string prompt,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);

        var environment = await CliEnvironment.ResolveAsync(_runtimeEnvironmentResolver, options.EnvironmentVariables, cancellationToken).ConfigureAwait(false);
        using var process = await CliProcessLauncher.StartAsync(_processOwnershipTracker, options.ExecutablePath, BuildArguments(options), options.WorkingDirectory, environment).ConfigureAwait(false);
        // Stderr is drained from the start so the pipe cannot fill up. It uses no token because
        // its text is needed for the error when pi exits early.
        var stderrTask = process.StandardError.ReadToEndAsync(CancellationToken.None);
        var run = new PiRun(process, options);
        // SingleReader matches the single consumer loop below. Because the channel is unbounded,
        // the reader never waits on a slow consumer.
        var channel = Channel.CreateUnbounded<CliMessage>(new UnboundedChannelOptions { SingleReader = true });
        // The linked source lets the finally block stop the reader even when the caller's token is
        // never cancelled.
        using var runCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The reader runs on its own task, at the same time as the sends below and the consumer
        // loop.
        var readTask = Task.Run(() => run.ReadEventsAsync(channel.Writer, stderrTask, runCancellation.Token), CancellationToken.None);
        // Steering is attached once the reader runs, so responses to steers can be matched.
        options.Steering?.Attach(run.SteerAsync);

        try
        {
            // get_state is sent first. Its response, with id "state", supplies the session id
            // stamped on later messages.
            await run.SendAsync(new JsonObject { ["id"] = "state", ["type"] = "get_state" }, cancellationToken).ConfigureAwait(false);
            var command = new JsonObject { ["id"] = "prompt", ["type"] = "prompt", ["message"] = prompt };
            // Each image travels base64-encoded with its MIME type. The "images" field is left out
            // when there are none.
            if (options.Images.Count > 0)
            {
                command["images"] = new JsonArray(options.Images
                    .Select(image => (JsonNode)new JsonObject
                    {
                        ["type"] = "image",
                        ["data"] = Convert.ToBase64String(image.Data.Span),
                        ["mimeType"] = image.MediaType,
                    })
                    .ToArray());
            }

            await run.SendAsync(command, cancellationToken).ConfigureAwait(false);

            // The loop ends when the reader completes the channel: after a terminal event, an
            // error or cancellation.
            await foreach (var message in channel.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
            {
                yield return message;
            }
        }
        finally
        {
            // Order matters. Detaching first stops new steers, RejectPendingSteers marks the run
            // completed and reports each unanswered steer as Rejected, then the reader is
            // cancelled and awaited before the process is stopped.
            options.Steering?.Detach();
            run.RejectPendingSteers();
            runCancellation.Cancel();
            // ReadEventsAsync catches its own exceptions, so awaiting it here does not throw.
            await readTask.ConfigureAwait(false);
            await CliProcessLauncher.StopAsync(process, TimeSpan.FromSeconds(2)).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Runs "--version" on the ping executable given to the constructor, not a run's
    /// ExecutablePath. Exit code 0 gives success with the trimmed stdout as the version. Any other
    /// failure becomes an unsuccessful result, except cancellation the caller requested, which
    /// propagates.
    /// </summary>
    public async Task<CliPingResult> PingAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var environment = await CliEnvironment.ResolveAsync(_runtimeEnvironmentResolver, null, cancellationToken).ConfigureAwait(false);
            using var process = CliProcessLauncher.Start(_pingExecutable, ["--version"], null, environment);
            // Stdin is closed at once so the command never waits for input.
            process.StandardInput.Close();
            var output = await process.StandardOutput.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
            await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
            return process.ExitCode == 0
                ? new CliPingResult(true, null, output.Trim())
                : new CliPingResult(false, $"pi --version exited with code {process.ExitCode}.");
        }
        catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            return new CliPingResult(false, exception.Message);
        }
    }

    /// <summary>
    /// Nothing to release here; each run stops its own process in ExecuteAsync.
    /// </summary>
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;

    /// <summary>
    /// Example: flag "--model" with " x " adds "--model" and "x". A null, empty or whitespace value
    /// adds nothing.
    /// </summary>
    private static void AddValue(List<string> arguments, string flag, string? value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            arguments.AddRange([flag, value.Trim()]);
        }
    }

    /// <summary>
    /// One pi process: the stdin writer (shared by the prompt, steering and answers) and the
    /// translation of pi's events.
    /// </summary>
    private sealed class PiRun(Process process, PiOptions options)
    {
        /// <summary>
        /// Serializes writes so that lines from the prompt, steers and answers never interleave on
        /// stdin.
        /// </summary>
        private readonly SemaphoreSlim _writeGate = new(1, 1);
        /// <summary>
        /// Maps each steer command id ("steer:" + steerId) to the caller's steerId until pi
        /// answers. Locking the dictionary itself also guards _completed.
        /// </summary>
        private readonly Dictionary<string, string> _pendingSteers = new(StringComparer.Ordinal);
        /// <summary>
        /// Learned from the get_state response and null until then, so earlier messages carry a
        /// null session_id.
        /// </summary>
        private string? _sessionId;
        /// <summary>
        /// Set once by RejectPendingSteers; after that, SteerAsync refuses new steers.
        /// </summary>
        private bool _completed;

        public async Task SendAsync(JsonObject command, CancellationToken cancellationToken)
        {
            await _writeGate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // One compact JSON object per line, flushed so pi sees it immediately.
                await process.StandardInput.WriteLineAsync(command.ToJsonString().AsMemory(), cancellationToken).ConfigureAwait(false);
                await process.StandardInput.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _writeGate.Release();
            }
        }

        /// <summary>
        /// Returns false once the run has completed. Otherwise it records the steer before sending,
        /// so even a fast response finds it, and the outcome arrives later through Steering.Report.
        /// A duplicate steerId overwrites the earlier pending entry.
        /// </summary>
        public async Task<bool> SteerAsync(string steerId, string text, CancellationToken cancellationToken)
        {
            lock (_pendingSteers)
            {
                if (_completed)
                {
                    return false;
                }

                _pendingSteers["steer:" + steerId] = steerId;
            }

            await SendAsync(new JsonObject { ["id"] = "steer:" + steerId, ["type"] = "steer", ["message"] = text }, cancellationToken).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Reports are made only after the lock is released, so Steering.Report runs outside it.
        /// </summary>
        public void RejectPendingSteers()
        {
            List<string> pending;
            lock (_pendingSteers)
            {
                _completed = true;
                pending = _pendingSteers.Values.ToList();
                _pendingSteers.Clear();
            }

            foreach (var steerId in pending)
            {
                options.Steering?.Report(steerId, PiSteerOutcome.Rejected);
            }
        }

        /// <summary>
        /// Reads stdout line by line until an event handler reports that the run is finished or the
        /// stream ends. Lines that are not JSON are skipped, and JSON values that are not objects
        /// are ignored. If stdout ends early, it waits for exit and reports stderr as an error, or
        /// the exit code when stderr is blank. Cancellation of its own token ends quietly, any
        /// other exception becomes an error message, and the channel is always completed.
        /// </summary>
        public async Task ReadEventsAsync(ChannelWriter<CliMessage> writer, Task<string> stderrTask, CancellationToken cancellationToken)
        {
            var finished = false;
            try
            {
                while (!finished)
                {
                    var line = await process.StandardOutput.ReadLineAsync(cancellationToken).ConfigureAwait(false);
                    if (line is null)
                    {
                        break;
                    }

                    JsonElement element;
                    try
                    {
                        using var document = JsonDocument.Parse(line);
                        // Cloned because the element must outlive the document, which is disposed
                        // at the end of this block.
                        element = document.RootElement.Clone();
                    }
                    catch (JsonException)
                    {
                        continue;
                    }

                    if (element.ValueKind == JsonValueKind.Object)
                    {
                        finished = await OnEventAsync(element, writer, cancellationToken).ConfigureAwait(false);
                    }
                }

                if (!finished)
                {
                    await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
                    var stderr = (await stderrTask.ConfigureAwait(false)).Trim();
                    Write(writer, "error", new JsonObject
                    {
                        ["error"] = string.IsNullOrEmpty(stderr) ? $"pi exited with code {process.ExitCode} before the run ended." : stderr,
                        ["session_id"] = _sessionId,
                    });
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
            catch (Exception exception)
            {
                Write(writer, "error", new JsonObject { ["error"] = exception.Message, ["session_id"] = _sessionId });
            }
            finally
            {
                writer.TryComplete();
            }
        }

        /// <summary>
        /// Returns true only for events that end the run: agent_end, or a refused command handled
        /// by OnResponse. Unknown event types are ignored.
        /// </summary>
        private async Task<bool> OnEventAsync(JsonElement element, ChannelWriter<CliMessage> writer, CancellationToken cancellationToken)
        {
            switch (GetString(element, "type"))
            {
                case "response":
                    return OnResponse(element, writer);
                case "message_update":
                    if (element.TryGetProperty("assistantMessageEvent", out var update) && update.ValueKind == JsonValueKind.Object)
                    {
                        var kind = GetString(update, "type");
                        var delta = GetString(update, "delta");
                        // Only non-empty text or thinking deltas are forwarded: text_delta becomes
                        // "assistant" and thinking_delta becomes "assistant.thought".
                        if (!string.IsNullOrEmpty(delta) && kind is "text_delta" or "thinking_delta")
                        {
                            Write(writer, kind == "text_delta" ? "assistant" : "assistant.thought", new JsonObject
                            {
                                ["text"] = delta,
                                ["delta"] = true,
                                ["session_id"] = _sessionId,
                            });
                        }
                    }

                    return false;
                case "tool_execution_start":
                    // The raw "args" JSON is copied into rawInput; missing args give null.
                    Write(writer, "tool_call", new JsonObject
                    {
                        ["toolCallId"] = GetString(element, "toolCallId"),
                        ["title"] = GetString(element, "toolName"),
                        ["status"] = "in_progress",
                        ["rawInput"] = element.TryGetProperty("args", out var args) ? JsonNode.Parse(args.GetRawText()) : null,
                    });
                    return false;
                case "tool_execution_end":
                    Write(writer, "tool_call_update", new JsonObject
                    {
                        ["toolCallId"] = GetString(element, "toolCallId"),
                        ["title"] = GetString(element, "toolName"),
                        ["status"] = element.TryGetProperty("isError", out var isError) && isError.ValueKind == JsonValueKind.True ? "failed" : "completed",
                        ["rawOutput"] = element.TryGetProperty("result", out var result) ? JsonNode.Parse(result.GetRawText()) : null,
                    });
                    return false;
                case "extension_ui_request":
                    // The raw request is forwarded unchanged and answered before the next stdout
                    // line is read, so reading waits while the handler runs.
                    var message = new CliMessage("extension_ui_request", element);
                    writer.TryWrite(message);
                    await AnswerAsync(message, cancellationToken).ConfigureAwait(false);
                    return false;
                case "agent_end":
                    // Usage is the sum over the assistant messages listed in agent_end, and this
                    // event ends the read loop.
                    Write(writer, "terminal.completed", new JsonObject
                    {
                        ["session_id"] = _sessionId,
                        ["usage"] = SumUsage(element),
                    });
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A steer response settles the matching pending steer and never ends the run; an unknown
        /// steer id is ignored. Any other refused command reports an error and ends the run. A
        /// successful state response with a non-empty sessionId emits "session.resumed" when it
        /// equals options.SessionId, else "session.started".
        /// </summary>
        private bool OnResponse(JsonElement element, ChannelWriter<CliMessage> writer)
        {
            // A missing id becomes empty, so it matches neither a steer nor "state".
            var id = GetString(element, "id") ?? string.Empty;
            var success = element.TryGetProperty("success", out var successElement) && successElement.ValueKind == JsonValueKind.True;
            if (id.StartsWith("steer:", StringComparison.Ordinal))
            {
                string? steerId;
                lock (_pendingSteers)
                {
                    _pendingSteers.Remove(id, out steerId);
                }

                if (steerId is not null)
                {
                    options.Steering?.Report(steerId, success ? PiSteerOutcome.Delivered : PiSteerOutcome.Rejected);
                }

                return false;
            }

            if (!success)
            {
                // The error text prefers pi's "error" field. Otherwise it names the command, or
                // the id when "command" is missing. For example, a refused prompt with no error
                // gives "pi refused the prompt command.".
                Write(writer, "error", new JsonObject
                {
                    ["error"] = GetString(element, "error") ?? $"pi refused the {GetString(element, "command") ?? id} command.",
                    ["session_id"] = _sessionId,
                });
                return true;
            }

            if (id == "state"
                && element.TryGetProperty("data", out var data) && data.ValueKind == JsonValueKind.Object
                && GetString(data, "sessionId") is { Length: > 0 } sessionId)
            {
                _sessionId = sessionId;
                var resumed = string.Equals(sessionId, options.SessionId, StringComparison.Ordinal);
                Write(writer, resumed ? "session.resumed" : "session.started", new JsonObject
                {
                    ["session_id"] = sessionId,
                    ["resumeMode"] = resumed ? "resumed" : "started",
                });
            }

            return false;
        }

        /// <summary>
        /// If TryFromCliMessage fails, no reply is sent. Only the first answer across all entries
        /// is used. Having no handler, a null response or no answers sends cancelled. For a
        /// confirm, confirmed is true only for "Yes" in any case; otherwise the answer goes back as
        /// value. The reply id comes from request.ToolCallId.
        /// </summary>
        private async Task AnswerAsync(CliMessage message, CancellationToken cancellationToken)
        {
            if (!PiUserInputRequest.TryFromCliMessage(message, out var request))
            {
                return;
            }

            var response = options.UserInputHandler is { } handler
                ? await handler(request, cancellationToken).ConfigureAwait(false)
                : null;
            var answer = response?.Answers.Values.SelectMany(values => values).FirstOrDefault();
            var reply = new JsonObject { ["type"] = "extension_ui_response", ["id"] = request.ToolCallId };
            if (answer is null)
            {
                reply["cancelled"] = true;
            }
            else if (request.Method == "confirm")
            {
                reply["confirmed"] = string.Equals(answer, "Yes", StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                reply["value"] = answer;
            }

            await SendAsync(reply, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Only assistant messages with a usage object count, and missing or non-integer fields add
        /// 0. Example: usages {input 10, output 5} and {input 3, cacheRead 7} give inputTokens 13,
        /// outputTokens 5 and cachedInputTokens 7.
        /// </summary>
        private static JsonObject SumUsage(JsonElement agentEnd)
        {
            long input = 0, output = 0, cacheRead = 0;
            if (agentEnd.TryGetProperty("messages", out var messages) && messages.ValueKind == JsonValueKind.Array)
            {
                foreach (var message in messages.EnumerateArray())
                {
                    if (message.ValueKind == JsonValueKind.Object
                        && GetString(message, "role") == "assistant"
                        && message.TryGetProperty("usage", out var usage) && usage.ValueKind == JsonValueKind.Object)
                    {
                        input += GetNumber(usage, "input");
                        output += GetNumber(usage, "output");
                        cacheRead += GetNumber(usage, "cacheRead");
                    }
                }
            }

            return new JsonObject { ["inputTokens"] = input, ["outputTokens"] = output, ["cachedInputTokens"] = cacheRead };
        }

        /// <summary>
        /// Gives 0 when the property is missing or is not a number that fits in a long.
        /// </summary>
        private static long GetNumber(JsonElement element, string name)
            => element.TryGetProperty(name, out var value) && value.TryGetInt64(out var number) ? number : 0;

        /// <summary>
        /// Null unless the property exists and is a JSON string.
        /// </summary>
        private static string? GetString(JsonElement element, string name)
            => element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

        /// <summary>
        /// The content is serialized to a JsonElement for the message. TryWrite on the unbounded
        /// channel succeeds until the channel is completed.
        /// </summary>
        private static void Write(ChannelWriter<CliMessage> writer, string type, JsonObject content)
            => writer.TryWrite(new CliMessage(type, JsonSerializer.SerializeToElement(content)));
    }
}
