/*
 * Runs pi CLI prompts for one cession and streams the provider's chunks back as PiResponse items,
 * keeping cession, session, working directory, project, provider session handle and activity
 * counters in persisted state between calls. Each run in SendAsync opens an agent-run scope, fills
 * in missing state from the session domain service, resolves a provider for the hero, and installs
 * per-run objects in fields. These are a linked cancellation source, an optional question broker
 * and optional steering, which CancelAsync, AnswerUserQuestionAsync and SteerAsync read from other
 * calls. Chunks go through BuildChunkResponse, which shares a tool lifecycle tracker and a text
 * buffer across the run to drop invalid tool transitions and decide what completion text to send.
 * The IExecutorStreamGrain methods wrap the same streams in labelled envelopes.
 */
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;

namespace CalsaBex.Orleans;

/// <summary>
/// PiGrain - Orleans grain for PiCli AI interactions (pi in RPC mode); questions reach it as
/// UserQuestion chunks from the provider, not as a tool call
/// </summary>
public class PiGrain : Grain, IPiGrain, IExecutorStreamGrain
{
    private readonly ILogger<PiGrain> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IAIProviderFactory _aiProviderFactory;

    private readonly IPersistentState<PiInteropState> _state;
    /// <summary>
    /// Null between runs; during a run it holds that run's linked source, so CancelAsync has
    /// something to cancel.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// Set only while an interactive run is streaming, else null.
    /// </summary>
    private UserQuestionBroker _userQuestionBroker;
    /// <summary>
    /// Set only for runs that offer steering, else null.
    /// </summary>
    private AIRunSteering _steering;
    /// <summary>
    /// Built with the Drop policy for repeated running states and reset at the start of each run.
    /// </summary>
    private readonly ExecutorToolLifecycleTracker _toolLifecycle;
    /// <summary>
    /// Collects the text deltas of the current turn; cleared at run start and when a completion
    /// chunk arrives.
    /// </summary>
    private readonly System.Text.StringBuilder _completionTextBuffer;
    /// <summary>
    /// True once a text delta arrived in the current turn; decides whether completion and error
    /// responses carry text.
    /// </summary>
    private bool _sawTextDeltaInCurrentTurn;

