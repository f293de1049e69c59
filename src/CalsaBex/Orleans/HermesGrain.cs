/*
 * Runs Hermes CLI turns for one cession grain and streams the provider output back as
 * HermesResponse items. It also wraps each item in an ExecutorStreamEnvelope for the generic
 * executor interface. The persisted HermesInteropState holds the cession, session, project and
 * working-directory identity. That state is filled by EnsureStateInitializedAsync, which runs on
 * activation, on cancel and at the start of each turn. During a turn, SendAsync resolves a
 * provider, links a cancellation source that CancelAsync can trigger, and feeds each chunk to
 * BuildChunkResponse. The turn-scoped fields are the tool tracker, the text buffer and the
 * text-seen flag; SendAsync resets them and BuildChunkResponse reads and updates them. Each
 * forwarded response bumps MessageCount and writes state before it is yielded.
 */
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using Volo.Abp;

namespace CalsaBex.Orleans;

/// <summary>
/// Grain implementation for Hermes CLI executor.
/// Coordinates Hermes command execution, lifecycle persistence, and response shaping for Hero and session consumers.
/// </summary>
public class HermesGrain : Grain, IHermesGrain, IExecutorStreamGrain
{
    ILogger<HermesGrain> _logger;
    IServiceProvider _serviceProvider;
    IAIProviderFactory _aiProviderFactory;
    IPersistentState<HermesInteropState> _state;
    /// <summary>
    /// Holds the linked source of the turn that started most recently, or null when no turn is
    /// running. SendAsync sets it and clears it in its finally block; CancelAsync cancels through
    /// it.
    /// </summary>
    CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Tracks tool-call lifecycle statuses within a single turn. SendAsync resets it at the start
    /// of every turn, so statuses never carry over between turns.
    /// </summary>
    private readonly ExecutorToolLifecycleTracker _toolLifecycle;
    /// <summary>
    /// Collects the text of non-empty content deltas so a completion chunk with no content of its
    /// own can still report the full text. It is cleared at turn start, on completion and on error.
    /// </summary>
    private readonly StringBuilder _completionTextBuffer;
    /// <summary>
    /// Set by the first non-empty text delta. When it is set, the completion response leaves
    /// Content null, because the text has already been streamed as Text responses.
    /// </summary>
    private bool _sawTextDeltaInCurrentTurn;

