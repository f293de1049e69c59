/*
 * Streams executor requests to a Junie CLI AI provider and converts each provider chunk into a
 * JunieResponse, keeping per-cession persisted state (cession, project, session, working
 * directory, counters) across requests. Each public entry point, including the two
 * IExecutorStreamGrain wrappers, builds an AIRequest with either a read-only or an edit tool
 * allow-list and ends in SendAsync. SendAsync opens an agent run scope, fills in missing state
 * from the session domain service, resolves a provider, and links a cancellation source that
 * CancelAsync can trigger. BuildChunkResponse buffers text deltas so that a completion repeats
 * text only when none was streamed, and it filters tool-call transitions through a lifecycle
 * tracker. Every emitted response bumps the message count and writes state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using Volo.Abp;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans grain that runs Junie executor requests through the JunieCli provider.
/// </summary>
public class JunieGrain(
    ILogger<JunieGrain> logger,
    IServiceProvider serviceProvider,
    IAIProviderFactory aiProviderFactory,
    [PersistentState("junie-interop")] IPersistentState<JunieInteropState> state)
    : Grain, IJunieGrain, IExecutorStreamGrain
{
    /// <summary>
    /// Source of the request in flight, which CancelAsync cancels. SendAsync clears it only while
    /// it still refers to that request's own source.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Per-request tool status tracker, built with the Drop policy for repeated running statuses.
    /// Transitions it rejects through CanApply yield no response.
    /// </summary>
    private readonly ExecutorToolLifecycleTracker _toolLifecycle = new(ExecutorToolRepeatedRunningPolicy.Drop);
    /// <summary>
    /// Text deltas of the current turn. It is cleared at request start and whenever a completion
    /// chunk is mapped.
    /// </summary>
    private readonly System.Text.StringBuilder _completionTextBuffer = new();
    /// <summary>
    /// Set once a non-empty text delta has arrived since the last completion. It decides whether
    /// the completion repeats the text and whether an error carries the buffered text.
    /// </summary>
    private bool _sawTextDeltaInCurrentTurn;

    /// <summary>
    /// The base activation runs first, then state initialization. Initialization may call the
    /// session domain service, may write state, and throws when the primary key gives no usable
    /// cession id.
    /// </summary>
    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        await EnsureStateInitializedAsync(cancellationToken);

        logger.LogInformation(
            "Activated JunieGrain for cession {CessionId}, session {SessionId}",
            state.State.CessionId.Value,
            state.State.SessionId?.Value ?? "(none)");
    }

    /// <summary>
    /// Cancels the linked source of a running SendAsync. The provider stream and the state writes
    /// both observe that token. With no request in flight, this only logs.
    /// </summary>
    public async Task CancelAsync()
    {
        await EnsureStateInitializedAsync();

        logger.LogInformation("Cancelling operation for JunieGrain {CessionId}", state.State.CessionId.Value);

        if (_cancellationTokenSource != null)
        {
            await _cancellationTokenSource.CancelAsync();
        }
        else
        {
            logger.LogInformation(
                "Skip cancellation for JunieGrain {CessionId} because no active operation exists",
                state.State.CessionId.Value);
        }
    }

    /// <summary>
    /// Builds a read-only request and returns a lazy stream, so nothing is sent until the caller
    /// enumerates it. The request captures working directory and project id from state as they are
    /// at call time.
    /// </summary>
    public IAsyncEnumerable<JunieResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        logger.LogInformation(
            "Executing Junie command {Command} with streaming for cession {CessionId}",
            command,
            state.State.CessionId.Value);

        var request = BuildRequest(command, isEdit: false, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, token);
    }

    /// <summary>
    /// Same flow as the command stream, but with the edit tool list and the operation name
    /// executor_edit.
    /// </summary>
    public IAsyncEnumerable<JunieResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        logger.LogInformation(
            "Executing Junie edit command {Command} with streaming for cession {CessionId}",
            command,
            state.State.CessionId.Value);
        var request = BuildRequest(command, isEdit: true, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, token);
    }

    /// <summary>
    /// Wraps each response in an envelope labeled with the JunieCli provider and fixed model and
    /// debug names. EnumeratorCancellation lets a token given through WithCancellation reach the
    /// inner stream.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.ExecuteStreamAsync(
        string message,
        string? heroId,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        await foreach (var response in ExecuteCommandStreamAsync(
                           message,
                           heroId,
                           executionMessageId,
                           systemMessage,
                           requestSettings,
                           token))
        {
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = AIProviderType.JunieCli.ToString(),
                ModelName = "junie-cli",
                DebugPlatform = "junie"
            };
        }
    }

    /// <summary>
    /// Edit counterpart of the wrapper above, with the same envelope labels.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.RunEditAsync(
        string message,
        string? heroId,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        await foreach (var response in RunEditAsync(
                           message,
                           heroId,
                           executionMessageId,
                           systemMessage,
                           requestSettings,
                           token))
        {
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = AIProviderType.JunieCli.ToString(),
                ModelName = "junie-cli",
                DebugPlatform = "junie"
            };
        }
    }

    /// <summary>
    /// Shared streaming pipeline for every entry point; it yields only the chunks that
    /// BuildChunkResponse maps to a response.
    /// </summary>
    private async IAsyncEnumerable<JunieResponse> SendAsync(
        AIRequest request,
        string? heroId,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token = default)
    {
        using var _ = AgentRunContextScope.Push(
            await AgentRunScopeOpener.BuildAsync(
                serviceProvider,
                state.State.SessionId,
                state.State.WorkingDirectory,
                logger,
                token));

        await EnsureStateInitializedAsync(token);

        // A hero-specific provider is preferred, and the factory's JunieCli provider is the
        // fallback.
        var provider = await ResolveJunieProviderAsync(heroId, token);
        // Reference point for DurationMs in completion and error responses.
        var startedAt = DateTime.UtcNow;
        var statisticsTracker = new ExecutorStatisticsTracker(
            request,
            AIProviderType.JunieCli.ToString(),
            serviceProvider,
            logger);

        // Per-request tracking is reset before streaming, because one grain activation serves
        // requests one after another. Each request gets a fresh source tied to the caller's token
        // and disposes it when it finishes.
        _toolLifecycle.Reset();
        _completionTextBuffer.Clear();
        _sawTextDeltaInCurrentTurn = false;
        // The linked token trips either on the caller's token or on CancelAsync.
        var runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        _cancellationTokenSource = runCancellationTokenSource;

        try
        {
            await foreach (var chunk in provider.SendMessageAsync(request, null, runCancellationTokenSource.Token))
            {
                // Every chunk feeds the statistics, including chunks that produce no response.
                statisticsTracker.Observe(chunk);

                var response = BuildChunkResponse(chunk, startedAt);
                if (response != null)
                {
                    // Storage is written once per emitted response. If the linked token is
                    // cancelled, the write itself can throw and end the stream.
                    state.State.MessageCount++;
                    state.State.LastActivityAt = DateTime.UtcNow;
                    await state.WriteStateAsync(runCancellationTokenSource.Token);
                    yield return response;
                }
            }

            // Statistics persist only when the stream finishes without throwing. They use the
            // caller's token, so a CancelAsync after the loop does not stop them.
            await statisticsTracker.PersistAsync(token);

            state.State.LastActivityAt = DateTime.UtcNow;
            await state.WriteStateAsync(runCancellationTokenSource.Token);
        }
        finally
        {
            // A newer request may have replaced the field. Clearing it unconditionally would make
            // CancelAsync miss that request.
            if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource))
            {
                _cancellationTokenSource = null;
            }

            // Runs on exceptions and when a consumer stops enumerating early, because disposing
            // the async enumerator executes this finally.
            runCancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// Derives the cession id from the grain's string primary key when the stored one is unusable,
    /// and throws if it is still unusable. Session data is fetched when any of session id, working
    /// directory or project id is missing. State is written only when something changed.
    /// </summary>
    private async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
    {
        var changed = false;
        var cessionId = state.State.CessionId;
        if (!cessionId.HasUsableValue())
        {
            cessionId = CessionId.From(this.GetPrimaryKeyString());
            state.State.CessionId = cessionId;
            changed = true;
        }

        if (!cessionId.HasUsableValue())
        {
            throw new BusinessException(
                "CalsaBex.Session.InvalidCession",
                $"Executor grain '{nameof(JunieGrain)}' has no usable cession id.",
                logLevel: LogLevel.Warning);
        }

        var nextProjectId = state.State.ProjectId;

        if (!state.State.SessionId.HasUsableValue() || string.IsNullOrWhiteSpace(state.State.WorkingDirectory) ||
            nextProjectId == ProjectId.Empty)
        {
            // Runs the domain service inside a unit of work. All three fields are overwritten from
            // its result, even when only one was missing.
            var session = await serviceProvider.RunInUoWAsync<ClaudeCodeGrainDomainService, SessionDto>(
                s => s.SessionGrainCreateAsync(cessionId));

            state.State.ProjectId = session.ProjectId;
            state.State.WorkingDirectory = session.WorkingDirectory;
            state.State.SessionId = session.SessionId;
            // CreatedAt is set only on first initialization, so later refreshes keep the original
            // time.
            if (state.State.CreatedAt == default)
            {
                state.State.CreatedAt = DateTime.UtcNow;
            }

            changed = true;
        }

        // Already initialized state causes no storage write, so repeated calls from each entry
        // point cost nothing.
        if (changed)
        {
            state.State.LastActivityAt = DateTime.UtcNow;
            await state.WriteStateAsync(cancellationToken);
        }
    }

    /// <summary>
    /// A blank hero id skips hero resolution. A null hero resolution falls through to the factory.
    /// A null factory result raises a BusinessException logged at warning level.
    /// </summary>
    private async Task<IAIProvider> ResolveJunieProviderAsync(string? heroId, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            var resolution = await serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
            if (resolution != null)
            {
                return resolution.Provider;
            }
        }

        var provider = await aiProviderFactory.GetProviderAsync(AIProviderType.JunieCli);
        if (provider != null)
        {
            return provider;
        }

        throw new BusinessException(
            "CalsaBex.AI.ProviderNotConfigured",
            "JunieCli provider is not configured or unavailable",
            logLevel: LogLevel.Warning);
    }

    /// <summary>
    /// Blank optional strings become null, and an empty project id becomes null rather than its
    /// string form. Edit mode allows Edit, Read and a set of Bash prefixes that includes all git
    /// commands and mkdir. Read-only mode allows Read, Glob and Grep, listing commands, and only
    /// specific git subcommands.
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
                    "Bash(ls:*)",
                    "Bash(find:*)",
                    "Bash(mkdir:*)",
                    "Bash(tree:*)",
                    "Bash(openspec:*)",
                }
                : new[]
                {
                    "Read",
                    "Glob",
                    "Grep",
                    "Bash(cat:*)",
                    "Bash(head:*)",
                    "Bash(tail:*)",
                    "Bash(ls:*)",
                    "Bash(dir:*)",
                    "Bash(tree:*)",
                    "Bash(find:*)",
                    "Bash(git log:*)",
                    "Bash(git status:*)",
                    "Bash(git diff:*)",
                    "Bash(git show:*)",
                    "Bash(git branch:*)",
                    "Bash(git tag:*)",
                    "Bash(git blame:*)",
                }
        };
    }

    /// <summary>
    /// Maps one chunk to at most one response. It returns null for unhandled chunk types,
    /// whitespace-only thinking, rejected tool transitions and metadata that is not complete.
    /// </summary>
    private JunieResponse? BuildChunkResponse(AIStreamingChunk chunk, DateTime startedAt)
    {
        // Elapsed time is clamped at zero and truncated by the int cast. For example, 1234.9 ms
        // gives 1234, and a negative span from a clock step gives 0.
        const double unknownDurationMs = 0;
        var elapsedMs = (int)Math.Max(
            unknownDurationMs,
            (DateTime.UtcNow - startedAt).TotalMilliseconds);
        var sessionId = state.State.SessionId?.Value ?? "(none)";

        // Empty text deltas are dropped entirely. They are not buffered and do not set the text
        // flag.
        if (chunk.Type == StreamingChunkType.ContentDelta && !string.IsNullOrEmpty(chunk.Content))
        {
            _completionTextBuffer.Append(chunk.Content);
            _sawTextDeltaInCurrentTurn = true;

            logger.LogDebug(
                "Junie result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation",
                sessionId,
                "content_delta",
                "text_delta",
                chunk.Content.Length);

            return ExecutorResponseDebugMetadataMapper.Apply(new JunieResponse
            {
                Type = ExecutorResponseType.Text,
                Content = chunk.Content
            }, chunk);
        }

        // Thinking is never buffered. Whitespace-only thinking is dropped, whereas text deltas are
        // dropped only when empty.
        if (chunk.Type == StreamingChunkType.ThinkingDelta && !string.IsNullOrWhiteSpace(chunk.ThinkingContent))
        {
            return ExecutorResponseDebugMetadataMapper.Apply(new JunieResponse
            {
                Type = ExecutorResponseType.Thinking,
                Content = chunk.ThinkingContent
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.ToolCallDelta && chunk.ToolCallDelta != null)
        {
            var toolCallId = chunk.ToolCallDelta.Id;
            // The tracker maps the raw status first. A rejected transition returns null, so
            // SendAsync neither counts nor persists it.
            var status = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);
            if (!_toolLifecycle.CanApply(toolCallId, status))
            {
                logger.LogWarning(
                    "Skipping invalid Junie tool lifecycle transition: toolCallId={ToolCallId}, status={Status}",
                    toolCallId ?? "(none)",
                    status);
                return null;
            }

            _toolLifecycle.Update(toolCallId, status);

            // Summaries fall back from the explicit summary to the payload preview and then to an
            // empty string. The argument summary falls back to a one-line truncation of the raw
            // arguments.
            var response = new JunieResponse
            {
                Type = ExecutorResponseType.ToolCall,
                ToolCallId = toolCallId,
                ToolName = chunk.ToolCallDelta.Name,
                ToolArguments = chunk.ToolCallDelta.Arguments,
                LifecycleStatus = status,
                ArgumentSummary = chunk.ToolCallDelta.ArgumentSummary
                    ?? BuildSummary(chunk.ToolCallDelta.Arguments),
                ResultSummary = chunk.ToolCallDelta.ResultSummary
                    ?? chunk.ToolCallDelta.ResultPayload?.Preview
                    ?? string.Empty,
                ErrorSummary = chunk.ToolCallDelta.ErrorSummary
                    ?? chunk.ToolCallDelta.ErrorPayload?.Preview
                    ?? string.Empty,
                ResultPayload = MapPayload(chunk.ToolCallDelta.ResultPayload),
                ErrorPayload = MapPayload(chunk.ToolCallDelta.ErrorPayload),
                EventTimestampUtc = chunk.ToolCallDelta.Timestamp?.UtcDateTime ?? DateTime.UtcNow
            };

            return ExecutorResponseDebugMetadataMapper.Apply(response, chunk);
        }

        if (chunk.Type == StreamingChunkType.Metadata && chunk.IsComplete)
        {
            // When the flag is false the buffer is empty, so the snapshot is chunk.Content. For
            // example, deltas "Hel" and "lo" buffer "Hello" and set the flag, so Content is null
            // because the caller already received the text. With no deltas, Content is
            // chunk.Content.
            var textSnapshot = _completionTextBuffer.Length > 0
                ? _completionTextBuffer.ToString()
                : chunk.Content;
            var shouldEmitCompletionContent = !_sawTextDeltaInCurrentTurn;
            // Resetting here lets a later turn in the same stream start with an empty buffer.
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;

            return ExecutorResponseDebugMetadataMapper.Apply(new JunieResponse
            {
                Type = ExecutorResponseType.Completion,
                Content = shouldEmitCompletionContent ? textSnapshot : null,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = elapsedMs
            }, chunk);
        }

        // Partial text is attached only if text deltas arrived. The buffer is not cleared here,
        // and missing usage counts become zero.
        if (chunk.Type == StreamingChunkType.Error)
        {
            var errorMessage = chunk.ErrorMessage ?? string.Empty;
            return ExecutorResponseDebugMetadataMapper.Apply(new JunieResponse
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
    /// Replaces CR and LF with spaces, trims, and caps the result at 256 characters. A
    /// 300-character line becomes its first 253 characters plus "...", which is 256. CRLF turns
    /// into two spaces.
    /// </summary>
    private static string BuildSummary(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var singleLine = value.Replace("\r", " ").Replace("\n", " ").Trim();
        return singleLine.Length <= 256 ? singleLine : singleLine[..253] + "...";
    }

    /// <summary>
    /// A null payload stays null, and null content or preview become empty strings.
    /// </summary>
    private static ExecutorToolPayload? MapPayload(AIToolPayload? payload)
        => payload == null
            ? null
            : new ExecutorToolPayload
            {
                Content = payload.Content ?? string.Empty,
                Preview = payload.Preview ?? string.Empty,
                IsTruncated = payload.IsTruncated,
                OriginalLength = payload.OriginalLength
            };

}
