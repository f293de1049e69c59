/*
 * Runs one cession's prompts against a GitHub Copilot AI provider and streams the provider's
 * chunks back as GitHubCopilotResponse items, while keeping per-cession state in Orleans
 * persistent storage. Both public stream methods build an AIRequest from the stored state and hand
 * it to SendAsync, which opens a run scope, resolves the provider, sets up per-run cancellation,
 * an optional question broker and optional steering, then maps each chunk through
 * BuildChunkResponse. BuildChunkResponse shares per-turn fields with SendAsync: the tool lifecycle
 * tracker, the completion text buffer and the text-delta flag, which SendAsync resets at the start
 * of every run. CancelAsync, SteerAsync and AnswerUserQuestionAsync reach the active run only
 * through fields SendAsync sets, and SendAsync's finally block clears each one only while it still
 * holds that run's instance. A provider session handle seen on any chunk is stored and then sent
 * back as copilotSessionId on later requests.
 */
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.Logging;
using Orleans.Core;
using Orleans.Runtime;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Adapters;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Types;
using AiSteerOutcome = CalsaBex.ClaudeHelper.AI.Models.AISteerOutcome;
using AiSteerResult = CalsaBex.ClaudeHelper.AI.Models.AISteerResult;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp;
using Microsoft.Extensions.DependencyInjection;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans grain wrapper for GitHub Copilot that maintains persistent session state.
/// Each grain instance corresponds to one cession.
/// </summary>
public partial class GitHubCopilotGrain(
    ILogger<GitHubCopilotGrain> logger,
    IServiceProvider serviceProvider,
    IAIProviderFactory aiProviderFactory,
    [global::Orleans.Runtime.PersistentState("github-copilot-interop", null)]
    IPersistentState<CopilotInteropState> state) : global::Orleans.Grain, IGitHubCopilotGrain, IExecutorStreamGrain
{
    /// <summary>
    /// The logging methods below are partial; the LoggerMessage source generator supplies their
    /// bodies, binding each placeholder in the template to the parameter of the same name.
    /// </summary>
    [LoggerMessage(LogLevel.Information, "Activated GitHubCopilotGrain for cession {CessionId}, session {SessionId}")]
    private partial void LogActivated(string cessionId, string sessionId);

    [LoggerMessage(LogLevel.Information, "Cancelling operation for GitHubCopilotGrain {CessionId}")]
    private partial void LogCancelling(string cessionId);

    [LoggerMessage(LogLevel.Debug, "Skip cancellation for GitHubCopilotGrain {CessionId} because no active operation exists")]
    private partial void LogCancelSkipped(string cessionId);

    [LoggerMessage(LogLevel.Information,
        "Executing GitHub Copilot command {Command} with streaming for cession {CessionId}")]
    private partial void LogExecutingStream(string command, string cessionId);

    [LoggerMessage(LogLevel.Information,
        "Executing GitHub Copilot edit command {Command} with streaming for cession {CessionId}")]
    private partial void LogExecutingEdit(string command, string cessionId);

    [LoggerMessage(LogLevel.Debug,
        "Copilot result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength}")]
    private partial void LogResultPipeline(string stage, string sessionId, string responseType, string subtype, int contentLength);

    /// <summary>
    /// Same as LogResultPipeline plus the text-delta flag; only the error path uses it, to record
    /// whether text had already streamed before the failure.
    /// </summary>
    [LoggerMessage(LogLevel.Debug,
        "Copilot result pipeline stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength} sawTextDelta={SawTextDelta}")]
    private partial void LogResultPipelineWithTextDelta(string stage, string sessionId, string responseType, string subtype, int contentLength, bool sawTextDelta);

    /// <summary>
    /// Written only after a changed handle has been persisted, with "(none)" standing in for a
    /// missing previous handle.
    /// </summary>
    [LoggerMessage(LogLevel.Debug,
        "Observed Copilot provider session handle change for cession {CessionId}. PreviousProviderSessionId={PreviousProviderSessionId}, ProviderSessionId={ProviderSessionId}")]
    private partial void LogProviderSessionIdObserved(string cessionId, string previousProviderSessionId, string providerSessionId);

    [LoggerMessage(LogLevel.Debug,
        "Copilot thinking chunk mapped. sessionId={SessionId}, contentLength={ContentLength}")]
    private partial void LogThinkingMapped(string sessionId, int contentLength);

    /// <summary>
    /// Logged when the lifecycle tracker rejects a status for a tool call, in which case the chunk
    /// produces no response.
    /// </summary>
    [LoggerMessage(LogLevel.Debug,
        "Skipping invalid Copilot tool lifecycle transition: toolCallId={ToolCallId}, status={Status}")]
    private partial void LogToolLifecycleSkipped(string toolCallId, ExecutorToolLifecycleStatus status);

    [LoggerMessage(LogLevel.Information,
        "Answer for interactive question {QuestionId} of cession {CessionId}: {Result}")]
    private partial void LogAnswer(string questionId, string cessionId, UserQuestionDeliveryResult result);

    /// <summary>
    ///     Called when the grain is activated by Orleans runtime.
    ///     Initializes session state.
    /// </summary>
    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // The base activation runs first, then state initialization, so the log below reads a
        // CessionId that has already been filled from the grain key.
        await base.OnActivateAsync(cancellationToken);
        await EnsureStateInitializedAsync(cancellationToken);
        // SessionId is read with a null fallback because it comes from the session service's DTO
        // and is not checked after initialization.
        LogActivated(state.State.CessionId.Value, state.State.SessionId?.Value ?? "(none)");
    }

    /// <summary>
    /// Cancel ongoing operation if there's an active stream execution.
    /// </summary>
    public async Task CancelAsync()
    {
        // State is ensured first so the cession id used in the log messages has a value.
        await EnsureStateInitializedAsync();
        LogCancelling(state.State.CessionId.Value);

        // With no run in progress there is nothing to cancel; a finished run releases its source.
        if (_cancellationTokenSource == null)
        {
            LogCancelSkipped(state.State.CessionId.Value);
            return;
        }

        // This cancels the linked source for the current run. That stops the provider enumeration,
        // the question broker and the state writes, since all of them use its token, but it leaves
        // the caller's own token untouched.
        await _cancellationTokenSource.CancelAsync();
    }

    /// <summary>
    /// Both arguments are validated before any run lookup: null throws ArgumentNullException, and
    /// an empty or whitespace value throws ArgumentException.
    /// </summary>
    public async Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(steerId);
        ArgumentException.ThrowIfNullOrWhiteSpace(text);

        // The field is copied into a local so the awaited call works on one steering instance even
        // if the run ends and clears the field meanwhile.
        var steering = _steering;
        if (steering is not null)
        {
            var result = await steering.SteerAsync(steerId, text, cancellationToken);
            // Only an Accepted result from the run's steering maps to Accepted; every other result
            // is reported as NotRunning.
            return result == AiSteerResult.Accepted ? SteerDeliveryResult.Accepted : SteerDeliveryResult.NotRunning;
        }

        // With no steering object, a run that is active but whose provider lacks steering gives
        // NotSupported, and no active run gives NotRunning.
        return _activeRunWithoutSteering ? SteerDeliveryResult.NotSupported : SteerDeliveryResult.NotRunning;
    }

    /// <summary>
    /// Execute a command using GitHub Copilot CLI and stream the responses.
    /// </summary>
    /// <param name="command">The command/prompt to execute</param>
    /// <param name="heroId">Optional hero id for capability enhancement</param>
    /// <param name="executionMessageId">Optional hidden execution message id reserved by the caller</param>
    /// <param name="systemMessage">Optional system message injected into the AI request</param>
    /// <param name="requestSettings">Optional context-only provider settings</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Async enumerable of executor responses</returns>
    public IAsyncEnumerable<GitHubCopilotResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        // The command text itself is logged at Information level before the run is set up.
        LogExecutingStream(command, state.State.CessionId.Value);

        // BuildRequest runs now, at call time, so the stored provider session id is captured
        // before the caller starts enumerating; SendAsync is an iterator and does nothing until
        // enumerated.
        var request = BuildRequest(command, isEdit: false, heroId, executionMessageId, systemMessage, requestSettings);

        // Interactive questions are enabled only when the raw settings contain
        // interactiveUserInput equal to "true", in any letter case.
        return SendAsync(request, heroId, IsInteractiveUserInputEnabled(requestSettings), token);
    }

    /// <summary>
    /// Execute an edit command using GitHub Copilot CLI and stream the responses.
    /// </summary>
    /// <param name="command">The command/prompt to execute</param>
    /// <param name="heroId">Optional hero id for capability enhancement</param>
    /// <param name="executionMessageId">Optional hidden execution message id reserved by the caller</param>
    /// <param name="systemMessage">Optional system message injected into the AI request</param>
    /// <param name="requestSettings">Optional context-only provider settings</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Async enumerable of executor responses</returns>
    public IAsyncEnumerable<GitHubCopilotResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        LogExecutingEdit(command, state.State.CessionId.Value);

        // isEdit true selects the edit tool list and the BypassPermissions mode in the request.
        var request = BuildRequest(command, isEdit: true, heroId, executionMessageId, systemMessage, requestSettings);

        return SendAsync(request, heroId, IsInteractiveUserInputEnabled(requestSettings), token);
    }
    
    /// <summary>
    /// Explicit interface form: it wraps each streamed response in an Executor envelope carrying
    /// fixed provider, model and debug-platform labels; EnumeratorCancellation merges a token
    /// passed through WithCancellation into token.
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
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = AIProviderType.GitHubCopilot.ToString(),
                ModelName = "github-copilot-cli",
                DebugPlatform = "github-copilot"
            };
        }
    }

    /// <summary>
    /// Edit counterpart of the wrapper above, producing the same envelope fields around
    /// RunEditAsync's responses.
    /// </summary>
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
                ProviderName = AIProviderType.GitHubCopilot.ToString(),
                ModelName = "github-copilot-cli",
                DebugPlatform = "github-copilot"
            };
        }
    }
    
    #region Private Helpers

    /// <summary>
    /// Get or create an AI provider from the provider factory for GitHub Copilot.
    /// </summary>
    private async Task<IAIProvider> ResolveCopilotProviderAsync(string? heroId, CancellationToken cancellationToken)
    {
        // A hero-specific provider is tried first; a blank heroId or a null resolution falls
        // through to the factory's GitHubCopilot provider.
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            var resolution = await serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
            if (resolution is not null)
            {
                return resolution.Provider;
            }
        }

        var provider = await aiProviderFactory.GetProviderAsync(AIProviderType.GitHubCopilot);
        if (provider is not null)
        {
            return provider;
        }

        // With neither a hero provider nor a factory provider available, the run fails before any
        // chunk is produced.
        throw new BusinessException("CalsaBex.AI.ProviderNotConfigured", "GitHubCopilot provider is not configured or unavailable");
    }

    /// <summary>
    /// Build an AIRequest from the given command, injecting CopilotSessionId if available.
    /// </summary>
    private AIRequest BuildRequest(
        string command,
        bool isEdit,
        string? heroId,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        // The raw string settings are turned into request options, which may be null or carry no
        // Settings.
        var options = ExecutorRequestOptionsFactory.Create(requestSettings);
        // A new case-insensitive dictionary is always built, so adding copilotSessionId never
        // changes the options object; the copy throws if two source keys differ only in letter
        // case.
        Dictionary<string, object> settings = options?.Settings is null
            ? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, object>(options.Settings, StringComparer.OrdinalIgnoreCase);
        // Assigned after the copy, the stored provider session handle overrides any
        // copilotSessionId the caller supplied, whatever its letter case.
        if (!string.IsNullOrWhiteSpace(state.State.ProviderSessionId))
        {
            settings["copilotSessionId"] = state.State.ProviderSessionId;
        }

        // Blank hero, execution-message and system-message values become null, an empty ProjectId
        // becomes null, and Options stays null when no settings remain; for example, null
        // requestSettings with no stored provider session produces Options = null.
        return new AIRequest
        {
            Prompt = command,
            WorkingDirectory = state.State.WorkingDirectory,
            CessionId = state.State.CessionId,
            HeroId = string.IsNullOrWhiteSpace(heroId) ? null : heroId,
            ExecutionMessageId = string.IsNullOrWhiteSpace(executionMessageId) ? null : executionMessageId,
            ProjectId = state.State.ProjectId == ProjectId.Empty ? null : state.State.ProjectId.Value.ToString(),
            OperationName = isEdit ? "executor_edit" : "executor_stream",
            PermissionMode = isEdit ? PermissionMode.BypassPermissions : PermissionMode.Default,
            SystemMessage = string.IsNullOrWhiteSpace(systemMessage) ? null : systemMessage,
            Options = settings.Count == 0 ? null : new AIRequestOptions
            {
                Settings = settings
            },
            AllowedTools = isEdit
                ? [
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
                : [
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
    /// Called for every chunk. It writes state only when a non-blank handle differs ordinally from
    /// the stored one; for example, a stored null followed by chunks carrying "abc", "abc" triggers
    /// one write, on the first chunk.
    /// </summary>
    private async Task PersistProviderSessionIdIfNeededAsync(
        string providerSessionId,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(providerSessionId) ||
            string.Equals(state.State.ProviderSessionId, providerSessionId, StringComparison.Ordinal))
        {
            return;
        }

        // The old value is kept only for the log message that follows the write.
        var previousProviderSessionId = state.State.ProviderSessionId;
        state.State.ProviderSessionId = providerSessionId;
        state.State.LastActivityAt = DateTime.UtcNow;

        // The write happens before the log, so a failed write throws out of the run and nothing is
        // logged.
        await state.WriteStateAsync(cancellationToken);

        LogProviderSessionIdObserved(
            state.State.CessionId.Value,
            previousProviderSessionId ?? "(none)",
            providerSessionId);
    }

    /// <summary>
    /// Build a GitHubCopilotResponse from an AIStreamingChunk.
    /// Shared by both ExecuteCommandStreamAsync and RunEditAsync.
    /// </summary>
    private GitHubCopilotResponse? BuildChunkResponse(
        AIStreamingChunk chunk,
        DateTime startedAt,
        bool hideQuestionToolCalls)
    {
        // Elapsed time since the run started, clamped at zero if the clock moved backwards, then
        // truncated to whole milliseconds.
        var durationMs = (int)Math.Max(0d, (DateTime.UtcNow - startedAt).TotalMilliseconds);
        var sessionLogValue = state.State.SessionId?.Value ?? "(none)";
        // A retry status is checked before the chunk type, so any chunk that carries one becomes a
        // Status response regardless of its type.
        if (chunk.RetryStatus is not null)
        {
            LogResultPipeline(
                "generation",
                sessionLogValue,
                "status",
                chunk.RetryStatus.State.ToString().ToLowerInvariant(),
                chunk.RetryStatus.Summary.Length);
            // Every mapped response passes through the debug metadata mapper together with its
            // source chunk before it is returned.
            return ExecutorResponseDebugMetadataMapper.Apply(new GitHubCopilotResponse
            {
                Type = ExecutorResponseType.Status,
                Content = chunk.RetryStatus.Summary,
                RetryStatus = MapRetryStatus(chunk.RetryStatus),
                EventTimestampUtc = chunk.EventTimestampUtc
            }, chunk);
        }
        // Empty content deltas fall through and produce no response.
        if (chunk.Type == StreamingChunkType.ContentDelta && !string.IsNullOrEmpty(chunk.Content))
        {
            // Only top-level text, with no parent tool use, is buffered and marks the turn as
            // having streamed text; text nested under a tool call is still emitted as Text but is
            // left out of the completion fallback.
            if (string.IsNullOrEmpty(chunk.ParentToolUseId))
            {
                _completionTextBuffer.Append(chunk.Content);
                _sawTextDeltaInCurrentTurn = true;
            }

            LogResultPipeline("generation", sessionLogValue, "content_delta", "text_delta", chunk.Content.Length);
            return ExecutorResponseDebugMetadataMapper.Apply(new GitHubCopilotResponse
            {
                Type = ExecutorResponseType.Text,
                Content = chunk.Content
            }, chunk);
        }

        // Thinking deltas are emitted as Thinking responses and are never buffered.
        if (chunk.Type == StreamingChunkType.ThinkingDelta && !string.IsNullOrEmpty(chunk.ThinkingContent))
        {
            LogThinkingMapped(sessionLogValue, chunk.ThinkingContent.Length);

            return ExecutorResponseDebugMetadataMapper.Apply(new GitHubCopilotResponse
            {
                Type = ExecutorResponseType.Thinking,
                Content = chunk.ThinkingContent
            }, chunk);
        }

        if (chunk.Type == StreamingChunkType.ToolCall && chunk.ToolCallDelta != null)
        {
            // While a question broker is active, ask_user tool calls are dropped, so the question
            // reaches the client only as the Question responses SendAsync emits.
            if (hideQuestionToolCalls && IsQuestionToolName(chunk.ToolCallDelta.Name))
            {
                return null;
            }

            var toolCallId = chunk.ToolCallDelta.Id;
            // The tracker first resolves the provider status to a lifecycle status, then checks
            // whether this tool call may move to it; rejected transitions yield no response and
            // leave the tracker unchanged.
            var lifecycleStatus = _toolLifecycle.ResolveStatus(chunk.ToolCallDelta.Status);
            if (!_toolLifecycle.CanApply(toolCallId, lifecycleStatus))
            {
                LogToolLifecycleSkipped(toolCallId ?? "(none)", lifecycleStatus);
                return null;
            }

            // The tracker is updated only after the check passes, so the next chunk for the same
            // id is judged against this status.
            _toolLifecycle.Update(toolCallId, lifecycleStatus);
            // Each summary falls back in order: the explicit summary, then the payload preview,
            // then empty; argument summaries are built from the raw arguments, and a missing
            // timestamp becomes the current time.
            var response = new GitHubCopilotResponse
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

            return ExecutorResponseDebugMetadataMapper.Apply(response, chunk);
        }

        // Completion is recognised only as a Metadata chunk flagged IsComplete; other Metadata
        // chunks return null.
        if (chunk.Type == StreamingChunkType.Metadata && chunk.IsComplete)
        {
            // Completion text prefers the chunk's own content and falls back to the top-level text
            // buffered during the turn.
            var resultContent = !string.IsNullOrEmpty(chunk.Content)
                ? chunk.Content
                : _completionTextBuffer.ToString();
            LogResultPipeline("generation", sessionLogValue, "completion", "success", resultContent.Length);
            // When text deltas were already streamed, Content is null so the same text is not sent
            // twice; for example, deltas "Hel" and "lo" followed by an empty completion give
            // Content null, while a completion "Hi" with no deltas gives Content "Hi".
            var emitCompletionBuffer = !_sawTextDeltaInCurrentTurn;

            // Clearing here lets a later turn within the same run start with an empty buffer.
            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;

            return ExecutorResponseDebugMetadataMapper.Apply(new GitHubCopilotResponse
            {
                Type = ExecutorResponseType.Completion,
                Content = emitCompletionBuffer ? resultContent : null,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs
            }, chunk);
        }

        // Errors also reset the per-turn buffer and flag; the response keeps ErrorMessage as sent,
        // possibly null, while the log counts an empty string instead.
        if (chunk.Type == StreamingChunkType.Error)
        {
            var errorMessage = chunk.ErrorMessage ?? string.Empty;
            LogResultPipelineWithTextDelta("generation", sessionLogValue, "completion", "error", errorMessage.Length, _sawTextDeltaInCurrentTurn);

            _completionTextBuffer.Clear();
            _sawTextDeltaInCurrentTurn = false;
            return ExecutorResponseDebugMetadataMapper.Apply(new GitHubCopilotResponse
            {
                Type = ExecutorResponseType.Error,
                ErrorMessage = chunk.ErrorMessage,
                PromptTokens = chunk.Usage?.PromptTokens ?? 0,
                CachedPromptTokens = chunk.Usage?.CachedPromptTokens ?? 0,
                CompletionTokens = chunk.Usage?.CompletionTokens ?? 0,
                DurationMs = durationMs
            }, chunk);
        }

        // Any other chunk type maps to null, which SendAsync skips without counting or writing
        // state.
        return null;
    }

    /// <summary>
    /// Any retry state other than Retrying or Exhausted is reported as Retrying.
    /// </summary>
    private static ExecutorRetryStatus MapRetryStatus(AIRetryStatus retryStatus) => new()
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

    /// <summary>
    /// Null maps to null, and null content or preview strings become empty strings.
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
    /// CRLF is collapsed to LF before measuring, and the result is capped at 256 characters plus
    /// "..."; a 300-character value becomes 259 characters. Lone CR characters stay as they are.
    /// </summary>
    private static string BuildSummary(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var normalized = value.Replace("\r\n", "\n");
        return normalized.Length <= 256
            ? normalized
            : normalized[..256] + "...";
    }
    #endregion

    /// <summary>
    /// Without an active broker the answer is reported as NotPending; the broker decides every
    /// other outcome, and the result is returned synchronously.
    /// </summary>
    public Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
        string questionId,
        List<ExecutorUserQuestionAnswer> answers)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(questionId);
        ArgumentNullException.ThrowIfNull(answers);

        var result = _userQuestionBroker?.TryAnswer(questionId, answers)
                     ?? UserQuestionDeliveryResult.NotPending;
        LogAnswer(questionId, state.State.CessionId.Value, result);
        return Task.FromResult(result);
    }

    /// <summary>
    /// The interface overload ignores its cancellation token and forwards to the public method.
    /// </summary>
    Task<UserQuestionDeliveryResult> IExecutorStreamGrain.AnswerUserQuestionAsync(
        string questionId,
        List<ExecutorUserQuestionAnswer> answers,
        CancellationToken cancellationToken) =>
        AnswerUserQuestionAsync(questionId, answers);

    /// <summary>
    /// The broker is bound to the run's token, so cancelling the run also reaches any pending
    /// question.
    /// </summary>
    private UserQuestionBroker? CreateUserQuestionBroker(bool interactiveUserInput, CancellationToken runToken) =>
        interactiveUserInput ? new UserQuestionBroker(runToken) : null;

    /// <summary>
    /// Returns the question state changes the broker recorded since the last drain, or an empty
    /// list when no broker exists.
    /// </summary>
    private static IReadOnlyList<ExecutorUserQuestion> DrainUserQuestionStateChanges(
        UserQuestionBroker? broker) =>
        broker?.DrainStateChanges() ?? [];

    /// <summary>
    /// On false the out value is null; on true the question has already been marked as asked before
    /// the caller yields it.
    /// </summary>
    private static bool IsUserQuestionChunk(
        UserQuestionBroker? broker,
        AIStreamingChunk chunk,
        out ExecutorUserQuestion question)
    {
        // The out parameter must be assigned on every path, so it starts as null.
        question = null!;
        if (broker is null || chunk.Type != StreamingChunkType.UserQuestion || chunk.UserQuestion is null)
        {
            return false;
        }

        question = ExecutorUserQuestionMapper.FromAi(chunk.UserQuestion);
        broker.MarkAsked(question.QuestionId);
        return true;
    }

    private static GitHubCopilotResponse CreateUserQuestionResponse(ExecutorUserQuestion question) => new()
    {
        Type = ExecutorResponseType.Question,
        UserQuestion = question
    };

    /// <summary>
    /// Exact, case-sensitive match on ask_user.
    /// </summary>
    private static bool IsQuestionToolName(string? toolName) =>
        string.Equals(toolName, "ask_user", StringComparison.Ordinal);

    /// <summary>
    /// The key lookup uses the dictionary's own comparer; the value must equal "True" ignoring
    /// case, so "true" passes while "1" or "yes" does not.
    /// </summary>
    private static bool IsInteractiveUserInputEnabled(IReadOnlyDictionary<string, string>? requestSettings) =>
        requestSettings is not null &&
        requestSettings.TryGetValue("interactiveUserInput", out var value) &&
        string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Send a request to GitHub Copilot, stream the responses back, and record invocation metrics.
    /// </summary>
    private async IAsyncEnumerable<GitHubCopilotResponse> SendAsync(
        AIRequest request,
        string? heroId,
        bool interactiveUserInput,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        // The run scope is built and pushed before anything else and stays pushed until the
        // enumerator finishes or is disposed.
        var scope = await AgentRunScopeOpener.BuildAsync(
            serviceProvider, state.State.SessionId, state.State.WorkingDirectory, logger, token);
        using var _ = AgentRunContextScope.Push(scope);

        // Ensure state is available
        await EnsureStateInitializedAsync(token);

        // Resolve the AI provider
        var provider = await ResolveCopilotProviderAsync(heroId, token);

        // The start time is taken after provider resolution, so the reported durations exclude
        // setup.
        var startedAt = DateTime.UtcNow;
        // The tracker sees the chunks that reach the mapping step and is persisted only at the
        // normal end of the stream.
        var statisticsTracker = new ExecutorStatisticsTracker(
            request,
            AIProviderType.GitHubCopilot.ToString(),
            serviceProvider,
            logger);

        // Reset tool call tracking and text buffer for this new turn/request
        _toolLifecycle.Reset();
        // Per-turn tracking is reset here so a new run never inherits tool states or buffered text
        // from an earlier one.
        _completionTextBuffer.Clear();
        _sawTextDeltaInCurrentTurn = false;

        // Replace any existing cancellation token source with one linked to the caller's token;
        // each run disposes its own source when it ends
        var runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        // Publishing the source lets CancelAsync reach this run; a previous source is replaced but
        // not disposed here, since its own run disposes it.
        _cancellationTokenSource = runCancellationTokenSource;
        // A broker exists only for interactive runs; its handler is then attached to the request.
        var userQuestionBroker = CreateUserQuestionBroker(interactiveUserInput, runCancellationTokenSource.Token);
        if (userQuestionBroker is not null)
        {
            request = request with { UserInputHandler = userQuestionBroker.HandleAsync };
        }

        // Published so AnswerUserQuestionAsync can deliver answers while the run is active.
        _userQuestionBroker = userQuestionBroker;
        // Steering is created only when the provider reports run-steering support; otherwise the
        // flag lets SteerAsync answer NotSupported.
        var steering = provider.Capabilities.SupportsRunSteering ? new AIRunSteering() : null;
        request = request with { Steering = steering };
        _steering = steering;
        _activeRunWithoutSteering = steering is null;

        try
        {
            // Use our own cancellation token
            var sendCancellationToken = runCancellationTokenSource.Token;
            // The provider receives the linked run token, so either the caller's token or
            // CancelAsync stops it.
            await foreach (var chunk in provider.SendMessageAsync(request, cancellationToken: sendCancellationToken))
            {
                // The session handle is persisted for every chunk, including question and steer
                // chunks, before any other handling.
                await PersistProviderSessionIdIfNeededAsync(chunk.ProviderSessionId, runCancellationTokenSource.Token);

                // State changes the broker recorded since the last chunk are emitted before the
                // current chunk is handled.
                foreach (var interactiveQuestion in DrainUserQuestionStateChanges(userQuestionBroker))
                {
                    yield return CreateUserQuestionResponse(interactiveQuestion);
                }

                // Question chunks become Question responses and skip statistics, the message count
                // and the state write.
                if (IsUserQuestionChunk(userQuestionBroker, chunk, out var question))
                {
                    yield return CreateUserQuestionResponse(question);
                    continue;
                }

                if (chunk.Type == StreamingChunkType.SteerOutcome)
                {
                    // Steer outcomes missing an id or an outcome are dropped.
                    if (string.IsNullOrEmpty(chunk.SteerId) || chunk.SteerOutcome is not { } steerOutcome)
                    {
                        continue;
                    }

                    // Any outcome other than Consumed is reported as NotConsumed.
                    yield return new GitHubCopilotResponse
                    {
                        Type = ExecutorResponseType.SteerOutcome,
                        Steer = new ExecutorSteerOutcome
                        {
                            SteerId = chunk.SteerId,
                            Outcome = steerOutcome == AiSteerOutcome.Consumed
                                ? SteerOutcome.Consumed
                                : SteerOutcome.NotConsumed
                        },
                        EventTimestampUtc = chunk.EventTimestampUtc
                    };
                    continue;
                }

                // Statistics are taken after question and steer chunks have been filtered out.
                statisticsTracker.Observe(chunk);

                var response = BuildChunkResponse(chunk, startedAt, hideQuestionToolCalls: userQuestionBroker is not null);
                // Chunks that map to nothing leave the message count and stored state unchanged.
                if (response == null)
                {
                    continue;
                }

                // Update state - increment message count and reset idle timer
                state.State.MessageCount++;
                // State is written once per emitted response with the run token, so cancelling the
                // run also stops these writes.
                state.State.LastActivityAt = DateTime.UtcNow;

                await state.WriteStateAsync(runCancellationTokenSource.Token);

                yield return response;
            }

            // A final drain catches question changes made after the last chunk arrived.
            foreach (var interactiveQuestion in DrainUserQuestionStateChanges(userQuestionBroker))
            {
                yield return CreateUserQuestionResponse(interactiveQuestion);
            }

            // Reached only when the provider's enumeration ends without throwing; statistics are
            // persisted with the caller's token, not the run token.
            await statisticsTracker.PersistAsync(token);

            // Update state - reset idle timer
            state.State.LastActivityAt = DateTime.UtcNow;
            // A last activity-time write marks the normal end of the run.
            await state.WriteStateAsync(runCancellationTokenSource.Token);
        }
        finally
        {
            // This also runs when the consumer disposes the enumerator early; each shared field is
            // cleared only while it still holds this run's instance, so a newer run's objects are
            // left in place.
            if (ReferenceEquals(_userQuestionBroker, userQuestionBroker))
            {
                _userQuestionBroker = null;
            }

            userQuestionBroker?.Dispose();

            if (ReferenceEquals(_steering, steering))
            {
                _steering = null;
            }

            // The flag is reset unconditionally, whether or not a newer run has started.
            _activeRunWithoutSteering = false;

            if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource))
            {
                _cancellationTokenSource = null;
            }

            // The run's own source is always disposed here, matching its creation at the start of
            // SendAsync.
            runCancellationTokenSource.Dispose();
        }
    }
    
        /// <summary>
        /// Ensure the grain state is initialized with valid cession, session, project, and working directory.
        /// </summary>
        private async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
        {
            // Tracks whether anything changed, so state is written at most once per call.
            var stateUpdated = false;

            // Set CessionId from the grain's primary key if not already set
            var cessionId = state.State.CessionId;
            // A missing cession id is taken from the grain's string primary key.
            if (!cessionId.HasUsableValue())
            {
                cessionId = CessionId.From(this.GetPrimaryKeyString());
                state.State.CessionId = cessionId;
                stateUpdated = true;
            }

            // A key that still gives no usable id stops the call with a business error.
            if (!cessionId.HasUsableValue())
            {
                throw new BusinessException("CalsaBex.Session.InvalidCession",
                    "Executor grain 'GitHubCopilotGrain' has no usable cession id.");
            }

            // Create only session-scoped context when session-scoped fields are missing.
            if (!state.State.SessionId.HasUsableValue()
                || string.IsNullOrWhiteSpace(state.State.WorkingDirectory)
                || state.State.ProjectId == ProjectId.Empty)
            {
                // If any session-scoped field is missing, the domain service runs in a unit of
                // work, and all three fields are overwritten from its result, including any that
                // were already set.
                var sessionGrainState = await serviceProvider.RunInUoWAsync<ClaudeCodeGrainDomainService, SessionDto>(s =>
                {
                    return s.SessionGrainCreateAsync(cessionId);
                });

                state.State.ProjectId = sessionGrainState.ProjectId;
                state.State.WorkingDirectory = sessionGrainState.WorkingDirectory;
                state.State.SessionId = sessionGrainState.SessionId;
                // CreatedAt is set only the first time, so later refreshes keep the original
                // value.
                if (state.State.CreatedAt == default)
                {
                    state.State.CreatedAt = DateTime.UtcNow;
                }
                stateUpdated = true;
            }

            // Activity time is updated only when something changed, and then a single write covers
            // all the changes.
            if (stateUpdated)
            {
                state.State.LastActivityAt = DateTime.UtcNow;
                await state.WriteStateAsync(cancellationToken);
            }
        }

        // ---- Private fields ----

        private CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// Non-null only while a run whose provider supports steering is active.
        /// </summary>
        private AIRunSteering? _steering;
        /// <summary>
        /// True for the lifetime of a run whose provider lacks steering; SteerAsync uses it to tell
        /// NotSupported from NotRunning.
        /// </summary>
        private bool _activeRunWithoutSteering;

        /// <summary>
        /// Shared by SendAsync, which resets it, and BuildChunkResponse, which checks and updates
        /// it; it is built with the Accept policy for repeated running statuses.
        /// </summary>
        private readonly ExecutorToolLifecycleTracker _toolLifecycle =
            new(ExecutorToolRepeatedRunningPolicy.Accept);

        // Buffer accumulated text content from stream deltas within a single turn.
        // Serves as fallback for providers that don't send IsComplete with Content on Completion.
        private readonly StringBuilder _completionTextBuffer = new();
        /// <summary>
        /// Set by top-level text deltas and cleared at completion, on error and at run start; it
        /// decides whether completion content is sent.
        /// </summary>
        private bool _sawTextDeltaInCurrentTurn;
        /// <summary>
        /// The broker for the active interactive run, or null; AnswerUserQuestionAsync reads it.
        /// </summary>
        private UserQuestionBroker? _userQuestionBroker;

    }
