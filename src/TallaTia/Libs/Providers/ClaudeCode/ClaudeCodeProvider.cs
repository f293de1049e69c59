using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Core.Transport;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.ClaudeCode;

/// <summary>
/// Runs Claude Code in print mode with stream-json on both sides: the prompt (and any steering
/// message) goes in as a "user" line on stdin, and every JSON line Claude writes comes out as a
/// <see cref="CliMessage"/> whose Type is the line's "type" ("system", "assistant", "user",
/// "result"). Each user line gets its own "result"; stdin is closed once every one was answered.
/// </summary>
public sealed class ClaudeCodeProvider : ICliProvider<ClaudeCodeOptions>
{
    public const string DefaultExecutable = "claude";

    private readonly IRuntimeEnvironmentResolver? _runtimeEnvironmentResolver;
    private readonly string _pingExecutable;
    private readonly ICliProcessOwnershipTracker? _processOwnershipTracker;

    public ClaudeCodeProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string pingExecutable = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
    {
        _runtimeEnvironmentResolver = runtimeEnvironmentResolver;
        _pingExecutable = pingExecutable;
        _processOwnershipTracker = processOwnershipTracker;
    }

    public static IReadOnlyList<string> BuildArguments(ClaudeCodeOptions options)
    {
        var arguments = new List<string>
        {
            "-p",
            "--output-format", "stream-json",
            "--input-format", "stream-json",
            "--verbose",
        };

        if (!string.IsNullOrWhiteSpace(options.Model))
        {
            arguments.AddRange(["--model", options.Model]);
        }

        if (!string.IsNullOrWhiteSpace(options.SessionId))
        {
            arguments.AddRange(["--resume", options.SessionId]);
        }

        if (!string.IsNullOrWhiteSpace(options.PermissionMode))
        {
            arguments.AddRange(["--permission-mode", options.PermissionMode]);
        }

        if (options.AllowedTools.Count > 0)
        {
            // All tool names go in one comma-separated argument.
            arguments.AddRange(["--allowedTools", string.Join(',', options.AllowedTools)]);
        }

        if (options.DisallowedTools.Count > 0)
        {
            arguments.AddRange(["--disallowedTools", string.Join(',', options.DisallowedTools)]);
        }

        if (!string.IsNullOrWhiteSpace(options.AppendSystemPrompt))
        {
            arguments.AddRange(["--append-system-prompt", options.AppendSystemPrompt]);
        }

        if (options.MaxTurns is { } maxTurns)
        {
            // Invariant culture keeps the number in plain ASCII digits.
            arguments.AddRange(["--max-turns", maxTurns.ToString(System.Globalization.CultureInfo.InvariantCulture)]);
        }

        if (options.UserInputHandler is not null)
        {
            // With a handler set, permission prompts arrive as control_request lines on stdout and
            // are answered on stdin.
            arguments.AddRange(["--permission-prompt-tool", "stdio"]);
        }

        // Extra arguments always come last.
        arguments.AddRange(options.ExtraArguments);
        return arguments;
    }

    public async IAsyncEnumerable<CliMessage> ExecuteAsync(
        ClaudeCodeOptions options,
        string prompt,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);

        var environment = await CliEnvironment.ResolveAsync(_runtimeEnvironmentResolver, options.EnvironmentVariables, cancellationToken).ConfigureAwait(false);
        using var process = await CliProcessLauncher.StartAsync(_processOwnershipTracker, options.ExecutablePath, BuildArguments(options), options.WorkingDirectory, environment).ConfigureAwait(false);
        var run = new ClaudeRun(process, options);
        // Drained at once so Claude Code never blocks on a full stderr pipe. It is not cancelled,
        // so the text is still there for the failure message.
        var stderrTask = process.StandardError.ReadToEndAsync(CancellationToken.None);
        options.Steering?.Attach(run.SteerAsync);

