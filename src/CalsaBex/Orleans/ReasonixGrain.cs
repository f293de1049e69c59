/*
 * Runs prompts through an AI provider for one cession and streams the provider's chunks back as
 * ReasonixResponse items, either directly or wrapped in ExecutorStreamEnvelope objects for the
 * IExecutorStreamGrain interface. The read-only and edit entry points both build an AIRequest from
 * the persisted interop state and then go through SendAsync. SendAsync resolves the provider, can
 * install a UserQuestionBroker so the provider can pause for user answers, and turns each chunk
 * into a response through BuildChunkResponse. Persisted state is filled lazily by
 * EnsureStateInitializedAsync, both on activation and before each turn. The tool lifecycle
 * tracker, text buffer and text flag are reset at the start of every SendAsync turn, and the
 * cancellation source and broker are replaced then. CancelAsync and AnswerUserQuestionAsync act on
 * whatever the running turn has published.
 */
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp;
using AIModels = CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Reasonix CLI grain.
/// Manages interaction with Reasonix CLI provider.
/// </summary>
public class ReasonixGrain : Grain, IReasonixGrain, IExecutorStreamGrain
{
    /// <summary>
    /// Tool name that is hidden from the tool-call stream, together with "ask", whenever a question
    /// broker carries questions to the client instead.
    /// </summary>
    private const string AskUserQuestionToolName = "AskUserQuestion";

    private readonly ILogger<ReasonixGrain> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IAIProviderFactory _aiProviderFactory;
    /// <summary>
    /// Persisted under the name "reasonix-interop"; holds the cession, session and project ids, the
    /// working directory, the message count and timestamps that every request and log line read.
    /// </summary>
    private readonly IPersistentState<ReasonixInteropState> _state;
    /// <summary>
    /// Tracks each tool call's status within one turn so BuildChunkResponse can drop transitions
    /// the tracker rejects; it is built with the Drop policy for repeated running statuses.
    /// </summary>
    private readonly ExecutorToolLifecycleTracker _toolLifecycle = new(ExecutorToolRepeatedRunningPolicy.Drop);
    /// <summary>
    /// Collects the text deltas of the current turn for the completion or error response; it is
    /// cleared on each completion and at the start of each turn.
    /// </summary>
    private readonly StringBuilder _completionTextBuffer = new();
    /// <summary>
    /// True once a non-empty text delta has arrived since the last completion. It decides whether
    /// the completion repeats the text and whether an error carries the buffered text.
    /// </summary>
    private bool _sawTextDeltaInCurrentTurn;

    /// <summary>
    /// Token source of the running turn, or null when no turn is running; CancelAsync cancels only
    /// this source.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Broker of the running turn when interactive input is on, otherwise null;
    /// AnswerUserQuestionAsync forwards answers to it.
    /// </summary>
    private UserQuestionBroker? _userQuestionBroker;

    public ReasonixGrain(
        ILogger<ReasonixGrain> logger,
        IServiceProvider serviceProvider,
        IAIProviderFactory aiProviderFactory,
        [PersistentState("reasonix-interop")] IPersistentState<ReasonixInteropState> state)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _aiProviderFactory = aiProviderFactory;
        _state = state;
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        // Activation fails here with a BusinessException when the grain key yields no usable
        // cession id, so later methods can rely on one being set.
        await EnsureStateInitializedAsync(cancellationToken);

