/*
 * Runs Gemini CLI prompts for one cession and streams the results back as typed responses, keyed
 * by the grain's string primary key. Persistent state holds the cession, session, working
 * directory, project id, message count and activity times. A public entry point builds an
 * AIRequest from state, and SendAsync resolves a provider and streams its chunks through
 * BuildChunkResponse into GeminiResponse items. The text buffer, turn flag and tool tracker are
 * shared fields that SendAsync resets at the start of each run. CancelAsync stops only the run
 * whose linked token source is currently stored, and the explicit interface methods wrap each
 * typed response in an ExecutorStreamEnvelope.
 */
using CalsaBex.Application;
using CalsaBex.Application.Contracts;
using CalsaBex.Models;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp;

namespace CalsaBex.Orleans
{
    public class GeminiGrain : Grain, IGeminiGrain, IExecutorStreamGrain
    {
        private readonly ILogger<GeminiGrain> logger;
        private readonly IServiceProvider serviceProvider;
        private readonly IAIProviderFactory aiProviderFactory;
        private readonly IPersistentState<GeminiInteropState> state;
        /// <summary>
        /// Holds a token source only while a SendAsync run is active; that run's finally block sets
        /// it back to null.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// Tracks each tool call's status across the chunks of one run, so BuildChunkResponse can
        /// reject transitions the tracker says cannot apply.
        /// </summary>
        private readonly ExecutorToolLifecycleTracker _toolLifecycle;
        /// <summary>
        /// Accumulates the non-empty text deltas of the current turn; it is cleared at run start
        /// and after each completion metadata chunk.
        /// </summary>
        private readonly StringBuilder _completionTextBuffer;
        /// <summary>
        /// Becomes true once a non-empty text delta arrives in the turn, and decides whether the
        /// completion response repeats the buffered text.
        /// </summary>
        private bool _sawTextDeltaInCurrentTurn;

        public GeminiGrain(
            ILogger<GeminiGrain> logger,
            IServiceProvider serviceProvider,
            IAIProviderFactory aiProviderFactory,
            [PersistentState("gemini-interop")] IPersistentState<GeminiInteropState> state)
        {
            this.logger = logger;
            this.serviceProvider = serviceProvider;
            this.aiProviderFactory = aiProviderFactory;
            this.state = state;
            _toolLifecycle = new ExecutorToolLifecycleTracker(ExecutorToolRepeatedRunningPolicy.Drop);
            _completionTextBuffer = new StringBuilder();
        }

        public override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // State is ensured before logging because the log line reads CessionId.Value.
            await EnsureStateInitializedAsync(cancellationToken);

            logger.LogInformation("Activated GeminiGrain for cession {CessionId}, session {SessionId}",
                state.State.CessionId.Value,
                state.State.SessionId?.Value ?? "(none)");
        }

        public async Task CancelAsync()
        {
            await EnsureStateInitializedAsync();

            logger.LogInformation("Cancelling operation for GeminiGrain {CessionId}", state.State.CessionId.Value);

            // The token source only exists while a SendAsync run is in progress. Otherwise there is
            // nothing to cancel.
            if (_cancellationTokenSource == null)
            {
                logger.LogDebug(
                    "Skip cancellation for GeminiGrain {CessionId} because no active operation exists",
                    state.State.CessionId.Value);
                return;
            }

            // Cancelling the linked source stops the provider stream and the state writes that use
            // the run token, but leaves the caller's own token untouched.
            await _cancellationTokenSource.CancelAsync();
        }

        /// <summary>
        /// This is not an iterator itself: the request is built when the method is called, from the
        /// state values at that moment, while SendAsync's body only starts on the first
        /// MoveNextAsync.
        /// </summary>
        public IAsyncEnumerable<GeminiResponse> ExecuteCommandStreamAsync(
            string command,
            string? heroId = null,
            string? executionMessageId = null,
            string? systemMessage = null,
            Dictionary<string, string>? requestSettings = null,
            CancellationToken token = default)
        {
            logger.LogInformation("Executing Gemini command {Command} with streaming for cession {CessionId}", command, state.State.CessionId.Value);

            // With isEdit false the request gets the read-only tool list and the "executor_stream"
            // operation name.
            var request = BuildRequest(command, isEdit: false, heroId, executionMessageId, systemMessage, requestSettings);
            return SendAsync(request, heroId, token);
        }

