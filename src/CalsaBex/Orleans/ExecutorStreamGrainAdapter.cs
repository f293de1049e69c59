/*
 * Wraps a provider-specific grain in an adapter that exposes it as IExecutorStreamGrain, with one
 * From overload per grain interface. Each overload rejects a null grain and then builds its
 * adapter. The Claude adapter, defined here, calls the grain for a stream of ClaudeCodeResponse
 * items and turns each into an ExecutorStreamEnvelope. When a run fails, through an exception or
 * an error result message, it asks ExecutorRetrySupport whether to retry. It then either waits and
 * runs the same request again or ends the stream with the failure. Every envelope built here
 * carries the fixed Claude Code CLI provider, model and debug-platform values.
 */
using System.Runtime.CompilerServices;
using CalsaBex.ClaudeHelper.Types;

namespace CalsaBex.Orleans;

internal static partial class ExecutorStreamGrainAdapter
{
    /// <summary>
    /// 中文：构建携带 AgentWork 快照的执行器流信封。
    /// English: Builds an executor stream envelope that carries an AgentWork snapshot.
    /// </summary>
    internal static ExecutorStreamEnvelope CreateAgentWorkSnapshotEnvelope(ExecutorAgentWorkSnapshot snapshot, string executionMessageId)
    {
        // Kind is Executor rather than Claude, so consumers read the snapshot from
        // ExecutorResponse. The event timestamp is taken when the envelope is built, not from the
        // snapshot.
        return new ExecutorStreamEnvelope
        {
            Kind = ExecutorStreamEnvelopeKind.Executor,
            ProviderName = CalsaBex.Models.AIProviderType.ClaudeCodeCli.ToString(),
            ModelName = "claude-code-cli",
            DebugPlatform = "claude-code",
            ExecutionMessageId = executionMessageId,
            ExecutorResponse = new ExecutorResponse
            {
                Type = ExecutorResponseType.AgentWorkSnapshot,
                AgentWorkSnapshot = snapshot,
                EventTimestampUtc = DateTime.UtcNow
            }
        };
    }

    /// <summary>
    /// 中文：构建携带用户提问的执行器流信封。
    /// English: Builds an executor stream envelope that carries a user question.
    /// </summary>
    internal static ExecutorStreamEnvelope CreateUserQuestionEnvelope(ExecutorUserQuestion question, string executionMessageId)
    {
        // Built by CreateClaudeEnvelope when a Claude response carries a user question. The
        // timestamp is taken when the envelope is built.
        return new ExecutorStreamEnvelope
        {
            Kind = ExecutorStreamEnvelopeKind.Executor,
            ProviderName = CalsaBex.Models.AIProviderType.ClaudeCodeCli.ToString(),
            ModelName = "claude-code-cli",
            DebugPlatform = "claude-code",
            ExecutionMessageId = executionMessageId,
            ExecutorResponse = new ExecutorResponse
            {
                Type = ExecutorResponseType.Question,
                UserQuestion = question,
                EventTimestampUtc = DateTime.UtcNow
            }
        };
    }

    /// <summary>
    /// 中文：从 IOpenCodeGrain 创建内部执行器流适配器。
    /// English: Creates an internal executor stream adapter from <see cref="IOpenCodeGrain" />.
    /// </summary>
    public static IExecutorStreamGrain From(IOpenCodeGrain grain)
    {
        // A null grain fails here, when the adapter is created, rather than later on the first
        // stream call.
        ArgumentNullException.ThrowIfNull(grain);
        return new OpenCodeExecutorStreamGrainAdapter(grain);
    }

    public static IExecutorStreamGrain From(IGitHubCopilotGrain grain)
    {
        ArgumentNullException.ThrowIfNull(grain);
        return new GitHubCopilotExecutorStreamGrainAdapter(grain);
    }

    /// <summary>
    /// 中文：从 IHermesGrain 创建内部执行器流适配器。
    /// English: Creates an internal executor stream adapter from <see cref="IHermesGrain" />.
    /// </summary>
    public static IExecutorStreamGrain From(IHermesGrain grain)
    {
        ArgumentNullException.ThrowIfNull(grain);
        return new HermesExecutorStreamGrainAdapter(grain);
    }