        _logger.LogInformation(
            "Activated ReasonixGrain for cession {CessionId}, session {SessionId}",
            _state.State.CessionId.Value,
            _state.State.SessionId?.Value ?? "(none)");
    }

    /// <summary>
    /// Cancel current operation
    /// </summary>
    public async Task CancelAsync()
    {
        // The initialization is idempotent: it writes state only when a field was missing, so
        // calling it again here costs only the checks.
        await EnsureStateInitializedAsync();
        _logger.LogInformation("Cancelling operation for ReasonixGrain {CessionId}", _state.State.CessionId.Value);

        // With no turn running there is nothing to cancel, and the call returns without error.
        if (_cancellationTokenSource == null)
        {
            _logger.LogWarning("Skip cancellation for ReasonixGrain {CessionId} because no active operation exists", _state.State.CessionId.Value);
            return;
        }

        // Cancelling the linked source stops the provider stream of the current turn while leaving
        // the caller's own token untouched.
        await _cancellationTokenSource.CancelAsync();
    }

    /// <summary>
    /// Answer one structured user question raised by the current Reasonix turn.
    /// </summary>
    public Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(string questionId, List<ExecutorUserQuestionAnswer> answers)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(questionId);
        ArgumentNullException.ThrowIfNull(answers);

        // Returns NotPending when no interactive turn is running; otherwise the broker decides the
        // result for this question id.
        var result = _userQuestionBroker?.TryAnswer(questionId, answers) ?? UserQuestionDeliveryResult.NotPending;
        _logger.LogInformation(
            "Answer for interactive question {QuestionId} of cession {CessionId}: {Result}",
            questionId,
            _state.State.CessionId.Value,
            result);
        return Task.FromResult(result);
    }

    /// <summary>
    /// The cancellation token is ignored because handing the answer to the broker completes
    /// synchronously.
    /// </summary>
    Task<UserQuestionDeliveryResult> IExecutorStreamGrain.AnswerUserQuestionAsync(
        string questionId,
        List<ExecutorUserQuestionAnswer> answers,
        CancellationToken cancellationToken)
        => AnswerUserQuestionAsync(questionId, answers);

    /// <summary>
    /// Execute Reasonix command with streaming.
    /// </summary>
    public IAsyncEnumerable<ReasonixResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing Reasonix command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        // Passing false selects the read-only tool list and the "executor_stream" operation name;
        // the request reads the working directory and ids already filled during activation.
        var request = BuildRequest(command, false, heroId, executionMessageId, systemMessage, requestSettings);
        // Interactive input is on only when requestSettings holds "interactiveUserInput" equal to
        // "true", compared case-insensitively.
        return SendAsync(request, heroId, IsInteractiveUserInputEnabled(requestSettings), token);
    }

    /// <summary>
    /// Run an edit command with streaming output.
    /// </summary>
    public IAsyncEnumerable<ReasonixResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing Reasonix edit command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        // Passing true selects the edit tool list, which adds Edit, and the "executor_edit"
        // operation name.
        var request = BuildRequest(command, true, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, IsInteractiveUserInputEnabled(requestSettings), token);
    }

    /// <summary>
    /// Each response is wrapped unchanged in an envelope tagged with the ReasonixCli provider name
    /// and fixed model and debug labels.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.ExecuteStreamAsync(
        string message,
        string heroId,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        await foreach (var response in ExecuteCommandStreamAsync(message, heroId, executionMessageId, systemMessage, requestSettings, token).ConfigureAwait(false))
        {
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = CalsaBex.Models.AIProviderType.ReasonixCli.ToString(),
                ModelName = "reasonix-cli",
                DebugPlatform = "reasonix",
            };
        }
    }

    /// <summary>
    /// Same wrapping as the streaming path, applied to the edit path.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.RunEditAsync(
        string message,
        string heroId,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        await foreach (var response in RunEditAsync(message, heroId, executionMessageId, systemMessage, requestSettings, token).ConfigureAwait(false))
        {
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = CalsaBex.Models.AIProviderType.ReasonixCli.ToString(),
                ModelName = "reasonix-cli",
                DebugPlatform = "reasonix",
            };
        }
    }

    /// <summary>
    /// Runs one turn as an async iterator, so none of this body executes until the caller starts
    /// enumerating.
    /// </summary>
    private async IAsyncEnumerable<ReasonixResponse> SendAsync(
        AIModels.AIRequest request,
        string? heroId,
        bool interactiveUserInput,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token = default)
    {
        await EnsureStateInitializedAsync(token);

        // A hero id, when given and resolvable, chooses the provider; otherwise the factory's
        // ReasonixCli provider is used.
        var provider = await ResolveReasonixProviderAsync(heroId, token);
        var startedAt = DateTime.UtcNow;
        // Observes the chunks of this turn and is persisted once the provider stream ends
        // normally.
        var statistics = new ExecutorStatisticsTracker(request, AIProviderType.ReasonixCli.ToString(), _serviceProvider, _logger);
        // Per-turn state is reset so tool statuses and buffered text from an earlier turn cannot
        // leak into this one.
        _toolLifecycle.Reset();
        _completionTextBuffer.Clear();
        _sawTextDeltaInCurrentTurn = false;

        // Each turn replaces the previous token source and disposes its own when it ends;
        // CancelAsync always targets the latest turn only.
        // Linked to the caller's token so either the caller or CancelAsync stops the provider
        // stream.
        var runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        _cancellationTokenSource = runCancellationTokenSource;

        // The broker receives the run token and becomes the request's UserInputHandler, so
        // questions the provider raises go through it.
        UserQuestionBroker? questionBroker = null;
        if (interactiveUserInput)
        {
            questionBroker = new UserQuestionBroker(runCancellationTokenSource.Token);
            request = request with { UserInputHandler = questionBroker.HandleAsync };
        }

        // Published even when null, so AnswerUserQuestionAsync never reaches a broker left over
        // from an earlier turn.
        _userQuestionBroker = questionBroker;
        try
        {
            await foreach (var chunk in provider.SendMessageAsync(request, cancellationToken: runCancellationTokenSource.Token))
            {
                if (questionBroker is not null)
                {
                    // Before each chunk is handled, question state changes the broker queued since
                    // the previous chunk are emitted as Question responses.
                    foreach (var pendingQuestion in questionBroker.DrainStateChanges())
                    {
                        yield return new ReasonixResponse
                        {
                            Type = ExecutorResponseType.Question,
                            UserQuestion = pendingQuestion,
                        };
                    }
                }

                // A user-question chunk is mapped, marked as asked and yielded as a Question. It
                // then skips statistics, the state write and the message count.
                if (questionBroker is not null &&
                    chunk.Type == StreamingChunkType.UserQuestion &&
                    chunk.UserQuestion is not null)
                {
                    var question = ExecutorUserQuestionMapper.FromAi(chunk.UserQuestion);
                    questionBroker.MarkAsked(question.QuestionId);
                    yield return new ReasonixResponse
                    {
                        Type = ExecutorResponseType.Question,
                        UserQuestion = question,
                    };
                    continue;
                }

                // Statistics see every remaining chunk, including ones BuildChunkResponse later
                // drops.
                statistics.Observe(chunk);
                // With a broker active, "ask" and AskUserQuestion tool calls are suppressed
                // because the question already reaches the client as a Question response.
                var response = BuildChunkResponse(chunk, startedAt, hideQuestionToolCalls: questionBroker is not null);
                if (response is null)
                {
                    continue;
                }

                // State is written before the response is yielded, so a failed write ends the
                // stream before the client receives that response.
                _state.State.MessageCount++;
                _state.State.LastActivityAt = DateTime.UtcNow;
                await _state.WriteStateAsync(runCancellationTokenSource.Token);
                yield return response;
            }

            // A final drain catches question changes that arrived after the last chunk.
            if (questionBroker is not null)
            {
                foreach (var pendingQuestion in questionBroker.DrainStateChanges())
                {
                    yield return new ReasonixResponse
                    {
                        Type = ExecutorResponseType.Question,
                        UserQuestion = pendingQuestion,
                    };
                }
            }

            // Reached only when the provider stream completes without an exception; statistics use
            // the caller's token, not the run token.
            await statistics.PersistAsync(token);
            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(runCancellationTokenSource.Token);
        }
        finally
        {
            // Shared fields are cleared only if they still point at this turn's objects, so a
            // newer turn that replaced them keeps its own.
            if (ReferenceEquals(_userQuestionBroker, questionBroker))
            {
                _userQuestionBroker = null;
            }

            questionBroker?.Dispose();

            if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource))
            {
                _cancellationTokenSource = null;
            }

            // The run source is disposed on every exit path, including cancellation and errors.
            runCancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// For example, "True" or "true" enables interactive input, while "1", "yes", a missing key or
    /// null settings all leave it off.
    /// </summary>
    private static bool IsInteractiveUserInputEnabled(Dictionary<string, string>? requestSettings)
        => requestSettings is not null &&
           requestSettings.TryGetValue("interactiveUserInput", out var value) &&
           string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Fills the cession id from the grain key, then loads session metadata through the domain
    /// service inside a unit of work, and writes state once if anything changed.
    /// </summary>
    private async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
    {
        var changed = false;

        if (!_state.State.CessionId.HasUsableValue())
        {
            // The cession id comes from the grain's string primary key.
            var cessionId = CessionId.From(this.GetPrimaryKeyString());
            _state.State.CessionId = cessionId;
            changed = true;
        }

        // When the key itself gives no usable id, every call that initializes state throws this
        // BusinessException.
        if (!_state.State.CessionId.HasUsableValue())
        {
            throw new BusinessException(
                "CalsaBex.Session.InvalidCession",
                $"Executor grain '{nameof(ReasonixGrain)}' has no usable cession id.");
        }

        // Any one missing field among session id, working directory and project id reloads all
        // three from the metadata.
        if (!_state.State.SessionId.HasUsableValue() ||
            string.IsNullOrWhiteSpace(_state.State.WorkingDirectory) ||
            _state.State.ProjectId == ProjectId.Empty)
        {
            var metadata = await _serviceProvider.RunInUoWAsync<ClaudeCodeGrainDomainService, SessionDto>(
                async s => await s.SessionGrainCreateAsync(_state.State.CessionId));

            _state.State.ProjectId = metadata.ProjectId;
            _state.State.WorkingDirectory = metadata.WorkingDirectory;
            _state.State.SessionId = metadata.SessionId;

            // CreatedAt is set only the first time, so a later reload keeps the original creation
            // time.
            if (_state.State.CreatedAt == default)
            {
                _state.State.CreatedAt = DateTime.UtcNow;
            }

            changed = true;
        }

        // LastActivityAt is touched and stored only when something changed; otherwise no storage
        // call is made.
        if (changed)
        {
            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(cancellationToken);
        }
    }

    private async Task<IAIProvider> ResolveReasonixProviderAsync(string? heroId, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            // A hero id that does not resolve falls back to the factory instead of failing.
            var resolution = await _serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
            if (resolution is not null)
            {
                return resolution.Provider;
            }
        }

        var provider = await _aiProviderFactory.GetProviderAsync(AIProviderType.ReasonixCli);
        if (provider is not null)
        {
            return provider;
        }

        // Reached when the factory returns null for ReasonixCli.
        throw new BusinessException(
            "CalsaBex.AI.ProviderNotConfigured",
            "ReasonixCli provider is not configured or unavailable");
    }

    private AIModels.AIRequest BuildRequest(
        string command,
        bool isEdit,
        string? heroId,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        // Optional strings that are whitespace become null, and an Empty project id becomes null.
        // The edit tool list has Edit and a general git pattern, while the read list has no Edit
        // and only named git subcommands.
        return new AIModels.AIRequest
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
    /// Maps one chunk to at most one response. It returns null for chunk types, empty deltas and
    /// rejected tool transitions that should not reach the client.
    /// </summary>
    private ReasonixResponse? BuildChunkResponse(AIStreamingChunk chunk, DateTime startedAt, bool hideQuestionToolCalls)
    {
        // Duration is measured from turn start and clamped at zero; a chunk arriving 1.5 seconds
        // in gives 1500.
        var durationMs = (int)Math.Max(0D, (DateTime.UtcNow - startedAt).TotalMilliseconds);
        var sessionId = _state.State.SessionId?.Value ?? "(none)";

        // A content delta with empty content falls through the checks and ends as null.
        if (chunk.Type == StreamingChunkType.ContentDelta && !string.IsNullOrEmpty(chunk.Content))
        {
            // Text is both streamed now and buffered for the completion or error response.
            _completionTextBuffer.Append(chunk.Content);
            _sawTextDeltaInCurrentTurn = true;
            _logger.LogInformation(
                "Reasonix result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation",
                sessionId,
                "content_delta",
                "text_delta",
                chunk.Content.Length);
            return ExecutorResponseDebugMetadataMapper.Apply(new ReasonixResponse
            {
                Type = ExecutorResponseType.Text,
                Content = chunk.Content,
            }, chunk);
        }

        // Thinking deltas pass straight through and are never buffered.
        if (chunk.Type == StreamingChunkType.ThinkingDelta && !string.IsNullOrEmpty(chunk.ThinkingContent))
        {
            return ExecutorResponseDebugMetadataMapper.Apply(new ReasonixResponse
            {
                Type = ExecutorResponseType.Thinking,
                Content = chunk.ThinkingContent,
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.ToolCallDelta && chunk.ToolCallDelta is not null)
        {
            if (hideQuestionToolCalls && IsQuestionToolName(chunk.ToolCallDelta.Name))
            {
                return null;
            }

            var toolCallId = chunk.ToolCallDelta.Id;
            // The raw status is resolved by the tracker and checked for this tool call; a rejected
            // transition is logged and dropped.
            var lifecycleStatus = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);
            if (!_toolLifecycle.CanApply(toolCallId, lifecycleStatus))
            {
                _logger.LogInformation(
                    "Skipping invalid Reasonix tool lifecycle transition: toolCallId={ToolCallId}, status={Status}",
                    toolCallId ?? "(none)",
                    lifecycleStatus);
                return null;
            }

            _toolLifecycle.Update(toolCallId, lifecycleStatus);
            // Summaries prefer the provider's own value, then the payload preview, then empty; the
            // argument summary falls back to a flattened form of the raw arguments.
            return ExecutorResponseDebugMetadataMapper.Apply(new ReasonixResponse
            {
                Type = ExecutorResponseType.ToolCall,
                ToolCallId = toolCallId,
                ToolName = chunk.ToolCallDelta.Name,
                ToolArguments = chunk.ToolCallDelta.Arguments,
                ArgumentSummary = chunk.ToolCallDelta.ArgumentSummary ?? BuildSummary(chunk.ToolCallDelta.Arguments),
                ResultSummary = chunk.ToolCallDelta.ResultSummary ?? chunk.ToolCallDelta.ResultPayload?.Preview ?? string.Empty,
                ErrorSummary = chunk.ToolCallDelta.ErrorSummary ?? chunk.ToolCallDelta.ErrorPayload?.Preview ?? string.Empty,
                ResultPayload = MapPayload(chunk.ToolCallDelta.ResultPayload),
                ErrorPayload = MapPayload(chunk.ToolCallDelta.ErrorPayload),
                LifecycleStatus = lifecycleStatus,
                EventTimestampUtc = chunk.ToolCallDelta.Timestamp?.UtcDateTime ?? DateTime.UtcNow,
            }, chunk);
        }

        // Only metadata marked complete becomes a Completion; other metadata chunks return null.
        if (chunk.Type == StreamingChunkType.Metadata && chunk.IsComplete)
        {
            // Deltas "Hel" and "lo" buffer "Hello" and set the flag, so Content is null because
            // the client already has the text. With no deltas and chunk content "Done", Content is
            // "Done". Both are reset so a later completion starts fresh.
            var deltaText = _completionTextBuffer.Length > 0
                ? _completionTextBuffer.ToString()
                : chunk.Content;
            var includeContent = !_sawTextDeltaInCurrentTurn;
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;

            return ExecutorResponseDebugMetadataMapper.Apply(new ReasonixResponse
            {
                Type = ExecutorResponseType.Completion,
                Content = includeContent ? deltaText : null,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs,
            }, chunk);
        }

        // An error carries the buffered text only if text deltas arrived; the buffer is not
        // cleared here.
        if (chunk.Type == StreamingChunkType.Error)
        {
            var errorMessage = chunk.ErrorMessage ?? string.Empty;
            return ExecutorResponseDebugMetadataMapper.Apply(new ReasonixResponse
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

        // Every other chunk type is dropped.
        return null;
    }

    /// <summary>
    /// The match is exact and case-sensitive, so "Ask" is not hidden.
    /// </summary>
    private static bool IsQuestionToolName(string? toolName)
        => string.Equals(toolName, "ask", StringComparison.Ordinal) ||
           string.Equals(toolName, AskUserQuestionToolName, StringComparison.Ordinal);

    /// <summary>
    /// Flattens line breaks to spaces and caps the length at 256; a 300-character value becomes its
    /// first 253 characters plus "...".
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
    /// A null payload stays null, and null strings inside a payload become empty strings.
    /// </summary>
    private static ExecutorToolPayload? MapPayload(AIModels.AIToolPayload? payload)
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