        public IAsyncEnumerable<GeminiResponse> RunEditAsync(
            string command,
            string? heroId = null,
            string? executionMessageId = null,
            string? systemMessage = null,
            Dictionary<string, string>? requestSettings = null,
            CancellationToken token = default)
        {
            logger.LogInformation("Executing Gemini edit command {Command} with streaming for cession {CessionId}", command, state.State.CessionId.Value);

            // With isEdit true the request gets the editing tool list and the "executor_edit"
            // operation name.
            var request = BuildRequest(command, isEdit: true, heroId, executionMessageId, systemMessage, requestSettings);
            return SendAsync(request, heroId, token);
        }

        /// <summary>
        /// Wraps each typed response in an envelope tagged with the GeminiCli provider name; the
        /// EnumeratorCancellation token is forwarded, so a token supplied through WithCancellation
        /// also reaches SendAsync.
        /// </summary>
        async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.ExecuteStreamAsync(
            string message,
            string? heroId,
            [EnumeratorCancellation] CancellationToken token,
            string? executionMessageId,
            string? systemMessage,
            Dictionary<string, string>? requestSettings)
        {
            var typedEnumerator = ExecuteCommandStreamAsync(message, heroId, executionMessageId, systemMessage, requestSettings, token).GetAsyncEnumerator();

            try
            {
                while (await typedEnumerator.MoveNextAsync())
                {
                    yield return new ExecutorStreamEnvelope
                    {
                        Kind = ExecutorStreamEnvelopeKind.Executor,
                        ExecutorResponse = typedEnumerator.Current,
                        ProviderName = AIProviderType.GeminiCli.ToString(),
                        ModelName = "gemini-cli",
                        DebugPlatform = "gemini",
                    };
                }
            }
            finally
            {
                // Disposing the inner enumerator when the consumer stops early runs SendAsync's
                // finally block, which releases the run's token source and clears the stored
                // field.
                await typedEnumerator.DisposeAsync();
            }
        }

        /// <summary>
        /// Edit variant of the envelope wrapper; the envelope fields match the command variant and
        /// only the inner request differs.
        /// </summary>
        async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.RunEditAsync(
            string message,
            string? heroId,
            [EnumeratorCancellation] CancellationToken token,
            string? executionMessageId,
            string? systemMessage,
            Dictionary<string, string>? requestSettings)
        {
            var typedEnumerator = RunEditAsync(message, heroId, executionMessageId, systemMessage, requestSettings, token).GetAsyncEnumerator();

            try
            {
                while (await typedEnumerator.MoveNextAsync())
                {
                    yield return new ExecutorStreamEnvelope
                    {
                        Kind = ExecutorStreamEnvelopeKind.Executor,
                        ExecutorResponse = typedEnumerator.Current,
                        ProviderName = AIProviderType.GeminiCli.ToString(),
                        ModelName = "gemini-cli",
                        DebugPlatform = "gemini",
                    };
                }
            }
            finally
            {
                await typedEnumerator.DisposeAsync();
            }
        }

