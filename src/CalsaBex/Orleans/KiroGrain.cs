/*
 * An Orleans grain that runs prompts for one cession against a kiro-cli AI provider and streams
 * the results back as KiroResponse items. The public entry points build an AIRequest: plain
 * commands get read-only tools and edits get edit-capable tools. They then hand the request to
 * SendAsync, which resolves a provider, passes each streaming chunk through BuildChunkResponse,
 * and persists grain state after each forwarded response. Cession, session, project and working
 * directory are filled in lazily from the grain key and a domain service on activation, on
 * cancellation and on each run. The tool tracker, the completion buffer and the delta flag are
 * reset at the start of each run, and the IExecutorStreamGrain members wrap each response in an
 * envelope labelled as kiro.
 */
using System.Runtime.CompilerServices;
using System.Text;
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
/// Kiro CLI executor grain.
/// </summary>
public class KiroGrain : Grain, IKiroGrain, IExecutorStreamGrain
{
    private readonly ILogger<KiroGrain> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IAIProviderFactory _aiProviderFactory;
    private readonly IPersistentState<KiroInteropState> _state;
    /// <summary>
    /// Holds the linked source of the run in progress, or null between runs. CancelAsync reads it,
    /// and SendAsync clears it only if it still points at that run's own source.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Records each tool call's lifecycle status within a run, so BuildChunkResponse can reject
    /// invalid transitions. It is built with the Drop policy for repeated running statuses.
    /// </summary>
    private readonly ExecutorToolLifecycleTracker _toolLifecycle;
    /// <summary>
    /// Collects the non-empty text deltas of the current turn, so the completion or error response
    /// can carry the full text.
    /// </summary>
    private readonly StringBuilder _completionTextBuffer = new();
    /// <summary>
    /// Set once a non-empty text delta is forwarded in the current turn. It decides whether the
    /// completion response repeats the text.
    /// </summary>
    private bool _sawTextDeltaInCurrentTurn;

