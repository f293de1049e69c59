/*
 * Runs prompts through a Kimi CLI AI provider inside an Orleans grain and streams the mapped
 * results back to callers. The public execute methods build an AIRequest from the persisted grain
 * state. SendAsync then opens an agent run context, resolves a provider and walks the provider's
 * chunk stream. BuildChunkResponse turns chunks into KimiResponse items, and each forwarded item
 * bumps and persists the message count. Per-run fields are reset at the start of every SendAsync:
 * the tool lifecycle tracker, the completion text buffer and the text-delta flag. CancelAsync
 * reaches the run in progress through the stored cancellation source, and the IExecutorStreamGrain
 * members wrap each response in an envelope.
 */
using System.Runtime.CompilerServices;
using System.Text;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans.Runtime;
using Volo.Abp;

namespace CalsaBex.Orleans;

/// <summary>
/// Kimi command grain implementation.
/// </summary>
public class KimiGrain : global::Orleans.Grain, IKimiGrain, IExecutorStreamGrain
{
    private ILogger<KimiGrain> _logger = null!;
    private IServiceProvider _serviceProvider = null!;
    private IAIProviderFactory _aiProviderFactory = null!;
    /// <summary>
    /// Persisted under the name "kimi-interop"; it holds the cession, session, working directory,
    /// project id, message count and timestamps, which BuildRequest and BuildChunkResponse read and
    /// which SendAsync and EnsureStateInitializedAsync write.
    /// </summary>
    private IPersistentState<KimiInteropState> _state = null!;

    /// <summary>
    /// Source of the run in progress, so CancelAsync can stop it; null when no run is active, and
    /// set and cleared only by SendAsync.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Tracks tool-call lifecycle status within a run so out-of-order or rejected transitions can
    /// be dropped before they reach the caller.
    /// </summary>
    private readonly ExecutorToolLifecycleTracker _toolLifecycle;
    /// <summary>
    /// Accumulates the non-empty text deltas of the current turn; the completion chunk clears it,
    /// and an error chunk reads it.
    /// </summary>
    private readonly StringBuilder _completionTextBuffer;
    /// <summary>
    /// Set once a text delta was forwarded in this turn; it decides whether the completion response
    /// repeats the text.
    /// </summary>
    private bool _sawTextDeltaInCurrentTurn;