        /// <summary>
        /// Each emitted response is persisted before it is yielded. Chunks that map to null still
        /// feed the statistics tracker, but they are neither counted nor persisted.
        /// </summary>
        private async IAsyncEnumerable<GeminiResponse> SendAsync(
            AIRequest request,
            string? heroId,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token = default)
        {
            // The run context reads the session and working directory before the state check
            // below, so it uses the values set during activation.
            var runContext = await AgentRunScopeOpener.BuildAsync(
                serviceProvider,
                state.State.SessionId,
                state.State.WorkingDirectory,
                logger,
                token);
            // The scope is disposed when the enumeration completes, throws or is disposed, which
            // pops the run context.
            using var runScope = AgentRunContextScope.Push(runContext);

            await EnsureStateInitializedAsync(token);
            var aiProvider = await ResolveGeminiProviderAsync(heroId, token);
            // Serves as the baseline for DurationMs on completion and error responses.
            var startedAt = DateTime.UtcNow;

            var statsTracker = new ExecutorStatisticsTracker(
                request,
                AIProviderType.GeminiCli.ToString(),
                serviceProvider,
                logger);

            // A previous run that ended without completion metadata could leave buffered text,
            // tool statuses or the turn flag set, so all three are reset here.
            _toolLifecycle.Reset();
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;
            // Each run replaces the previous run's source and releases its own when it ends.
            // Linked so the caller's token and CancelAsync both stop the provider stream.
            var runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
            _cancellationTokenSource = runCancellationTokenSource;

            try
            {
                await foreach (var chunk in aiProvider.SendMessageAsync(request, cancellationToken: runCancellationTokenSource.Token))
                {
                    statsTracker.Observe(chunk);
                    var response = BuildChunkResponse(chunk, startedAt);
                    if (response != null)
                    {
                        // For example, three text deltas plus one completion give MessageCount +4
                        // and five state writes: four per response and one after the loop.
                        state.State.MessageCount++;
                        state.State.LastActivityAt = DateTime.UtcNow;
                        // The write happens before the yield, so a consumer that stops after
                        // receiving a response still leaves that response counted in storage.
                        await state.WriteStateAsync(runCancellationTokenSource.Token);
                        yield return response;
                    }
                }

                // Statistics are persisted with the caller's token rather than the run token.
                await statsTracker.PersistAsync(token);
                state.State.LastActivityAt = DateTime.UtcNow;
                await state.WriteStateAsync(runCancellationTokenSource.Token);
            }
            finally
            {
                // A later run may already have replaced the field, so it is cleared only if it
                // still holds this run's source; otherwise CancelAsync would lose the newer run.
                if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource))
                {
                    _cancellationTokenSource = null;
                }

                runCancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Fills in missing identity and session fields, then writes state only when something
        /// changed, so repeated calls from activation, CancelAsync and SendAsync cost nothing once
        /// state is complete.
        /// </summary>
        private async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
        {
            var changed = false;

            var cessionId = state.State.CessionId;
            if (!cessionId.HasUsableValue())
            {
                // A missing cession id is derived from the grain's string primary key.
                cessionId = CessionId.From(this.GetPrimaryKeyString());
                state.State.CessionId = cessionId;
                changed = true;
            }

            // This second check covers a primary key that itself does not give a usable cession
            // id.
            if (!cessionId.HasUsableValue())
            {
                throw new BusinessException(
                    "CalsaBex.Session.InvalidCession",
                    "Executor grain 'GeminiGrain' has no usable cession id.",
                    null,
                    null,
                    LogLevel.Warning);
            }

            if (!state.State.SessionId.HasUsableValue() ||
                string.IsNullOrWhiteSpace(state.State.WorkingDirectory) ||
                state.State.ProjectId == ProjectId.Empty)
            {
                // When any one of the session id, working directory or project id is missing, all
                // three are overwritten from the session the domain service returns inside a unit
                // of work.
                var session = await serviceProvider.RunInUoWAsync<ClaudeCodeGrainDomainService, SessionDto>(service => service.SessionGrainCreateAsync(cessionId));
                state.State.ProjectId = session.ProjectId;
                state.State.WorkingDirectory = session.WorkingDirectory;
                state.State.SessionId = session.SessionId;

                // CreatedAt is set only the first time, so later session refreshes keep the
                // original creation time.
                if (state.State.CreatedAt == default)
                {
                    state.State.CreatedAt = DateTime.UtcNow;
                }
                changed = true;
            }

            if (changed)
            {
                state.State.LastActivityAt = DateTime.UtcNow;
                await state.WriteStateAsync(cancellationToken);
            }
        }

        /// <summary>
        /// A non-blank hero id is tried first. A null resolution or a blank hero id falls back to
        /// the GeminiCli factory provider, and a missing provider ends in a BusinessException.
        /// </summary>
        private async Task<IAIProvider> ResolveGeminiProviderAsync(string? heroId, CancellationToken cancellationToken)
        {
            if (!string.IsNullOrWhiteSpace(heroId))
            {
                var resolution = await serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
                if (resolution is not null)
                {
                    return resolution.Provider;
                }
            }

            // Fall back to the GeminiCli factory lookup.
            var provider = await aiProviderFactory.GetProviderAsync(AIProviderType.GeminiCli);
            if (provider is not null)
            {
                return provider;
            }

            throw new Volo.Abp.BusinessException(
                "CalsaBex.AI.ProviderNotConfigured",
                "GeminiCli provider is not configured or unavailable",
                null,
                null,
                LogLevel.Warning);
        }

