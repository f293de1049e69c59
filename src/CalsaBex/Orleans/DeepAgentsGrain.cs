/*
 * An Orleans grain that executes DeepAgents CLI runs for one cession and keeps the cession,
 * session, project and working directory in the persisted state "deepagents-interop".
 * EnsureStateInitializedAsync fills that state on activation and before calls, taking the cession
 * id from the grain key and the session details from a domain service. BuildRequest turns a
 * command into an AIRequest whose allowed tools depend on edit mode. BuildChunkResponse maps each
 * provider chunk to a response or drops it. Text is tracked per response segment so completion and
 * error payloads do not republish streamed text, and tool-call chunks pass through a lifecycle
 * tracker that rejects invalid transitions.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.Models;
using Orleans;
using Orleans.Runtime;
using Volo.Abp;

namespace CalsaBex.Orleans;

public partial class DeepAgentsGrain : global::Orleans.Grain, IDeepAgentsGrain, IExecutorStreamGrain
{
    private readonly ILogger<DeepAgentsGrain> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IAIProviderFactory _aiProviderFactory;
    private readonly IPersistentState<DeepAgentsInteropState> _state;
    /// <summary>
    /// Holds the linked source of the current run; SendAsync sets it and clears it again, and
    /// CancelAsync reads it.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;

    /// <summary>
    /// Per-run tool-call state. It decides which status transitions BuildChunkResponse accepts, and
    /// SendAsync resets it at the start of each run.
    /// </summary>
    private readonly ExecutorToolLifecycleTracker _toolLifecycle;
    /// <summary>
    /// Maps a response segment id to the text already published for it, compared ordinally, so that
    /// final payloads can be reduced to the part not yet sent.
    /// </summary>
    private readonly Dictionary<string, string> _responseSegmentVisibleText;
    /// <summary>
    /// Segment ids that received at least one non-empty content delta; for these,
    /// ResolveCompletionContent suppresses the completion body.
    /// </summary>
    private readonly HashSet<string> _responseSegmentsWithTextDelta;
    /// <summary>
    /// The most recent segment id seen in this run, which chunks without their own id are
    /// attributed to.
    /// </summary>
    private string? _lastResponseSegmentId;

    public DeepAgentsGrain(
        ILogger<DeepAgentsGrain> logger,
        IServiceProvider serviceProvider,
        IAIProviderFactory aiProviderFactory,
        [PersistentState("deepagents-interop", null)]
        IPersistentState<DeepAgentsInteropState> state)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _aiProviderFactory = aiProviderFactory;
        _state = state;
        // Uses the Drop policy for repeated running statuses.
        _toolLifecycle = new ExecutorToolLifecycleTracker(ExecutorToolRepeatedRunningPolicy.Drop);
        _responseSegmentVisibleText = new Dictionary<string, string>(StringComparer.Ordinal);
        _responseSegmentsWithTextDelta = new HashSet<string>(StringComparer.Ordinal);
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        await EnsureStateInitializedAsync(cancellationToken);
        _logger.LogInformation(
            "Activated DeepAgentsGrain for cession {CessionId}, session {SessionId}",
            _state.State.CessionId.Value,
            _state.State.SessionId?.Value ?? "(none)");
    }

    public async Task CancelAsync()
    {
        await EnsureStateInitializedAsync();
        _logger.LogInformation("Cancelling operation for DeepAgentsGrain {CessionId}", _state.State.CessionId.Value);
        // Only a run started by SendAsync creates the token source, so this returns quietly when no
        // run is in progress. A run releases its source when it ends.
        if (_cancellationTokenSource == null)
        {
            _logger.LogDebug(
                "Skip cancellation for DeepAgentsGrain {CessionId} because no active operation exists",
                _state.State.CessionId.Value);
            return;
        }

        await _cancellationTokenSource.CancelAsync();
    }

    private async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
    {
        var changed = false;
        var cessionId = _state.State.CessionId;
        // When the stored cession id is unusable, it is rebuilt from the grain's string key. If
        // that is unusable too, the method throws before any state is written.
        if (!cessionId.HasUsableValue())
        {
            cessionId = CessionId.From(this.GetPrimaryKeyString());
            _state.State.CessionId = cessionId;
            changed = true;
        }

        if (!cessionId.HasUsableValue())
        {
            throw new global::Volo.Abp.BusinessException(
                "PCode.Session.InvalidCession",
                $"Executor grain '{nameof(DeepAgentsGrain)}' has no usable cession id.",
                logLevel: LogLevel.Warning);
        }

        // If any one of the session id, working directory or project id is missing, all three are
        // overwritten together from the session snapshot created inside a unit of work.
        if (!_state.State.SessionId.HasUsableValue()
            || string.IsNullOrWhiteSpace(_state.State.WorkingDirectory)
            || _state.State.ProjectId == ProjectId.Empty)
        {
            var snapshot = await _serviceProvider.RunInUoWAsync<ClaudeCodeGrainDomainService, SessionDto>(
                s => s.SessionGrainCreateAsync(cessionId));
            _state.State.ProjectId = snapshot.ProjectId;
            _state.State.WorkingDirectory = snapshot.WorkingDirectory;
            _state.State.SessionId = snapshot.SessionId;
            // CreatedAt is set only the first time, so later refreshes keep the original value.
            if (_state.State.CreatedAt == default)
            {
                _state.State.CreatedAt = DateTime.UtcNow;
            }

            changed = true;
        }

        // State is written only when something was filled in, so activating a grain whose state is
        // already complete causes no write.
        if (changed)
        {
            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(cancellationToken);
        }
    }

    /// <summary>
    /// A provider resolved for heroId is preferred. A blank heroId or a null resolution falls
    /// through to the factory's DeepAgentsCli provider, and if that is null too a BusinessException
    /// is thrown.
    /// </summary>
    private async Task<IAIProvider> ResolveDeepAgentsProviderAsync(string? heroId, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            var heroResolution = await _serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
            if (heroResolution != null)
            {
                return heroResolution.Provider;
            }
        }

        var provider = await _aiProviderFactory.GetProviderAsync(AIProviderType.DeepAgentsCli);
        if (provider != null)
        {
            return provider;
        }

        throw new global::Volo.Abp.BusinessException(
            "PCode.AI.ProviderNotConfigured",
            "DeepAgentsCli provider is not configured or unavailable",
            logLevel: LogLevel.Warning);
    }

    /// <summary>
    /// Blank optional strings become null, and an empty project id becomes a null ProjectId. Edit
    /// requests get Edit, Read and a short list of Bash commands. Other requests get Read, Glob,
    /// Grep, listing commands and read-only git subcommands, and OperationName records which mode
    /// was used.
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
            AllowedTools = isEdit
                ? new[]
                {
                    "Edit", "Read", "Bash(git:*)", "Bash(cat:*)", "Bash(ls:*)", "Bash(find:*)", "Bash(mkdir:*)", "Bash(tree:*)", "Bash(openspec:*)"
                }
                : new[]
                {
                    "Read", "Glob", "Grep", "Bash(cat:*)", "Bash(head:*)", "Bash(tail:*)", "Bash(ls:*)", "Bash(dir:*)",
                    "Bash(tree:*)", "Bash(find:*)", "Bash(git log:*)", "Bash(git status:*)", "Bash(git diff:*)",
                    "Bash(git show:*)", "Bash(git branch:*)", "Bash(git tag:*)", "Bash(git blame:*)"
                }
        };
    }

    private DeepAgentsResponse? BuildChunkResponse(AIStreamingChunk chunk, DateTime startedAt)
    {
        // A negative interval, for example after a clock adjustment, is clamped to 0 before the
        // cast to int.
        var elapsedMs = (int)Math.Max(0d, (DateTime.UtcNow - startedAt).TotalMilliseconds);
        var sessionIdLabel = _state.State.SessionId?.Value ?? "(none)";

        // Only non-empty content is handled here. Its text is appended to the segment's visible
        // text, so deltas "Hel" then "lo" leave "Hello" recorded, and the segment is marked as
        // having text deltas.
        if (chunk is { Type: StreamingChunkType.Content, Content.Length: > 0 })
        {
            var responseSegmentId = RememberResponseSegment(chunk.ResponseSegmentId);
            var visibleText = _responseSegmentVisibleText.TryGetValue(responseSegmentId, out var current) ? current : string.Empty;
            _responseSegmentVisibleText[responseSegmentId] = visibleText + chunk.Content;
            _responseSegmentsWithTextDelta.Add(responseSegmentId);
            _logger.LogInformation(
                "DeepAgents result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation",
                sessionIdLabel,
                "content_delta",
                "text_delta",
                chunk.Content.Length);

            return ExecutorResponseDebugMetadataMapper.Apply(new DeepAgentsResponse
            {
                Type = ExecutorResponseType.Text,
                Content = chunk.Content,
                ResponseSegmentId = responseSegmentId,
                StartsResponseSegment = chunk.StartsResponseSegment
            }, chunk);
        }

        // Thinking deltas that are null, empty or whitespace fall through and are dropped.
        if (chunk.Type == StreamingChunkType.ThinkingDelta && !string.IsNullOrWhiteSpace(chunk.ThinkingContent))
        {
            return ExecutorResponseDebugMetadataMapper.Apply(new DeepAgentsResponse
            {
                Type = ExecutorResponseType.Thinking,
                Content = chunk.ThinkingContent!
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.ToolCall && chunk.ToolCallDelta != null)
        {
            var toolCallId = chunk.ToolCallDelta.Id;
            var lifecycleStatus = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);
            // A rejected transition returns null without updating the tracker, so SendAsync
            // neither yields a response nor writes state for it.
            if (!_toolLifecycle.CanApply(toolCallId, lifecycleStatus))
            {
                _logger.LogDebug(
                    "Skipping invalid DeepAgents tool lifecycle transition: toolCallId={ToolCallId}, status={Status}",
                    toolCallId ?? "(none)",
                    lifecycleStatus);
                return null;
            }

            _toolLifecycle.Update(toolCallId, lifecycleStatus);
            var response = new DeepAgentsResponse
            {
                Type = ExecutorResponseType.ToolCall,
                ToolCallId = toolCallId,
                ToolName = chunk.ToolCallDelta.Name,
                ToolArguments = chunk.ToolCallDelta.Arguments,
                LifecycleStatus = lifecycleStatus
            };
            ExecutorResponse executorResponse = response;
            // Missing summaries fall back: the argument summary is built from the raw arguments,
            // and the result and error summaries use the payload preview and then an empty string.
            // A missing timestamp becomes the current UTC time.
            executorResponse.ArgumentSummary = chunk.ToolCallDelta.ArgumentSummary ?? BuildSummary(chunk.ToolCallDelta.Arguments);
            executorResponse.ResultSummary = chunk.ToolCallDelta.ResultSummary ?? chunk.ToolCallDelta.ResultPayload?.Preview ?? string.Empty;
            executorResponse.ErrorSummary = chunk.ToolCallDelta.ErrorSummary ?? chunk.ToolCallDelta.ErrorPayload?.Preview ?? string.Empty;
            executorResponse.ResultPayload = MapPayload(chunk.ToolCallDelta.ResultPayload);
            executorResponse.ErrorPayload = MapPayload(chunk.ToolCallDelta.ErrorPayload);
            executorResponse.EventTimestampUtc = chunk.ToolCallDelta.Timestamp?.UtcDateTime ?? DateTime.UtcNow;
            return ExecutorResponseDebugMetadataMapper.Apply(response, chunk);
        }

        // Metadata chunks without IsComplete are ignored. Usage counts default to 0 when the chunk
        // carries no usage.
        if (chunk is { Type: StreamingChunkType.Metadata, IsComplete: true })
        {
            var responseSegmentId = RememberResponseSegment(chunk.ResponseSegmentId);
            var content = ResolveCompletionContent(responseSegmentId, chunk.Content);
            return ExecutorResponseDebugMetadataMapper.Apply(new DeepAgentsResponse
            {
                Type = ExecutorResponseType.Completion,
                Content = content,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = elapsedMs,
                ResponseSegmentId = responseSegmentId
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.Error)
        {
            var errorSummary = chunk.ErrorMessage ?? string.Empty;
            var responseSegmentId = RememberResponseSegment(chunk.ResponseSegmentId);
            return ExecutorResponseDebugMetadataMapper.Apply(new DeepAgentsResponse
            {
                Type = ExecutorResponseType.Error,
                Content = ReconcileCompletionContent(responseSegmentId, chunk.Content),
                ErrorMessage = errorSummary,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = elapsedMs,
                ResponseSegmentId = responseSegmentId
            }, chunk);
        }

        // Any other chunk type, and content chunks with empty text, produce no response.
        return null;
    }

    /// <summary>
    /// Returns the chunk's own segment id when it is not blank and remembers it. Otherwise it
    /// returns the last remembered id, or "legacy-segment" if none has been seen in this run.
    /// </summary>
    private string RememberResponseSegment(string? responseSegmentId)
    {
        if (!string.IsNullOrWhiteSpace(responseSegmentId))
        {
            _lastResponseSegmentId = responseSegmentId;
            return responseSegmentId;
        }

        _lastResponseSegmentId ??= "legacy-segment";
        return _lastResponseSegmentId;
    }

    /// <summary>
    ///     Reconciles a final completion payload with the exact text already published for the same response segment.
    /// </summary>
    private string? ReconcileCompletionContent(string? responseSegmentId, string? authoritativeContent)
    {
        // Empty authoritative content yields null and leaves the recorded text unchanged.
        if (string.IsNullOrEmpty(authoritativeContent))
        {
            return null;
        }

        // When nothing has been published for the segment, the whole content is returned and
        // recorded as visible.
        if (!_responseSegmentVisibleText.TryGetValue(responseSegmentId!, out var visibleContent) ||
            string.IsNullOrEmpty(visibleContent))
        {
            _responseSegmentVisibleText[responseSegmentId!] = authoritativeContent;
            return authoritativeContent;
        }

        // Example: with "Hel" visible and authoritative "Hello", the suffix "lo" is returned and
        // "Hello" is recorded. Identical text records it and returns null.
        if (authoritativeContent.StartsWith(visibleContent, StringComparison.Ordinal))
        {
            var suffix = authoritativeContent[visibleContent.Length..];
            _responseSegmentVisibleText[responseSegmentId!] = authoritativeContent;
            return suffix.Length > 0 ? suffix : null;
        }

        // Content that does not extend the published text is not sent, and the recorded text stays
        // as it was.
        return null;
    }

    /// <summary>
    ///     Streaming provider chunks are the publication owner once a DeepAgents response segment has text deltas.
    ///     A later provider Complete flag must not publish content again.
    ///     The Complete payload remains fallback-only when no text delta was seen for that response segment.
    /// </summary>
    private string? ResolveCompletionContent(string? responseSegmentId, string? authoritativeContent)
    {
        var segment = responseSegmentId!;
        // The authoritative text is still stored, so a later error chunk for the same segment is
        // compared against the full text rather than only the streamed deltas.
        if (_responseSegmentsWithTextDelta.Contains(segment))
        {
            if (!string.IsNullOrEmpty(authoritativeContent))
            {
                _responseSegmentVisibleText[segment] = authoritativeContent;
            }

            _logger.LogDebug(
                "Suppressing DeepAgents completion body for response segment {ResponseSegmentId} because streamed text was already emitted",
                responseSegmentId);
            return null;
        }

        return ReconcileCompletionContent(responseSegmentId, authoritativeContent);
    }

    private static string BuildSummary(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        // CR and LF are each replaced by a space, so "a\r\nb" becomes "a  b", and the result is
        // trimmed.
        var normalized = value.Replace("\r", " ").Replace("\n", " ").Trim();
        // Longer text is cut to 253 characters plus "...", so a 300-character value becomes
        // exactly 256 characters.
        return normalized.Length <= 256 ? normalized : normalized[..253] + "...";
    }

    /// <summary>
    /// A null payload maps to null; null content or preview inside a payload becomes an empty
    /// string.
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