    /// <summary>
    /// 中文：从 IQoderGrain 创建内部执行器流适配器。
    /// English: Creates an internal executor stream adapter from <see cref="IQoderGrain" />.
    /// </summary>
    public static IExecutorStreamGrain From(IQoderGrain grain)
    {
        ArgumentNullException.ThrowIfNull(grain);
        return new QoderExecutorStreamGrainAdapter(grain);
    }

    /// <summary>
    /// 中文：从 <see cref="IKiroGrain" /> 创建内部执行器流适配器。
    /// English: Creates an internal executor stream adapter from <see cref="IKiroGrain" />.
    /// </summary>
    public static IExecutorStreamGrain From(IKiroGrain grain)
    {
        ArgumentNullException.ThrowIfNull(grain);
        return new KiroExecutorStreamGrainAdapter(grain);
    }


    /// <summary>
    /// 中文：从 IKimiGrain 创建内部执行器流适配器。
    /// English: Creates an internal executor stream adapter from <see cref="IKimiGrain" />.
    /// </summary>
    public static IExecutorStreamGrain From(IKimiGrain grain)
    {
        ArgumentNullException.ThrowIfNull(grain);
        return new KimiExecutorStreamGrainAdapter(grain);
    }

    /// <summary>
    /// 中文：从 IGeminiGrain 创建内部执行器流适配器。
    /// English: Creates an internal executor stream adapter from <see cref="IGeminiGrain" />.
    /// </summary>
    public static IExecutorStreamGrain From(IGeminiGrain grain)
    {
        ArgumentNullException.ThrowIfNull(grain);
        return new GeminiExecutorStreamGrainAdapter(grain);
    }

    public static IExecutorStreamGrain From(IJunieGrain grain)
    {
        ArgumentNullException.ThrowIfNull(grain);
        return new JunieExecutorStreamGrainAdapter(grain);
    }

    /// <summary>
    /// 中文：从 IDshGrain 创建内部执行器流适配器。
    /// English: Creates an internal executor stream adapter from <see cref="IDshGrain" />.
    /// </summary>
    public static IExecutorStreamGrain From(IDshGrain grain)
    {
        ArgumentNullException.ThrowIfNull(grain);
        return new DshExecutorStreamGrainAdapter(grain);
    }

    /// <summary>
    /// 中文：从 IDeepAgentsGrain 创建内部执行器流适配器。
    /// English: Creates an internal executor stream adapter from <see cref="IDeepAgentsGrain" />.
    /// </summary>
    public static IExecutorStreamGrain From(IDeepAgentsGrain grain)
    {
        ArgumentNullException.ThrowIfNull(grain);
        return new DeepAgentsExecutorStreamGrainAdapter(grain);
    }

    public static IExecutorStreamGrain From(IPiGrain grain)
    {
        ArgumentNullException.ThrowIfNull(grain);
        return new PiExecutorStreamGrainAdapter(grain);
    }

    public static IExecutorStreamGrain From(IOmpGrain grain)
    {
        ArgumentNullException.ThrowIfNull(grain);
        return new OmpExecutorStreamGrainAdapter(grain);
    }

    /// <summary>
    /// 中文：将 ClaudeCodeResponse 流转换为 ExecutorStreamEnvelope 流。
    /// English: Adapts a ClaudeCodeResponse stream to ExecutorStreamEnvelope stream.
    /// </summary>
    public static IExecutorStreamGrain From(IClaudeCodeGrain grain)
    {
        // Unlike a plain pass-through, this adapter also runs the failure-classification and retry
        // loop in StreamWithRetryAsync.
        ArgumentNullException.ThrowIfNull(grain);
        return new ClaudeExecutorStreamGrainAdapter(grain);
    }

