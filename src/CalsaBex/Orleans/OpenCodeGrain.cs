/*
 * Orleans grain that runs streamed provider calls for one cession and persists that cession's
 * session, project, working directory and activity counters. The command and edit entry points
 * build an AIRequest that differs in operation name and tool allow-list, then hand it to
 * SendAsync. SendAsync resolves a provider and stores its linked cancellation source, optional
 * question broker and steering handle in fields, so CancelAsync, SteerAsync and
 * AnswerUserQuestionAsync can reach the run in flight. Each streamed chunk is mapped to an
 * OpenCodeResponse, using per-run fields shared with BuildChunkResponse. State initialization is
 * lazy and repeatable, and runs on activation and again before cancelling or sending.
 */
using Orleans.Core;
using Orleans.Runtime;
using System.Runtime.CompilerServices;
using System.Text;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Telemetry;
using Volo.Abp;

namespace CalsaBex.Orleans;

/// <summary>
/// OpenCode grain implementation.
/// Manages OpenCode CLI integration state and operations.
/// </summary>
public class OpenCodeGrain : Grain, IOpenCodeGrain, IExecutorStreamGrain
{
    private readonly ILogger<OpenCodeGrain> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IAIProviderFactory _aiProviderFactory;
    /// <summary>
    /// Persisted grain state holding the cession id, session id, project id, working directory,
    /// creation time, message count and last activity time.
    /// </summary>
    private readonly IPersistentState<OpenCodeInteropState> _state;

    /// <summary>
    /// Linked cancellation source of the run in flight, read by CancelAsync and cleared by that
    /// run's finally block.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Steering handle of the run in flight, read by SteerAsync; null when no run is active or the
    /// provider does not support run steering.
    /// </summary>
    private AIRunSteering? _steering;
    /// <summary>
    /// Tracks tool-call status per tool call id across one run; reset at the start of each run and
    /// consulted before any tool-call response is emitted.
    /// </summary>
    private readonly ExecutorToolLifecycleTracker _toolLifecycle = new(
        ExecutorToolRepeatedRunningPolicy.Drop);
    /// <summary>
    /// Accumulates text deltas of the current turn so Completion and Error responses can use them;
    /// cleared at run start and after each completion.
    /// </summary>
    private readonly StringBuilder _completionTextBuffer = new();
    /// <summary>
    /// True once a non-empty content chunk has arrived in the current turn; decides whether the
    /// Completion response repeats the text.
    /// </summary>
    private bool _sawTextDeltaInCurrentTurn;

    /// <summary>
    /// In-process question broker owned by the in-flight message (docs/design/acp-interaction-model.md §4.5).
    /// </summary>
    private UserQuestionBroker? _userQuestionBroker;

