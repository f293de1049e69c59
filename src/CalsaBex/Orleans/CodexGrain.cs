/*
 * Runs Codex prompts through an AI provider as Orleans grain calls and streams each provider chunk
 * back as a CodexResponse. Persisted state holds the cession id, session id, working directory,
 * project id, message count and timestamps, and is filled from the grain key and a domain service
 * whenever a value is missing. The read-only and edit entry points differ only in the request they
 * build; SendAsync then drives one run, keeping that run's cancellation source, steering handle
 * and question broker in fields so CancelAsync, SteerAsync and AnswerUserQuestionAsync act on it.
 * Chunks are turned into responses by BuildChunkResponse, which shares per-turn text state with
 * SendAsync, and state is written after each streamed response. The IExecutorStreamGrain members
 * are explicit wrappers that put each response into an executor envelope.
 */
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.Models;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.ClaudeHelper.Utils;
using Volo.Abp;

namespace CalsaBex.Orleans;

/// <summary>
/// Implements the Codex-specific interface publicly and IExecutorStreamGrain explicitly; the
/// explicit members only forward to the public ones.
/// </summary>
public class CodexGrain : Grain, ICodexGrain, IExecutorStreamGrain
{
    private readonly ILogger<CodexGrain> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IAIProviderFactory _aiProviderFactory;
    /// <summary>
    /// Persisted under the name "codex-interop" and written after each mapped chunk, at the end of
    /// a run, and whenever EnsureStateInitializedAsync fills a missing value.
    /// </summary>
    private readonly IPersistentState<CodexInteropState> _state;
    /// <summary>
    /// Cancellation source of the run most recently started, or null when no run has started since
    /// activation or the last run has ended.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Tool list sent with read-only requests: read and search tools plus shell commands limited to
    /// listing, viewing files and inspecting git history.
    /// </summary>
    private static readonly string[] ReadonlyAllowedTools =
    [
        "Read", "Glob", "Grep",
        "Bash(cat:*)", "Bash(head:*)", "Bash(tail:*)", "Bash(ls:*)", "Bash(dir:*)",
        "Bash(tree:*)", "Bash(find:*)", "Bash(git log:*)", "Bash(git status:*)",
        "Bash(git diff:*)", "Bash(git show:*)", "Bash(git branch:*)", "Bash(git tag:*)", "Bash(git blame:*)"
    ];

    /// <summary>
    /// Edit requests send this empty list; SerializeAllowedTools logs it as "(none)".
    /// </summary>
    private static readonly string[] EditAllowedTools = [];
    /// <summary>
    /// Steering handle of the current run; null when no run is active or the provider does not
    /// support steering.
    /// </summary>
    private AIRunSteering? _steering;
    /// <summary>
    /// Tracks tool call status by id within a run; BuildChunkResponse drops any tool chunk whose
    /// status change the tracker refuses.
    /// </summary>
    private readonly ExecutorToolLifecycleTracker _toolLifecycle;
    /// <summary>
    /// Text deltas since the last completion or error; at completion its length is logged and it is
    /// cleared together with the flag below.
    /// </summary>
    private readonly StringBuilder _completionTextBuffer;
    /// <summary>
    /// Set once a text delta arrives in the current turn; when set, the completion response leaves
    /// its content out because the text has already streamed.
    /// </summary>
    private bool _sawTextDeltaInCurrentTurn;
    /// <summary>
    /// Broker of the current interactive run, read by AnswerUserQuestionAsync; null when no run is
    /// active or the run is not interactive.
    /// </summary>
    private UserQuestionBroker? _userQuestionBroker;