    /// <summary>
    /// The adapter keeps no state of its own between calls. It forwards every operation to the
    /// captured grain, and the retry counter lives only inside one StreamWithRetryAsync
    /// enumeration.
    /// </summary>
    private sealed class ClaudeExecutorStreamGrainAdapter(IClaudeCodeGrain grain)
        : IExecutorStreamGrain
    {
        public async IAsyncEnumerable<ExecutorStreamEnvelope> ExecuteStreamAsync(
            string message,
            string? heroId = null,
            [EnumeratorCancellation] CancellationToken token = default,
            string? executionMessageId = null,
            string? systemMessage = null,
            Dictionary<string, string>? requestSettings = null)
        {
            // The retry settings are resolved once per call from requestSettings, so every attempt
            // of this call uses the same enabled flag, retry limit and delay schedule.
            var snapshot = ExecutorRetrySupport.ResolveExecutionSnapshot(requestSettings, CalsaBex.Models.AIProviderType.ClaudeCodeCli);
            // The lambda is invoked again for each attempt, so a retry sends the same message,
            // heroId, executionMessageId, systemMessage and settings to the grain, under the
            // shared token.
            await foreach (var envelope in StreamWithRetryAsync(
                attemptToken => grain.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    attemptToken),
                snapshot,
                executionMessageId,
                token))
            {
                // Envelopes pass through as they arrive. They include output already yielded by an
                // attempt that later failed, as well as retry status envelopes.
                yield return envelope;
            }
        }