    public HermesGrain(
        ILogger<HermesGrain> logger,
        IServiceProvider serviceProvider,
        IAIProviderFactory aiProviderFactory,
        [PersistentState("hermes-interop")] IPersistentState<HermesInteropState> state)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _aiProviderFactory = aiProviderFactory;
        _state = state;
        // The tracker is built once per grain instance with the Accept policy for repeated running
        // statuses, and reused across turns through Reset.
        _toolLifecycle = new ExecutorToolLifecycleTracker(ExecutorToolRepeatedRunningPolicy.Accept);
        _completionTextBuffer = new StringBuilder();
    }

    /// <summary>
    /// Activates the grain and makes sure the executor identity is initialized.
    /// </summary>
    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        // Initialization runs after the base activation and before the log line, so the logged
        // CessionId is already the one derived from the grain key.
        await EnsureStateInitializedAsync(cancellationToken);
        _logger.LogInformation(
            "Activated HermesGrain for cession {CessionId}, session {SessionId}",
            _state.State.CessionId.Value,
            _state.State.SessionId?.Value ?? "(none)");
    }

    /// <summary>
    /// Cancels the current operation.
    /// </summary>
    public async Task CancelAsync()
    {
        // Initializing here means the log below always has a usable CessionId, even when cancel is
        // the first call after activation.
        await EnsureStateInitializedAsync();
        _logger.LogInformation(
            "Cancelling operation for HermesGrain {CessionId}",
            _state.State.CessionId.Value);

        // The field is null between turns because SendAsync clears it in its finally block. A
        // cancel with no turn in progress only logs and has no effect.
        if (_cancellationTokenSource != null)
        {
            // This cancels the linked source and stops the provider enumeration in SendAsync. The
            // caller's own token is left untouched.
            await _cancellationTokenSource.CancelAsync();
        }
        else
        {
            _logger.LogDebug(
                "Skip cancellation for HermesGrain {CessionId} because no active operation exists",
                _state.State.CessionId.Value);
        }
    }

    /// <summary>
    /// Executes a Hermes command with streaming responses (async).
    /// </summary>
    public IAsyncEnumerable<HermesResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing Hermes command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        // The request captures WorkingDirectory, CessionId and ProjectId from state at this point.
        // SendAsync is an async iterator, so its own EnsureStateInitializedAsync runs only once
        // the stream is enumerated, and these values come from the state set during activation.
        var request = BuildRequest(command, isEdit: false, heroId, executionMessageId, systemMessage, requestSettings);
        // Nothing runs against the provider until the caller enumerates the returned stream.
        return SendAsync(request, heroId, token);
    }

    /// <summary>
    /// Executes a Hermes edit command with streaming responses (async).
    /// </summary>
    public IAsyncEnumerable<HermesResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing Hermes edit command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        var request = BuildRequest(command, isEdit: true, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, token);
    }

    /// <summary>
    /// Exposes the command stream through the generic executor interface, wrapping each
    /// HermesResponse in an envelope with fixed HermesCli provider, model and debug labels.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.ExecuteStreamAsync(
        string message,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        // The token is forwarded into the inner stream, and EnumeratorCancellation also merges in
        // any token the consumer supplies through WithCancellation.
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
                ProviderName = AIProviderType.HermesCli.ToString(),
                ModelName = "hermes-cli",
                DebugPlatform = "hermes"
            };
        }
    }

    /// <summary>
    /// Same as the stream wrapper above, but drives the edit request, which differs only in
    /// OperationName executor_edit.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.RunEditAsync(
        string message,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        await foreach (var response in RunEditAsync(message, heroId, executionMessageId, systemMessage, requestSettings, token))
        {
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = AIProviderType.HermesCli.ToString(),
                ModelName = "hermes-cli",
                DebugPlatform = "hermes"
            };
        }
    }

    /// <summary>
    /// Runs one turn from start to end. It opens the run scope, initializes state, resolves the
    /// provider, streams and maps the chunks, and writes state along the way. Per-turn fields are
    /// reset before any chunk is read.
    /// </summary>
    async IAsyncEnumerable<HermesResponse> SendAsync(
        AIRequest request,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        // The run context is built from the SessionId and WorkingDirectory already in state,
        // before this turn's EnsureStateInitializedAsync call.
        var runContext = await AgentRunScopeOpener.BuildAsync(
            _serviceProvider,
            _state.State.SessionId,
            _state.State.WorkingDirectory,
            _logger,
            token);
        // The scope stays pushed for the whole enumeration and is disposed when the stream ends,
        // fails or is abandoned.
        using var runScope = AgentRunContextScope.Push(runContext);

        // Business Purpose: The grain must prepare persisted Hermes session identity
        // before provider execution so the provider call carries Orleans-owned state
        // without depending on Application-layer bootstrap services.
        await EnsureStateInitializedAsync(token);

        // A hero-specific provider takes precedence; otherwise the factory's HermesCli provider is
        // used, as ResolveHermesProviderAsync shows.
        var provider = await ResolveHermesProviderAsync(heroId, token);

        // This is the start time used by BuildChunkResponse for every DurationMs in the turn, so
        // durations are cumulative from turn start rather than per chunk.
        var trackingStartedAt = DateTime.UtcNow;
        var statsTracker = new ExecutorStatisticsTracker(request, AIProviderType.HermesCli.ToString(), _serviceProvider, _logger);
        // All three per-turn fields must be reset because the grain instance handles many turns.
        // Without this, leftover tool statuses or text from an earlier turn would leak into this
        // turn's completion.
        _toolLifecycle.Reset();

        _completionTextBuffer.Clear();
         _sawTextDeltaInCurrentTurn = false;

         // Each turn keeps its own source and disposes it when the turn ends; the field holds the
         // latest. The linked source lets either the caller's token or CancelAsync stop the provider
         // stream.
        var runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        // Overwriting the field does not cancel or dispose any earlier turn's source; that source
        // is still owned and disposed by its own turn.
        _cancellationTokenSource = runCancellationTokenSource;

        try
        {
            await foreach (var chunk in provider.SendMessageAsync(request, cancellationToken: runCancellationTokenSource.Token))
            {
                // Statistics see every chunk, including thinking and ignored chunks that
                // BuildChunkResponse maps to null.
                statsTracker.Observe(chunk);
                var mappedResponse = BuildChunkResponse(chunk, trackingStartedAt);

                // Only chunks that map to a response increment MessageCount and trigger a state
                // write. Dropped chunks cost no storage write.
                if (mappedResponse != null)
                {
                   _state.State.MessageCount++;
                   _state.State.LastActivityAt = DateTime.UtcNow;
                   // State is written before the yield, so the count is persisted even if the
                   // consumer stops right after this item. The write uses the linked token, so a
                   // cancel can interrupt the write itself.
                   await _state.WriteStateAsync(runCancellationTokenSource.Token);
                    yield return mappedResponse;
                }
            }

             // This is reached only when the provider stream finishes normally. If the consumer
             // stops early or cancellation throws, the finally block runs but the statistics are
             // not persisted. The caller's token is used here, not the linked one.
             await statsTracker.PersistAsync(token);
             _state.State.LastActivityAt = DateTime.UtcNow;
             await _state.WriteStateAsync(runCancellationTokenSource.Token);
        }
        finally
        {
            // The reference check keeps a newer turn's source in the field if another turn has
            // replaced it in the meantime.
            if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource))
            {
                _cancellationTokenSource = null;
            }

            runCancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// Ensures executor identity is completed before command execution.
    /// This prevents provider calls from carrying empty WorkingDirectory/SessionId values.
    /// </summary>
    private async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
    {
        // Only changed state is written, which avoids a storage write on every call once identity
        // is complete.
        var stateChanged = false;

        if (!_state.State.CessionId.HasUsableValue())
        {
            // An unset or unusable CessionId is derived from the grain's string primary key.
            _state.State.CessionId = CessionId.From(this.GetPrimaryKeyString());
            stateChanged = true;
        }

        var cessionId = _state.State.CessionId;

        // If even the key-derived id is unusable, the grain cannot identify its session, so it
        // fails with a business error.
        if (!cessionId.HasUsableValue())
        {
            throw new BusinessException(
                "PCode.Session.InvalidCession",
                $"Executor grain '{nameof(HermesGrain)}' has no usable cession id.");
        }

        // Any one missing piece triggers a full bootstrap. All three values are then replaced
        // together from the session DTO, so they stay consistent.
        var needsSessionBootstrap =
            !_state.State.SessionId.HasUsableValue() ||
            string.IsNullOrWhiteSpace(_state.State.WorkingDirectory) ||
            _state.State.ProjectId == ProjectId.Empty;

        if (needsSessionBootstrap)
        {
            // The session is created or fetched through the domain service inside a unit of work,
            // keyed by the cession id.
            var sessionDto = await _serviceProvider.RunInUoWAsync<ClaudeCodeGrainDomainService, SessionDto>(async (s) =>
            {
                return await s.SessionGrainCreateAsync(cessionId);
            });

            // Business Purpose: Persist identity only from a concrete Session domain value object.
            // Do not recreate SessionId from its string value here.
            _state.State.ProjectId = sessionDto.ProjectId;
            _state.State.WorkingDirectory = sessionDto.WorkingDirectory;
            _state.State.SessionId = sessionDto.SessionId;

            // CreatedAt is set only the first time, so a later re-bootstrap keeps the original
            // creation time.
            if (_state.State.CreatedAt == default)
            {
                _state.State.CreatedAt = DateTime.UtcNow;
            }

            stateChanged = true;
        }

        if (stateChanged)
        {
            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(cancellationToken);
        }
    }

    private async Task<IAIProvider> ResolveHermesProviderAsync(string? heroId, CancellationToken cancellationToken)
    {
        // A blank heroId skips hero resolution entirely. A hero that resolves to null also falls
        // through to the default HermesCli provider.
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            var resolved = await _serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
            if (resolved != null)
            {
                return resolved.Provider;
            }
        }

        var provider = await _aiProviderFactory.GetProviderAsync(AIProviderType.HermesCli);
        if (provider is not null)
        {
            return provider;
        }

        // Reached only when neither a hero provider nor a factory provider is available.
        throw new BusinessException(
            "PCode.AI.ProviderNotConfigured",
            "HermesCli provider is not configured or unavailable");
    }

    /// <summary>
    /// Builds the canonical Hermes Grain request without applying Hero identity defaults.
    /// </summary>
    /// <param name="command">Prompt for the current Hermes turn.</param>
    /// <param name="isEdit">Whether to mark the request as an Hermes edit.</param>
    /// <param name="heroId">Optional Hero identifier passed through to Hero consumption boundaries.</param>
    /// <param name="executionMessageId">Optional Hero Execution message identifier for debug correlation.</param>
    /// <param name="systemMessage">Optional Hermes SystemMessage override.</param>
    /// <param name="requestSettings">Optional Hermes request settings for the current turn.</param>
    /// <returns>Configured AI request for Hermes CLI execution.</returns>
    private AIRequest BuildRequest(
        string command,
        bool isEdit,
        string? heroId,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        // Blank optional strings become null, and an Empty ProjectId becomes null, so downstream
        // code sees "absent" rather than empty values. Every request bypasses permissions and
        // sends an empty AllowedTools list.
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
            PermissionMode = PermissionMode.BypassPermissions,
            AllowedTools = Array.Empty<string>()
        };
    }

    /// <summary>
    /// Maps provider chunks to Hermes Grain responses.
    /// </summary>
    private HermesResponse? BuildChunkResponse(AIStreamingChunk chunk, DateTime startedAt)
    {
        // Elapsed time is clamped at zero and truncated to int. For example, 1234.9 ms becomes
        // 1234.
        var durationMs = (int)Math.Max(0, (DateTime.UtcNow - startedAt).TotalMilliseconds);
        // The "(none)" placeholder is used only in the debug log lines below.
        var responseSessionId = _state.State.SessionId?.Value ?? "(none)";

        // Empty deltas are neither buffered nor forwarded, and they do not set the
        // text-seen flag.
        if (chunk.Type == StreamingChunkType.ContentDelta && !string.IsNullOrEmpty(chunk.Content))
        {
            // Text is both buffered for a possible completion fallback and forwarded immediately
            // as a Text response.
            _completionTextBuffer.Append(chunk.Content);
            _sawTextDeltaInCurrentTurn = true;
            _logger.LogDebug(
                "Hermes result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation",
                responseSessionId,
                "content_delta",
                "text_delta",
                chunk.Content.Length);

            return ExecutorResponseDebugMetadataMapper.Apply(new HermesResponse
            {
                Type = ExecutorResponseType.Text,
                Content = chunk.Content
            }, chunk);
        }

        // Non-blank thinking deltas are only logged. Returning null means they are neither
        // forwarded nor counted by SendAsync.
        if (chunk.Type == StreamingChunkType.ThinkingDelta && !string.IsNullOrWhiteSpace(chunk.ThinkingContent))
        {
            _logger.LogDebug(
                "Hermes result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "thinking",
                responseSessionId,
                "thinking_delta",
                "thinking",
                chunk.ThinkingContent.Length);

            return null;
        }

        if (chunk.Type == StreamingChunkType.ToolCallDelta && chunk.ToolCallDelta is not null)
        {
            var toolCallId = chunk.ToolCallDelta.Id;
            var lifecycleStatus = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);
            // A transition the tracker rejects is dropped with a debug log, and the tracker state
            // is left unchanged.
            if (!_toolLifecycle.CanApply(toolCallId, lifecycleStatus))
            {
                _logger.LogDebug(
                    "Skipping invalid Hermes tool lifecycle transition: toolCallId={ToolCallId}, status={Status}",
                    toolCallId ?? "(none)",
                    lifecycleStatus);
                return null;
            }

            _toolLifecycle.Update(toolCallId, lifecycleStatus);
            var mapped = new HermesResponse
            {
                Type = ExecutorResponseType.ToolCall,
                ToolCallId = toolCallId,
                ToolName = chunk.ToolCallDelta.Name,
                ToolArguments = chunk.ToolCallDelta.Arguments,
                LifecycleStatus = lifecycleStatus
            };

            // Summary properties are assigned through the base ExecutorResponse type on the same
            // object, so they end up on the mapped response returned below.
            ExecutorResponse toolResponse = mapped;
            // When the chunk carries no argument summary, the raw arguments are condensed with
            // BuildSummary.
            toolResponse.ArgumentSummary = chunk.ToolCallDelta.ArgumentSummary ?? BuildSummary(chunk.ToolCallDelta.Arguments);
            // The fallbacks run in order: explicit summary, then payload preview, then an empty
            // string. The error summary below follows the same chain.
            toolResponse.ResultSummary = chunk.ToolCallDelta.ResultSummary ?? chunk.ToolCallDelta.ResultPayload?.Preview ?? string.Empty;
            toolResponse.ErrorSummary = chunk.ToolCallDelta.ErrorSummary ?? chunk.ToolCallDelta.ErrorPayload?.Preview ?? string.Empty;
            toolResponse.ResultPayload = MapPayload(chunk.ToolCallDelta.ResultPayload);
            toolResponse.ErrorPayload = MapPayload(chunk.ToolCallDelta.ErrorPayload);
            // Without a provider timestamp, the time of mapping is used.
            toolResponse.EventTimestampUtc = chunk.ToolCallDelta.Timestamp?.UtcDateTime ?? DateTime.UtcNow;

            return ExecutorResponseDebugMetadataMapper.Apply(mapped, chunk);
        }

        // Only a metadata chunk marked complete yields a Completion response. Other metadata
        // chunks fall through to the final null.
        if (chunk.Type == StreamingChunkType.Metadata && chunk.IsComplete)
        {
            // Content on the completion chunk wins. For example, with deltas "He" and "llo" and an
            // empty completion chunk, finalContent is "Hello".
            var finalContent = !string.IsNullOrEmpty(chunk.Content)
                ? chunk.Content
                : _completionTextBuffer.ToString();
            _logger.LogDebug(
                "Hermes result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} outputLength={OutputLength}",
                "completion",
                responseSessionId,
                "completion",
                "terminal",
                finalContent.Length);

            var response = new HermesResponse
            {
                Type = ExecutorResponseType.Completion,
                Content = _sawTextDeltaInCurrentTurn ? null : finalContent,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs
            };

            // Resetting here lets a second completion in the same stream start from empty rather
            // than append to the previous text.
            _completionTextBuffer.Clear();
             _sawTextDeltaInCurrentTurn = false;
             return ExecutorResponseDebugMetadataMapper.Apply(response, chunk);
        }

        if (chunk.Type == StreamingChunkType.Error)
        {
            // The empty fallback is used only for logging; the response below carries the raw,
            // possibly null, ErrorMessage.
            var errorMessage = chunk.ErrorMessage ?? string.Empty;
            _logger.LogDebug(
                "Hermes result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength} sawTextDelta={SawTextDelta}",
                "generation",
                responseSessionId,
                "completion",
                "error",
                errorMessage.Length,
                _sawTextDeltaInCurrentTurn);

            // An error discards any buffered text and the text-seen flag, so nothing partial feeds
            // a later completion.
            _completionTextBuffer.Clear();
             _sawTextDeltaInCurrentTurn = false;
             var errorResponse = new HermesResponse
             {
                 Type = ExecutorResponseType.Error,
                 ErrorMessage = chunk.ErrorMessage,
                 PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                 CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                 CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                 DurationMs = durationMs
             };

             return ExecutorResponseDebugMetadataMapper.Apply(errorResponse, chunk);
        }

        // Every other chunk type, such as an empty delta, a tool chunk with no delta or incomplete
        // metadata, is dropped.
        return null;
    }

    /// <summary>
    /// A null payload stays null. Null content or preview strings become empty, while the
    /// truncation flag and original length are copied as they are.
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

    /// <summary>
    /// Blank input gives an empty string. CRLF pairs are collapsed to LF first, so the
    /// 256-character limit counts normalized characters. For example, a 300-character input returns
    /// its first 256 characters plus "...", which is 259 characters in all.
    /// </summary>
    private static string BuildSummary(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var normalized = value.Replace("\r\n", "\n");
        return normalized.Length <= 256 ? normalized : normalized[..256] + "...";
    }
}
