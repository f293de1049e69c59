/*
 * Runs one Qoder CLI provider turn at a time for a cession and streams the provider's chunks back
 * as QoderResponse items. The public execute and edit methods build an AIRequest from the
 * persisted state and hand it to SendAsync. SendAsync makes sure the state is initialized, picks a
 * provider (a hero-specific one first, then the factory default), resets the per-turn buffers and
 * links a cancellation source. It then passes each chunk through BuildChunkResponse and writes
 * state after every emitted response. The tool lifecycle tracker, the completion text buffer, the
 * text-delta flag and the active cancellation source are instance state that all of these methods
 * share.
 */
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans.Runtime;
using Orleans.Serialization;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using Volo.Abp;

namespace CalsaBex.Orleans;

/// <summary>
/// Also implements IExecutorStreamGrain, whose two methods wrap each QoderResponse in an
/// ExecutorStreamEnvelope so callers of the generic executor contract get the same stream.
/// </summary>
public class QoderGrain : Grain, IQoderGrain, IExecutorStreamGrain
{
    private readonly ILogger<QoderGrain> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IAIProviderFactory _aiProviderFactory;
    /// <summary>
    /// Persisted under the "qoder-interop" name; holds the cession, session, project, working
    /// directory, message count and activity timestamps that BuildRequest and SendAsync read.
    /// </summary>
    private readonly IPersistentState<QoderInteropState> _state;
    /// <summary>
    /// Non-null only while a SendAsync turn is running; CancelAsync reads it, and SendAsync clears
    /// it in its finally block.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Lives across turns but is reset at the start of every SendAsync, so tool status transitions
    /// are checked only within one turn.
    /// </summary>
    private readonly ExecutorToolLifecycleTracker _toolLifecycle;
    /// <summary>
    /// Collects the text deltas of the current turn so that a completion or error chunk can report
    /// the full text.
    /// </summary>
    private readonly StringBuilder _completionTextBuffer;
    /// <summary>
    /// Set once a non-empty text delta arrives; it decides whether the completion response repeats
    /// the text or leaves Content null.
    /// </summary>
    private bool _sawTextDeltaInCurrentTurn;
    public QoderGrain(
        ILogger<QoderGrain> logger,
        IServiceProvider serviceProvider,
        IAIProviderFactory aiProviderFactory,
        [PersistentState("qoder-interop")] IPersistentState<QoderInteropState> state)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _aiProviderFactory = aiProviderFactory;
        _state = state;
        _toolLifecycle = new ExecutorToolLifecycleTracker(ExecutorToolRepeatedRunningPolicy.Drop);
        _completionTextBuffer = new StringBuilder();
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        // Initializing on activation gives the log line below a usable cession id and may create
        // the session record through the domain service.
        await EnsureStateInitializedAsync(cancellationToken);