    public PiGrain(
        ILogger<PiGrain> logger,
        IServiceProvider serviceProvider,
        IAIProviderFactory aiProviderFactory,
        [PersistentState("pi-interop", null)] IPersistentState<PiInteropState> state)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _aiProviderFactory = aiProviderFactory;
        _state = state;
        _toolLifecycle = new ExecutorToolLifecycleTracker(ExecutorToolRepeatedRunningPolicy.Drop);
        _completionTextBuffer = new System.Text.StringBuilder();
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        // State is filled in on activation so the log line below and later calls have a cession
        // id; it writes only if something was missing.
        await EnsureStateInitializedAsync(cancellationToken);
        _logger.LogDebug("Activated PiGrain for cession {CessionId}, session {SessionId}", _state.State.CessionId.Value, _state.State.SessionId?.Value ?? "(none)");
    }

    public async Task CancelAsync()
    {
        // State is ensured even here, because the log lines read the cession id from it.
        await EnsureStateInitializedAsync();

        _logger.LogInformation("Cancelling operation for PiGrain {CessionId}", _state.State.CessionId.Value);

        if (_cancellationTokenSource is not null)
        {
            // Cancelling the linked source stops the provider stream and the state writes that use
            // its token; the method returns without waiting for the run to end.
            await _cancellationTokenSource.CancelAsync();
            return;
        }

        _logger.LogDebug(
            "Skip cancellation for PiGrain {CessionId} because no active operation exists",
            _state.State.CessionId.Value);
    }

    public Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(string questionId, List<ExecutorUserQuestionAnswer> answers)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(questionId);
        ArgumentNullException.ThrowIfNull(answers);

        // If no interactive run is active the broker is null and the answer is rejected as
        // NotPending, not thrown.
        var result = _userQuestionBroker?.TryAnswer(questionId, answers) ?? UserQuestionDeliveryResult.NotPending;
        _logger.LogInformation(
            "Answer for interactive question {QuestionId} of cession {CessionId}: {Result}",
            questionId,
            _state.State.CessionId.Value,
            result);
        return Task.FromResult(result);
    }

    Task<UserQuestionDeliveryResult> IExecutorStreamGrain.AnswerUserQuestionAsync(
        string questionId,
        List<ExecutorUserQuestionAnswer> answers,
        CancellationToken cancellationToken)
    {
        // The interface's cancellation token is not passed on.
        return AnswerUserQuestionAsync(questionId, answers);
    }

    public async Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(steerId);
        // The field is read once into a local, so the null check and the call use the same
        // instance even if the run ends in between.
        var run = _steering;
        if (run is null)
        {
            return SteerDeliveryResult.NotRunning;
        }

        var result = await run.SteerAsync(steerId, text, cancellationToken);
        // The pi binding answers Accepted once pi has the steer; anything else means no run took it.
        return result == AISteerResult.Accepted
            ? SteerDeliveryResult.Accepted
            : SteerDeliveryResult.NotRunning;
    }

    public IAsyncEnumerable<PiResponse> ExecuteCommandStreamAsync(string command, string? heroId = null, string? executionMessageId = null, string? systemMessage = null, Dictionary<string, string>? requestSettings = null, CancellationToken token = default)
    {
        _logger.LogInformation("Executing PI command {Command} with streaming for cession {CessionId}",
            command, _state.State.CessionId.Value);

        // The request is built when this method is called, from state as it is at that moment; the
        // body of SendAsync runs only once the caller enumerates the stream.
        var request = BuildRequest(command, isEdit: false, heroId, executionMessageId, systemMessage, requestSettings);
        // Interactive input is on only when requestSettings has "interactiveUserInput" equal to
        // "true", ignoring case.
        return SendAsync(request, heroId, IsInteractiveUserInputEnabled(requestSettings), token);
    }

    public IAsyncEnumerable<PiResponse> RunEditAsync(string command, string? heroId = null, string? executionMessageId = null, string? systemMessage = null, Dictionary<string, string>? requestSettings = null, CancellationToken token = default)
    {
        _logger.LogInformation("Executing PI edit command {Command} with streaming for cession {CessionId}",
            command, _state.State.CessionId.Value);

        // The edit path differs from the command path only in OperationName and the allowed tool
        // list that BuildRequest sets.
        var request = BuildRequest(command, isEdit: true, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, IsInteractiveUserInputEnabled(requestSettings), token);
    }

    /// <summary>
    /// Wraps each PI response in an envelope that carries fixed provider, model and platform
    /// labels.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.ExecuteStreamAsync(
        string message,
        string heroId,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token,
        string executionMessageId,
        string systemMessage,
        Dictionary<string, string> requestSettings)
    {
        await foreach (var response in ExecuteCommandStreamAsync(message, heroId, executionMessageId, systemMessage, requestSettings, token))
        {
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = AIProviderType.PiCli.ToString(),
                ModelName = "pi-cli",
                DebugPlatform = "pi",
            };
        }
    }

    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.RunEditAsync(
        string message,
        string heroId,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token,
        string executionMessageId,
        string systemMessage,
        Dictionary<string, string> requestSettings)
    {
        // Same envelope mapping as ExecuteStreamAsync, applied to the edit stream.
        await foreach (var response in RunEditAsync(message, heroId, executionMessageId, systemMessage, requestSettings, token))
        {
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = AIProviderType.PiCli.ToString(),
                ModelName = "pi-cli",
                DebugPlatform = "pi",
            };
        }
    }

    private async IAsyncEnumerable<PiResponse> SendAsync(AIRequest request,
                                                          string? heroId,
                                                          bool interactiveUserInput,
                                                          [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token = default)
    {
        // Null until pushed; the outer finally disposes it whenever it was pushed, including when
        // a later step throws or the consumer stops enumerating early.
        IDisposable agentRunScope = null;
        try
        {
            var agentRunContext = await AgentRunScopeOpener.BuildAsync(
                _serviceProvider,
                _state.State.SessionId,
                _state.State.WorkingDirectory,
                _logger,
                token);

            agentRunScope = AgentRunContextScope.Push(agentRunContext);

            // State is ensured after the scope is open and before the provider is resolved.
            await EnsureStateInitializedAsync(token);

            var provider = await ResolvePiProviderAsync(heroId, token);
            // Every completion and error response measures its duration from this moment.
            var startedAt = DateTime.UtcNow;
            var statisticsTracker = new ExecutorStatisticsTracker(request, AIProviderType.PiCli.ToString(), _serviceProvider, _logger);
            // Per-run tool and text state is reset here, so nothing left from an earlier or
            // cancelled run leaks into this one.
            _toolLifecycle.Reset();
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;
            // Replaces the source from any earlier run, which disposes its own when it ends;
            // CancelAsync always acts on the current run's source, which is linked to the caller's
            // token so either side can cancel.
            var runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
            _cancellationTokenSource = runCancellationTokenSource;
            UserQuestionBroker userQuestionBroker = null;
            if (interactiveUserInput)
            {
                // The broker gets the run's token and becomes the request's UserInputHandler, so
                // the provider's user-input requests go through it.
                userQuestionBroker = new UserQuestionBroker(runCancellationTokenSource.Token);
                request = request with { UserInputHandler = userQuestionBroker.HandleAsync };
            }

            // The field is assigned even when null, which clears any broker left from before.
            _userQuestionBroker = userQuestionBroker;

            // Steering is offered only in interactive runs and only when the provider reports
            // run-steering support; otherwise SteerAsync sees null and reports NotRunning.
            var steering = userQuestionBroker is not null
                && provider.Capabilities.SupportsRunSteering
                ? new AIRunSteering()
                : null;
            if (steering is not null)
            {
                request = request with { Steering = steering };
            }

            _steering = steering;

            try
            {
                // The provider stream uses the run's linked token, so either CancelAsync or the
                // caller's token stops it.
                await foreach (var chunk in provider.SendMessageAsync(request, cancellationToken: runCancellationTokenSource.Token))
                {
                    if (userQuestionBroker is not null)
                    {
                        // Question state changes collected by the broker are drained before each
                        // chunk is handled, so they reach the caller between outputs; the same
                        // drain runs once more after the stream ends.
                        foreach (var question in userQuestionBroker.DrainStateChanges())
                        {
                            yield return new PiResponse
                            {
                                Type = ExecutorResponseType.Question,
                                UserQuestion = question,
                            };
                        }
                    }

                    // A new provider session id is persisted before anything is yielded for the
                    // chunk; later requests pass it back as the "sessionId" setting.
                    await PersistProviderSessionIdIfNeededAsync(chunk.ProviderSessionId, runCancellationTokenSource.Token);
                    // A steer outcome maps Delivered to Consumed and any other outcome to
                    // NotConsumed. These chunks skip statistics and the message count.
                    if (chunk.Type == StreamingChunkType.SteerOutcome
                        && !string.IsNullOrEmpty(chunk.SteerId)
                        && chunk.SteerOutcome is { } steerOutcome)
                    {
                        yield return new PiResponse
                        {
                            Type = ExecutorResponseType.SteerOutcome,
                            Steer = new ExecutorSteerOutcome
                            {
                                SteerId = chunk.SteerId,
                                Outcome = steerOutcome == AISteerOutcome.Delivered
                                    ? CalsaBex.Orleans.SteerOutcome.Consumed
                                    : CalsaBex.Orleans.SteerOutcome.NotConsumed,
                            },
                            EventTimestampUtc = chunk.EventTimestampUtc,
                        };
                        continue;
                    }

                    // Question chunks are turned into questions only in interactive runs.
                    // Otherwise they fall through to BuildChunkResponse, which returns null for
                    // that type, so they are observed by statistics and dropped.
                    if (userQuestionBroker is not null
                        && chunk.Type == StreamingChunkType.UserQuestion
                        && chunk.UserQuestion is not null)
                    {
                        var mappedQuestion = ExecutorUserQuestionMapper.FromAi(chunk.UserQuestion);
                        // The id is registered with the broker before the question is yielded, so
                        // an answer that comes back can be matched to it.
                        userQuestionBroker.MarkAsked(mappedQuestion.QuestionId);
                        yield return new PiResponse
                        {
                            Type = ExecutorResponseType.Question,
                            UserQuestion = mappedQuestion,
                        };
                        continue;
                    }

                    // Statistics observe every chunk that reaches this point, including chunks
                    // BuildChunkResponse drops.
                    statisticsTracker.Observe(chunk);

                    var response = BuildChunkResponse(chunk, startedAt);
                    if (response is null)
                    {
                        continue;
                    }

                    // Each emitted response increments MessageCount and writes state before it is
                    // yielded; dropped chunks cost no write.
                    _state.State.MessageCount++;
                    _state.State.LastActivityAt = DateTime.UtcNow;
                    await _state.WriteStateAsync(runCancellationTokenSource.Token);

                    yield return response;
                }

                if (userQuestionBroker is not null)
                {
                    foreach (var question in userQuestionBroker.DrainStateChanges())
                    {
                        yield return new PiResponse
                        {
                            Type = ExecutorResponseType.Question,
                            UserQuestion = question,
                        };
                    }
                }
                // Statistics are saved with the caller's token, while the final state write uses
                // the run's token.
                await statisticsTracker.PersistAsync(token);
                _state.State.LastActivityAt = DateTime.UtcNow;
                await _state.WriteStateAsync(runCancellationTokenSource.Token);
            }
            finally
            {
                // Fields are cleared only if they still hold this run's objects, so a newer run
                // that has replaced them keeps its own.
                if (ReferenceEquals(_userQuestionBroker, userQuestionBroker))
                {
                    _userQuestionBroker = null;
                }

                if (ReferenceEquals(_steering, steering))
                {
                    _steering = null;
                }

                userQuestionBroker?.Dispose();

                if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource))
                {
                    _cancellationTokenSource = null;
                }

                // The linked source is disposed only after CancelAsync can no longer reach it
                // through the field.
                runCancellationTokenSource.Dispose();
            }
        }
        finally
        {
            // Runs last, after the run's own cleanup.
            agentRunScope?.Dispose();
        }
    }

    private static bool IsInteractiveUserInputEnabled(Dictionary<string, string>? requestSettings)
    {
        // A null dictionary, a missing key or values such as "1" or "yes" all give false.
        return requestSettings is not null
            && requestSettings.TryGetValue("interactiveUserInput", out var value)
            && string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase);
    }

    private async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
    {
        var changed = false;
        var cessionId = _state.State.CessionId;
        // A cession id missing from state is taken from the grain's string key.
        if (!cessionId.HasUsableValue())
        {
            cessionId = CessionId.From(this.GetPrimaryKeyString());
            _state.State.CessionId = cessionId;
            changed = true;
        }

        // A grain key that is itself unusable makes every operation on this grain throw.
        if (cessionId.HasUsableValue() == false)
        {
            throw new BusinessException("PCode.Session.InvalidCession", "Executor grain '" + nameof(PiGrain) + "' has no usable cession id.");
        }

        // If any of session id, working directory or project id is missing, all three are reloaded
        // from SessionGrainCreateAsync inside a unit of work; CreatedAt is set only the first
        // time.
        if (_state.State.SessionId.HasUsableValue() == false
            || string.IsNullOrWhiteSpace(_state.State.WorkingDirectory)
            || _state.State.ProjectId == ProjectId.Empty)
        {
            var session = await _serviceProvider.RunInUoWAsync<ClaudeCodeGrainDomainService, SessionDto>(domain => domain.SessionGrainCreateAsync(cessionId));
            _state.State.ProjectId = session.ProjectId;
            _state.State.WorkingDirectory = session.WorkingDirectory;
            _state.State.SessionId = session.SessionId;
            if (_state.State.CreatedAt == default)
            {
                _state.State.CreatedAt = DateTime.UtcNow;
            }
            changed = true;
        }

        // Both kinds of change are saved with one write.
        if (changed)
        {
            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(cancellationToken);
        }
    }

    /// <summary>
    /// A hero id whose provider cannot be resolved falls back to the default PiCli provider and
    /// does not fail.
    /// </summary>
    private async Task<IAIProvider> ResolvePiProviderAsync(string heroId, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            // A hero provider, when one resolves, takes precedence over the factory's PiCli
            // provider.
            var resolved = await _serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
            if (resolved != null)
            {
                return resolved.Provider;
            }
        }

        var provider = await _aiProviderFactory.GetProviderAsync(AIProviderType.PiCli);
        if (provider is not null)
        {
            return provider;
        }
        
        // Reached only when the hero gave no provider and the factory returned null.
        throw new BusinessException("PCode.AI.ProviderNotConfigured", "PiCli provider is not configured or unavailable");
    }

    private AIRequest BuildRequest(string command, bool isEdit, string heroId, string executionMessageId, string systemMessage, Dictionary<string, string> requestSettings)
    {
        var options = ExecutorRequestOptionsFactory.Create(
            requestSettings);
        // Settings are copied into a case-insensitive dictionary, so adding sessionId below never
        // changes the options object.
        var settings = options?.Settings is null
            ? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, object>(options.Settings, StringComparer.OrdinalIgnoreCase);

        // The stored provider session is resumed only when the caller did not set "sessionId"
        // itself; with stored "abc" and no caller value, the request carries sessionId "abc".
        if (!string.IsNullOrWhiteSpace(_state.State.ProviderSessionId) && !settings.ContainsKey("sessionId"))
        {
            settings["sessionId"] = _state.State.ProviderSessionId;
        }

        // Blank hero id, execution message id and system message become null, an empty project id
        // becomes null, and Options is null when there are no settings. Edit runs may use Edit and
        // write-capable shell commands, while other runs get read, search and read-only git
        // commands.
        return new AIRequest
        {
            Prompt = command,
            WorkingDirectory = _state.State.WorkingDirectory,
            CessionId = _state.State.CessionId,
            HeroId = string.IsNullOrWhiteSpace(heroId) ? null : heroId,
            ExecutionMessageId = string.IsNullOrWhiteSpace(executionMessageId) ? null : executionMessageId,
            ProjectId = _state.State.ProjectId == ProjectId.Empty ? null : _state.State.ProjectId.Value.ToString(),
            OperationName = isEdit ? "executor_edit" : "executor_stream",
            Options = settings.Count == 0
                ? null
                : new AIRequestOptions
                {
                    Settings = settings,
                },
            SystemMessage = string.IsNullOrWhiteSpace(systemMessage) ? null : systemMessage,
            AllowedTools = isEdit
                ? [
                    "Edit", "Read",
                    "Bash(git:*)", "Bash(cat:*)", "Bash(ls:*)", "Bash(find:*)",
                    "Bash(mkdir:*)", "Bash(tree:*)",
                    "Bash(openspec:*)"
                  ]
                : [
                    "Read", "Glob", "Grep",
                    "Bash(cat:*)", "Bash(head:*)", "Bash(tail:*)", "Bash(ls:*)", "Bash(dir:*)", "Bash(tree:*)", "Bash(find:*)",
                    "Bash(git log:*)", "Bash(git status:*)", "Bash(git diff:*)", "Bash(git show:*)", "Bash(git branch:*)", "Bash(git tag:*)", "Bash(git blame:*)"
                  ],
        };
    }

    private async Task PersistProviderSessionIdIfNeededAsync(string providerSessionId, CancellationToken cancellationToken)
    {
        // Nothing is written for a blank id or one equal, case-sensitively, to the stored id, so
        // the write and the log happen only on a real change.
        if (string.IsNullOrWhiteSpace(providerSessionId)
            || string.Equals(_state.State.ProviderSessionId, providerSessionId, StringComparison.Ordinal))
        {
            return;
        }

        var previousProviderSessionId = _state.State.ProviderSessionId;
        _state.State.ProviderSessionId = providerSessionId;
        _state.State.LastActivityAt = DateTime.UtcNow;
        await _state.WriteStateAsync(cancellationToken);

        _logger.LogInformation(
            "Observed PI provider session handle change for cession {CessionId}. PreviousProviderSessionId={PreviousProviderSessionId}, ProviderSessionId={ProviderSessionId}",
            _state.State.CessionId.Value,
            previousProviderSessionId ?? "(none)",
            providerSessionId);
    }

    private PiResponse BuildChunkResponse(AIStreamingChunk chunk, DateTime startedAt)
    {
        var elapsed = DateTime.UtcNow - startedAt;
        // Milliseconds since the run started, clamped at zero in case the clock steps back.
        var durationMs = (int)Math.Max(0, elapsed.TotalMilliseconds);
        var sessionId = _state.State.SessionId?.Value ?? "(none)";

        if (chunk.Type == StreamingChunkType.ContentDelta && !string.IsNullOrEmpty(chunk.Content))
        {
            // The buffer and the flag are set together, so a non-empty buffer always means text
            // was streamed in this turn.
            _completionTextBuffer.Append(chunk.Content);
            _sawTextDeltaInCurrentTurn = true;

            _logger.LogInformation(
                "PI result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation",
                sessionId,
                "content_delta",
                "text_delta",
                chunk.Content.Length);

            return ExecutorResponseDebugMetadataMapper.Apply(new PiResponse
                {
                    Type = ExecutorResponseType.Text,
                    Content = chunk.Content,
                }, chunk);
        }

        if (chunk.Type == StreamingChunkType.ThinkingDelta && !string.IsNullOrEmpty(chunk.ThinkingContent))
        {
            return ExecutorResponseDebugMetadataMapper.Apply(new PiResponse
            {
                Type = ExecutorResponseType.Thinking,
                Content = chunk.ThinkingContent,
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.ToolCall && chunk.ToolCallDelta is not null)
        {
            var toolCallId = chunk.ToolCallDelta.Id;
            // The tracker turns the raw status into a lifecycle status and rejects a transition it
            // cannot apply for that tool call id; a rejected chunk returns null, so it is neither
            // counted nor yielded.
            var lifecycleStatus = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);
            if (!_toolLifecycle.CanApply(toolCallId, lifecycleStatus))
            {
                _logger.LogInformation(
                    "Skipping invalid PI tool lifecycle transition: toolCallId={ToolCallId}, status={Status}",
                    toolCallId ?? "(none)",
                    lifecycleStatus);
                return null;
            }

            _toolLifecycle.Update(toolCallId, lifecycleStatus);

            var response = new PiResponse
            {
                Type = ExecutorResponseType.ToolCall,
                ToolCallId = toolCallId,
                ToolName = chunk.ToolCallDelta.Name,
                ToolArguments = chunk.ToolCallDelta.Arguments,
                LifecycleStatus = lifecycleStatus,
            };

            // Summaries fall back in order: the argument summary is built from the arguments, and
            // result and error summaries fall back to the payload preview, then the empty string.
            // The timestamp falls back to the current time.
            response.ArgumentSummary = chunk.ToolCallDelta.ArgumentSummary ?? BuildSummary(chunk.ToolCallDelta.Arguments);
            response.ResultSummary = chunk.ToolCallDelta.ResultSummary ?? chunk.ToolCallDelta.ResultPayload?.Preview ?? string.Empty;
            response.ErrorSummary = chunk.ToolCallDelta.ErrorSummary ?? chunk.ToolCallDelta.ErrorPayload?.Preview ?? string.Empty;
            response.ResultPayload = MapPayload(chunk.ToolCallDelta.ResultPayload);
            response.ErrorPayload = MapPayload(chunk.ToolCallDelta.ErrorPayload);
            response.EventTimestampUtc = chunk.ToolCallDelta.Timestamp?.UtcDateTime ?? DateTime.UtcNow;

            return ExecutorResponseDebugMetadataMapper.Apply(response, chunk);
        }

        if (chunk.Type == StreamingChunkType.Metadata && chunk.IsComplete)
        {
            // A completion carries text only when no delta was streamed in the turn. Deltas "Hel"
            // and "lo" give null content because the caller already has them, while no deltas and
            // chunk content "Hi" give "Hi". Buffer and flag are then reset for the next turn.
            var completeText = _completionTextBuffer.Length > 0
                ? _completionTextBuffer.ToString()
                : chunk.Content;
            var shouldEmitCompletionContent = !_sawTextDeltaInCurrentTurn;
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;

            return ExecutorResponseDebugMetadataMapper.Apply(new PiResponse
            {
                Type = ExecutorResponseType.Completion,
                Content = shouldEmitCompletionContent ? completeText : null,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs,
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.Error)
        {
            var errorMessage = chunk.ErrorMessage ?? string.Empty;
            
            // An error carries the text streamed so far in the turn, or null if there was none,
            // and leaves the buffer as it is.
            return ExecutorResponseDebugMetadataMapper.Apply(new PiResponse
            {
                Type = ExecutorResponseType.Error,
                Content = _sawTextDeltaInCurrentTurn ? _completionTextBuffer.ToString() : null,
                ErrorMessage = errorMessage,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs,
            }, chunk);
        }

        // Any other chunk type, and delta chunks with empty content, produce nothing.
        return null;
    }

    private static string BuildSummary(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        // Line breaks become spaces, then the value is trimmed and capped at 256 characters; a
        // 300-character value becomes its first 253 characters plus "...".
        var normalized = value.Replace("\r", " ", StringComparison.Ordinal).Replace("\n", " ", StringComparison.Ordinal).Trim();
        return normalized.Length <= 256 ? normalized : string.Concat(normalized.AsSpan(0, 253), "...");
    }

    private static ExecutorToolPayload? MapPayload(AIToolPayload? payload)
    {
        if (payload is null)
        {
            return null;
        }

        // A null payload stays null, and null content or preview becomes the empty string.
        return new ExecutorToolPayload
        {
            Content = payload.Content ?? string.Empty,
            Preview = payload.Preview ?? string.Empty,
            IsTruncated = payload.IsTruncated,
            OriginalLength = payload.OriginalLength,
        };
    }
}