        /// <summary>
        /// Blank hero, execution message and system message strings become null, and an empty
        /// ProjectId becomes null. For example, heroId "  " gives HeroId null.
        /// </summary>
        private AIRequest BuildRequest(
            string command,
            bool isEdit,
            string? heroId,
            string? executionMessageId,
            string? systemMessage,
            Dictionary<string, string>? requestSettings)
        {
            return new AIRequest
            {
                Prompt = command,
                WorkingDirectory = state.State.WorkingDirectory,
                CessionId = state.State.CessionId,
                HeroId = string.IsNullOrWhiteSpace(heroId) ? null : heroId,
                ExecutionMessageId = string.IsNullOrWhiteSpace(executionMessageId) ? null : executionMessageId,
                ProjectId = state.State.ProjectId == ProjectId.Empty ? null : state.State.ProjectId.Value.ToString(),
                OperationName = isEdit ? "executor_edit" : "executor_stream",
                Options = ExecutorRequestOptionsFactory.Create(requestSettings),
                SystemMessage = string.IsNullOrWhiteSpace(systemMessage) ? null : systemMessage,
                AllowedTools = isEdit
                    ? new[]
                    {
                        "Edit",
                        "Read",
                        "Bash(git:*)",
                        "Bash(cat:*)",
                        "Bash(ls:*)", "Bash(find:*)", "Bash(mkdir:*)",
                        "Bash(tree:*)",
                        "Bash(openspec:*)",
                    }
                    : new[]
                    {
                        "Read",
                        "Glob",
                        "Grep",
                        "Bash(cat:*)", "Bash(head:*)", "Bash(tail:*)", "Bash(ls:*)", "Bash(dir:*)", "Bash(tree:*)", "Bash(find:*)",
                        "Bash(git log:*)", "Bash(git status:*)", "Bash(git diff:*)", "Bash(git show:*)", "Bash(git branch:*)", "Bash(git tag:*)", "Bash(git blame:*)",
                    },
            };
        }

        /// <summary>
        /// Maps one provider chunk to at most one response. It returns null for empty deltas,
        /// rejected tool transitions, non-final metadata and unknown chunk types, and SendAsync
        /// skips every null.
        /// </summary>
        private GeminiResponse? BuildChunkResponse(AIStreamingChunk chunk, DateTime startedAt)
        {
            // The value is clamped at zero in case the clock moved backwards, then truncated to
            // whole milliseconds.
            var elapsedMs = (int)Math.Max(0, (DateTime.UtcNow - startedAt).TotalMilliseconds);

            // Empty deltas are neither emitted nor buffered, and they do not mark the
            // turn as having streamed text.
            if (chunk.Type == StreamingChunkType.ContentDelta && !string.IsNullOrEmpty(chunk.Content))
            {
                _completionTextBuffer.Append(chunk.Content);
                _sawTextDeltaInCurrentTurn = true;
                logger.LogDebug(
                    "Gemini result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                    "generation",
                    state.State.SessionId?.Value ?? "(none)",
                    "content_delta",
                    "text_delta",
                    chunk.Content.Length);
                return ExecutorResponseDebugMetadataMapper.Apply(new GeminiResponse
                {
                    Type = ExecutorResponseType.Text,
                    Content = chunk.Content
                }, chunk);
            }

            // Thinking uses IsNullOrWhiteSpace while text uses IsNullOrEmpty, so a whitespace-only
            // thinking delta is dropped but a whitespace-only text delta is emitted and buffered.
            if (chunk.Type == StreamingChunkType.ThinkingDelta && !string.IsNullOrWhiteSpace(chunk.ThinkingContent))
            {
                return ExecutorResponseDebugMetadataMapper.Apply(new GeminiResponse
                {
                    Type = ExecutorResponseType.Thinking,
                    Content = chunk.ThinkingContent
                }, chunk);
            }

            if (chunk.Type == StreamingChunkType.ToolCallDelta && chunk.ToolCallDelta != null)
            {
                var toolCallId = chunk.ToolCallDelta.Id;
                var resolvedStatus = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);
                // A rejected transition returns null without updating the tracker, so the previous
                // status stays the reference for the next chunk.
                if (!_toolLifecycle.CanApply(toolCallId, resolvedStatus))
                {
                    logger.LogDebug(
                        "Skipping invalid Gemini tool lifecycle transition: toolCallId={ToolCallId}, status={Status}",
                        toolCallId ?? "(none)",
                        resolvedStatus);
                    return null;
                }

                // The status is recorded before the response is built, so the next chunk for this
                // id is judged against it.
                _toolLifecycle.Update(toolCallId, resolvedStatus);
                var response = new GeminiResponse
                {
                    Type = ExecutorResponseType.ToolCall,
                    ToolCallId = toolCallId,
                    ToolName = chunk.ToolCallDelta.Name,
                    ToolArguments = chunk.ToolCallDelta.Arguments,
                    LifecycleStatus = resolvedStatus,
                    ArgumentSummary = chunk.ToolCallDelta.ArgumentSummary ?? BuildSummary(chunk.ToolCallDelta.Arguments),
                    ResultSummary = chunk.ToolCallDelta.ResultSummary ?? chunk.ToolCallDelta.ResultPayload?.Preview ?? string.Empty,
                    ErrorSummary = chunk.ToolCallDelta.ErrorSummary ?? chunk.ToolCallDelta.ErrorPayload?.Preview ?? string.Empty,
                    ResultPayload = MapPayload(chunk.ToolCallDelta.ResultPayload),
                    ErrorPayload = MapPayload(chunk.ToolCallDelta.ErrorPayload),
                    EventTimestampUtc = chunk.ToolCallDelta.Timestamp?.UtcDateTime ?? DateTime.UtcNow
                };
                return ExecutorResponseDebugMetadataMapper.Apply(response, chunk);
            }