    public KiroGrain(
        ILogger<KiroGrain> logger,
        IServiceProvider serviceProvider,
        IAIProviderFactory aiProviderFactory,
        [PersistentState("kiro-interop")] IPersistentState<KiroInteropState> state)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _aiProviderFactory = aiProviderFactory;
        _state = state;
        _toolLifecycle = new ExecutorToolLifecycleTracker(ExecutorToolRepeatedRunningPolicy.Drop);
    }

    /// <summary>
    /// State is initialized before logging, so the log shows the resolved ids. If the cession id is
    /// unusable, the exception from EnsureStateInitializedAsync fails activation.
    /// </summary>
    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        await EnsureStateInitializedAsync(cancellationToken);
        _logger.LogInformation(
            "Activated KiroGrain for cession {CessionId}, session {SessionId}",
            _state.State.CessionId.Value,
            _state.State.SessionId?.Value ?? "(none)");
    }

    /// <summary>
    /// Cancels only the run whose source is currently stored. When no run is in flight it only
    /// logs. Cancellation reaches SendAsync through the provider stream and the per-chunk state
    /// writes, which use the linked token.
    /// </summary>
    public async Task CancelAsync()
    {
        await EnsureStateInitializedAsync();
        _logger.LogInformation("Cancelling operation for KiroGrain {CessionId}", _state.State.CessionId.Value);
        if (_cancellationTokenSource != null)
        {
            await _cancellationTokenSource.CancelAsync();
        }
        else
        {
            _logger.LogDebug("Skip cancellation for KiroGrain {CessionId} because no active operation exists", _state.State.CessionId.Value);
        }
    }

    /// <summary>
    /// Builds a request without edit tools and returns the lazy SendAsync stream. Nothing is sent
    /// to the provider until the caller enumerates it.
    /// </summary>
    public IAsyncEnumerable<KiroResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing Kiro command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        var request = BuildRequest(command, isEdit: false, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, token);
    }

    /// <summary>
    /// Same as ExecuteCommandStreamAsync, except the request gets the edit tool list and the
    /// operation name executor_edit.
    /// </summary>
    public IAsyncEnumerable<KiroResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing Kiro edit command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        var request = BuildRequest(command, isEdit: true, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, token);
    }

    /// <summary>
    /// The enumerator is held with await using, so if the caller stops enumerating early, the inner
    /// SendAsync iterator is disposed and its finally block runs.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.ExecuteStreamAsync(
        string message,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        await using var response = ExecuteCommandStreamAsync(
            message,
            heroId: heroId,
            executionMessageId: executionMessageId,
            systemMessage: systemMessage,
            requestSettings: requestSettings,
            token: token).GetAsyncEnumerator();

        while (await response.MoveNextAsync())
        {
            var item = response.Current;
            // The provider, model and platform labels are fixed constants, so a hero-resolved
            // provider is still labelled kiro-cli.
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = item,
                ProviderName = AIProviderType.KiroCli.ToStringValue(),
                ModelName = "kiro-cli",
                DebugPlatform = "kiro"
            };
        }
    }

    /// <summary>
    /// Edit-path counterpart of the adapter above, with the same envelope wrapping and the same
    /// fixed labels.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.RunEditAsync(
        string message,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        await using var response = RunEditAsync(
            message,
            heroId: heroId,
            executionMessageId: executionMessageId,
            systemMessage: systemMessage,
            requestSettings: requestSettings,
            token: token).GetAsyncEnumerator();

        while (await response.MoveNextAsync())
        {
            var item = response.Current;
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = item,
                ProviderName = AIProviderType.KiroCli.ToStringValue(),
                ModelName = "kiro-cli",
                DebugPlatform = "kiro"
            };
        }
    }

    /// <summary>
    /// Runs one request inside an agent run scope built from the session id and working directory.
    /// It resolves the provider, then forwards each mapped chunk while keeping statistics and grain
    /// state up to date.
    /// </summary>
    private async IAsyncEnumerable<KiroResponse> SendAsync(AIRequest request, string? heroId, [EnumeratorCancellation] CancellationToken token = default)
    {
        using var runScopeLease = AgentRunContextScope.Push(await AgentRunScopeOpener.BuildAsync(
            _serviceProvider, _state.State.SessionId, _state.State.WorkingDirectory, _logger, token));

        await EnsureStateInitializedAsync(token);
        var provider = await ResolveKiroProviderAsync(heroId, token);
        var startedAt = DateTime.UtcNow;
        var statisticsTracker = new ExecutorStatisticsTracker(request, AIProviderType.KiroCli.ToStringValue(), _serviceProvider, _logger);
        // Clears per-run state. Without this, tool statuses or buffered text from an earlier run
        // would affect this run's transition checks and completion text.
        _toolLifecycle.Reset();
        _completionTextBuffer.Clear();
        _sawTextDeltaInCurrentTurn = false;
        // A new run replaces the previous source in the field, so CancelAsync only ever cancels the
        // current run. Each run keeps its own source and disposes it when it finishes, so the
        // caller's token can still cancel an earlier run through the link.
        // The provider stream and the per-chunk writes use the linked token. The statistics
        // persist uses only the caller's token, so a CancelAsync call does not cancel it.
        var runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        _cancellationTokenSource = runCancellationTokenSource;

        try
        {
            await foreach (var chunk in provider.SendMessageAsync(
                request,
                cancellationToken: runCancellationTokenSource.Token))
            {
                // Each chunk is observed before filtering, so statistics also include chunks that
                // BuildChunkResponse drops.
                statisticsTracker.Observe(chunk);

                var response = BuildChunkResponse(chunk, startedAt);
                if (response == null)
                {
                    continue;
                }

                // State is written once per forwarded response, before it is yielded, so
                // MessageCount counts forwarded responses, not raw chunks.
                _state.State.MessageCount++;
                _state.State.LastActivityAt = DateTime.UtcNow;
                await _state.WriteStateAsync(runCancellationTokenSource.Token);
                yield return response;
            }

            // Reached only when the provider stream ends normally. On cancellation or an
            // exception, statistics are not persisted and only the finally block runs.
            await statisticsTracker.PersistAsync(token);

            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(runCancellationTokenSource.Token);
        }
        finally
        {
            // A later run may already have replaced the field. Clearing it only when it still
            // holds this run's source keeps CancelAsync able to cancel that newer run.
            if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource))
            {
                _cancellationTokenSource = null;
            }

            runCancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// Fills in missing identity fields and writes state only if something changed. If session id,
    /// working directory or project id is missing, all three are reloaded together from
    /// SessionGrainCreateAsync inside a unit of work.
    /// </summary>
    private async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
    {
        var changed = false;
        var cessionId = _state.State.CessionId;
        if (!cessionId.HasUsableValue())
        {
            // Falls back to the grain's string key when the stored cession id is unusable.
            cessionId = CessionId.From(this.GetPrimaryKeyString());
            _state.State.CessionId = cessionId;
            changed = true;
        }

        // Checked again after the fallback. For example, a blank grain key leaves the id unusable
        // and throws PCode.Session.InvalidCession.
        if (!cessionId.HasUsableValue())
        {
            throw new BusinessException(
                code: "PCode.Session.InvalidCession",
                message: "Executor grain 'KiroGrain' has no usable cession id.");
        }

        if (!_state.State.SessionId.HasUsableValue() ||
            string.IsNullOrWhiteSpace(_state.State.WorkingDirectory) ||
            _state.State.ProjectId == ProjectId.Empty)
        {
            var session = await _serviceProvider.RunInUoWAsync<ClaudeCodeGrainDomainService, SessionDto>(
                sessionGrain => sessionGrain.SessionGrainCreateAsync(cessionId));
            _state.State.ProjectId = session.ProjectId;
            _state.State.WorkingDirectory = session.WorkingDirectory;
            _state.State.SessionId = session.SessionId;

            // CreatedAt is set only the first time, so later session refreshes keep the original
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

    /// <summary>
    /// A non-blank heroId that resolves wins. A blank heroId or a null resolution falls through to
    /// the factory's KiroCli provider, and if that is also null, PCode.AI.ProviderNotConfigured is
    /// thrown.
    /// </summary>
    private async Task<IAIProvider> ResolveKiroProviderAsync(string? heroId, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            var resolution = await _serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
            if (resolution is not null)
            {
                return resolution.Provider;
            }
        }

        var fallback = await _aiProviderFactory.GetProviderAsync(AIProviderType.KiroCli);
        if (fallback is not null)
        {
            return fallback;
        }

        throw new BusinessException(
            code: "PCode.AI.ProviderNotConfigured",
            message: "kiro-cli provider is not configured or unavailable");
    }

    private AIRequest BuildRequest(
        string command,
        bool isEdit,
        string? heroId,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        // Blank hero, execution message and system message strings become null. An empty project
        // id becomes null, otherwise its value as a string.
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
                ? ["Edit", "Read", "Bash(git:*)", "Bash(cat:*)", "Bash(ls:*)", "Bash(find:*)", "Bash(mkdir:*)", "Bash(tree:*)", "Bash(openspec:*)"]
                : ["Read", "Glob", "Grep", "Bash(cat:*)", "Bash(head:*)", "Bash(tail:*)", "Bash(ls:*)", "Bash(dir:*)", "Bash(tree:*)", "Bash(find:*)", "Bash(git log:*)", "Bash(git status:*)", "Bash(git diff:*)", "Bash(git show:*)", "Bash(git branch:*)", "Bash(git tag:*)", "Bash(git blame:*)"]
        };
    }

    /// <summary>
    /// Maps one chunk to at most one response. It returns null for empty text deltas,
    /// whitespace-only thinking, rejected tool transitions, metadata that is not complete, and any
    /// other chunk type. SendAsync skips those chunks.
    /// </summary>
    private KiroResponse? BuildChunkResponse(AIStreamingChunk chunk, DateTime startedAt)
    {
        const int totalDurationMs = 0;
        // Math.Max against the zero constant clamps a negative elapsed time to 0, and the cast
        // truncates. For example, 1234.7 ms elapsed gives 1234.
        var responseDurationMs = (int)Math.Max(totalDurationMs, (DateTime.UtcNow - startedAt).TotalMilliseconds);
        var sessionId = _state.State.SessionId?.Value ?? "(none)";

        // Empty text deltas are neither buffered nor forwarded, and they do not set the
        // delta flag.
        if (chunk.Type == StreamingChunkType.ContentDelta &&
            !string.IsNullOrEmpty(chunk.Content))
        {
            _completionTextBuffer.Append(chunk.Content);
            _sawTextDeltaInCurrentTurn = true;
            _logger.LogDebug(
                "Kiro result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation",
                sessionId,
                "content_delta",
                "text_delta",
                chunk.Content.Length);
            return ExecutorResponseDebugMetadataMapper.Apply(new KiroResponse
            {
                Type = ExecutorResponseType.Text,
                Content = chunk.Content
            }, chunk);
        }

        // Thinking uses a whitespace check, unlike the text branch, so whitespace-only thinking is
        // dropped while whitespace-only text is forwarded.
        if (chunk.Type == StreamingChunkType.ThinkingDelta &&
            !string.IsNullOrWhiteSpace(chunk.ThinkingContent))
        {
            return ExecutorResponseDebugMetadataMapper.Apply(new KiroResponse
            {
                Type = ExecutorResponseType.Thinking,
                Content = chunk.ThinkingContent
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.ToolCallDelta && chunk.ToolCallDelta != null)
        {
            var toolCallId = chunk.ToolCallDelta.Id;
            // The status is resolved first, then checked against the tracker. A rejected
            // transition is logged, leaves the tracker unchanged and produces no response.
            var lifecycleStatus = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);
            if (!_toolLifecycle.CanApply(toolCallId, lifecycleStatus))
            {
                _logger.LogDebug(
                    "Skipping invalid Kiro tool lifecycle transition: toolCallId={ToolCallId}, status={Status}",
                    toolCallId ?? "(none)",
                    lifecycleStatus);
                return null;
            }

            _toolLifecycle.Update(toolCallId, lifecycleStatus);
            var toolResponse = new KiroResponse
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
            };
            return ExecutorResponseDebugMetadataMapper.Apply(toolResponse, chunk);
        }

        if (chunk.Type == StreamingChunkType.Metadata &&
            chunk.IsComplete)
        {
            // Uses the buffered text, or the chunk content when the buffer is empty. Content is
            // sent only if no text deltas were seen, so a client that already streamed "Hel" and
            // "lo" gets null instead of a duplicate. With no deltas and chunk content "Hi",
            // Content is "Hi".
            var completionText = _completionTextBuffer.Length > 0
                ? _completionTextBuffer.ToString()
                : chunk.Content;
            var shouldFallbackToCompletionContent = !_sawTextDeltaInCurrentTurn;
            // Resetting the buffer and the flag lets a later turn in the same run start with empty
            // text.
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;
            return ExecutorResponseDebugMetadataMapper.Apply(new KiroResponse
            {
                Type = ExecutorResponseType.Completion,
                Content = shouldFallbackToCompletionContent ? completionText : null,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = responseDurationMs
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.Error)
        {
            var errorMessage = chunk.ErrorMessage ?? string.Empty;
            // The error response carries the buffered text only when text deltas were seen. Unlike
            // the completion branch, it does not clear the buffer.
            return ExecutorResponseDebugMetadataMapper.Apply(new KiroResponse
            {
                Type = ExecutorResponseType.Error,
                Content = _sawTextDeltaInCurrentTurn ? _completionTextBuffer.ToString() : null,
                ErrorMessage = errorMessage,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = responseDurationMs
            }, chunk);
        }

        return null;
    }

    /// <summary>
    /// Turns carriage returns and newlines into spaces, trims, and caps the result at 256
    /// characters. For example, a 300-character value becomes its first 253 characters plus "...",
    /// which is 256 characters.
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
    /// A null payload stays null, and null Content or Preview become empty strings in the mapped
    /// payload.
    /// </summary>
    private static ExecutorToolPayload? MapPayload(AIToolPayload? payload)
    {
        if (payload is null)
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
