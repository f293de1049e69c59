/*
 * Runs DSH commands and edits as streams of DshResponse items, turning each provider chunk into at
 * most one response and keeping per-cession state in persistent storage. A public entry point
 * builds an AIRequest from the stored state; SendAsync then opens a run context scope, resolves a
 * hero-specific or default DshCli provider and starts a fresh linked cancellation source that
 * CancelAsync can trigger. It maps each chunk through BuildChunkResponse, writing state before
 * every yielded response. The tool lifecycle tracker, completion text buffer and text-delta flag
 * are grain fields that are reset at the start of each run and carry per-turn state between
 * chunks.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using CalsaBex.DomainServices;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using Orleans;
using Orleans.Core;
using Orleans.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace CalsaBex.Orleans;

public class DshGrain : Grain, IDshGrain, IExecutorStreamGrain
{
    private readonly ILogger<DshGrain> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IAIProviderFactory _aiProviderFactory;
    private readonly IPersistentState<DshInteropState> _state;
    /// <summary>
    /// Cancellation source of the run in progress, or null when none is running; SendAsync sets and
    /// clears it, and CancelAsync reads it.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Decides which tool-call status transitions are emitted. SendAsync resets it at the start of
    /// each run.
    /// </summary>
    private readonly ExecutorToolLifecycleTracker _toolLifecycle;
    /// <summary>
    /// Collects the text deltas of the current turn so the completion or error response can report
    /// the whole text; it is cleared at each run start and at each completion.
    /// </summary>
    private readonly StringBuilder _completionTextBuffer;
    /// <summary>
    /// Records whether any text delta was streamed in this turn, which decides whether the
    /// completion response repeats the buffered text.
    /// </summary>
    private bool _sawTextDeltaInCurrentTurn;

    public DshGrain(
        ILogger<DshGrain> logger,
        IServiceProvider serviceProvider,
        IAIProviderFactory aiProviderFactory,
        [PersistentState("dsh-interop")] IPersistentState<DshInteropState> state)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _aiProviderFactory = aiProviderFactory;
        _state = state;
        // One tracker is created per grain instance, with the Drop policy for repeated running
        // statuses, and reused across runs through Reset.
        _toolLifecycle = new ExecutorToolLifecycleTracker(ExecutorToolRepeatedRunningPolicy.Drop);
        _completionTextBuffer = new StringBuilder();
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        // Initializing on activation fills the working directory, session and project before
        // BuildRequest reads them, since the public entry points build the request before
        // SendAsync runs its own initialization.
        await EnsureStateInitializedAsync(cancellationToken);
        _logger.LogDebug(
            "Activated DshGrain for cession {CessionId}, session {SessionId}",
            _state.State.CessionId.Value,
            _state.State.SessionId?.Value ?? "(none)");
    }

    public async Task CancelAsync()
    {
        await EnsureStateInitializedAsync();
        _logger.LogInformation("Cancelling operation for DshGrain {CessionId}", _state.State.CessionId.Value);
        // Cancelling with no request in progress does nothing: a run clears its source when it
        // ends.
        if (_cancellationTokenSource is null)
        {
            _logger.LogDebug(
                "Skip cancellation for DshGrain {CessionId} because no active operation exists",
                _state.State.CessionId.Value);
            return;
        }

        // The source is linked to the caller's token in SendAsync, so cancelling it stops the
        // provider stream and the state writes that use the run token.
        await _cancellationTokenSource.CancelAsync();
    }

    /// <summary>
    /// This method is not an iterator, so the request is built from state at call time, while
    /// SendAsync's body runs only when the caller enumerates the result.
    /// </summary>
    public IAsyncEnumerable<DshResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogDebug(
            "Executing DSH command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        // isEdit false selects the inspection-only tool list and the "executor_stream" operation
        // name.
        var request = BuildRequest(command, isEdit: false, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, token);
    }

    public IAsyncEnumerable<DshResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogDebug(
            "Executing DSH edit command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        // isEdit true selects the edit tool list and the "executor_edit" operation name.
        var request = BuildRequest(command, isEdit: true, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, token);
    }

    /// <summary>
    /// Wraps each response in an Executor envelope with fixed provider, model and debug platform
    /// labels. EnumeratorCancellation lets a token passed through WithCancellation reach the inner
    /// stream as well.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.ExecuteStreamAsync(
        string message,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token,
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
                ProviderName = AIProviderType.DshCli.ToString(),
                ModelName = "dsh-cli",
                DebugPlatform = "dsh"
            };
        }
    }

    /// <summary>
    /// Same wrapping as ExecuteStreamAsync, but it runs the edit request.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.RunEditAsync(
        string message,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token,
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
                ProviderName = AIProviderType.DshCli.ToString(),
                ModelName = "dsh-cli",
                DebugPlatform = "dsh"
            };
        }
    }

    private async IAsyncEnumerable<DshResponse> SendAsync(
        AIRequest request,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        // The scope is pushed before the try block and released in the finally block once the
        // enumeration ends, whether by completion, cancellation or an exception.
        var scope = AgentRunContextScope.Push(
            await AgentRunScopeOpener.BuildAsync(
                _serviceProvider,
                _state.State.SessionId,
                _state.State.WorkingDirectory,
                _logger,
                token));
        CancellationTokenSource? runCancellationTokenSource = null;
        try
        {
        await EnsureStateInitializedAsync(token);
        var provider = await ResolveDshProviderAsync(heroId, token);
        var startedAt = DateTime.UtcNow;
        var statisticsTracker = new ExecutorStatisticsTracker(
            request,
            AIProviderType.DshCli.ToString(),
            _serviceProvider,
            _logger);

        // Per-run tracking is cleared so tool states, buffered text or the text-delta flag left by
        // an earlier, possibly cancelled, run do not affect this one.
        _toolLifecycle.Reset();
        _completionTextBuffer.Clear();
        _sawTextDeltaInCurrentTurn = false;
        // The previous source is replaced; each run disposes its own when it ends. The new source
        // is linked to the caller's token, so either CancelAsync or the caller can stop the
        // provider stream.
        runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        // Publishing the source here is what lets CancelAsync reach this run.
        _cancellationTokenSource = runCancellationTokenSource;

        await foreach (var chunk in provider.SendMessageAsync(request, cancellationToken: runCancellationTokenSource.Token))
        {
            statisticsTracker.Observe(chunk);
            var response = BuildChunkResponse(chunk, startedAt);
            // Chunks that map to no response are skipped without counting, writing state or
            // yielding.
            if (response is null)
            {
                continue;
            }

            // MessageCount counts emitted responses, not raw provider chunks, and the state is
            // written before each yield, so every emitted response costs one storage write.
            _state.State.MessageCount++;
            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(runCancellationTokenSource.Token);
            yield return response;
        }

        // This is reached only when the provider stream ends normally; after a cancellation or
        // exception the statistics are not persisted. It uses the caller's token rather than the
        // run token.
        await statisticsTracker.PersistAsync(token);
        _state.State.LastActivityAt = DateTime.UtcNow;
        await _state.WriteStateAsync(runCancellationTokenSource.Token);
        }
        finally
        {
            scope.Dispose();
            // The field is cleared only if it still holds this run's source, so a later run that
            // replaced it keeps its own source.
            if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource))
            {
                _cancellationTokenSource = null;
            }

            runCancellationTokenSource?.Dispose();
        }
    }

    /// <summary>
    /// Reads a cession id from the grain's string primary key when the stored one is unusable. It
    /// creates or looks up a session when the session id, working directory or project id is
    /// missing, and writes state only when something changed.
    /// </summary>
    private async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
    {
        var changed = false;
        var cessionId = _state.State.CessionId;
        if (!cessionId.HasUsableValue())
        {
            cessionId = CessionId.From(this.GetPrimaryKeyString());
            _state.State.CessionId = cessionId;
            changed = true;
        }

        if (!cessionId.HasUsableValue())
        {
            // Reached when neither the stored state nor the primary key gives a usable cession id;
            // no session lookup happens in that case.
            throw new BusinessException(
                "PCode.Session.InvalidCession",
                $"Executor grain 'DshGrain' has no usable cession id.",
                logLevel: LogLevel.Warning);
        }

        if (!_state.State.SessionId.HasUsableValue()
            || string.IsNullOrWhiteSpace(_state.State.WorkingDirectory)
            || _state.State.ProjectId == ProjectId.Empty)
        {
            // The domain service call runs inside a unit of work and its result overwrites all
            // three session fields together, even if only one of them was missing.
            var sessionInfo = await _serviceProvider.RunInUoWAsync<ClaudeCodeGrainDomainService, SessionDto>(async s =>
                await s.SessionGrainCreateAsync(cessionId));

            _state.State.ProjectId = sessionInfo.ProjectId;
            _state.State.WorkingDirectory = sessionInfo.WorkingDirectory;
            _state.State.SessionId = sessionInfo.SessionId;

            // CreatedAt is set only the first time, so a later session refresh keeps the original
            // creation time.
            if (_state.State.CreatedAt == default)
            {
                _state.State.CreatedAt = DateTime.UtcNow;
            }

            changed = true;
        }

        if (changed)
        {
            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(cancellationToken);
        }
    }

    private async Task<IAIProvider> ResolveDshProviderAsync(string? heroId, CancellationToken cancellationToken)
    {
        // A hero provider is used when a non-blank hero id resolves. A blank id or a null
        // resolution falls back to the factory's DshCli provider, and a null from the factory
        // raises a BusinessException.
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            var resolution = await _serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
            if (resolution is not null)
            {
                return resolution.Provider;
            }
        }

        return await _aiProviderFactory.GetProviderAsync(AIProviderType.DshCli)
            ?? throw new BusinessException(
                "PCode.AI.ProviderNotConfigured",
                "DshCli provider is not configured or unavailable",
                logLevel: LogLevel.Warning);
    }

    private AIRequest BuildRequest(
        string command,
        bool isEdit,
        string? heroId,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        // Blank optional strings become null, and ProjectId.Empty becomes a null project id, so
        // callers passing empty text and callers passing null produce the same request.
        return new AIRequest
        {
            Prompt = command,
            WorkingDirectory = _state.State.WorkingDirectory,
            CessionId = _state.State.CessionId,
            HeroId = string.IsNullOrWhiteSpace(heroId) ? null : heroId,
            ExecutionMessageId = string.IsNullOrWhiteSpace(executionMessageId) ? null : executionMessageId,
            ProjectId = _state.State.ProjectId == ProjectId.Empty ? null : _state.State.ProjectId.Value.ToString(),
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
                    "Bash(openspec:*)"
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
                    "Bash(git blame:*)"
                }
        };
    }

    /// <summary>
    /// Maps one chunk to a response or to null, in the order content, thinking, tool call,
    /// completion and error. The duration is measured from the run start and clamped to at least
    /// zero.
    /// </summary>
    private DshResponse? BuildChunkResponse(AIStreamingChunk chunk, DateTime startedAt)
    {
        var elapsed = DateTime.UtcNow - startedAt;
        var durationMs = (int)Math.Max(0, elapsed.TotalMilliseconds);
        var sessionId = _state.State.SessionId?.Value ?? "(none)";

        // Empty content fails this check and, matching no later type, returns null;
        // whitespace-only content passes, because the test is IsNullOrEmpty.
        if (chunk.Type == StreamingChunkType.ContentDelta && !string.IsNullOrEmpty(chunk.Content))
        {
            _completionTextBuffer.Append(chunk.Content);
            _sawTextDeltaInCurrentTurn = true;
            _logger.LogDebug(
                "DSH result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation",
                sessionId,
                "content_delta",
                "text_delta",
                chunk.Content.Length);
            return ExecutorResponseDebugMetadataMapper.Apply(new DshResponse
            {
                Type = ExecutorResponseType.Text,
                Content = chunk.Content
            }, chunk);
        }

        // Thinking uses IsNullOrWhiteSpace, so whitespace-only thinking is dropped, unlike text.
        if (chunk.Type == StreamingChunkType.ThinkingDelta && !string.IsNullOrWhiteSpace(chunk.ThinkingContent))
        {
            return ExecutorResponseDebugMetadataMapper.Apply(new DshResponse
            {
                Type = ExecutorResponseType.Thinking,
                Content = chunk.ThinkingContent
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.ToolCall && chunk.ToolCallDelta is not null)
        {
            var toolCallId = chunk.ToolCallDelta.Id;
            var status = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);

            // A transition the tracker rejects returns null, so it is neither emitted nor counted
            // in MessageCount.
            if (!_toolLifecycle.CanApply(toolCallId, status))
            {
                _logger.LogDebug(
                    "Skipping invalid DSH tool lifecycle transition: toolCallId={ToolCallId}, status={Status}",
                    toolCallId ?? "(none)",
                    status);
                return null;
            }

            // The status is recorded only after CanApply accepts it, so a rejected status does not
            // change the tracker.
            _toolLifecycle.Update(toolCallId, status);

            return ExecutorResponseDebugMetadataMapper.Apply(new DshResponse
            {
                Type = ExecutorResponseType.ToolCall,
                ToolCallId = toolCallId,
                ToolName = chunk.ToolCallDelta.Name,
                ToolArguments = chunk.ToolCallDelta.Arguments,
                LifecycleStatus = status,
                ArgumentSummary = chunk.ToolCallDelta.ArgumentSummary ?? BuildSummary(chunk.ToolCallDelta.Arguments),
                ResultSummary = chunk.ToolCallDelta.ResultSummary ?? chunk.ToolCallDelta.ResultPayload?.Preview ?? string.Empty,
                ErrorSummary = chunk.ToolCallDelta.ErrorSummary ?? chunk.ToolCallDelta.ErrorPayload?.Preview ?? string.Empty,
                ResultPayload = MapPayload(chunk.ToolCallDelta.ResultPayload),
                ErrorPayload = MapPayload(chunk.ToolCallDelta.ErrorPayload),
                EventTimestampUtc = chunk.ToolCallDelta.Timestamp?.UtcDateTime ?? DateTime.UtcNow
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.Metadata && chunk.IsComplete)
        {
            // The buffer is preferred over the chunk's own content. If deltas "Hel" and "lo" were
            // streamed, Content is null because the text was already sent; if none were streamed
            // and the chunk carries "Done", Content is "Done".
            var bufferedCompletionText = _completionTextBuffer.Length > 0
                ? _completionTextBuffer.ToString()
                : chunk.Content;
            var shouldEmitCompletionContent = !_sawTextDeltaInCurrentTurn;
            // Clearing here starts a new turn, so text from one completed turn is not repeated in
            // the next one within the same run.
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;

            return ExecutorResponseDebugMetadataMapper.Apply(new DshResponse
            {
                Type = ExecutorResponseType.Completion,
                Content = shouldEmitCompletionContent ? bufferedCompletionText : null,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.Error)
        {
            var message = chunk.ErrorMessage ?? string.Empty;
            // The error response carries the text streamed so far in the turn, or null if none was
            // streamed. The buffer is not cleared here.
            return ExecutorResponseDebugMetadataMapper.Apply(new DshResponse
            {
                Type = ExecutorResponseType.Error,
                Content = _sawTextDeltaInCurrentTurn ? _completionTextBuffer.ToString() : null,
                ErrorMessage = message,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs
            }, chunk);
        }

        return null;
    }

    /// <summary>
    /// Whitespace or null input gives empty text. CR and LF each become a space, so "\r\n" turns
    /// into two spaces before trimming. A 300-character line becomes its first 253 characters plus
    /// "...", which is 256 in total.
    /// </summary>
    private static string? BuildSummary(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var singleLine = value.Replace("\r", " ").Replace("\n", " ").Trim();
        return singleLine.Length <= 256 ? singleLine : singleLine[..253] + "...";
    }

    /// <summary>
    /// Null maps to null, and null content or preview maps to empty text; the truncation flag and
    /// original length are copied unchanged.
    /// </summary>
    private static ExecutorToolPayload? MapPayload(AIToolPayload? payload)
    {
        return payload is null
            ? null
            : new ExecutorToolPayload
            {
                Content = payload.Content ?? string.Empty,
                Preview = payload.Preview ?? string.Empty,
                IsTruncated = payload.IsTruncated,
                OriginalLength = payload.OriginalLength
            };
    }
}
