/*
 * Runs a prompt through the Codebuddy CLI provider, or through a hero's provider, and streams the
 * results back as responses. It keeps per-cession state in Orleans persistent storage: the
 * session, working directory, project, provider session handle, message count and the assistant
 * text completed so far. Both public entry points build an AIRequest and hand it to SendAsync.
 * SendAsync loops over provider chunks, stores any new provider session id, maps steer outcomes,
 * and drops replayed assistant text. It turns the remaining chunks into responses through
 * BuildChunkResponse and writes state once for each response it emits. During a run, the run's
 * cancellation source and steering handle sit in fields that CancelAsync and SteerAsync read; the
 * interface methods wrap each response in an executor envelope.
 */
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using Volo.Abp;
using IAIProvider = CalsaBex.ClaudeHelper.AI.IAIProvider;

namespace CalsaBex.Orleans;

/// <summary>
/// Codebuddy interop grain implementation.
/// </summary>
public class CodebuddyGrain(ILogger<CodebuddyGrain> logger, IServiceProvider serviceProvider, IAIProviderFactory aiProviderFactory, [PersistentState("codebuddy-interop")] IPersistentState<CodebuddyInteropState> state) : Grain, ICodebuddyGrain, IExecutorStreamGrain
{
    /// <summary>
    /// Holds the linked source of the run in progress. SendAsync's finally clears this field only
    /// if it still points at that run's source.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Set only for runs whose provider supports steering. It is null between runs and for other
    /// providers, and SteerAsync reports both cases as NotRunning.
    /// </summary>
    private AIRunSteering? _steering;
    /// <summary>
    /// Tracks tool-call status within one run. SendAsync resets it at the start of each run, and
    /// BuildChunkResponse uses it to drop transitions it rejects.
    /// </summary>
    private readonly ExecutorToolLifecycleTracker _toolLifecycle = new(ExecutorToolRepeatedRunningPolicy.Accept);
    /// <summary>
    /// Collects the content-delta text BuildChunkResponse has seen since the last run start,
    /// completion or error; all three clear it.
    /// </summary>
    private readonly StringBuilder _completionTextBuffer = new();
    /// <summary>
    /// Set together with each append to the buffer. A completion then leaves out its content,
    /// because that text has already gone out as Text responses.
    /// </summary>
    private bool _sawTextDeltaInCurrentTurn;

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        // Initialization runs on activation so the log line and later calls see a cession id. It
        // throws BusinessException when neither the stored state nor the grain key yields a usable
        // one.
        await EnsureStateInitializedAsync(cancellationToken);
        logger.LogInformation(
            "Activated CodebuddyGrain for cession {CessionId}, session {SessionId}",
            state.State.CessionId.Value,
            state.State.SessionId?.Value ?? "(none)");
    }

    public async Task CancelAsync()
    {
        // The state is initialized here too, so the log line below has a cession id even when this
        // is the first call on the activation.
        await EnsureStateInitializedAsync();
        logger.LogInformation("Cancelling operation for CodebuddyGrain {CessionId}", state.State.CessionId.Value);
        // The source is released when a run ends, so the skip branch is taken whenever no run is
        // in progress on this activation.
        if (_cancellationTokenSource is not null)
        {
            // Cancelling the linked token ends the provider loop in SendAsync. The source is not
            // disposed here; the run's own finally disposes it.
            await _cancellationTokenSource.CancelAsync();
            return;
        }

        logger.LogInformation(
            "Skip cancellation for CodebuddyGrain {CessionId} because no active operation exists",
            state.State.CessionId.Value);
    }

    public async Task<SteerDeliveryResult> SteerAsync(
        string steerId,
        string text,
        CancellationToken cancellationToken = default)
    {
        // Only the steer id is checked; the text is passed on unchecked.
        ArgumentException.ThrowIfNullOrWhiteSpace(steerId);

        // Taking a local copy means the null check and the call use the same instance, even if the
        // run's finally clears the field meanwhile.
        var steering = _steering;
        if (steering is null)
        {
            return SteerDeliveryResult.NotRunning;
        }

        var result = await steering.SteerAsync(steerId, text, cancellationToken);
        // Every steering result other than Accepted is reported to the caller as NotRunning.
        return result == AISteerResult.Accepted
            ? SteerDeliveryResult.Accepted
            : SteerDeliveryResult.NotRunning;
    }

    public IAsyncEnumerable<CodebuddyResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        logger.LogInformation(
            "Executing Codebuddy command {Command} with streaming for cession {CessionId}",
            command,
            state.State.CessionId.Value);

        // The request is built at call time from the state as it stands then, which activation has
        // initialized. Nothing is sent until the returned sequence is enumerated.
        var request = BuildRequest(command, isEdit: false, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, token);
    }

    public IAsyncEnumerable<CodebuddyResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        logger.LogInformation(
            "Executing Codebuddy edit command {Command} with streaming for cession {CessionId}",
            command,
            state.State.CessionId.Value);

        // Differs from ExecuteCommandStreamAsync only in isEdit, which makes the request's
        // OperationName "executor_edit" instead of "executor_stream".
        var request = BuildRequest(command, isEdit: true, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, token);
    }

    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.ExecuteStreamAsync(
        string message,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        // Each response is wrapped unchanged in an Executor envelope with fixed provider, model
        // and debug labels. Cancellation reaches the run because the enumerator token is passed
        // through.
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
                ProviderName = AIProviderType.CodebuddyCli.ToString(),
                ModelName = "codebuddy-cli",
                DebugPlatform = "codebuddy"
            };
        }
    }

    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.RunEditAsync(
        string message,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        // Same adaptation as ExecuteStreamAsync, but for the edit path.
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
                ProviderName = AIProviderType.CodebuddyCli.ToString(),
                ModelName = "codebuddy-cli",
                DebugPlatform = "codebuddy"
            };
        }
    }

    private async IAsyncEnumerable<CodebuddyResponse> SendAsync(
        AIRequest request,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        // The run context is built from the stored session and working directory. It stays pushed
        // for the whole enumeration and is popped when the enumeration ends or is disposed early.
        var runContext = await AgentRunScopeOpener.BuildAsync(
            serviceProvider,
            state.State.SessionId,
            state.State.WorkingDirectory,
            logger,
            token);
        using var _ = AgentRunContextScope.Push(runContext);

        await EnsureStateInitializedAsync(token);
        // A BusinessException from state initialization or provider resolution ends the stream
        // before any chunk is produced.
        var provider = await ResolveCodebuddyProviderAsync(heroId, token);
        // Serves as the start time for the DurationMs of completion and error responses.
        var requestAt = DateTime.UtcNow;
        var statisticsTracker = new ExecutorStatisticsTracker(
            request,
            AIProviderType.CodebuddyCli.ToString(),
            serviceProvider,
            logger);
        // The per-turn fields are reset so that leftovers from an earlier run that stopped
        // mid-turn cannot reach this run's completion content or tool transitions.
        _toolLifecycle.Reset();
        _completionTextBuffer.Clear();
        _sawTextDeltaInCurrentTurn = false;
        // Seeded with all assistant text completed in earlier runs. It returns null for a chunk it
        // suppresses and otherwise the part to show.
        var replayFilter = new CodebuddyAssistantReplayFilter(state.State.CompletedAssistantTranscript);
        var assembledText = new StringBuilder();
        var completionObserved = false;

        // Any previous run's source is replaced in the field; each run keeps its own and disposes
        // it when it finishes. The new source is linked to the caller's token, so both the caller
        // and CancelAsync can stop the stream.
        var runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        _cancellationTokenSource = runCancellationTokenSource;

        // The request is copied with the steering handle, and the handle is published in the field
        // so that SteerAsync can reach this run's provider.
        var steering = provider.Capabilities.SupportsRunSteering ? new AIRunSteering() : null;
        request = request with { Steering = steering };
        _steering = steering;

        try
        {
            await foreach (var chunk in provider.SendMessageAsync(request, cancellationToken: runCancellationTokenSource.Token))
            {
                // Runs before any other handling, so a new provider session id is stored even from
                // chunks that are later skipped. BuildRequest sends the stored id on the next run.
                await PersistProviderSessionIdIfNeededAsync(chunk.ProviderSessionId, runCancellationTokenSource.Token);

                if (chunk.Type == StreamingChunkType.SteerOutcome)
                {
                    // Steer outcomes without an id or an outcome are dropped. The others map
                    // Accepted to Consumed and anything else to NotConsumed, and they bypass the
                    // statistics tracker, the message count and the state write.
                    if (string.IsNullOrEmpty(chunk.SteerId) ||
                        chunk.SteerOutcome is not { } steerOutcome)
                    {
                        continue;
                    }

                    yield return new CodebuddyResponse
                    {
                        Type = ExecutorResponseType.SteerOutcome,
                        Steer = new ExecutorSteerOutcome
                        {
                            SteerId = chunk.SteerId!,
                            Outcome = steerOutcome == AISteerOutcome.Accepted
                                ? SteerOutcome.Consumed
                                : SteerOutcome.NotConsumed
                        },
                        EventTimestampUtc = chunk.EventTimestampUtc
                    };
                    continue;
                }

                var processedChunk = chunk;
                if (chunk.Type == StreamingChunkType.ContentDelta && !string.IsNullOrEmpty(chunk.Content))
                {
                    // Only non-empty content deltas are filtered. The visible part replaces the
                    // chunk content and is gathered into assembledText for the transcript.
                    var visibleText = replayFilter.Filter(chunk.Content);
                    if (visibleText is null)
                    {
                        continue;
                    }

                    processedChunk = chunk with { Content = visibleText };
                    assembledText.Append(visibleText);
                }

                // Only a Metadata chunk flagged complete counts as completion here, although
                // BuildChunkResponse also treats a complete content delta as completion.
                if (processedChunk.Type == StreamingChunkType.Metadata && processedChunk.IsComplete)
                {
                    completionObserved = true;
                }

                // The tracker sees every processed chunk, including those that BuildChunkResponse
                // maps to null.
                statisticsTracker.Observe(processedChunk);
                var response = BuildChunkResponse(processedChunk, requestAt);
                if (response is null)
                {
                    continue;
                }

                // State is written once per emitted response, so MessageCount counts responses,
                // not provider chunks. The write uses the run token, so cancelling can interrupt
                // it.
                state.State.MessageCount++;
                state.State.LastActivityAt = DateTime.UtcNow;
                await state.WriteStateAsync(runCancellationTokenSource.Token);
                yield return response;
            }

            // The stored transcript grows only when the run saw completion metadata and produced
            // visible text; otherwise it stays unchanged. The write below persists it.
            if (completionObserved && assembledText.Length > 0)
            {
                state.State.CompletedAssistantTranscript = string.Concat(state.State.CompletedAssistantTranscript, assembledText);
            }

            // Statistics use the caller's token, not the run token. These closing steps run only
            // when the loop ends normally; an exception or early disposal skips them.
            await statisticsTracker.PersistAsync(token);
            state.State.LastActivityAt = DateTime.UtcNow;
            await state.WriteStateAsync(runCancellationTokenSource.Token);
        }
        finally
        {
            // The fields are cleared only if they still hold this run's objects, so a newer run
            // that replaced them keeps its own. This run's source is disposed in every case.
            if (ReferenceEquals(_steering, steering))
            {
                _steering = null;
            }

            if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource))
            {
                _cancellationTokenSource = null;
            }

            runCancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// Safe to call repeatedly. It fills a missing cession id from the grain key, fetches the
    /// session when any session field is missing, and restores an empty transcript. It writes state
    /// at most once, and only if something changed.
    /// </summary>
    private async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
    {
        var shouldWriteState = false;

        var cessionId = state.State.CessionId;
        if (!cessionId.HasUsableValue())
        {
            // Keep resuming historical executor rows that predate the executor cession contract.
            cessionId = CessionId.From(this.GetPrimaryKeyString());
            state.State.CessionId = cessionId;
            shouldWriteState = true;
        }

        if (!cessionId.HasUsableValue())
        {
            throw new BusinessException(
                code: "CalsaBex.Session.InvalidCession",
                message: $"Executor grain '{nameof(CodebuddyGrain)}' has no usable cession id.",
                logLevel: LogLevel.Warning);
        }

        // If any one of the three values is missing, the session is fetched again inside a unit of
        // work, and all three are overwritten from the result.
        if (!state.State.SessionId.HasUsableValue() ||
            string.IsNullOrWhiteSpace(state.State.WorkingDirectory) ||
            state.State.ProjectId == ProjectId.Empty)
        {
            var session = await serviceProvider.RunInUoWAsync<ClaudeCodeGrainDomainService, SessionDto>(
                s => s.SessionGrainCreateAsync(cessionId));

            state.State.ProjectId = session.ProjectId;
            state.State.WorkingDirectory = session.WorkingDirectory;
            state.State.SessionId = session.SessionId;

            // CreatedAt is set only the first time and is kept across later fetches.
            if (state.State.CreatedAt == default)
            {
                state.State.CreatedAt = DateTime.UtcNow;
            }

            shouldWriteState = true;
        }

        // A restore is tried on every call while the transcript is empty, which means the message
        // bucket is read again each time no matching assistant text exists.
        if (string.IsNullOrEmpty(state.State.CompletedAssistantTranscript))
        {
            var restoredTranscript = await RestoreCompletedAssistantTranscriptAsync(cancellationToken);
            if (!string.IsNullOrEmpty(restoredTranscript))
            {
                state.State.CompletedAssistantTranscript = restoredTranscript;
                shouldWriteState = true;
            }
        }

        if (shouldWriteState)
        {
            state.State.LastActivityAt = DateTime.UtcNow;
            await state.WriteStateAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Rebuilds the completed assistant text from the session's stored messages, ordered by
    /// Timestamp and then CreationTime. Returns null without a usable session id or when no
    /// assistant text block qualifies.
    /// </summary>
    private async Task<string?> RestoreCompletedAssistantTranscriptAsync(CancellationToken cancellationToken)
    {
        if (!state.State.SessionId.HasUsableValue())
        {
            return null;
        }

        var textByExecutionId = new Dictionary<string, StringBuilder>(StringComparer.Ordinal);
        var executionOrder = new List<string>();
        foreach (var message in (await GrainFactory.GetMessageBucketGrain(state.State.SessionId.GetValueOrDefault()).GetMessagesAsync())
                     .OrderBy(static message => message.Timestamp)
                     .ThenBy(static message => message.CreationTime))
        {
            if (message.Type != MessageType.Assistant)
            {
                continue;
            }

            foreach (var textBlock in message.ContentBlocks.OfType<TextContentBlock>())
            {
                // A block is skipped unless its metadata holds a non-blank string
                // executionMessageId and its text is non-empty.
                if (!textBlock.Metadata.TryGetValue("executionMessageId", out var executionIdValue) ||
                    executionIdValue is not string executionMessageId ||
                    string.IsNullOrWhiteSpace(executionMessageId) ||
                    string.IsNullOrEmpty(textBlock.Text))
                {
                    continue;
                }

                // Blocks are grouped by execution id, and the groups keep the order in which each
                // id was first seen.
                if (!textByExecutionId.TryGetValue(executionMessageId, out var buffer))
                {
                    buffer = new StringBuilder();
                    textByExecutionId.Add(executionMessageId, buffer);
                    executionOrder.Add(executionMessageId);
                }

                buffer.Append(textBlock.Text);
            }
        }

        if (executionOrder.Count == 0)
        {
            return null;
        }

        var transcript = new StringBuilder();
        foreach (var executionMessageId in executionOrder)
        {
            var segment = textByExecutionId[executionMessageId].ToString();
            // Overlapping segments are merged. With "Hello" and then "Hello world", only " world"
            // is added, giving "Hello world". A later "Bye" does not start with that text, so it
            // is added whole, giving "Hello worldBye". The first segment always starts with the
            // empty transcript, so it is added whole.
            if (segment.StartsWith(transcript.ToString(), StringComparison.Ordinal))
            {
                transcript.Append(segment[transcript.Length..]);
                continue;
            }

            transcript.Append(segment);
        }

        return transcript.ToString();
    }

    private async Task<IAIProvider> ResolveCodebuddyProviderAsync(string? heroId, CancellationToken cancellationToken)
    {
        // A non-blank hero id whose resolution is non-null wins, and its provider is returned as
        // given. Otherwise the factory's CodebuddyCli provider is used, and if that is null too, a
        // BusinessException is thrown.
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            var heroResolution = await serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
            if (heroResolution is not null)
            {
                return heroResolution.Provider;
            }
        }

        var provider = await aiProviderFactory.GetProviderAsync(AIProviderType.CodebuddyCli);
        if (provider is not null)
        {
            return provider;
        }

        throw new BusinessException(
            code: "CalsaBex.AI.ProviderNotConfigured",
            message: "CodebuddyCli provider is not configured or unavailable",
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
        var requestOptions = ExecutorRequestOptionsFactory.Create(requestSettings);
        // Caller settings are copied into a case-insensitive dictionary, so the stored provider
        // session id below replaces any caller key that matches "codebuddySessionId" in any letter
        // case.
        var settings = requestOptions?.Settings is null
            ? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, object>(requestOptions.Settings, StringComparer.OrdinalIgnoreCase);

        if (!string.IsNullOrWhiteSpace(state.State.ProviderSessionId))
        {
            settings["codebuddySessionId"] = state.State.ProviderSessionId;
        }

        // Blank hero, execution and system values become null, an empty ProjectId becomes null,
        // and Options is null when no settings remain. Every request gets full-access permission
        // mode and an empty allowed-tools array.
        return new AIRequest
        {
            Prompt = command,
            WorkingDirectory = state.State.WorkingDirectory,
            CessionId = state.State.CessionId,
            HeroId = string.IsNullOrWhiteSpace(heroId) ? null : heroId,
            ExecutionMessageId = string.IsNullOrWhiteSpace(executionMessageId) ? null : executionMessageId,
            ProjectId = state.State.ProjectId == ProjectId.Empty ? null : state.State.ProjectId.Value.ToString(),
            OperationName = isEdit ? "executor_edit" : "executor_stream",
            Options = settings.Count == 0 ? null : new AIRequestOptions
            {
                Settings = settings
            },
            SystemMessage = string.IsNullOrWhiteSpace(systemMessage) ? null : systemMessage,
            PermissionMode = CalsaBex.ClaudeHelper.Types.PermissionMode.FullAccess,
            AllowedTools = Array.Empty<string>()
        };
    }

    private async Task PersistProviderSessionIdIfNeededAsync(string? providerSessionId, CancellationToken cancellationToken)
    {
        // Nothing is written for a blank id or for one that matches the stored id ordinally, so an
        // id repeated on every chunk costs a single write.
        if (string.IsNullOrWhiteSpace(providerSessionId) ||
            string.Equals(state.State.ProviderSessionId, providerSessionId, StringComparison.Ordinal))
        {
            return;
        }

        var previousProviderSessionId = state.State.ProviderSessionId;
        state.State.ProviderSessionId = providerSessionId;
        state.State.LastActivityAt = DateTime.UtcNow;
        await state.WriteStateAsync(cancellationToken);

        logger.LogInformation(
            "Observed CodeBuddy provider session handle change for cession {CessionId}. PreviousProviderSessionId={PreviousProviderSessionId}, ProviderSessionId={ProviderSessionId}",
            state.State.CessionId.Value,
            previousProviderSessionId ?? "(none)",
            providerSessionId);
    }

    /// <summary>
    /// Checks the cases in order: text delta, metadata with text, tool call, completion, then
    /// error; anything else yields null. Because of this order, a complete Metadata chunk that
    /// carries text returns Status, and a complete content delta with text returns Text.
    /// </summary>
    private CodebuddyResponse? BuildChunkResponse(AIStreamingChunk chunk, DateTime startedAt)
    {
        // Clamped at zero in case the clock steps back, then truncated to whole milliseconds.
        var durationMs = (int)Math.Max(0, (DateTime.UtcNow - startedAt).TotalMilliseconds);
        var sessionDiagnostic = state.State.SessionId?.Value ?? "(none)";

        if (chunk.Type == StreamingChunkType.ContentDelta && !string.IsNullOrEmpty(chunk.Content))
        {
            _completionTextBuffer.Append(chunk.Content);
            _sawTextDeltaInCurrentTurn = true;
            logger.LogInformation(
                "Codebuddy result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation",
                sessionDiagnostic,
                "content_delta",
                "text_delta",
                chunk.Content.Length);

            return ExecutorResponseDebugMetadataMapper.Apply(new CodebuddyResponse
            {
                Type = ExecutorResponseType.Text,
                Content = chunk.Content
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.Metadata && !string.IsNullOrWhiteSpace(chunk.Content))
        {
            logger.LogInformation(
                "Codebuddy result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation",
                sessionDiagnostic,
                "status",
                "notice",
                chunk.Content.Length);

            return ExecutorResponseDebugMetadataMapper.Apply(new CodebuddyResponse
            {
                Type = ExecutorResponseType.Status,
                Content = chunk.Content,
                EventTimestampUtc = chunk.EventTimestampUtc
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.ToolCall && chunk.ToolCallDelta is not null)
        {
            var toolCallId = chunk.ToolCallDelta.Id;
            var lifecycleStatus = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);

            // A transition the tracker rejects is logged at debug level and yields null. It then
            // produces no response, adds nothing to MessageCount and causes no state write.
            if (!_toolLifecycle.CanApply(toolCallId, lifecycleStatus))
            {
                logger.LogDebug(
                    "Skipping invalid Codebuddy tool lifecycle transition: toolCallId={ToolCallId}, status={Status}",
                    toolCallId ?? "(none)",
                    lifecycleStatus);
                return null;
            }

            // The tracker is updated only after the check passes, so a rejected status leaves the
            // tool's recorded status unchanged.
            _toolLifecycle.Update(toolCallId, lifecycleStatus);

            return ExecutorResponseDebugMetadataMapper.Apply(new CodebuddyResponse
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

        if (chunk.IsComplete && chunk.Type is StreamingChunkType.Metadata or StreamingChunkType.ContentDelta)
        {
            var completedText = _completionTextBuffer.ToString();
            logger.LogInformation(
                "Codebuddy result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation",
                sessionDiagnostic,
                "completion",
                "success",
                completedText.Length);

            // Content is filled only when no text delta reached this method since the last reset;
            // otherwise it is null. Missing usage data gives zero token counts.
            var shouldEmitCompletionContent = !_sawTextDeltaInCurrentTurn;
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;

            return ExecutorResponseDebugMetadataMapper.Apply(new CodebuddyResponse
            {
                Type = ExecutorResponseType.Completion,
                Content = shouldEmitCompletionContent ? completedText : null,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.Error)
        {
            var errorText = chunk.ErrorMessage ?? string.Empty;
            logger.LogInformation(
                "Codebuddy result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength} sawTextDelta={SawTextDelta}",
                "generation",
                sessionDiagnostic,
                "completion",
                "error",
                errorText.Length,
                _sawTextDeltaInCurrentTurn);

            // An error also ends the turn, so the buffer and flag are cleared just as for a
            // completion.
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;

            return ExecutorResponseDebugMetadataMapper.Apply(new CodebuddyResponse
            {
                Type = ExecutorResponseType.Error,
                ErrorMessage = chunk.ErrorMessage,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs
            }, chunk);
        }

        return null;
    }

    /// <summary>
    /// A null payload stays null, and null Content or Preview become empty strings.
    /// </summary>
    private ExecutorToolPayload? MapPayload(AIToolPayload? payload)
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
    /// Blank input gives an empty string. CRLF is turned into LF, and text longer than 256
    /// characters is cut: a 300-character value becomes its first 256 characters plus "...", which
    /// is 259 characters.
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