    public KimiGrain(
        ILogger<KimiGrain> logger,
        IServiceProvider serviceProvider,
        IAIProviderFactory aiProviderFactory,
        [PersistentState("kimi-interop")]
        IPersistentState<KimiInteropState> state)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _aiProviderFactory = aiProviderFactory;
        _state = state;
        // Created once per activation and reused across runs, which is why SendAsync calls Reset
        // before each stream.
        _toolLifecycle = new ExecutorToolLifecycleTracker(ExecutorToolRepeatedRunningPolicy.Drop);
        _completionTextBuffer = new StringBuilder();
    }

    #region Lifecycle

    /// <summary>
    /// Initialising state at activation matters because BuildRequest reads WorkingDirectory and
    /// CessionId before SendAsync runs its own state check.
    /// </summary>
    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        await EnsureStateInitializedAsync(cancellationToken);
        _logger.LogDebug(
            "Activated KimiGrain for cession {CessionId}, session {SessionId}",
            _state.State.CessionId.Value,
            _state.State.SessionId?.Value ?? "(none)");
    }

    /// <summary>
    /// Cancels only the run currently in progress; with no run in progress this only logs.
    /// </summary>
    public async Task CancelAsync()
    {
        await EnsureStateInitializedAsync();
        _logger.LogInformation(
            "Cancelling operation for KimiGrain {CessionId}",
            _state.State.CessionId.Value);
        if (_cancellationTokenSource != null)
        {
            // Cancelling the linked source stops the provider stream and the state writes that use
            // its token; the caller's own token is left untouched.
            await _cancellationTokenSource.CancelAsync();
        }
        else
        {
            _logger.LogInformation(
                "Skip cancellation for KimiGrain {CessionId} because no active operation exists",
                _state.State.CessionId.Value);
        }
    }

    #endregion

    #region IKimiGrain

    /// <summary>
    /// Execute command with streaming response.
    /// </summary>
    public IAsyncEnumerable<KimiResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string?>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing Kimi command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        // The request is built eagerly from the current state, while the body of SendAsync only
        // starts when the caller begins enumerating the returned sequence.
        var request = BuildRequest(command, false, heroId, executionMessageId, systemMessage, requestSettings);

        return SendAsync(request, heroId, token);
    }

    /// <summary>
    /// Execute edit workflow with streaming response.
    /// </summary>
    public IAsyncEnumerable<KimiResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string?>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing Kimi edit command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        // Passing true selects the edit tool allow-list and the "executor_edit" operation name.
        var request = BuildRequest(command, true, heroId, executionMessageId, systemMessage, requestSettings);

        return SendAsync(request, heroId, token);
    }

    /// <summary>
    /// With EnumeratorCancellation, a token supplied through WithCancellation on the returned
    /// sequence flows into the inner stream together with the token argument.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.ExecuteStreamAsync(
        string message,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string?>? requestSettings)
    {
        await foreach (var response in ExecuteCommandStreamAsync(message, heroId, executionMessageId, systemMessage, requestSettings, token))
        {
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = AIProviderType.KimiCli.ToString(),
                ModelName = "kimi-cli",
                DebugPlatform = "kimi"
            };
        }
    }

    /// <summary>
    /// Mirrors the stream wrapper above but runs the edit workflow, with the same envelope tags.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.RunEditAsync(
        string message,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string?>? requestSettings)
    {
        await foreach (var response in RunEditAsync(message, heroId, executionMessageId, systemMessage, requestSettings, token))
        {
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = AIProviderType.KimiCli.ToString(),
                ModelName = "kimi-cli",
                DebugPlatform = "kimi"
            };
        }
    }
    #endregion

    #region Private Methods

    private async IAsyncEnumerable<KimiResponse> SendAsync(
        AIRequest request,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        // The agent context reads SessionId and WorkingDirectory as they stand now, before the
        // state check below can refill them.
        var agentContext = await AgentRunScopeOpener.BuildAsync(
            _serviceProvider,
            _state.State.SessionId,
            _state.State.WorkingDirectory,
            _logger,
            token);
        // The scope is disposed when enumeration finishes, throws or is abandoned by the caller,
        // which keeps the pushed context limited to this run.
        using var agentScope = AgentRunContextScope.Push(agentContext);

        await EnsureStateInitializedAsync(token);

        // A provider tied to the hero is preferred; otherwise the configured KimiCli provider is
        // used.
        var provider = await ResolveKimiProviderAsync(heroId, token);
        var startTime = DateTime.UtcNow;
        var statistics = new ExecutorStatisticsTracker(
            request,
            AIProviderType.KimiCli.ToString(),
            _serviceProvider,
            _logger);

        // These fields outlive a single run, so stale tool states or leftover text from an earlier
        // stream would otherwise leak into this one.
        _toolLifecycle.Reset();
        _completionTextBuffer.Clear();
        _sawTextDeltaInCurrentTurn = false;
        // The linked source lets CancelAsync stop the provider stream as well as the caller's
        // token; it replaces the previous run's source in the field, and each run disposes its own
        // when it ends.
        var runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        _cancellationTokenSource = runCancellationTokenSource;
        try
        {
            await foreach (var chunk in provider.SendMessageAsync(request, cancellationToken: runCancellationTokenSource.Token))
            {
                // Statistics see every chunk, including those that BuildChunkResponse drops by
                // returning null.
                statistics.Observe(chunk);

                var response = BuildChunkResponse(chunk, startTime);
                // Dropped chunks neither count as messages nor trigger a state write.
                if (response == null)
                {
                    continue;
                }

                // Each forwarded chunk is persisted before it is yielded; the write uses the run
                // token, so a cancel can interrupt it.
                _state.State.MessageCount++;
                _state.State.LastActivityAt = DateTime.UtcNow;
                await _state.WriteStateAsync(runCancellationTokenSource.Token);

                yield return response;
            }

            // Reached only when the provider stream ends normally, not on an exception or when the
            // caller stops early; statistics are saved with the caller's token rather than the run
            // token.
            await statistics.PersistAsync(token);
            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(runCancellationTokenSource.Token);
        }
        finally
        {
            // The field is cleared only if it still holds this run's source, so a newer run that
            // replaced it keeps its cancellation handle.
            if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource))
            {
                _cancellationTokenSource = null;
            }

            runCancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// Fills in missing identity and session data, and writes state only if something was changed.
    /// </summary>
    private async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
    {
        var changed = false;

        var cessionId = _state.State.CessionId;
        if (!cessionId.HasUsableValue())
        {
            // When the stored cession id is not usable, it falls back to the grain's string
            // primary key.
            cessionId = CessionId.From(this.GetPrimaryKeyString());
            _state.State.CessionId = cessionId;
            changed = true;
        }

        if (!cessionId.HasUsableValue())
        {
            // If the primary key still gives no usable id, the call fails here, before any session
            // lookup.
            throw new BusinessException(
                code: "CalsaBex.Session.InvalidCession",
                message: "Executor grain '" + nameof(KimiGrain) + "' has no usable cession id.");
        }

        // If any one of the session id, working directory or project id is missing, all three are
        // refetched from the domain service inside a unit of work.
        if (!_state.State.SessionId.HasUsableValue()
            || string.IsNullOrWhiteSpace(_state.State.WorkingDirectory)
            || _state.State.ProjectId == ProjectId.Empty)
        {
            var session = await _serviceProvider.RunInUoWAsync<
                ClaudeCodeGrainDomainService, SessionDto>(async s =>
                await s.SessionGrainCreateAsync(cessionId));
            _state.State.ProjectId = session.ProjectId;
            _state.State.WorkingDirectory = session.WorkingDirectory;
            _state.State.SessionId = session.SessionId;

            // CreatedAt is set only when it still holds the default value, so a refetch keeps the
            // original creation time.
            if (_state.State.CreatedAt == default)
            {
                _state.State.CreatedAt = DateTime.UtcNow;
            }

            changed = true;
        }

        // A write happens only when a value changed, so repeated calls on a fully set-up grain
        // cost no storage round trip.
        if (changed)
        {
            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(cancellationToken);
        }
    }

    private async Task<IAIProvider> ResolveKimiProviderAsync(string? heroId, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            var heroResolution = await _serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
            // A null hero resolution falls through to the factory instead of failing.
            if (heroResolution is not null)
            {
                return heroResolution.Provider;
            }
        }

        var provider = await _aiProviderFactory.GetProviderAsync(AIProviderType.KimiCli);
        if (provider is not null)
        {
            return provider;
        }

        // Raised as a BusinessException logged at Warning when neither path yields a provider.
        throw new BusinessException(
            code: "CalsaBex.AI.ProviderNotConfigured",
            message: "KimiCli provider is not configured or unavailable",
            logLevel: LogLevel.Warning);
    }

    private AIRequest BuildRequest(
        string command,
        bool isEdit,
        string? heroId,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string?>? requestSettings)
    {
        var state = _state.State;

        // Whitespace-only hero, message and system values become null, and an empty ProjectId
        // becomes null. The edit tool list allows Edit and a narrow set of Bash commands, while
        // the stream list is read-only, with Glob, Grep and git inspection commands only.
        return new AIRequest
        {
            Prompt = command,
            WorkingDirectory = state.WorkingDirectory,
            CessionId = state.CessionId,
            HeroId = string.IsNullOrWhiteSpace(heroId) ? null : heroId,
            ExecutionMessageId = string.IsNullOrWhiteSpace(executionMessageId) ? null : executionMessageId,
            ProjectId = state.ProjectId == ProjectId.Empty ? null : state.ProjectId.Value.ToString(),
            OperationName = isEdit ? "executor_edit" : "executor_stream",
            Options = ExecutorRequestOptionsFactory.Create(requestSettings),
            SystemMessage = string.IsNullOrWhiteSpace(systemMessage) ? null : systemMessage,
            AllowedTools = isEdit
                ? ["Edit", "Read", "Bash(git:*)", "Bash(cat:*)", "Bash(ls:*)",
                   "Bash(find:*)", "Bash(mkdir:*)", "Bash(tree:*)", "Bash(openspec:*)"]
                : ["Read", "Glob", "Grep", "Bash(cat:*)", "Bash(head:*)", "Bash(tail:*)",
                   "Bash(ls:*)", "Bash(dir:*)", "Bash(tree:*)", "Bash(find:*)",
                   "Bash(git log:*)", "Bash(git status:*)", "Bash(git diff:*)",
                   "Bash(git show:*)", "Bash(git branch:*)", "Bash(git tag:*)",
                   "Bash(git blame:*)"]
        };
    }

    /// <summary>
    /// Maps one provider chunk to a response, or returns null for chunks that carry nothing to
    /// forward, such as empty content or unknown chunk types.
    /// </summary>
    private KimiResponse? BuildChunkResponse(AIStreamingChunk chunk, DateTime startedAt)
    {
        // The time elapsed since the run started is clamped at zero so a backward clock step
        // cannot give a negative duration, then cut to whole milliseconds.
        var durationMs = (int)Math.Max(0, (DateTime.UtcNow - startedAt).TotalMilliseconds);
        var sessionId = _state.State.SessionId?.Value ?? "(none)";

        // Empty content is neither buffered nor marked as a delta.
        if (chunk.Type == StreamingChunkType.Content && !string.IsNullOrEmpty(chunk.Content))
        {
            // Buffering and setting the flag together means a non-empty buffer always comes with
            // the flag set.
            _completionTextBuffer.Append(chunk.Content);
            _sawTextDeltaInCurrentTurn = true;
            _logger.LogInformation(
                "Kimi result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation",
                sessionId,
                "content_delta",
                "text_delta",
                chunk.Content.Length);
            return ExecutorResponseDebugMetadataMapper.Apply(new KimiResponse
            {
                Type = ExecutorResponseType.Text,
                Content = chunk.Content,
            }, chunk);
        }

        // Whitespace-only thinking text is dropped, while content uses IsNullOrEmpty, so
        // whitespace content is still forwarded.
        if (chunk.Type == StreamingChunkType.ThinkingDelta && !string.IsNullOrWhiteSpace(chunk.ThinkingContent))
        {
            return ExecutorResponseDebugMetadataMapper.Apply(new KimiResponse
            {
                Type = ExecutorResponseType.Thinking,
                Content = chunk.ThinkingContent,
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.ToolCall && chunk.ToolCallDelta != null)
        {
            var toolCallId = chunk.ToolCallDelta.Id;
            var lifecycleStatus = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);
            // A transition the tracker rejects returns null, so it is not yielded, counted or
            // persisted, and the tracker state stays unchanged.
            if (!_toolLifecycle.CanApply(toolCallId, lifecycleStatus))
            {
                _logger.LogDebug(
                    "Skipping invalid Kimi tool lifecycle transition: toolCallId={ToolCallId}, status={Status}",
                    toolCallId ?? "(none)",
                    lifecycleStatus);
                return null;
            }

            _toolLifecycle.Update(toolCallId, lifecycleStatus);

            // Summaries fall back from the explicit summary to the payload preview to an empty
            // string; the argument summary is built from the raw arguments instead.
            return ExecutorResponseDebugMetadataMapper.Apply(new KimiResponse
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

        // For example, deltas "Hel" and "lo" fill the buffer with "Hello" and set the flag, so the
        // completion carries null content because the text was already streamed. With no deltas
        // the buffer is empty, so chunk.Content is used and emitted.
        if (chunk.Type == StreamingChunkType.Metadata && chunk.IsComplete)
        {
            var content = _completionTextBuffer.Length > 0
                ? _completionTextBuffer.ToString()
                : chunk.Content;
            var shouldEmitContent = !_sawTextDeltaInCurrentTurn;
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;

            return ExecutorResponseDebugMetadataMapper.Apply(new KimiResponse
            {
                Type = ExecutorResponseType.Completion,
                Content = shouldEmitContent ? content : null,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs,
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.Error)
        {
            var errorMessage = chunk.ErrorMessage ?? string.Empty;
            // Text already streamed in this turn is attached to the error; without deltas the
            // content is null, and the buffer is not cleared here.
            var content = _sawTextDeltaInCurrentTurn
                ? _completionTextBuffer.ToString()
                : null;

            return ExecutorResponseDebugMetadataMapper.Apply(new KimiResponse
            {
                Type = ExecutorResponseType.Error,
                Content = content,
                ErrorMessage = errorMessage,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs
            }, chunk);
        }

        // Any other chunk type, or a matching type without usable payload, is dropped.
        return null;
    }

    /// <summary>
    /// Returns an empty string for null or whitespace input.
    /// </summary>
    private static string BuildSummary(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        // Line breaks become spaces before trimming. A 300-character result keeps 253 characters
        // plus "...", for 256 in all, while one of 256 or fewer is returned whole.
        var compact = value.Replace("\r", " ").Replace("\n", " ").Trim();
        return compact.Length > 256 ? compact[..253] + "..." : compact;
    }

    /// <summary>
    /// A null payload maps to null; null content or preview strings become empty strings, and the
    /// truncation fields are copied as they are.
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

    #endregion
}