        var sawResult = false;
        try
        {
            await run.WriteUserMessageAsync(prompt, steerId: null, cancellationToken).ConfigureAwait(false);

            while (true)
            {
                var line = await process.StandardOutput.ReadLineAsync(cancellationToken).ConfigureAwait(false);
                if (line is null)
                {
                    break;
                }

                if (!TryParse(line, out var element, out var type))
                {
                    continue;
                }

                if (type == "control_request")
                {
                    // A question is handed on before it is answered, so the caller can put it to the user.
                    if (options.UserInputHandler is not null && ClaudeUserInputRequest.TryFromControlRequest(element, out _))
                    {
                        // The question is yielded before it is answered, and the handler only runs
                        // once the consumer asks for the next message.
                        yield return new CliMessage("user_question", element);
                    }

                    // Every control request gets a response, whether or not it was a user
                    // question; its line is never yielded.
                    await run.AnswerControlRequestAsync(element, cancellationToken).ConfigureAwait(false);
                    continue;
                }

                if (type == "result")
                {
                    sawResult = true;
                    // This runs before the result is yielded, so stdin may already be closed when
                    // the caller sees the last result.
                    await run.OnResultAsync().ConfigureAwait(false);
                }

                yield return new CliMessage(type, element);
            }

            await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
            // The output ended with no result line, so a failed result is made up from stderr, or
            // from the exit code when stderr is empty.
            if (!sawResult)
            {
                var stderr = (await stderrTask.ConfigureAwait(false)).Trim();
                var message = string.IsNullOrEmpty(stderr)
                    ? $"Claude Code exited with code {process.ExitCode} without a result."
                    : stderr;
                yield return new CliMessage("result", JsonSerializer.SerializeToElement(new JsonObject
                {
                    ["type"] = "result",
                    ["subtype"] = "error_during_execution",
                    ["is_error"] = true,
                    ["result"] = message,
                }));
            }
        }
        finally
        {
            // Steering is detached first so no new steer can be queued while the remaining ones
            // are reported as cancelled and stdin is closed.
            options.Steering?.Detach();
            run.CancelOutstandingSteers();
            await run.CloseInputAsync().ConfigureAwait(false);
            await CliProcessLauncher.StopAsync(process, TimeSpan.FromSeconds(2)).ConfigureAwait(false);
        }
    }

    public async Task<CliPingResult> PingAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var environment = await CliEnvironment.ResolveAsync(_runtimeEnvironmentResolver, null, cancellationToken).ConfigureAwait(false);
            using var process = CliProcessLauncher.Start(_pingExecutable, ["--version"], null, environment);
            // Stdin is closed at once so the version command cannot wait for input.
            process.StandardInput.Close();
            var output = await process.StandardOutput.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
            var error = await process.StandardError.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
            await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
            return process.ExitCode == 0
                ? new CliPingResult(true, null, output.Trim())
                : new CliPingResult(false, string.IsNullOrWhiteSpace(error) ? $"Exit code {process.ExitCode}" : error.Trim());
        }
        catch (Exception exception) when (exception is System.ComponentModel.Win32Exception or InvalidOperationException or IOException)
        {
            return new CliPingResult(false, exception.Message);
        }
    }

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;

    private static bool TryParse(string line, out JsonElement element, out string type)
    {
        element = default;
        type = string.Empty;
        if (string.IsNullOrWhiteSpace(line))
        {
            return false;
        }

        try
        {
            using var document = JsonDocument.Parse(line);
            // Only JSON objects with a string "type" count; blank lines, text and other JSON are
            // skipped.
            if (document.RootElement.ValueKind != JsonValueKind.Object
                || !document.RootElement.TryGetProperty("type", out var typeElement)
                || typeElement.ValueKind != JsonValueKind.String)
            {
                return false;
            }

            element = document.RootElement.Clone();
            type = typeElement.GetString()!;
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Bookkeeping of one run: how many user lines still wait for their result, and which
    /// steering messages they were.
    /// </summary>
    private sealed class ClaudeRun(Process process, ClaudeCodeOptions options)
    {
        private readonly SemaphoreSlim _writeLock = new(1, 1);
        /// <summary>
        /// One entry for each user line written, null for the prompt and the steer id for each
        /// steering message. Results are matched oldest first: with a prompt and two steers there
        /// are three entries, and only the third result empties the queue and closes stdin.
        /// </summary>
        private readonly ConcurrentQueue<string?> _turns = new();
        private bool _inputClosed;

        public async Task<bool> SteerAsync(string steerId, string text, CancellationToken cancellationToken)
            => await WriteUserMessageAsync(text, steerId, cancellationToken).ConfigureAwait(false);

        public async Task<bool> WriteUserMessageAsync(string text, string? steerId, CancellationToken cancellationToken)
        {
            var line = new JsonObject
            {
                ["type"] = "user",
                ["message"] = new JsonObject
                {
                    ["role"] = "user",
                    ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = text }),
                },
            }.ToJsonString();

            await _writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Returns false once stdin is closed; a steer that arrives after the final result
                // is not sent.
                if (_inputClosed)
                {
                    return false;
                }

                // Queued before the write and under the same lock as the close check, so a result
                // can never find the queue empty and close stdin while this line is on its way.
                _turns.Enqueue(steerId);
                await process.StandardInput.WriteLineAsync(line.AsMemory(), cancellationToken).ConfigureAwait(false);
                await process.StandardInput.FlushAsync(cancellationToken).ConfigureAwait(false);
                return true;
            }
            finally
            {
                _writeLock.Release();
            }
        }

        public async Task OnResultAsync()
        {
            await _writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // The prompt's null entry is dequeued without a report; a steer's entry is
                // reported as accepted.
                if (_turns.TryDequeue(out var steerId) && steerId is not null)
                {
                    options.Steering?.Report(steerId, ClaudeSteerOutcome.Accepted);
                }

                // With no turn left unanswered, stdin is closed so Claude Code ends and its output
                // reaches end of stream.
                if (_turns.IsEmpty && !_inputClosed)
                {
                    _inputClosed = true;
                    process.StandardInput.Close();
                }
            }
            finally
            {
                _writeLock.Release();
            }
        }

        public async Task AnswerControlRequestAsync(JsonElement message, CancellationToken cancellationToken)
        {
            var requestId = message.TryGetProperty("request_id", out var idElement) ? idElement.GetString() : null;
            var request = message.TryGetProperty("request", out var requestElement) ? requestElement : default;
            JsonObject response;

            if (request.ValueKind == JsonValueKind.Object
                && request.TryGetProperty("subtype", out var subtype) && subtype.GetString() == "can_use_tool")
            {
                var input = request.TryGetProperty("input", out var inputElement) ? inputElement : default;
                var updatedInput = input.ValueKind == JsonValueKind.Object ? JsonNode.Parse(input.GetRawText())!.AsObject() : new JsonObject();

                if (options.UserInputHandler is not null && ClaudeUserInputRequest.TryFromControlRequest(message, out var userQuestion))
                {
                    var answers = await options.UserInputHandler(userQuestion, cancellationToken).ConfigureAwait(false);
                    var answerObject = new JsonObject();
                    foreach (var (question, values) in answers.Answers)
                    {
                        // Several answers to one question are joined into a single string with ",
                        // ".
                        answerObject[question] = string.Join(", ", values);
                    }

                    updatedInput["answers"] = answerObject;
                }

                // Every can_use_tool request is allowed, with its input passed back unchanged
                // except for the added answers.
                response = new JsonObject { ["behavior"] = "allow", ["updatedInput"] = updatedInput };
            }
            else
            {
                // Any other subtype still gets a success response with the same request id,
                // carrying an empty body.
                response = new JsonObject();
            }

            var line = new JsonObject
            {
                ["type"] = "control_response",
                ["response"] = new JsonObject
                {
                    ["subtype"] = "success",
                    ["request_id"] = requestId,
                    ["response"] = response,
                },
            }.ToJsonString();

            await _writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Once stdin is closed, the response is dropped rather than written.
                if (!_inputClosed)
                {
                    await process.StandardInput.WriteLineAsync(line.AsMemory(), cancellationToken).ConfigureAwait(false);
                    await process.StandardInput.FlushAsync(cancellationToken).ConfigureAwait(false);
                }
            }
            finally
            {
                _writeLock.Release();
            }
        }

        public void CancelOutstandingSteers()
        {
            while (_turns.TryDequeue(out var steerId))
            {
                if (steerId is not null)
                {
                    options.Steering?.Report(steerId, ClaudeSteerOutcome.Cancelled);
                }
            }
        }

        public async Task CloseInputAsync()
        {
            await _writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (!_inputClosed)
                {
                    _inputClosed = true;
                    try
                    {
                        process.StandardInput.Close();
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            finally
            {
                _writeLock.Release();
            }
        }
    }
}