        public async IAsyncEnumerable<ExecutorStreamEnvelope> RunEditAsync(
            string message,
            string? heroId = null,
            [EnumeratorCancellation] CancellationToken token = default,
            string? executionMessageId = null,
            string? systemMessage = null,
            Dictionary<string, string>? requestSettings = null)
        {
            var snapshot = ExecutorRetrySupport.ResolveExecutionSnapshot(requestSettings, CalsaBex.Models.AIProviderType.ClaudeCodeCli);
            // Same retry wrapping as ExecuteStreamAsync, but each attempt calls the grain's edit
            // run instead of its command stream.
            await foreach (var envelope in StreamWithRetryAsync(
                attemptToken => grain.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    attemptToken),
                snapshot,
                executionMessageId,
                token))
            {
                yield return envelope;
            }
        }

        /// <summary>
        /// Cancellation is forwarded straight to the grain and does not go through the retry loop.
        /// </summary>
        public Task CancelAsync() => grain.CancelAsync();

        public Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
            string questionId,
            List<ExecutorUserQuestionAnswer> answers,
            CancellationToken cancellationToken = default) => grain.AnswerUserQuestionAsync(questionId, answers);

        /// <summary>
        /// 中文：将 instant steer 转发给 Claude Code。
        /// English: Forwards instant steer to Claude Code.
        /// </summary>
        public Task<SteerDeliveryResult> SteerAsync(
            string steerId,
            string text,
            CancellationToken cancellationToken = default) => grain.SteerAsync(steerId, text);

        /// <summary>
        /// Runs one grain stream per attempt and yields each normal response at once. It stops the
        /// attempt at the first terminal failure, then either retries after a delay or emits the
        /// final failure and ends.
        /// </summary>
        private async IAsyncEnumerable<ExecutorStreamEnvelope> StreamWithRetryAsync(
            Func<CancellationToken, IAsyncEnumerable<ClaudeCodeResponse>> executeAttempt,
            CalsaBex.Models.ProviderErrorAutoRetryExecutionSnapshot snapshot,
            string? executionMessageId,
            [EnumeratorCancellation] CancellationToken token)
        {
            // Counts retries already made, not attempts: the first attempt runs with 0, and the
            // value is the 1-based number of the retry in progress.
            var retryAttempt = 0;
            while (true)
            {
                // These three are reset at the start of every attempt, so the failure state of an
                // earlier attempt cannot carry into the next one.
                ClaudeCodeResponse? failedResponse = null;
                ExecutorStreamEnvelope? errorEnvelope = null;
                string? failureDiagnostic = null;

                // Leaving this block, including through the continue below, disposes the attempt's
                // enumerator, so the failed grain stream is released before the next attempt
                // begins.
                await using (var enumerator = executeAttempt(token).GetAsyncEnumerator(token))
                {
                    while (true)
                    {
                        ClaudeCodeResponse response;
                        // Only MoveNextAsync and Current are inside the try, because C# does not
                        // allow yield return inside a try that has a catch clause; yielding
                        // happens after the block.
                        try
                        {
                            if (!await enumerator.MoveNextAsync())
                            {
                                break;
                            }

                            response = enumerator.Current;
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is rethrown untouched, so it is never classified as a
                            // retryable failure or turned into an error envelope.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // The exception message becomes the diagnostic used for
                            // classification. The error envelope is built now but is yielded only
                            // if no retry follows.
                            failureDiagnostic = ex.Message;
                            errorEnvelope = CreateExecutorErrorEnvelope(ex, executionMessageId);
                            break;
                        }

                        // A failing result message is held back instead of yielded, so a retried
                        // attempt does not first show the failed result to the consumer.
                        if (TryGetClaudeTerminalFailure(response, out failureDiagnostic))
                        {
                            failedResponse = response;
                            break;
                        }

                        yield return CreateClaudeEnvelope(response, executionMessageId);
                    }

                    // Neither an exception nor an error result occurred, meaning the grain stream
                    // finished normally, so the whole enumeration ends.
                    if (failedResponse is null && errorEnvelope is null)
                    {
                        yield break;
                    }

                    // Classification of the diagnostic decides retryability and supplies the
                    // reason and diagnostic text shown in status envelopes.
                    var decision = ExecutorRetrySupport.ClassifyTerminalFailure(
                        CalsaBex.Models.AIProviderType.ClaudeCodeCli,
                        failureDiagnostic,
                        false);

                    // Example with MaxRetries 2: the first failure moves 0 to 1 and retries, the
                    // second moves 1 to 2 and retries, and the third fails 2 < 2. That makes at
                    // most three attempts.
                    if (snapshot.Enabled && decision.IsRetryable && retryAttempt < snapshot.MaxRetries)
                    {
                        retryAttempt++;
                        // The delay is looked up by the 1-based retry number, so the snapshot
                        // decides whether waits grow between retries. The Retrying status reports
                        // this delay in whole milliseconds.
                        var delay = snapshot.GetDelayForRetryAttempt(retryAttempt);
                        yield return CreateStatusEnvelope(
                            snapshot,
                            ExecutorRetryState.Retrying,
                            retryAttempt,
                            decision.Reason,
                            decision.Diagnostic,
                            executionMessageId,
                            (int)delay.TotalMilliseconds);
                        // If the token is cancelled during the wait, Task.Delay throws
                        // OperationCanceledException, and the stream ends without any further
                        // envelope.
                        await Task.Delay(delay, token);
                        continue;
                    }

                    // The Exhausted status appears only after at least one retry. A retryable
                    // failure with retries disabled, or with MaxRetries 0, goes straight to the
                    // failure output with no status.
                    if (snapshot.Enabled && decision.IsRetryable && retryAttempt > 0)
                    {
                        yield return CreateStatusEnvelope(
                            snapshot,
                            ExecutorRetryState.Exhausted,
                            retryAttempt,
                            decision.Reason,
                            decision.Diagnostic,
                            executionMessageId);
                    }

                    // An exception ends the stream with its executor error envelope; no Claude
                    // response is emitted for it.
                    if (errorEnvelope is not null)
                    {
                        yield return errorEnvelope;
                        yield break;
                    }

                    if (failedResponse is not null)
                    {
                        // A result message with IsError true is finally yielded as a normal Claude
                        // envelope, so the consumer sees the provider's own error result.
                        yield return CreateClaudeEnvelope(failedResponse, executionMessageId);
                    }

                    yield break;
                }
            }
        }

        /// <summary>
        /// Reports a terminal failure only when RawJson parses into a ResultMessage whose IsError
        /// is true. Empty, whitespace or unparsable RawJson, and any other message type, count as
        /// normal output.
        /// </summary>
        private static bool TryGetClaudeTerminalFailure(ClaudeCodeResponse response, out string diagnostic)
        {
            // The out value must be assigned on every path; it stays empty whenever false is
            // returned.
            diagnostic = string.Empty;
            if (string.IsNullOrWhiteSpace(response.RawJson))
            {
                return false;
            }

            var parseResult = MessageParser.TryParseMessage(response.RawJson);
            if (!parseResult.IsSuccess || parseResult.Message is not ResultMessage { IsError: true } resultMessage)
            {
                return false;
            }

            // An error result with a blank Result still gets fixed diagnostic text, so
            // classification and status envelopes never receive an empty string from this path.
            diagnostic = string.IsNullOrWhiteSpace(resultMessage.Result)
                ? "Claude Code stream failed."
                : resultMessage.Result.Trim();
            return true;
        }

        /// <summary>
        /// The order of checks sets precedence: an agent-work snapshot wins over a user question,
        /// and a response carrying both yields only the snapshot envelope.
        /// </summary>
        private static ExecutorStreamEnvelope CreateClaudeEnvelope(ClaudeCodeResponse response, string? executionMessageId)
        {
            if (response.AgentWorkSnapshot is not null)
            {
                return CreateAgentWorkSnapshotEnvelope(response.AgentWorkSnapshot, executionMessageId!);
            }

            if (response.UserQuestion is not null)
            {
                return CreateUserQuestionEnvelope(response.UserQuestion, executionMessageId!);
            }

            // Any other response is wrapped whole under Kind Claude, with no executor response and
            // no timestamp set here.
            return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Claude,
                ClaudeResponse = response,
                ProviderName = CalsaBex.Models.AIProviderType.ClaudeCodeCli.ToString(),
                ModelName = "claude-code-cli",
                DebugPlatform = "claude-code",
                ExecutionMessageId = executionMessageId
            };
        }

        /// <summary>
        /// Content holds the status summary, so a consumer that reads only Content still sees
        /// readable text. delayMilliseconds is passed only for the Retrying state and stays null
        /// for Exhausted.
        /// </summary>
        private static ExecutorStreamEnvelope CreateStatusEnvelope(
            CalsaBex.Models.ProviderErrorAutoRetryExecutionSnapshot snapshot,
            ExecutorRetryState state,
            int attempt,
            string reason,
            string diagnostic,
            string? executionMessageId,
            int? delayMilliseconds = null)
        {
            var retryStatus = ExecutorRetrySupport.CreateRetryStatus(snapshot, state, attempt, reason, diagnostic, delayMilliseconds);
            return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ProviderName = CalsaBex.Models.AIProviderType.ClaudeCodeCli.ToString(),
                ModelName = "claude-code-cli",
                DebugPlatform = "claude-code",
                ExecutionMessageId = executionMessageId,
                ExecutorResponse = new ExecutorResponse
                {
                    Type = ExecutorResponseType.Status,
                    Content = retryStatus.Summary,
                    RetryStatus = retryStatus,
                    EventTimestampUtc = DateTime.UtcNow
                }
            };
        }

        /// <summary>
        /// Content holds the full exception text from ToString, while ErrorMessage and ErrorSummary
        /// hold only its message. DurationMs is 0 because no duration is measured on this path.
        /// </summary>
        private static ExecutorStreamEnvelope CreateExecutorErrorEnvelope(Exception exception, string? executionMessageId)
        {
            var now = DateTime.UtcNow;
            return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ProviderName = CalsaBex.Models.AIProviderType.ClaudeCodeCli.ToString(),
                ModelName = "claude-code-cli",
                DebugPlatform = "claude-code",
                ExecutionMessageId = executionMessageId,
                ExecutorResponse = new ExecutorResponse
                {
                    Type = ExecutorResponseType.Error,
                    Content = exception.ToString(),
                    ErrorMessage = exception.Message,
                    ErrorSummary = exception.Message,
                    DurationMs = 0,
                    EventTimestampUtc = now
                }
            };
        }
    }

    /// <summary>
    /// 中文：将 ICodexGrain 的响应流适配为内部执行器统一的 ExecutorStreamEnvelope 流。
    /// English: Adapts the <see cref="ICodexGrain" /> response stream to the internal executor-stream&ndash;envelope stream.
    /// </summary>
    public static IExecutorStreamGrain From(ICodexGrain grain)
    {
        // As in every From overload here, a null grain is rejected before the adapter is created.
        ArgumentNullException.ThrowIfNull(grain);
        return new CodexExecutorStreamGrainAdapter(grain);
    }

    /// <summary>
    /// 中文：将 ICodebuddyGrain 的响应流适配为内部执行器统一的 ExecutorStreamEnvelope 流。
    /// English: Adapts the <see cref="ICodebuddyGrain" /> response stream to the internal executor-stream&ndash;envelope stream.
    /// </summary>
    public static IExecutorStreamGrain From(ICodebuddyGrain grain)
    {
        ArgumentNullException.ThrowIfNull(grain);
        return new CodebuddyExecutorStreamGrainAdapter(grain);
    }
}