            if (chunk.Type == StreamingChunkType.Metadata && chunk.IsComplete)
            {
                // Text is appended only when the flag is set, so when no deltas were seen the
                // buffer is empty and chunk.Content is used. A lone final chunk with "Done" gives
                // a completion carrying "Done", while streamed deltas "He" and "llo" give a
                // completion with null Content because the client already has them.
                var bufferedText = _completionTextBuffer.Length > 0
                    ? _completionTextBuffer.ToString()
                    : chunk.Content;
                var shouldReplayBufferedText = !_sawTextDeltaInCurrentTurn;
                // Clearing here starts each turn of a multi-turn run with an empty buffer and the
                // flag reset.
                _completionTextBuffer.Clear();
                _sawTextDeltaInCurrentTurn = false;
                return ExecutorResponseDebugMetadataMapper.Apply(new GeminiResponse
                {
                    Type = ExecutorResponseType.Completion,
                    Content = shouldReplayBufferedText ? bufferedText : null,
                    PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                    CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                    CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                    DurationMs = elapsedMs
                }, chunk);
            }

            // An error carries the text streamed so far in this turn when deltas were seen; the
            // buffer is not cleared here.
            if (chunk.Type == StreamingChunkType.Error)
            {
                var errorMessage = chunk.ErrorMessage ?? string.Empty;
                return ExecutorResponseDebugMetadataMapper.Apply(new GeminiResponse
                {
                    Type = ExecutorResponseType.Error,
                    Content = _sawTextDeltaInCurrentTurn ? _completionTextBuffer.ToString() : null,
                    ErrorMessage = errorMessage,
                    PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                    CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                    CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                    DurationMs = elapsedMs
                }, chunk);
            }

            return null;
        }

        /// <summary>
        /// Line breaks become spaces and the result is trimmed, so "\r\n" turns into two spaces.
        /// Text over 256 characters keeps its first 253 and gains "...", so a 300-character value
        /// becomes exactly 256 characters.
        /// </summary>
        private static string BuildSummary(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            var compact = value.Replace("\r", " ").Replace("\n", " ").Trim();
            return compact.Length <= 256 ? compact : compact[..253] + "...";
        }

        /// <summary>
        /// Converts a provider payload to the executor type: null gives null, and a null content or
        /// preview becomes an empty string.
        /// </summary>
        private static ExecutorToolPayload? MapPayload(AIToolPayload? payload)
        {
            if (payload == null)
            {
                return null;
            }

            return new ExecutorToolPayload
            {
                Content = payload.Content ?? string.Empty,
                Preview = payload.Preview ?? string.Empty,
                IsTruncated = payload.IsTruncated,
                OriginalLength = payload.OriginalLength
            };
        }
    }
}