    /// <summary>
    /// The state is bound through the PersistentState attribute under the name opencode-interop; no
    /// storage name is given, so Orleans uses the default grain storage.
    /// </summary>
    public OpenCodeGrain(
        ILogger<OpenCodeGrain> logger,
        IServiceProvider serviceProvider,
        IAIProviderFactory aiProviderFactory,
        [PersistentState("opencode-interop")] IPersistentState<OpenCodeInteropState> state)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _aiProviderFactory = aiProviderFactory;
        _state = state;
    }

    /// <inheritdoc />
    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // Initialization runs after base activation and throws a BusinessException when no usable
        // cession id can be found, which fails the activation.
        await base.OnActivateAsync(cancellationToken);
        await EnsureStateInitializedAsync(cancellationToken);

        _logger.LogInformation(
            "Activated OpenCodeGrain for cession {CessionId}, session {SessionId}",
            _state.State.CessionId.Value,
            _state.State.SessionId?.Value ?? "(none)");
    }


    /// <summary>
    /// Both arguments are validated before the run check, so blank input throws even when nothing
    /// is running.
    /// </summary>
    public async Task<SteerDeliveryResult> SteerAsync(
        string steerId,
        string text,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(steerId);
        ArgumentException.ThrowIfNullOrWhiteSpace(text);
        // Copied to a local so the awaited call keeps using the same handle even if the run's
        // finally block clears the field meanwhile.
        var steering = _steering;
        if (steering is null) return SteerDeliveryResult.NotRunning;
        var result = await steering.SteerAsync(steerId, text, cancellationToken);
        // Any provider result other than Accepted is reported as NotRunning, so callers cannot
        // tell a rejected steer from an idle grain.
        return result == AISteerResult.Accepted
            ? SteerDeliveryResult.Accepted
            : SteerDeliveryResult.NotRunning;
    }

    /// <inheritdoc />
    public async Task CancelAsync()
    {
        // Initialization comes first because the log reads the cession id; it may call the domain
        // service and write state.
        await EnsureStateInitializedAsync();

        _logger.LogInformation(
            "Cancelling operation for OpenCodeGrain {CessionId}",
            _state.State.CessionId.Value);

        // Null whenever no run is in progress: a run releases its source when it ends.
        if (_cancellationTokenSource is null)
        {
            _logger.LogDebug(
                "Skip cancellation for OpenCodeGrain {CessionId} because no active operation exists",
                _state.State.CessionId.Value);
            return;
        }

        // Cancels only the run's linked source, which stops the provider call and reaches the
        // question broker; the caller's own token is left untouched.
        await _cancellationTokenSource.CancelAsync();
    }

    /// <inheritdoc />
    public IAsyncEnumerable<OpenCodeResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing OpenCode command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        // SendAsync is an async iterator and runs nothing until enumerated, so the request
        // captures working directory, cession and project from state as they are at this call.
        var request = BuildRequest(command, isEdit: false, heroId, executionMessageId, systemMessage, requestSettings);
        // Question mode is on only when requestSettings holds interactiveUserInput set to true,
        // compared ignoring case.
        return SendAsync(request, heroId, IsInteractiveUserInputEnabled(requestSettings), token);
    }

    /// <inheritdoc />
    public IAsyncEnumerable<OpenCodeResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing OpenCode edit command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        // Same path as the command entry point, but isEdit selects the edit tool allow-list and
        // the executor_edit operation name.
        var request = BuildRequest(command, isEdit: true, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, IsInteractiveUserInputEnabled(requestSettings), token);
    }

    /// <summary>
    /// Explicit interface form that takes the token before the optional arguments, reorders them
    /// for the public method and wraps each response in an envelope tagged with the provider type
    /// name and two fixed labels.
    /// </summary>
    IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.ExecuteStreamAsync(
        string message,
        string? heroId,
        CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
        => ExecuteCommandStreamAsync(message, heroId, executionMessageId, systemMessage, requestSettings, token)
            .WrapAsExecutorEnvelopeAsync(AIProviderType.OpenCodeCli.ToString(), "opencode-cli", "opencode");

    /// <summary>
    /// Edit counterpart of the interface method above, wrapped the same way.
    /// </summary>
    IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.RunEditAsync(
        string message,
        string? heroId,
        CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
        => RunEditAsync(message, heroId, executionMessageId, systemMessage, requestSettings, token)
            .WrapAsExecutorEnvelopeAsync(AIProviderType.OpenCodeCli.ToString(), "opencode-cli", "opencode");

    private async IAsyncEnumerable<OpenCodeResponse> SendAsync(
        AIRequest request,
        string? heroId,
        bool interactiveUserInput,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        // A using declaration in an async iterator keeps the pushed run context for the whole
        // enumeration, including the finally block, and pops it when the enumerator is disposed.
        using var runContextOwnership = AgentRunContextScope.Push(
            await AgentRunScopeOpener.BuildAsync(
                _serviceProvider,
                _state.State.SessionId,
                _state.State.WorkingDirectory,
                _logger,
                token));

        await EnsureStateInitializedAsync(token);
        // A hero-specific provider is preferred; the factory's provider is the fallback.
        var provider = await ResolveOpenCodeProviderAsync(heroId, token);

        // Start time of the run; each Completion or Error response reports the milliseconds
        // elapsed since it.
        var startedAt = DateTime.UtcNow;
        // Sees only chunks that reach Observe below, so question, work-snapshot and steer-outcome
        // chunks are not counted.
        var statisticsTracker = new ExecutorStatisticsTracker(
            request,
            AIProviderType.OpenCodeCli.ToString(),
            _serviceProvider,
            _logger);
        // These grain fields are shared with BuildChunkResponse and must be reset before the first
        // chunk, or a previous run's text and tool states would leak into this one.
        _toolLifecycle.Reset();
        _completionTextBuffer.Clear();
        _sawTextDeltaInCurrentTurn = false;

        // Replaces the previous run's source; each run disposes its own when it finishes.
        // CancelAsync always targets the most recent run. The new source is linked to the caller's
        // token, so either one stops the provider call.
        var runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        _cancellationTokenSource = runCancellationTokenSource;
        // The broker exists only in question mode and receives the run token, not the caller's
        // token.
        var questionBroker = CreateUserQuestionBroker(interactiveUserInput, runCancellationTokenSource.Token);
        if (questionBroker is not null)
        {
            // Record with-expression: a copy of the request that routes the provider's questions
            // to the broker.
            request = request with { UserInputHandler = questionBroker.HandleAsync };
        }

        // Published so AnswerUserQuestionAsync can route browser replies to this run; it stays
        // null when question mode is off.
        _userQuestionBroker = questionBroker;

        // Steering is set explicitly, to null when the provider lacks support, and published so
        // SteerAsync can find it.
        var steering = provider.Capabilities.SupportsRunSteering ? new AIRunSteering() : null;
        request = request with { Steering = steering };
        _steering = steering;

        try
        {
            // The provider gets the linked run token, so either the caller's token or CancelAsync
            // stops the call.
            var response = provider.SendMessageAsync(request, cancellationToken: runCancellationTokenSource.Token);

            await foreach (var chunk in response)
            {
                // Draining before each chunk emits question state changes the broker recorded
                // since the last chunk ahead of anything that follows them.
                foreach (var stateChange in DrainUserQuestionStateChanges(questionBroker))
                {
                    yield return CreateUserQuestionResponse(stateChange);
                }

                // Question chunks are emitted directly, without statistics, MessageCount or a
                // state write.
                if (IsUserQuestionChunk(questionBroker, chunk, out var userQuestion))
                {
                    yield return CreateUserQuestionResponse(userQuestion!);
                    continue;
                }

                if (chunk.Type == StreamingChunkType.AgentWorkSnapshot)
                {
                    var snapshot = chunk.AgentWorkSnapshot;
                    // A snapshot chunk without a payload is skipped.
                    if (snapshot is null) continue;
                    var snapshotResponse = new OpenCodeResponse
                    {
                        Type = ExecutorResponseType.AgentWorkSnapshot,
                        AgentWorkSnapshot = ExecutorAgentWorkSnapshotMapper.FromLibs(snapshot,
                            "opencode"),
                        EventTimestampUtc = chunk.EventTimestampUtc
                    };
                    yield return snapshotResponse;
                    continue;
                }

                if (chunk.Type == StreamingChunkType.SteerOutcome)
                {
                    var steerId = chunk.SteerId;
                    // Outcomes need both a steer id and an outcome; Applied maps to Consumed and
                    // every other outcome to NotConsumed.
                    if (string.IsNullOrEmpty(steerId) || chunk.SteerOutcome is not { } outcome) continue;
                    var applied = new OpenCodeResponse
                    {
                        Type = ExecutorResponseType.SteerOutcome,
                        Steer = new ExecutorSteerOutcome
                        {
                            SteerId = steerId,
                            Outcome = outcome == AISteerOutcome.Applied
                                ? SteerOutcome.Consumed
                                : SteerOutcome.NotConsumed
                        },
                        EventTimestampUtc = chunk.EventTimestampUtc
                    };
                    yield return applied;
                    continue;
                }

                // Observed before mapping, so chunks that BuildChunkResponse drops still reach the
                // statistics.
                statisticsTracker.Observe(chunk);
                var mappedResponse = BuildChunkResponse(chunk, startedAt);
                // Null for unmapped chunk types, empty text, blank thinking and rejected tool
                // transitions; these are neither counted nor persisted.
                if (mappedResponse is null)
                {
                    continue;
                }

                // Every emitted response increments MessageCount and writes state once, so ten
                // text deltas mean ten storage writes; the run token lets CancelAsync abort a
                // pending write.
                _state.State.MessageCount++;
                _state.State.LastActivityAt = DateTime.UtcNow;
                await _state.WriteStateAsync(runCancellationTokenSource.Token);
                yield return mappedResponse;
            }

            // Catches question state changes recorded after the last chunk arrived.
            foreach (var stateChange in DrainUserQuestionStateChanges(questionBroker))
            {
                yield return CreateUserQuestionResponse(stateChange);
            }

            // Uses the caller's token, not the run token; this and the final write are reached
            // only when the stream ends without an exception or early disposal.
            await statisticsTracker.PersistAsync(token);

            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(runCancellationTokenSource.Token);
        }
        finally
        {
            // Runs on completion, on exception and when the consumer disposes the enumerator
            // early; fields are cleared only while they still hold this run's objects, so a newer
            // run that replaced them keeps its own.
            if (ReferenceEquals(_steering, steering)) _steering = null;
            if (ReferenceEquals(_userQuestionBroker, questionBroker)) _userQuestionBroker = null;
            questionBroker?.Dispose();
            if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource)) _cancellationTokenSource = null;
            runCancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// Fills in missing identity fields and writes state only if something changed, so repeated
    /// calls on initialized state do no I/O.
    /// </summary>
    private async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
    {
        var mutated = false;

        var cessionId = _state.State.CessionId;
        if (!cessionId.HasUsableValue())
        {
            // The cession id is derived from the grain's string primary key when the stored one is
            // unusable.
            cessionId = CessionId.From(this.GetPrimaryKeyString());
            _state.State.CessionId = cessionId;
            mutated = true;
        }

        // Reached with an unusable id only when the primary key itself does not yield a usable
        // cession id.
        if (!cessionId.HasUsableValue())
        {
            throw new Volo.Abp.BusinessException(
                "PCode.Session.InvalidCession",
                "Executor grain 'OpenCodeGrain' has no usable cession id.");
        }

        // Any one of a missing session id, blank working directory or empty project id refreshes
        // all three from the domain service, run inside a unit of work.
        if (!_state.State.SessionId.HasUsableValue() || string.IsNullOrWhiteSpace(_state.State.WorkingDirectory) || _state.State.ProjectId == ProjectId.Empty)
        {
            var sessionState = await _serviceProvider
                .RunInUoWAsync((ClaudeCodeGrainDomainService claudeCodeGrainDomainService)
                    => claudeCodeGrainDomainService.SessionGrainCreateAsync(cessionId));

            _state.State.ProjectId = sessionState.ProjectId;
            _state.State.WorkingDirectory = sessionState.WorkingDirectory;
            _state.State.SessionId = sessionState.SessionId;
            // CreatedAt is set only the first time, so later refreshes keep the original creation
            // time.
            if (_state.State.CreatedAt == default)
            {
                _state.State.CreatedAt = DateTime.UtcNow;
            }
            mutated = true;
        }

        if (mutated)
        {
            // LastActivityAt moves only when initialization changed something.
            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(cancellationToken);
        }
    }

    private async Task<IAIProvider> ResolveOpenCodeProviderAsync(
        string? heroId,
        CancellationToken cancellationToken)
    {
        // A blank hero id skips hero resolution; a hero that resolves to null also falls back to
        // the factory.
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            var heroResolution = await _serviceProvider.ResolveHeroProviderAsync(heroId!, cancellationToken);
            if (heroResolution is not null)
            {
                return heroResolution.Provider;
            }
        }

        // The factory call takes no cancellation token; a null result becomes a
        // ProviderNotConfigured BusinessException.
        var provider = await _aiProviderFactory.GetProviderAsync(AIProviderType.OpenCodeCli);
        if (provider is not null)
        {
            return provider;
        }

        throw new Volo.Abp.BusinessException(
            "PCode.AI.ProviderNotConfigured",
            "OpenCodeCli provider is not configured or unavailable");
    }

    private AIRequest BuildRequest(
        string command,
        bool isEdit,
        string? heroId,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        // Blank optional strings become null, and an empty project id becomes null instead of its
        // value's text.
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
                ? new[] { "Edit", "Read", "Bash(git:*)", "Bash(cat:*)", "Bash(ls:*)", "Bash(find:*)", "Bash(mkdir:*)", "Bash(tree:*)", "Bash(openspec:*)" }
                : new[]
                {
                    "Read", "Glob", "Grep",
                    "Bash(cat:*)", "Bash(head:*)", "Bash(tail:*)", "Bash(ls:*)", "Bash(dir:*)",
                    "Bash(tree:*)", "Bash(find:*)", "Bash(git log:*)", "Bash(git status:*)", "Bash(git diff:*)",
                    "Bash(git show:*)", "Bash(git branch:*)", "Bash(git tag:*)", "Bash(git blame:*)"
                }
        };
    }

    private OpenCodeResponse? BuildChunkResponse(
        AIStreamingChunk chunk,
        DateTime startedAt)
    {
        // Clamped at zero in case the clock moves backwards; a chunk arriving 1.5 seconds after
        // start gives 1500.
        var durationMs = (int)Math.Max(0, (DateTime.UtcNow - startedAt).TotalMilliseconds);
        var sessionId = _state.State.SessionId?.Value ?? "(none)";

        // Empty text chunks and whitespace-only thinking chunks are dropped and never counted.
        if (chunk.Type == StreamingChunkType.Content && !string.IsNullOrEmpty(chunk.Content))
        {
            // Only non-empty content is buffered; thinking text is forwarded without being
            // buffered.
            _completionTextBuffer.Append(chunk.Content);
            _sawTextDeltaInCurrentTurn = true;
            _logger.LogInformation(
                "OpenCode result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation",
                sessionId,
                "content_delta",
                "text_delta",
                chunk.Content.Length);
            return ApplyDebugContext(new OpenCodeResponse
            {
                Type = ExecutorResponseType.Text,
                Content = chunk.Content,
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.ThinkingDelta && !string.IsNullOrWhiteSpace(chunk.ThinkingContent))
        {
            return ApplyDebugContext(new OpenCodeResponse
            {
                Type = ExecutorResponseType.Thinking,
                Content = chunk.ThinkingContent,
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.ToolCall && chunk.ToolCallDelta is not null)
        {
            var toolCallId = chunk.ToolCallDelta.Id;
            // The raw status is normalized first, and CanApply then rejects transitions the
            // tracker does not accept for that tool call id.
            var status = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);

            if (!_toolLifecycle.CanApply(toolCallId, status))
            {
                _logger.LogWarning(
                    "Skipping invalid OpenCode tool lifecycle transition: toolCallId={ToolCallId}, status={Status}",
                    toolCallId ?? "(none)",
                    status);
                // A rejected transition returns null, so the caller neither counts it nor writes
                // state.
                return null;
            }

            // Recorded only after the check passes, so a rejected status leaves the tracker
            // unchanged.
            _toolLifecycle.Update(toolCallId, status);

            // Summaries prefer the provider's own text, then the payload preview, then an empty
            // string; the timestamp prefers the tool delta's own time.
            var response = new OpenCodeResponse
            {
                Type = ExecutorResponseType.ToolCall,
                ToolCallId = toolCallId,
                ToolName = chunk.ToolCallDelta.Name,
                ToolArguments = chunk.ToolCallDelta.Arguments,
                LifecycleStatus = status,
                ArgumentSummary =
                    chunk.ToolCallDelta.ArgumentSummary ?? BuildSummary(chunk.ToolCallDelta.Arguments),
                ResultSummary =
                    chunk.ToolCallDelta.ResultSummary ?? chunk.ToolCallDelta.ResultPayload?.Preview ?? string.Empty,
                ErrorSummary =
                    chunk.ToolCallDelta.ErrorSummary ?? chunk.ToolCallDelta.ErrorPayload?.Preview ?? string.Empty,
                ResultPayload = MapPayload(chunk.ToolCallDelta.ResultPayload),
                ErrorPayload = MapPayload(chunk.ToolCallDelta.ErrorPayload),
                EventTimestampUtc = chunk.ToolCallDelta.Timestamp?.UtcDateTime ?? chunk.EventTimestampUtc,
            };

            return ApplyDebugContext(response, chunk);
        }

        // Only metadata chunks marked complete end a turn; other metadata chunks fall through to
        // null.
        if (chunk.Type == StreamingChunkType.Metadata && chunk.IsComplete)
        {
            // With no buffered deltas the chunk's own content is used; with deltas "Hel" and "lo"
            // the flag is set and Content is null, since clients already received "Hello" piece by
            // piece.
            var bufferedText = _completionTextBuffer.Length > 0
                ? _completionTextBuffer.ToString()
                : chunk.Content;
            var shouldEmitTerminalText = !_sawTextDeltaInCurrentTurn;
            // Clearing both here lets a later turn in the same run start with an empty buffer.
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;

            return ApplyDebugContext(new OpenCodeResponse
            {
                Type = ExecutorResponseType.Completion,
                Content = shouldEmitTerminalText ? bufferedText : null,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs,
                EventTimestampUtc = chunk.EventTimestampUtc,
            }, chunk);
        }

        // The Error response carries the text streamed so far when any deltas were seen; the
        // buffer is not cleared here.
        if (chunk.Type == StreamingChunkType.Error)
        {
            var errorMessage = chunk.ErrorMessage ?? string.Empty;
            return ApplyDebugContext(new OpenCodeResponse
            {
                Type = ExecutorResponseType.Error,
                Content = _sawTextDeltaInCurrentTurn ? _completionTextBuffer.ToString() : null,
                ErrorMessage = errorMessage,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs,
                EventTimestampUtc = chunk.EventTimestampUtc,
            }, chunk);
        }

        // Any other chunk type produces no response.
        return null;
    }

    /// <summary>
    /// Mutates and returns the same instance, copying the chunk's provider session and fingerprint
    /// fields onto it.
    /// </summary>
    private static OpenCodeResponse ApplyDebugContext(
        OpenCodeResponse response,
        AIStreamingChunk chunk)
    {
        response.ProviderSessionId = chunk.ProviderSessionId;
        response.RequestedProviderSessionId = chunk.RequestedProviderSessionId;
        response.SessionBindingKey = chunk.SessionBindingKey;
        response.RuntimeFingerprint = chunk.RuntimeFingerprint;
        response.PoolFingerprint = chunk.PoolFingerprint;
        response.ResumeMode = chunk.ResumeMode;

        // A timestamp the caller already set is kept; only an unset one takes the chunk's time.
        if (response.EventTimestampUtc == default)
        {
            response.EventTimestampUtc = chunk.EventTimestampUtc;
        }

        ExecutorResponseDebugMetadataMapper.ApplyToolIdentity(response, chunk);

        return response;
    }

    /// <summary>
    /// Builds a one-line argument summary of at most 256 characters.
    /// </summary>
    private static string BuildSummary(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        // Each CR and LF becomes a space, so CRLF leaves two spaces before trimming.
        var compact = value.Replace("\r", " ").Replace("\n", " ").Trim();
        // A 300-character value keeps its first 253 characters plus "...", giving exactly 256.
        return compact.Length <= 256 ? compact : $"{compact[..253]}...";
    }

    /// <summary>
    /// Null stays null; null content or preview become empty strings.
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
    /// Forwards a browser's reply into the in-flight provider call's
    /// <see cref="UserQuestionBroker"/> (docs/design/acp-interaction-model.md §4.4–§4.5). There is no
    /// active broker when no interactive message is running, or when the question mode was off for
    /// the current message.
    /// </summary>
    public Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
        string questionId,
        List<ExecutorUserQuestionAnswer> answers)
    {
        // With no broker in place the answer is reported as NotPending instead of throwing.
        ArgumentException.ThrowIfNullOrWhiteSpace(questionId);
        ArgumentNullException.ThrowIfNull(answers);

        var result = _userQuestionBroker?.TryAnswer(questionId, answers)
            ?? UserQuestionDeliveryResult.NotPending;

        _logger.LogInformation(
            "Answer for interactive question {QuestionId} of cession {CessionId}: {Result}",
            questionId,
            _state.State.CessionId.Value,
            result);

        return Task.FromResult(result);
    }

    /// <summary>
    /// The interface's cancellation token is ignored; delivery to the broker takes no token.
    /// </summary>
    Task<UserQuestionDeliveryResult> IExecutorStreamGrain.AnswerUserQuestionAsync(
        string questionId,
        List<ExecutorUserQuestionAnswer> answers,
        CancellationToken cancellationToken)
        => AnswerUserQuestionAsync(questionId, answers);

    private static UserQuestionBroker? CreateUserQuestionBroker(
        bool interactiveUserInput,
        CancellationToken runToken)
    {
        // Question mode off means no broker, so question chunks are not recognized and no state
        // changes are drained.
        if (!interactiveUserInput)
        {
            return null;
        }

        return new UserQuestionBroker(runToken);
    }

    /// <summary>
    /// Drains the question records the broker verified as newly asked or resolved since the last
    /// drain, in emission order — the <c>local-callback-parity</c> for the stdio path. When the
    /// broker is absent (question mode off, §2.3), yields nothing.
    /// </summary>
    private static IReadOnlyList<ExecutorUserQuestion> DrainUserQuestionStateChanges(
        UserQuestionBroker? broker)
        => broker?.DrainStateChanges() ?? Array.Empty<ExecutorUserQuestion>();

    /// <summary>
    /// Detects a <see cref="StreamingChunkType.UserQuestion"/> chunk, maps it to the executor
    /// contract, and marks its id as observed so the drain skips its initial state event
    /// (docs/design/acp-interaction-model.md §4.4). When there is no broker — question mode off
    /// (§2.3) — a stray user-question chunk never matches and is dropped upstream.
    /// </summary>
    private static bool IsUserQuestionChunk(
        UserQuestionBroker? broker,
        AIStreamingChunk chunk,
        out ExecutorUserQuestion? question)
    {
        // The out value is cleared first so callers see null whenever false is returned.
        question = null;
        if (broker is null
            || chunk.Type != StreamingChunkType.UserQuestion
            || chunk.UserQuestion is null)
        {
            return false;
        }

        question = ExecutorUserQuestionMapper.FromAi(chunk.UserQuestion);
        // Marking the id as asked stops the next drain from emitting this question's initial state
        // a second time.
        broker.MarkAsked(question.QuestionId);
        return true;
    }

    /// <summary>
    /// Question responses carry only the type and the mapped question, with no debug context or
    /// timestamp.
    /// </summary>
    private static OpenCodeResponse CreateUserQuestionResponse(ExecutorUserQuestion question)
        => new()
        {
            Type = ExecutorResponseType.Question,
            UserQuestion = question
        };

    /// <summary>
    /// A null dictionary, a missing key or any value other than true, ignoring case (for example
    /// "1" or "yes"), means false.
    /// </summary>
    private static bool IsInteractiveUserInputEnabled(Dictionary<string, string>? requestSettings)
        => requestSettings is not null
           && requestSettings.TryGetValue("interactiveUserInput", out var value)
           && string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase);

}