        _logger.LogDebug(
            "Activated QoderGrain for cession {CessionId}, session {SessionId}",
            _state.State.CessionId.Value,
            _state.State.SessionId?.Value ?? "(none)");
    }

    public async Task CancelAsync()
    {
        // Run before logging so the cession id is filled from the grain key; it throws if that key
        // is unusable.
        await EnsureStateInitializedAsync();
        _logger.LogDebug("Cancelling operation for QoderGrain {CessionId}", _state.State.CessionId.Value);
        // With no turn in progress there is nothing to cancel. A finished turn's source is
        // released, so cancelling then has no effect on a new turn.
        if (_cancellationTokenSource == null)
        {
            _logger.LogDebug(
                "Skip cancellation for QoderGrain {CessionId} because no active operation exists",
                _state.State.CessionId.Value);
            return;
        }
        await _cancellationTokenSource.CancelAsync();
    }

    /// <summary>
    /// Not an iterator itself, so the request is built from the state as it is at call time, while
    /// the provider call starts only when the result is enumerated.
    /// </summary>
    public IAsyncEnumerable<QoderResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogDebug(
            "Executing Qoder command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);
        // isEdit false selects the read-only tool list and the "executor_stream" operation name.
        var request = BuildRequest(command, false, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, token);
    }

    public IAsyncEnumerable<QoderResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogDebug(
            "Executing Qoder edit command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);
        // isEdit true selects the edit tool list and the "executor_edit" operation name.
        var request = BuildRequest(command, true, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, token);
    }

    /// <summary>
    /// EnumeratorCancellation lets a token passed through WithCancellation reach the inner stream;
    /// the envelope fields are the same constants for every item.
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
                ProviderName = AIProviderType.QoderCli.ToString(),
                ModelName = "qoder-cli",
                DebugPlatform = "qoder"
            };
        }
    }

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
                ProviderName = AIProviderType.QoderCli.ToString(),
                ModelName = "qoder-cli",
                DebugPlatform = "qoder"
            };
        }
    }

    private async IAsyncEnumerable<QoderResponse> SendAsync(
        AIRequest request,
        string? heroId,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token = default)
    {
        // Built from the session and working directory in state before EnsureStateInitializedAsync
        // runs; the scope is pushed for the whole enumeration and popped when it is disposed.
        var agentRunContext = await AgentRunScopeOpener.BuildAsync(
            _serviceProvider,
            _state.State.SessionId,
            _state.State.WorkingDirectory,
            _logger,
            token);
        using var agentRunScope = AgentRunContextScope.Push(agentRunContext);

        await EnsureStateInitializedAsync(token);
        // Throws BusinessException when neither a hero provider nor the factory's QoderCli
        // provider is available, so nothing is yielded in that case.
        var provider = await ResolveQoderProviderAsync(heroId, token);

        // Start time of the turn; every response's DurationMs is measured from here.
        var startedAt = DateTime.UtcNow;
        var stats = new ExecutorStatisticsTracker(request, AIProviderType.QoderCli.ToString(), _serviceProvider, _logger);
        // Clearing these per-turn values keeps text or tool states left by an earlier turn out of
        // this turn's completion and lifecycle checks.
        _toolLifecycle.Reset();
        _completionTextBuffer.Clear();
        _sawTextDeltaInCurrentTurn = false;
        // The linked source lets either the caller's token or CancelAsync stop the provider
        // stream. Each turn disposes its own source when it ends so it is not leaked.
        var runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        // Published so CancelAsync can stop this turn.
        _cancellationTokenSource = runCancellationTokenSource;

        try
        {
            await foreach (var chunk in provider.SendMessageAsync(request, cancellationToken: runCancellationTokenSource.Token))
            {
                stats.Observe(chunk);
                var current = BuildChunkResponse(chunk, startedAt);
                // Unmapped chunks are skipped without counting, writing state or yielding.
                if (current == null)
                {
                    continue;
                }

                // MessageCount counts only emitted responses. State is written before each yield,
                // using the run token, so cancellation also aborts a pending write.
                _state.State.MessageCount++;
                _state.State.LastActivityAt = DateTime.UtcNow;
                await _state.WriteStateAsync(runCancellationTokenSource.Token);
                yield return current;
            }

            // Statistics are persisted only when the stream ends normally; a cancellation or
            // exception skips this. The caller's token is used here, not the linked one.
            await stats.PersistAsync(token);
            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(runCancellationTokenSource.Token);
        }
        finally
        {
            // The reference check leaves the field alone if another turn has already replaced it,
            // so ending one turn cannot clear a newer turn's source.
            if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource))
            {
                _cancellationTokenSource = null;
            }

            runCancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// Fills a missing cession id from the grain's primary key string and fetches the session,
    /// project and working directory if any of them is missing. State is written only when
    /// something changed.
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

        // Checked again because a primary key string that is itself unusable still leaves no valid
        // cession id.
        if (!cessionId.HasUsableValue())
        {
            throw new BusinessException("CalsaBex.Session.InvalidCession", $"Executor grain '{nameof(QoderGrain)}' has no usable cession id.");
        }

        // If any one of the three values is missing, all three are replaced from a single
        // SessionGrainCreateAsync call made inside a unit of work.
        if (!_state.State.SessionId.HasUsableValue() ||
            string.IsNullOrWhiteSpace(_state.State.WorkingDirectory) ||
            _state.State.ProjectId == ProjectId.Empty)
        {
            var session = await _serviceProvider.RunInUoWAsync(
                (ClaudeCodeGrainDomainService s) => s.SessionGrainCreateAsync(cessionId));
            _state.State.ProjectId = session.ProjectId;
            _state.State.WorkingDirectory = session.WorkingDirectory;
            _state.State.SessionId = session.SessionId;
            // CreatedAt is kept from the first initialization; later refreshes of the session do
            // not move it.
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

    /// <summary>
    /// A blank heroId, or a hero resolution that returns null, falls through to the factory's
    /// QoderCli provider.
    /// </summary>
    private async Task<IAIProvider> ResolveQoderProviderAsync(string? heroId, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            var resolution = await _serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
            if (resolution != null)
            {
                return resolution.Provider;
            }
        }

        var provider = await _aiProviderFactory.GetProviderAsync(AIProviderType.QoderCli);
        if (provider != null)
        {
            return provider;
        }

        throw new BusinessException("CalsaBex.AI.ProviderNotConfigured", "QoderCli provider is not configured or unavailable");
    }

    /// <summary>
    /// Blank optional strings become null, and an empty ProjectId becomes a null project string, so
    /// the request never carries empty placeholders.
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
            WorkingDirectory = _state.State.WorkingDirectory,
            CessionId = _state.State.CessionId,
            HeroId = string.IsNullOrWhiteSpace(heroId) ? null : heroId,
            ExecutionMessageId = string.IsNullOrWhiteSpace(executionMessageId) ? null : executionMessageId,
            ProjectId = _state.State.ProjectId == ProjectId.Empty ? null : _state.State.ProjectId.Value.ToString(),
            OperationName = isEdit ? "executor_edit" : "executor_stream",
            Options = ExecutorRequestOptionsFactory.Create(requestSettings),
            SystemMessage = string.IsNullOrWhiteSpace(systemMessage) ? null : systemMessage,
            AllowedTools =
                isEdit
                    ?
                    [
                        "Edit",
                        "Read",
                        "Bash(git:*)",
                        "Bash(cat:*)",
                        "Bash(ls:*)",
                        "Bash(find:*)",
                        "Bash(mkdir:*)",
                        "Bash(tree:*)",
                        "Bash(openspec:*)"
                    ]
                    :
                    [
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
                    ]
        };
    }

    /// <summary>
    /// Maps one provider chunk to a response or returns null. Null is returned for empty text
    /// deltas, blank thinking, rejected tool transitions, Metadata chunks that are not complete,
    /// and any other chunk type.
    /// </summary>
    private QoderResponse? BuildChunkResponse(AIStreamingChunk chunk, DateTime startedAt)
    {
        const double durationMs = 0;
        // The zero constant is a floor, so a clock that moves backwards gives 0 instead of a
        // negative duration. For example, a chunk 1.5 s after startedAt gives 1500.
        var elapsedMs = (int)Math.Max(durationMs, (DateTime.UtcNow - startedAt).TotalMilliseconds);
        var sessionId = _state.State.SessionId?.Value ?? "(none)";

        // An empty text delta fails this test and falls through every later branch to return null.
        if (chunk.Type == StreamingChunkType.ContentDelta && !string.IsNullOrEmpty(chunk.Content))
        {
            _completionTextBuffer.Append(chunk.Content);
            _sawTextDeltaInCurrentTurn = true;
            _logger.LogDebug(
                "Qoder result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation",
                sessionId,
                "content_delta",
                "text_delta",
                chunk.Content.Length);
            return ExecutorResponseDebugMetadataMapper.Apply(new QoderResponse
            {
                Type = ExecutorResponseType.Text,
                Content = chunk.Content
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.ThinkingDelta && !string.IsNullOrWhiteSpace(chunk.ThinkingContent))
        {
            return ExecutorResponseDebugMetadataMapper.Apply(new QoderResponse
            {
                Type = ExecutorResponseType.Thinking,
                Content = chunk.ThinkingContent
            }, chunk);
        }

        // Each tool-call delta is validated against the tracker before it is emitted. A rejected
        // transition is logged and dropped, and the tracker is left unchanged.
        if (chunk.Type == StreamingChunkType.ToolCallDelta && chunk.ToolCallDelta != null)
        {
            var toolCallId = chunk.ToolCallDelta.Id;
            var lifecycleStatus = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);
            if (!_toolLifecycle.CanApply(toolCallId, lifecycleStatus))
            {
                _logger.LogWarning(
                    "Skipping invalid Qoder tool lifecycle transition: toolCallId={ToolCallId}, status={Status}",
                    toolCallId ?? "(none)",
                    lifecycleStatus);
                return null;
            }

            _toolLifecycle.Update(toolCallId, lifecycleStatus);
            return ExecutorResponseDebugMetadataMapper.Apply(new QoderResponse
            {
                Type = ExecutorResponseType.ToolCall,
                ToolCallId = toolCallId,
                ToolName = chunk.ToolCallDelta.Name,
                ToolArguments = chunk.ToolCallDelta.Arguments,
                LifecycleStatus = lifecycleStatus,
                ArgumentSummary = chunk.ToolCallDelta.ArgumentSummary ?? BuildSummary(chunk.ToolCallDelta.Arguments),
                ResultSummary = chunk.ToolCallDelta.ResultSummary ?? chunk.ToolCallDelta.ResultPayload?.Preview ?? string.Empty,
                ErrorSummary = chunk.ToolCallDelta.ErrorSummary ?? chunk.ToolCallDelta.ErrorPayload?.Preview ?? string.Empty,
                ResultPayload = MapPayload(chunk.ToolCallDelta.ResultPayload),
                ErrorPayload = MapPayload(chunk.ToolCallDelta.ErrorPayload),
                EventTimestampUtc = chunk.ToolCallDelta.Timestamp?.UtcDateTime ?? DateTime.UtcNow
            }, chunk);
        }

        // Because the buffer is filled only when text deltas arrive, Content ends up as
        // chunk.Content only in turns without deltas. For example, deltas "Hel" and "lo" give
        // Content null, while no deltas and a chunk content of "Done" give "Done".
        if (chunk.Type == StreamingChunkType.Metadata && chunk.IsComplete)
        {
            var completedContent = _completionTextBuffer.Length > 0
                ? _completionTextBuffer.ToString()
                : chunk.Content;
            var shouldEmitContent = !_sawTextDeltaInCurrentTurn;
            // Cleared so that a second complete chunk in the same turn does not repeat or suppress
            // text wrongly.
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;
            return ExecutorResponseDebugMetadataMapper.Apply(new QoderResponse
            {
                Type = ExecutorResponseType.Completion,
                Content = shouldEmitContent ? completedContent : null,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = elapsedMs
            }, chunk);
        }

        // Returns the streamed partial text with the error when any text arrived. The buffer is
        // not cleared here; the next turn's reset clears it.
        if (chunk.Type == StreamingChunkType.Error)
        {
            var errorMessage = chunk.ErrorMessage ?? string.Empty;
            return ExecutorResponseDebugMetadataMapper.Apply(new QoderResponse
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
    /// Flattens line breaks to spaces, trims the text and caps it at 256 characters. For example,
    /// 300 characters become the first 253 plus "...", which is 256 in total.
    /// </summary>
    private static string BuildSummary(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var normalized = value.Replace("\r", " ").Replace("\n", " ").Trim();
        return normalized.Length <= 256 ? normalized : normalized[..253] + "...";
    }

    /// <summary>
    /// A null payload maps to null; null content or preview strings become empty strings.
    /// </summary>
    private static ExecutorToolPayload? MapPayload(AIToolPayload? payload)
    {
        return payload == null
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