    public CodexGrain(
        ILogger<CodexGrain> logger,
        IServiceProvider serviceProvider,
        IAIProviderFactory aiProviderFactory,
        [PersistentState("codex-interop")]
        IPersistentState<CodexInteropState> state)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _aiProviderFactory = aiProviderFactory;
        _state = state;
        // The tracker and buffer live as long as the activation and are reused by every run;
        // SendAsync resets them before streaming.
        _toolLifecycle = new ExecutorToolLifecycleTracker(ExecutorToolRepeatedRunningPolicy.Accept);
        _completionTextBuffer = new StringBuilder();
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        // Fills any missing state before logging, so the log shows the resolved cession id and
        // session.
        await EnsureStateInitializedAsync(cancellationToken);
        _logger.LogInformation(
            "Activated CodexGrain for cession {CessionId}, session {SessionId}",
            _state.State.CessionId.Value,
            _state.State.SessionId?.Value ?? "(none)");
    }

    public override async Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        // The fields are detached first, then the source is cancelled, which stops any run still
        // reading its token; that run's own cleanup then finds the fields already cleared.
        var cancellationTokenSource = _cancellationTokenSource;
        _cancellationTokenSource = null;
        _steering = null;
        if (cancellationTokenSource != null)
        {
            await cancellationTokenSource.CancelAsync();
            cancellationTokenSource.Dispose();
        }

        await base.OnDeactivateAsync(reason, cancellationToken);
    }

    public async Task CancelAsync()
    {
        // Initialization runs first so the cession id in the logs below is never unset.
        await EnsureStateInitializedAsync();
        _logger.LogInformation("Cancelling operation for CodexGrain {CessionId}", _state.State.CessionId.Value);
        // CancelAsync does nothing when no run has started since activation. After a run ends its
        // source is released, so cancelling then likewise has no effect on later runs.
        if (_cancellationTokenSource == null)
        {
            _logger.LogDebug(
                "Skip cancellation for CodexGrain {CessionId} because no active operation exists",
                _state.State.CessionId.Value);
            return;
        }

        await _cancellationTokenSource.CancelAsync();
    }

    /// <summary>
    /// Only an Accepted result from the run's handle maps to Accepted; any other steering outcome,
    /// or no handle at all, gives NotSupported.
    /// </summary>
    public async Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default)
    {
        // Both arguments are validated before the handle is checked, so blank input throws even
        // when no run is active.
        ArgumentException.ThrowIfNullOrWhiteSpace(steerId);
        ArgumentException.ThrowIfNullOrWhiteSpace(text);
        var steering = _steering;
        if (steering is null)
        {
            return SteerDeliveryResult.NotSupported;
        }

        var outcome = await steering.SteerAsync(steerId, text, cancellationToken);
        return outcome == AISteerResult.Accepted ? SteerDeliveryResult.Accepted : SteerDeliveryResult.NotSupported;
    }

    /// <summary>
    /// The log and BuildRequest read state as it stands, relying on OnActivateAsync having filled
    /// it before SendAsync initializes again.
    /// </summary>
    public IAsyncEnumerable<CodexResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing Codex command {Command} with streaming for cession {CessionId} session {SessionId} workingDirectory {WorkingDirectory}",
            command,
            _state.State.CessionId.Value,
            _state.State.SessionId?.Value ?? "(none)",
            _state.State.WorkingDirectory);

        // isEdit false gives Plan permission mode, the read-only tool list and the
        // "executor_stream" operation name.
        var request = BuildRequest(command, isEdit: false, heroId, executionMessageId, systemMessage, requestSettings);
        // SendAsync is an async iterator, so the run does not start until the caller enumerates;
        // only the log above happens at call time.
        return SendAsync(
            request,
            heroId,
            "readonly",
            interactiveUserInput: IsInteractiveUserInputEnabled(requestSettings),
            token);
    }

    public IAsyncEnumerable<CodexResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing Codex edit command {Command} with streaming for cession {CessionId} session {SessionId} workingDirectory {WorkingDirectory}",
            command,
            _state.State.CessionId.Value,
            _state.State.SessionId?.Value ?? "(none)",
            _state.State.WorkingDirectory);

        // isEdit true gives AcceptEdits permission mode, the empty edit tool list and the
        // "executor_edit" operation name.
        var request = BuildRequest(command, isEdit: true, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(
            request,
            heroId,
            "edit",
            interactiveUserInput: IsInteractiveUserInputEnabled(requestSettings),
            token);
    }

    /// <summary>
    /// A token given through WithCancellation reaches this parameter through EnumeratorCancellation
    /// and is handed on to the inner stream.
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
            // The provider, model and platform labels are fixed values, identical for read-only
            // and edit runs.
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = "codex",
                ModelName = "codex-cli",
                DebugPlatform = "openai"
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
                ProviderName = "codex",
                ModelName = "codex-cli",
                DebugPlatform = "openai"
            };
        }
    }

    /// <summary>
    /// Each call is one run: push the agent run context, initialize state, resolve the provider,
    /// reset per-turn state, install the run's cancellation source, broker and steering, stream and
    /// map chunks, then persist statistics and state; cleanup in finally runs on success, failure,
    /// cancellation and early disposal of the enumerator.
    /// </summary>
    private async IAsyncEnumerable<CodexResponse> SendAsync(
        AIRequest request,
        string? heroId,
        string requestMode,
        bool interactiveUserInput,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        // The context scope is built from the session id and working directory as currently stored
        // and stays pushed until the iterator finishes or is disposed.
        using var runScope = AgentRunContextScope.Push(
            await AgentRunScopeOpener.BuildAsync(
                _serviceProvider,
                _state.State.SessionId,
                _state.State.WorkingDirectory,
                _logger,
                token));

        await EnsureStateInitializedAsync(token);

        var provider = await ResolveCodexProviderAsync(heroId, token);
        // The provider is disposed at the end only if it implements IAsyncDisposable; otherwise
        // the cast gives null and the using does nothing.
        await using var disposableProvider = provider as IAsyncDisposable;

        // Start time for the DurationMs reported on completion and error responses.
        var startedAt = DateTime.UtcNow;
        var statisticsTracker = new ExecutorStatisticsTracker(request, AIProviderType.CodexCli.ToString(), _serviceProvider, _logger);

        // Clears per-turn state that a previous run, for example one cancelled mid-turn, could
        // have left behind.
        _toolLifecycle.Reset();
        _completionTextBuffer.Clear();
        _sawTextDeltaInCurrentTurn = false;

        var responseCount = 0;
        var succeeded = false;
        // A new run replaces the previous source in the field. Each run keeps its own source and
        // disposes it when it finishes, so an earlier run still reading its token is unaffected.
        // Linked to the caller's token so that either CancelAsync or the caller's own cancellation
        // stops the provider stream, the question broker and the state writes below.
        var runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        _cancellationTokenSource = runCancellationTokenSource;
        // A broker exists only for interactive runs and is created with the run token.
        var userQuestionBroker = CreateUserQuestionBroker(interactiveUserInput, runCancellationTokenSource.Token);
        if (userQuestionBroker is not null)
        {
            // The record copy carries the broker's handler, which the provider can call when it
            // needs an answer from the user.
            request = request with
            {
                UserInputHandler = userQuestionBroker.HandleAsync
            };
        }

        // Per-run capability — each call mints its own handle, so steers can never collide across runs sharing the grain.
        var runSteering = provider.Capabilities.SupportsRunSteering ? new AIRunSteering() : null;
        // Assigned even when null, so the request never carries a handle from an earlier run.
        request = request with {Steering = runSteering};
        // Publishing the handles lets SteerAsync and AnswerUserQuestionAsync reach this run; the
        // finally block clears them only if they still belong to it.
        _steering = runSteering;
        _userQuestionBroker = userQuestionBroker;
        _logger.LogInformation(
            "CodexGrain provider acquire start: sessionId={SessionId}, cessionId={CessionId}, provider={ProviderName}, mode={Mode}, permissionMode={PermissionMode}, allowedTools={AllowedTools}, workingDirectory={WorkingDirectory}, heroId={HeroId}, executionMessageId={ExecutionMessageId}",
            _state.State.SessionId?.Value ?? "(none)",
            _state.State.CessionId.Value,
            provider.Name,
            requestMode,
            request.PermissionMode,
            SerializeAllowedTools(request.AllowedTools),
            _state.State.WorkingDirectory,
            heroId ?? "(none)",
            request.ExecutionMessageId ?? "(none)");

        try
        {
            // The provider stream uses the run token, so CancelAsync or the caller's token ends
            // it.
            await foreach (var chunk in provider.SendMessageAsync(request, cancellationToken: runCancellationTokenSource.Token))
            {
                // Question state changes gathered by the broker since the previous chunk are
                // emitted before the chunk itself.
                foreach (var questionRequest in DrainUserQuestionStateChanges(userQuestionBroker))
                {
                    yield return CreateUserQuestionResponse(questionRequest);
                }

                // Without a broker a UserQuestion chunk goes on to the generic path, where
                // BuildChunkResponse has no branch for that chunk type.
                if (IsUserQuestionChunk(userQuestionBroker, chunk, out var sdkQuestionRequest))
                {
                    yield return CreateUserQuestionResponse(sdkQuestionRequest);
                    continue;
                }

                // Steer outcomes are emitted only with a non-empty steer id and an outcome;
                // Accepted becomes Consumed and every other outcome NotConsumed. They are not
                // counted, observed by statistics or persisted.
                if (chunk.Type == StreamingChunkType.SteerOutcome)
                {
                    if (chunk.SteerId is { Length: > 0 } steerId
                        && chunk.SteerOutcome is { } outcome)
                    {
                        yield return new CodexResponse
                        {
                            Type = ExecutorResponseType.SteerOutcome,
                            Steer = new ExecutorSteerOutcome
                            {
                                SteerId = steerId,
                                Outcome = outcome == AISteerOutcome.Accepted ? SteerOutcome.Consumed : SteerOutcome.NotConsumed
                            },
                            EventTimestampUtc = chunk.EventTimestampUtc
                        };
                    }

                    continue;
                }

                // Snapshots likewise bypass statistics, the message count and the state write.
                if (chunk.Type == StreamingChunkType.AgentWorkSnapshot)
                {
                    if (chunk.AgentWorkSnapshot is { } snapshot)
                    {
                        yield return new CodexResponse
                        {
                            Type = ExecutorResponseType.AgentWorkSnapshot,
                            AgentWorkSnapshot = ExecutorAgentWorkSnapshotMapper.FromLibs(snapshot, "codex"),
                            EventTimestampUtc = chunk.EventTimestampUtc
                        };
                    }

                    continue;
                }

                // Every chunk that reaches this point is observed, including those that map to
                // null below.
                statisticsTracker.Observe(chunk);

                var mapped = BuildChunkResponse(chunk, startedAt);
                if (mapped is null)
                {
                    continue;
                }

                // Each streamed response adds one to the persisted message count and is written to
                // storage before being yielded.
                responseCount++;
                _state.State.MessageCount++;
                _state.State.LastActivityAt = DateTime.UtcNow;
                await _state.WriteStateAsync(runCancellationTokenSource.Token);
                yield return mapped;
            }

            // A final drain picks up question changes made after the last chunk arrived.
            foreach (var questionRequest in DrainUserQuestionStateChanges(userQuestionBroker))
            {
                yield return CreateUserQuestionResponse(questionRequest);
            }

            // Uses the caller's token rather than the run token, so a CancelAsync arriving at this
            // point does not stop it.
            await statisticsTracker.PersistAsync(token);

            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(runCancellationTokenSource.Token);
            _logger.LogInformation(
                "CodexGrain provider execution completed: sessionId={SessionId}, cessionId={CessionId}, provider={ProviderName}, mode={Mode}, workingDirectory={WorkingDirectory}, streamedResponses={StreamedResponses}",
                _state.State.SessionId?.Value ?? "(none)",
                _state.State.CessionId.Value,
                provider.Name,
                requestMode,
                _state.State.WorkingDirectory,
                responseCount);
            // Set only after every step above; an exception, cancellation or early disposal by the
            // consumer leaves it false and leads to the warning below.
            succeeded = true;
        }
        finally
        {
            // The reference checks leave the fields alone when a newer run has already replaced
            // them.
            if (ReferenceEquals(_steering, runSteering))
            {
                _steering = null;
            }

            if (ReferenceEquals(_userQuestionBroker, userQuestionBroker))
            {
                _userQuestionBroker = null;
            }

            // The broker is disposed whatever the outcome.
            userQuestionBroker?.Dispose();

            if (!succeeded)
            {
                // "cancelled" when either token was cancelled, otherwise "failed".
                var outcome = runCancellationTokenSource.IsCancellationRequested || token.IsCancellationRequested
                    ? "cancelled"
                    : "failed";
                _logger.LogWarning(
                    "CodexGrain provider execution {Outcome}: sessionId={SessionId}, cessionId={CessionId}, provider={ProviderName}, mode={Mode}, workingDirectory={WorkingDirectory}, streamedResponses={StreamedResponses}",
                    outcome,
                    _state.State.SessionId?.Value ?? "(none)",
                    _state.State.CessionId.Value,
                    provider.Name,
                    requestMode,
                    _state.State.WorkingDirectory,
                    responseCount);
            }

            if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource))
            {
                _cancellationTokenSource = null;
            }

            // Each run disposes its own source here in every case.
            runCancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// Fills missing state: an unusable cession id is taken from the grain's string key, and a
    /// missing session id, working directory or project id triggers a domain service call in a unit
    /// of work that supplies all three. State is written only when something changed; for example,
    /// a set cession id with an empty working directory causes one service call and one write,
    /// while fully filled state returns without writing.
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

        // Reached with an unusable id when the grain key itself gives none, and then fails with a
        // business exception.
        if (!cessionId.HasUsableValue())
        {
            throw new BusinessException(
                "CalsaBex.Session.InvalidCession",
                "Executor grain 'CodexGrain' has no usable cession id.");
        }

        // Any one of the three missing values causes all three to be replaced from the session.
        if (!_state.State.SessionId.HasUsableValue()
            || string.IsNullOrWhiteSpace(_state.State.WorkingDirectory)
            || _state.State.ProjectId == ProjectId.Empty)
        {
            var session =
                await _serviceProvider.RunInUoWAsync<ClaudeCodeGrainDomainService, SessionDto>(
                    service => service.SessionGrainCreateAsync(cessionId));
            _state.State.ProjectId = session.ProjectId;
            _state.State.WorkingDirectory = session.WorkingDirectory;
            _state.State.SessionId = session.SessionId;
            // CreatedAt is set only the first time, so later refreshes keep the original value.
            if (_state.State.CreatedAt == default)
            {
                _state.State.CreatedAt = DateTime.UtcNow;
            }

            changed = true;
        }

        if (!changed)
        {
            return;
        }

        _state.State.LastActivityAt = DateTime.UtcNow;
        await _state.WriteStateAsync(cancellationToken);
    }

    /// <summary>
    /// A non-blank hero id whose resolution succeeds decides the provider; otherwise the factory's
    /// CodexCli provider is used, and when neither is available a business exception is thrown.
    /// </summary>
    private async Task<IAIProvider> ResolveCodexProviderAsync(string? heroId, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            var heroResolution = await _serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
            if (heroResolution != null)
            {
                return heroResolution.Provider;
            }
        }

        var provider = await _aiProviderFactory.GetProviderAsync(AIProviderType.CodexCli);
        if (provider != null)
        {
            return provider;
        }

        throw new BusinessException(
            "CalsaBex.AI.ProviderNotConfigured",
            "CodexCli provider is not configured or unavailable");
    }

    /// <summary>
    /// Blank hero id, execution message id and system message become null, and an empty project id
    /// becomes null; for example a hero id of "  " is sent as null.
    /// </summary>
    private AIRequest BuildRequest(
        string command,
        bool isEdit,
        string? heroId,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        var allowedTools = isEdit ? EditAllowedTools : ReadonlyAllowedTools;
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
            PermissionMode = isEdit ? PermissionMode.AcceptEdits : PermissionMode.Plan,
            AllowedTools = allowedTools
        };
    }

    /// <summary>
    /// Used only for logging; a non-empty list gives comma-separated entries such as "Read, Glob,
    /// Grep".
    /// </summary>
    private static string SerializeAllowedTools(IReadOnlyList<string> allowedTools)
    {
        return allowedTools.Count == 0 ? "(none)" : string.Join(", ", allowedTools);
    }

    /// <summary>
    /// Branches are tried in order: retry status, text delta, tool call delta, completion, error. A
    /// null result means SendAsync skips the chunk without counting or persisting it. The text
    /// buffer and flag are read and reset here.
    /// </summary>
    private CodexResponse? BuildChunkResponse(AIStreamingChunk chunk, DateTime startedAt)
    {
        var durationMs = 0;
        var elapsed = DateTime.UtcNow - startedAt;
        // Time since the run started, clamped at zero and truncated to whole milliseconds; 1.5
        // seconds gives 1500.
        durationMs = (int)Math.Max(0, elapsed.TotalMilliseconds);

        var sessionId = _state.State.SessionId?.Value ?? "(none)";
        // Checked before the chunk type, so any chunk carrying a retry status becomes a Status
        // response.
        if (chunk.RetryStatus != null)
        {
            _logger.LogDebug("Codex result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation", sessionId, "status", chunk.RetryStatus.State.ToString().ToLowerInvariant(),
                chunk.RetryStatus.Summary.Length);
            return ExecutorResponseDebugMetadataMapper.Apply(new CodexResponse
            {
                Type = ExecutorResponseType.Status,
                Content = chunk.RetryStatus.Summary,
                RetryStatus = MapRetryStatus(chunk.RetryStatus),
                EventTimestampUtc = chunk.EventTimestampUtc
            }, chunk);
        }

        // An empty or null text delta matches none of the later branches and ends as null.
        if (chunk.Type == StreamingChunkType.ContentDelta && !string.IsNullOrEmpty(chunk.Content))
        {
            _completionTextBuffer.Append(chunk.Content);
            _sawTextDeltaInCurrentTurn = true;
            _logger.LogDebug("Codex result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation", sessionId, "content_delta", "text_delta", chunk.Content.Length);
            return ExecutorResponseDebugMetadataMapper.Apply(new CodexResponse
            {
                Type = ExecutorResponseType.Text,
                Content = chunk.Content
            }, chunk);
        }

        // The status is resolved through the tracker and the chunk is dropped if the transition is
        // refused; otherwise the tracker is updated before the response is built.
        if (chunk.Type == StreamingChunkType.ToolCallDelta && chunk.ToolCallDelta != null)
        {
            var toolCallId = chunk.ToolCallDelta.Id;
            var lifecycleStatus = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);
            if (!_toolLifecycle.CanApply(toolCallId, lifecycleStatus))
            {
                _logger.LogDebug(
                    "Skipping invalid Codex tool lifecycle transition: toolCallId={ToolCallId}, status={Status}",
                    toolCallId ?? "(none)",
                    lifecycleStatus);
                return null;
            }

            _toolLifecycle.Update(toolCallId, lifecycleStatus);

            var dto = new CodexResponse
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
            return ExecutorResponseDebugMetadataMapper.Apply(dto, chunk);
        }

        // Only a Metadata chunk marked complete ends a turn. For a turn that streamed "Hi" the
        // completion carries no content; for a turn with no text deltas it carries the chunk's own
        // content. Missing usage gives zero token counts.
        if (chunk.Type == StreamingChunkType.Metadata && chunk.IsComplete)
        {
            var content = _completionTextBuffer.Length > 0
                ? _completionTextBuffer.ToString()
                : chunk.Content;
            _logger.LogDebug("Codex result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}",
                "generation", sessionId, "completion", "success", content.Length);
            var shouldIncludeContent = !_sawTextDeltaInCurrentTurn;
            // Cleared so the next turn within the same run starts fresh.
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;

            return ExecutorResponseDebugMetadataMapper.Apply(new CodexResponse
            {
                Type = ExecutorResponseType.Completion,
                Content = shouldIncludeContent ? content : null,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs
            }, chunk);
        }

        // An error ends the turn the same way a completion does, so text from the failed turn does
        // not affect a later completion.
        if (chunk.Type == StreamingChunkType.Error)
        {
            // The empty fallback is used only for the logged length; the response keeps the
            // original message, which may be null.
            var errorMessage = chunk.ErrorMessage ?? string.Empty;
            _logger.LogDebug("Codex result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength} sawTextDelta={SawTextDelta}",
                "generation", sessionId, "completion", "error", errorMessage.Length, _sawTextDeltaInCurrentTurn);
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;

            return ExecutorResponseDebugMetadataMapper.Apply(new CodexResponse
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
    /// Only Exhausted maps to Exhausted; Retrying and any other state map to Retrying.
    /// </summary>
    private static ExecutorRetryStatus MapRetryStatus(AIRetryStatus retryStatus)
    {
        return new ExecutorRetryStatus
        {
            State = retryStatus.State switch
            {
                AIRetryState.Retrying => ExecutorRetryState.Retrying,
                AIRetryState.Exhausted => ExecutorRetryState.Exhausted,
                _ => ExecutorRetryState.Retrying
            },
            Summary = retryStatus.Summary,
            Attempt = retryStatus.Attempt,
            MaxAttempts = retryStatus.MaxAttempts,
            DelayMilliseconds = retryStatus.DelayMilliseconds,
            Reason = retryStatus.Reason,
            Diagnostic = retryStatus.Diagnostic
        };
    }

    /// <summary>
    /// A null payload stays null; null content or preview becomes an empty string.
    /// </summary>
    private ExecutorToolPayload? MapPayload(AIToolPayload? payload)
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

    /// <summary>
    /// Blank input gives an empty string; CRLF is turned into LF before the length check, and
    /// longer text is cut to 256 characters plus "...", so 300 characters give 259.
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

    /// <summary>
    /// Hands the answers to the current run's broker; with no interactive run the result is
    /// NotPending. Runs synchronously and returns a completed task.
    /// </summary>
    public Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
        string questionId,
        System.Collections.Generic.List<ExecutorUserQuestionAnswer> answers)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(questionId);
        ArgumentNullException.ThrowIfNull(answers);
        var result = _userQuestionBroker?.TryAnswer(questionId, answers) ?? UserQuestionDeliveryResult.NotPending;
        _logger.LogDebug(
            "Answer for interactive question {QuestionId} of cession {CessionId}: {Result}",
            questionId,
            _state.State.CessionId.Value,
            result);
        return Task.FromResult(result);
    }

    Task<UserQuestionDeliveryResult> IExecutorStreamGrain.AnswerUserQuestionAsync(
        string questionId,
        System.Collections.Generic.List<ExecutorUserQuestionAnswer> answers,
        CancellationToken cancellationToken)
    {
        // The cancellation token is not passed on.
        return AnswerUserQuestionAsync(questionId, answers);
    }

    private UserQuestionBroker? CreateUserQuestionBroker(bool interactiveUserInput, CancellationToken runToken)
    {
        if (!interactiveUserInput)
        {
            return null;
        }

        return new UserQuestionBroker(runToken);
    }

    private static IReadOnlyList<ExecutorUserQuestion> DrainUserQuestionStateChanges(
        UserQuestionBroker? broker)
    {
        // No broker gives an empty array, so callers can always iterate the result.
        return broker?.DrainStateChanges() ?? Array.Empty<ExecutorUserQuestion>();
    }

    /// <summary>
    /// Returns false when there is no broker, the chunk is not a UserQuestion or it has no
    /// question; on a match the question is mapped and marked as asked in the broker before
    /// SendAsync emits it.
    /// </summary>
    private static bool IsUserQuestionChunk(
        UserQuestionBroker? broker,
        AIStreamingChunk chunk,
        out ExecutorUserQuestion question)
    {
        question = null!;
        if (broker == null || chunk.Type != StreamingChunkType.UserQuestion || chunk.UserQuestion == null)
        {
            return false;
        }

        question = ExecutorUserQuestionMapper.FromAi(chunk.UserQuestion);
        broker.MarkAsked(question.QuestionId);
        return true;
    }

    /// <summary>
    /// Question responses carry only the type and question, with no timestamp.
    /// </summary>
    private static CodexResponse CreateUserQuestionResponse(ExecutorUserQuestion question)
    {
        return new CodexResponse
        {
            Type = ExecutorResponseType.Question,
            UserQuestion = question
        };
    }

    /// <summary>
    /// Only the value "true" in any letter case enables interactive input; "1", "yes", a missing
    /// key or null settings all give false.
    /// </summary>
    private static bool IsInteractiveUserInputEnabled(Dictionary<string, string>? requestSettings)
    {
        return requestSettings != null &&
               requestSettings.TryGetValue("interactiveUserInput", out var value) &&
               string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase);
    }
}
