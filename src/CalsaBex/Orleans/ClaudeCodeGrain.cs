/*
 * Runs Claude Code CLI prompts for one cession as an Orleans grain and streams the provider's
 * output back as responses. Each run resolves a provider (hero-specific or the default CLI
 * provider), builds a read-only or edit context from persisted state, and then SendAsync
 * enumerates the provider stream. During enumeration, snapshot, question and steer messages become
 * dedicated responses, and every other message is forwarded as raw JSON while tool calls, token
 * usage and the model are tallied. While a run is active, its linked cancellation source, question
 * broker and steering object sit in fields, so CancelAsync, AnswerUserQuestionAsync and SteerAsync
 * can reach it. Persistent state is written after each forwarded message, and hero statistics are
 * saved once a terminal result arrives.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Sources;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.ClaudeCode;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Messaging;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace CalsaBex.Orleans;

/// <summary>
/// Persistent state is stored under the name "claude-code-interop". The explicit
/// IExecutorStreamGrain members delegate to the public methods and wrap their output in envelopes.
/// </summary>
public class ClaudeCodeGrain(
    ILogger<ClaudeCodeGrain> logger,
    IServiceProvider serviceProvider,
    IAIProviderFactory aiProviderFactory,
    [PersistentState("claude-code-interop")]
    IPersistentState<ClaudeCodeInteropState> state) : Grain, IClaudeCodeGrain, IExecutorStreamGrain
{
    /// <summary>
    /// Passed to the snapshot mapper so agent-work snapshots from this grain are tagged with the
    /// provider key "claude".
    /// </summary>
    private const string AgentWorkProviderKey = "claude";

    /// <summary>
    /// Linked token source of the run in progress, set by SendAsync and cleared in its finally
    /// block; null when no run is active, which is what CancelAsync checks.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Broker of the run in progress, present only when that run enabled interactive user input;
    /// AnswerUserQuestionAsync routes answers through it.
    /// </summary>
    private UserQuestionBroker? _userQuestionBroker;
    /// <summary>
    /// Steering channel of the run in progress; SteerAsync treats null as "not running".
    /// </summary>
    private CalsaBex.ClaudeHelper.AI.Models.AIRunSteering? _steering;

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        // Initializes state before logging so CessionId and SessionId hold real values; on a first
        // activation this may call the domain service and write state.
        await EnsureStateInitializedAsync(cancellationToken);
        logger.LogInformation(
            "Activated ClaudeCodeInteropGrain for cession {CessionId}, session {SessionId}",
            state.State.CessionId.Value,
            state.State.SessionId?.Value ?? "(none)");
    }

    public async Task CancelAsync()
    {
        await EnsureStateInitializedAsync();
        logger.LogInformation(
            "Cancelling operation for ClaudeCodeInteropGrain {CessionId}",
            state.State.CessionId.Value);

        // The field is read once so the null check and the cancel act on the same source even if
        // the run's finally block clears the field.
        var cancellationTokenSource = _cancellationTokenSource;
        if (cancellationTokenSource is null)
        {
            logger.LogInformation(
                "Skip cancellation for ClaudeCodeInteropGrain {CessionId} because no active operation exists",
                state.State.CessionId.Value);
            return;
        }

        // Cancelling the linked source stops the provider stream without cancelling the token the
        // caller of the run passed in.
        await cancellationTokenSource.CancelAsync();
    }

    public Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
        string questionId,
        List<ExecutorUserQuestionAnswer> answers)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(questionId);
        ArgumentNullException.ThrowIfNull(answers);

        // With no active broker (no run, or a run without interactive input) the answer is
        // reported as NotPending instead of throwing.
        var result = _userQuestionBroker?.TryAnswer(questionId, answers) ?? UserQuestionDeliveryResult.NotPending;

        logger.LogInformation(
            "Answer for interactive question {QuestionId} of cession {CessionId}: {Result}",
            questionId,
            state.State.CessionId.Value,
            result);

        return Task.FromResult(result);
    }

    /// <summary>
    /// The cancellation token is ignored; answering is synchronous and completes immediately.
    /// </summary>
    Task<UserQuestionDeliveryResult> IExecutorStreamGrain.AnswerUserQuestionAsync(
        string questionId,
        List<ExecutorUserQuestionAnswer> answers,
        CancellationToken cancellationToken)
    {
        return AnswerUserQuestionAsync(questionId, answers);
    }

    public async Task<SteerDeliveryResult> SteerAsync(string steerId, string text)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(steerId);
        ArgumentException.ThrowIfNullOrWhiteSpace(text);

        var steering = _steering;
        if (steering is null)
        {
            logger.LogInformation(
                "Steer {SteerId} for cession {CessionId} found no active run",
                steerId,
                state.State.CessionId.Value);
            return SteerDeliveryResult.NotRunning;
        }

        var result = await steering.SteerAsync(steerId, text);
        logger.LogInformation(
            "Steer {SteerId} for cession {CessionId}: {Result}",
            steerId,
            state.State.CessionId.Value,
            result);
        // Only Accepted maps through; any other steering result is reported to callers as
        // NotRunning, the same as having no active run.
        return result == CalsaBex.ClaudeHelper.AI.Models.AISteerResult.Accepted
            ? SteerDeliveryResult.Accepted
            : SteerDeliveryResult.NotRunning;
    }

    /// <summary>
    /// The cancellation token is ignored and the call is forwarded to SteerAsync.
    /// </summary>
    Task<SteerDeliveryResult> IExecutorStreamGrain.SteerAsync(string steerId, string text, CancellationToken cancellationToken)
    {
        return SteerAsync(steerId, text);
    }

    /// <summary>
    /// Non-edit run: the context uses Plan permission mode and an allowlist of read, search and
    /// read-only git commands.
    /// </summary>
    public async IAsyncEnumerable<ClaudeCodeResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        await EnsureStateInitializedAsync(token);
        logger.LogInformation(
            "Executing Claude Code command {Command} with streaming for cession {CessionId}",
            command,
            state.State.CessionId.Value);

        // Throws a BusinessException if the resolved provider cannot stream, so a run never starts
        // without a stream provider.
        var providerPair = await CreateProviderAsync(heroId, token);
        var provider = providerPair.Provider;
        var configuration = providerPair.Configuration;
        // When no hero configuration is found, the default configuration sets no Model, so the
        // context's model stays null.
        var context = BuildProviderContext(isEdit: false, configuration.Model, systemMessage, heroId);
        LogProviderDispatch(heroId, configuration, context, isEdit: false);

        await foreach (var response in SendAsync(
                           command,
                           provider,
                           context,
                           heroId,
                           executionMessageId,
                           requestSettings,
                           token))
        {
            yield return response;
        }
    }

    public async IAsyncEnumerable<ClaudeCodeResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        await EnsureStateInitializedAsync(token);
        logger.LogInformation(
            "Running Claude Code edit command {Command} with streaming for cession {CessionId}",
            command,
            state.State.CessionId.Value);

        var providerPair = await CreateProviderAsync(heroId, token);
        var provider = providerPair.Provider;
        var configuration = providerPair.Configuration;
        var context = BuildProviderContext(isEdit: true, configuration.Model, systemMessage, heroId);
        LogProviderDispatch(heroId, configuration, context, isEdit: true);

        await foreach (var response in SendAsync(
                           command,
                           provider,
                           context,
                           heroId,
                           executionMessageId,
                           requestSettings,
                           token))
        {
            yield return response;
        }
    }

    /// <summary>
    /// Translates each response into an envelope. The snapshot check runs first, so a response
    /// carrying both a snapshot and a question becomes only a snapshot envelope.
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
            if (response.AgentWorkSnapshot != null)
            {
                yield return ExecutorStreamGrainAdapter.CreateAgentWorkSnapshotEnvelope(
                    response.AgentWorkSnapshot,
                    executionMessageId);
                continue;
            }

            if (response.UserQuestion != null)
            {
                yield return ExecutorStreamGrainAdapter.CreateUserQuestionEnvelope(
                    response.UserQuestion,
                    executionMessageId);
                continue;
            }

            // Everything else, including steer outcomes and raw JSON, travels as an Executor
            // envelope with fixed CLI provider and model labels.
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ClaudeResponse = response,
                ProviderName = AIProviderType.ClaudeCodeCli.ToString(),
                ModelName = "claude-code-cli",
                DebugPlatform = "claude-code"
            };
        }
    }

    /// <summary>
    /// Edit counterpart of ExecuteStreamAsync with the same envelope translation order.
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
            if (response.AgentWorkSnapshot != null)
            {
                yield return ExecutorStreamGrainAdapter.CreateAgentWorkSnapshotEnvelope(
                    response.AgentWorkSnapshot,
                    executionMessageId);
                continue;
            }

            if (response.UserQuestion != null)
            {
                yield return ExecutorStreamGrainAdapter.CreateUserQuestionEnvelope(
                    response.UserQuestion,
                    executionMessageId);
                continue;
            }

            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ClaudeResponse = response,
                ProviderName = AIProviderType.ClaudeCodeCli.ToString(),
                ModelName = "claude-code-cli",
                DebugPlatform = "claude-code"
            };
        }
    }

    /// <summary>
    /// Uses the hero's configuration and provider when heroId is non-blank and resolves. Otherwise
    /// it falls back to a bare ClaudeCodeCli configuration from the factory. Either way, the
    /// provider must implement IClaudeStreamProvider.
    /// </summary>
    private async Task<(IClaudeStreamProvider Provider, ProviderConfiguration Configuration)> CreateProviderAsync(
        string? heroId,
        CancellationToken cancellationToken)
    {
        ProviderConfiguration configuration;
        IAIProvider provider;

        if (!string.IsNullOrWhiteSpace(heroId))
        {
            var heroResolution = await serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken);
            if (heroResolution is not null)
            {
                configuration = heroResolution.Configuration;
                provider = heroResolution.Provider;
            }
            else
            {
                configuration = new ProviderConfiguration
                {
                    Type = AIProviderType.ClaudeCodeCli
                };
                provider = await aiProviderFactory.GetProviderAsync(AIProviderType.ClaudeCodeCli);
            }
        }
        else
        {
            configuration = new ProviderConfiguration
            {
                Type = AIProviderType.ClaudeCodeCli
            };
            provider = await aiProviderFactory.GetProviderAsync(AIProviderType.ClaudeCodeCli);
        }

        if (provider is IClaudeStreamProvider resolvedProvider)
        {
            return (resolvedProvider, configuration);
        }

        // Reached when a hero resolves to a non-streaming provider; the run fails here instead of
        // falling back to the default provider.
        throw new BusinessException(
            "CalsaBex.Session.ClaudeProviderUnavailable",
            $"Unable to resolve Claude stream provider for cession '{state.State.CessionId.Value}'.");
    }

    /// <summary>
    /// Idempotent and writes state only when something changed, so repeated calls cost one storage
    /// write at most per missing value set.
    /// </summary>
    private async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
    {
        var shouldPersist = false;
        var cession = state.State.CessionId;
        if (!cession.HasUsableValue())
        {
            // The grain's string primary key becomes the cession id when the stored one is
            // unusable, for example on the first activation.
            cession = CessionId.From(GrainExtensions.GetPrimaryKeyString(this));
            state.State.CessionId = cession;
            shouldPersist = true;
        }

        // If even the primary key yields no usable cession, no session can be created and the
        // grain refuses to proceed.
        if (!cession.HasUsableValue())
        {
            throw new BusinessException(
                "CalsaBex.Session.InvalidCession",
                "Executor grain 'ClaudeCodeGrain' has no usable cession id.");
        }

        // Missing any one of session id, working directory or project id refetches the baseline,
        // which then overwrites all three together.
        if (!state.State.SessionId.HasUsableValue() ||
            string.IsNullOrWhiteSpace(state.State.WorkingDirectory) ||
            state.State.ProjectId == ProjectId.Empty)
        {
            // The session is created or looked up through the domain service inside a unit of
            // work.
            var baseline = await serviceProvider.RunInUoWAsync<ClaudeCodeGrainDomainService, SessionDto>(
                s => s.SessionGrainCreateAsync(cession));
            state.State.ProjectId = baseline.ProjectId;
            state.State.WorkingDirectory = baseline.WorkingDirectory;
            state.State.SessionId = baseline.SessionId;
            // CreatedAt keeps its first value across later baseline refreshes.
            if (state.State.CreatedAt == default)
            {
                state.State.CreatedAt = DateTime.UtcNow;
            }

            shouldPersist = true;
        }

        if (shouldPersist)
        {
            // LastActivityAt is bumped only when something is being persisted anyway.
            state.State.LastActivityAt = DateTime.UtcNow;
            await state.WriteStateAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Streams one provider run. It publishes the run's cancellation source, broker and steering in
    /// fields for the other grain methods, maps each provider message to a response, keeps
    /// MessageCount and the provider session id in state, and persists statistics at the end.
    /// </summary>
    private async IAsyncEnumerable<ClaudeCodeResponse> SendAsync(
        string prompt,
        IClaudeStreamProvider provider,
        ClaudeProviderContext context,
        string? heroId,
        string? executionMessageId,
        Dictionary<string, string>? requestSettings,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        await EnsureStateInitializedAsync(token);
        // The agent-work run context is pushed for the whole enumeration and popped when the
        // enumerator is disposed.
        var agentWorkRunContext = await AgentRunScopeOpener.BuildAsync(
            serviceProvider,
            state.State.SessionId,
            state.State.WorkingDirectory,
            logger,
            token);
        using var _ = AgentRunContextScope.Push(agentWorkRunContext);

        // Linked to the caller's token, so either the caller or CancelAsync can stop the provider
        // stream.
        using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        // Fields are published before the provider stream starts so cancel, answer and steer calls
        // arriving mid-run find this run's objects.
        _cancellationTokenSource = linkedTokenSource;

        UserQuestionBroker? userQuestionBroker = null;
        if (IsInteractiveUserInputEnabled(requestSettings))
        {
            userQuestionBroker = new UserQuestionBroker(linkedTokenSource.Token);
            // The broker's handler becomes the context's user-input callback, so provider
            // questions wait on answers delivered through AnswerUserQuestionAsync.
            context = context with
            {
                UserInputHandler = userQuestionBroker.HandleAsync
            };
        }

        // Steering is attached to every run, whether or not interactive input is enabled.
        var steering = new CalsaBex.ClaudeHelper.AI.Models.AIRunSteering();
        context = context with { Steering = steering };

        _userQuestionBroker = userQuestionBroker;
        _steering = steering;
        try
        {

        var stopwatch = Stopwatch.StartNew();
        // Ordinal set so a tool call repeated across several assistant messages with the same id
        // is counted once.
        var toolCallKeys = new HashSet<string>(StringComparer.Ordinal);
        var anonymousToolCallIndex = 0;
        var latestUsage = new TokenUsage();
        // Starts from the configured model and is replaced by the model an assistant message
        // reports.
        var latestModel = context.Model ?? string.Empty;
        var completedAtUtc = DateTime.UtcNow;
        // Becomes true once any ResultMessage is seen; it decides both the cancellation check and
        // whether statistics are saved.
        var sawTerminalResult = false;

        await using var streamEnumerator = provider.ExecuteClaudeStreamAsync(
            prompt,
            context,
            linkedTokenSource.Token).GetAsyncEnumerator();
        while (await streamEnumerator.MoveNextAsync())
        {
            var message = streamEnumerator.Current;

            if (userQuestionBroker != null)
            {
                // Pending broker state changes are flushed before each provider message so
                // question updates reach the caller promptly.
                foreach (var pending in userQuestionBroker.DrainStateChanges())
                {
                    yield return new ClaudeCodeResponse
                    {
                        UserQuestion = pending
                    };
                }
            }

            var payload = message.Message;
            // Snapshot, question and steer messages are answered and skipped, so they neither
            // count toward MessageCount nor trigger a state write or statistics.
            if (payload is AgentWorkSnapshotMessage agentSnapshotMessage)
            {
                yield return new ClaudeCodeResponse
                {
                    AgentWorkSnapshot = ExecutorAgentWorkSnapshotMapper.FromLibs(
                        agentSnapshotMessage.Snapshot,
                        AgentWorkProviderKey)
                };
                continue;
            }

            if (payload is UserQuestionMessage userQuestionMessage)
            {
                var questionDto = ExecutorUserQuestionMapper.FromLibs(userQuestionMessage.Request);
                // The broker is told the question id has been emitted before the question is
                // yielded to the caller.
                userQuestionBroker?.MarkAsked(questionDto.QuestionId);
                yield return new ClaudeCodeResponse
                {
                    UserQuestion = questionDto
                };
                continue;
            }

            if (payload is SteerOutcomeMessage steerOutcomeMessage)
            {
                yield return new ClaudeCodeResponse
                {
                    Steer = new ExecutorSteerOutcome
                    {
                        SteerId = steerOutcomeMessage.SteerId,
                        Outcome = steerOutcomeMessage.Outcome == AISteerOutcome.MergedIntoFollowUpPrompt
                            ? CalsaBex.Orleans.SteerOutcome.Consumed
                            : CalsaBex.Orleans.SteerOutcome.NotConsumed
                    }
                };
                continue;
            }

            latestModel = CaptureExecutionStatisticsFromClaudeMessage(
                payload,
                toolCallKeys,
                ref anonymousToolCallIndex,
                latestUsage,
                out latestUsage,
                latestModel);
            // A default timestamp falls back to the current time; otherwise it is converted to
            // UTC. The last forwarded message sets the completion time.
            completedAtUtc = message.Timestamp == default
                ? DateTime.UtcNow
                : message.Timestamp.ToUniversalTime();
            sawTerminalResult |= payload is ResultMessage;
            // Updates ProviderSessionId in memory only; the WriteStateAsync below persists it.
            PersistProviderSessionIdIfNeeded(payload);

            yield return new ClaudeCodeResponse
            {
                RawJson = payload.RawJson
            };

            // Runs only after the consumer asks for the next item. If the consumer stops right
            // after a yield, that last message is not counted or written.
            state.State.MessageCount++;
            state.State.LastActivityAt = DateTime.UtcNow;
            await state.WriteStateAsync(linkedTokenSource.Token);
        }

        if (userQuestionBroker != null)
        {
            // Final drain catches broker changes made after the last provider message.
            foreach (var pending in userQuestionBroker.DrainStateChanges())
            {
                yield return new ClaudeCodeResponse
                {
                    UserQuestion = pending
                };
            }
        }

        if (!sawTerminalResult)
        {
            // A stream that ended without a result because of cancellation surfaces as
            // OperationCanceledException. An uncancelled stream that ends early just finishes, and
            // statistics are skipped.
            linkedTokenSource.Token.ThrowIfCancellationRequested();
        }

        stopwatch.Stop();
        // Uses the caller's token rather than the linked one, so a CancelAsync issued after the
        // result does not abort saving.
        await TryPersistHeroExecutionStatisticsAsync(
            heroId,
            executionMessageId,
            toolCallCount: toolCallKeys.Count,
            usage: latestUsage,
            model: latestModel,
            hasTerminalResult: sawTerminalResult,
            completedAtUtc: completedAtUtc,
            totalDurationMs: stopwatch.ElapsedMilliseconds,
            cancellationToken: token);

        state.State.LastActivityAt = DateTime.UtcNow;
        await state.WriteStateAsync(linkedTokenSource.Token);
        }
        finally
        {
            // Each field is cleared only if it still points at this run's object, so an
            // overlapping newer run's objects are left in place.
            if (ReferenceEquals(_cancellationTokenSource, linkedTokenSource))
            {
                _cancellationTokenSource = null;
            }

            if (ReferenceEquals(_userQuestionBroker, userQuestionBroker))
            {
                _userQuestionBroker = null;
            }

            if (ReferenceEquals(_steering, steering))
            {
                _steering = null;
            }

            // The broker is disposed regardless of whether this run still owned the field.
            userQuestionBroker?.Dispose();
        }
    }

    /// <summary>
    /// True only for the key "interactiveUserInput" with value "true" in any casing; values like
    /// "1" or "yes" leave interactive input off.
    /// </summary>
    private static bool IsInteractiveUserInputEnabled(Dictionary<string, string>? requestSettings)
    {
        return requestSettings != null &&
               requestSettings.TryGetValue(
                   "interactiveUserInput",
                   out var value) &&
               string.Equals(
                   value,
                   bool.TrueString,
                   StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Resume is requested only after messages have been forwarded. For example, on a first run
    /// with MessageCount 0, ResumeCessionId is null and SessionId is the cession value. After a run
    /// that recorded provider session "abc" with MessageCount 5, both become "abc". If no provider
    /// id exists, the cession value is used.
    /// </summary>
    private ClaudeProviderContext BuildProviderContext(
        bool isEdit,
        string? model,
        string? systemMessage,
        string? heroId)
    {
        var providerSessionId = NormalizeOptionalValue(state.State.ProviderSessionId);
        var hasObservedProviderHistory = state.State.MessageCount > 0;
        var resumeSessionId = hasObservedProviderHistory
            ? providerSessionId ?? state.State.CessionId.Value
            : null;
        var sessionId = providerSessionId ?? state.State.CessionId.Value;

        return new ClaudeProviderContext
        {
            WorkingDirectory = state.State.WorkingDirectory,
            CessionId = state.State.CessionId,
            HeroId = NormalizeOptionalValue(heroId),
            ResumeCessionId = resumeSessionId,
            SessionId = sessionId,
            MessageCount = state.State.MessageCount > int.MaxValue
                ? int.MaxValue
                : (int)state.State.MessageCount,
            Model = model,
            SystemMessage = string.IsNullOrWhiteSpace(systemMessage)
                ? null
                : systemMessage,
            PermissionMode = isEdit
                ? PermissionMode.AcceptEdits
                : PermissionMode.Plan,
            AllowedTools = isEdit
                ? ["Edit", "Read", "Write", "Glob", "Grep", "TodoWrite", "Bash(git:*)", "Bash(cat:*)", "Bash(ls:*)", "Bash(find:*)", "Bash(mkdir:*)", "Bash(tree:*)", "Bash(openspec:*)"]
                : ["Read", "Glob", "Grep", "Bash(cat:*)", "Bash(head:*)", "Bash(tail:*)", "Bash(ls:*)", "Bash(dir:*)", "Bash(tree:*)", "Bash(find:*)", "Bash(git log:*)", "Bash(git status:*)", "Bash(git diff:*)", "Bash(git show:*)", "Bash(git branch:*)", "Bash(git tag:*)", "Bash(git blame:*)"],
            DisallowedTools = []
        };
    }

    /// <summary>
    /// Only assistant and result messages carry a session handle. Blank or unchanged handles are
    /// ignored, and a new one is stored in memory and logged.
    /// </summary>
    private void PersistProviderSessionIdIfNeeded(IMessage message)
    {
        var providerSessionId = message is AssistantMessage assistantMessage
            ? NormalizeOptionalValue(assistantMessage.SessionId)
            : message is ResultMessage resultMessage
                ? NormalizeOptionalValue(resultMessage.SessionId)
                : null;
        if (providerSessionId is null)
        {
            return;
        }

        if (string.Equals(
                state.State.ProviderSessionId,
                providerSessionId,
                StringComparison.Ordinal))
        {
            return;
        }

        var previousProviderSessionId = state.State.ProviderSessionId;
        state.State.ProviderSessionId = providerSessionId;

        logger.LogInformation(
            "Observed Claude provider session handle change for cession {CessionId}. " +
            "PreviousProviderSessionId={PreviousProviderSessionId}, ProviderSessionId={ProviderSessionId}",
            state.State.CessionId.Value,
            previousProviderSessionId ?? "(none)",
            providerSessionId);
    }

    /// <summary>
    /// Blank hero and model values are logged as "(none)".
    /// </summary>
    private void LogProviderDispatch(
        string? heroId,
        ProviderConfiguration configuration,
        ClaudeProviderContext context,
        bool isEdit)
    {
        logger.LogInformation(
            "Dispatching Claude provider for cession {CessionId}, hero {HeroId}, isEdit={IsEdit}, configuredModel={ConfiguredModel}, effectiveModel={EffectiveModel}",
            state.State.CessionId.Value,
            NormalizeOptionalValue(heroId) ?? "(none)",
            isEdit,
            NormalizeOptionalValue(configuration.Model) ?? "(none)",
            NormalizeOptionalValue(context.Model) ?? "(none)");
    }

    /// <summary>
    /// Skips quietly or with a warning when there is no execution id, no store or service is
    /// registered, or no terminal result arrived, checked in that order. Otherwise it builds one
    /// statistic and saves it to each registered target.
    /// </summary>
    private async Task TryPersistHeroExecutionStatisticsAsync(
        string? heroId,
        string? executionMessageId,
        int toolCallCount,
        ClaudeHelper.AI.Models.TokenUsage usage,
        string? model,
        bool hasTerminalResult,
        DateTime completedAtUtc,
        long totalDurationMs,
        CancellationToken cancellationToken)
    {
        var normalizedExecutionMessageId = NormalizeCorrelationField(executionMessageId);
        if (normalizedExecutionMessageId is null)
        {
            logger.LogWarning(
                "Skipping executor hero statistics because execution correlation is missing. Provider={Provider}, HeroId={HeroId}",
                AIProviderType.ClaudeCodeCli,
                heroId);
            return;
        }

        var quavazoService = serviceProvider.GetService<IQuavazoService>();
        var heroStore = serviceProvider.GetService<IHeroExecutionStatisticsStore>();
        if (quavazoService is null && heroStore is null)
        {
            return;
        }

        if (!hasTerminalResult)
        {
            logger.LogWarning(
                "Skipping executor hero statistics because the stream ended without a terminal chunk. Provider={Provider}, ExecutionMessageId={ExecutionMessageId}, HeroId={HeroId}",
                AIProviderType.ClaudeCodeCli,
                normalizedExecutionMessageId,
                heroId);
            return;
        }

        var normalizedHeroId = NormalizeCorrelationField(heroId);
        var completedAt = completedAtUtc;
        // The start time is derived backwards from the completion time. For example, completed at
        // 12:00:10.000 with 2500 ms gives a created time of 12:00:07.500. Negative durations are
        // treated as zero.
        var createdAt = completedAt.AddMilliseconds(-Math.Max(0, totalDurationMs));
        var statistic = new HeroExecutionStatistic
        {
            ExecutionMessageId = normalizedExecutionMessageId,
            HeroId = normalizedHeroId,
            ToolCallCount = toolCallCount,
            InputTokens = usage.PromptTokens,
            CacheInputTokens = usage.CachedPromptTokens,
            OutputTokens = usage.CompletionTokens,
            CacheOutputTokens = usage.CachedCompletionTokens,
            TotalDurationMs = Math.Max(0, totalDurationMs),
            Provider = AIProviderType.ClaudeCodeCli.ToString(),
            Model = string.IsNullOrWhiteSpace(model) ? null : model,
            CreatedAtUtc = createdAt,
            CompletedAtUtc = completedAt
        };

        // Both saves share one try, so a store failure also skips the quavazo call. Every
        // exception, including cancellation, is logged as a warning and not rethrown.
        try
        {
            if (heroStore is not null)
            {
                await heroStore.SaveAsync(statistic, cancellationToken);
            }

            if (quavazoService is not null)
            {
                await quavazoService.AddFromExecutionAsync(
                    normalizedExecutionMessageId,
                    normalizedHeroId,
                    statistic.TotalTokens,
                    completedAt,
                    cancellationToken);
            }
        }
        catch (Exception statisticsException)
        {
            logger.LogWarning(
                statisticsException,
                "Failed to persist executor hero statistics. Provider={Provider}, ExecutionMessageId={ExecutionMessageId}, HeroId={HeroId}",
                AIProviderType.ClaudeCodeCli,
                normalizedExecutionMessageId,
                normalizedHeroId);
        }
    }

    /// <summary>
    /// Same normalization as NormalizeOptionalValue, applied to the ids that correlate statistics.
    /// </summary>
    private static string? NormalizeCorrelationField(string? value)
    {
        return NormalizeOptionalValue(value);
    }

    /// <summary>
    /// Trims the value, and turns blank input into null. For example, "  abc " becomes "abc" and "
    /// " becomes null.
    /// </summary>
    private static string? NormalizeOptionalValue(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// Updates the tally from one message and returns the model to keep. Tool-use ids go into
    /// toolCallKeys, and id-less tool uses get "anonymous-tool-N" keys from the shared counter, so
    /// each id-less use counts separately. Usage is replaced with the latest values, not summed.
    /// </summary>
    private static string CaptureExecutionStatisticsFromClaudeMessage(
        IMessage message,
        HashSet<string> toolCallKeys,
        ref int anonymousToolCallIndex,
        ClaudeHelper.AI.Models.TokenUsage currentUsage,
        out ClaudeHelper.AI.Models.TokenUsage nextUsage,
        string? currentModel)
    {
        nextUsage = currentUsage;

        switch (message)
        {
            case AssistantMessage assistantMessage:
                if (assistantMessage.Message?.Content != null)
                {
                    foreach (var toolUse in assistantMessage.Message.Content.OfType<ToolUseContent>())
                    {
                        var key = !string.IsNullOrWhiteSpace(toolUse.Id)
                            ? toolUse.Id
                            : $"anonymous-tool-{anonymousToolCallIndex++}";
                        toolCallKeys.Add(key);
                    }
                }

                if (assistantMessage.Message?.Usage != null)
                {
                    // Each assistant message with usage overwrites the previous usage entirely
                    // with its own three counts.
                    nextUsage = new ClaudeHelper.AI.Models.TokenUsage
                    {
                        PromptTokens = assistantMessage.Message.Usage.InputTokens,
                        CachedPromptTokens = assistantMessage.Message.Usage.CacheReadInputTokens,
                        CompletionTokens = assistantMessage.Message.Usage.OutputTokens
                    };
                }

                if (!string.IsNullOrWhiteSpace(assistantMessage.Message?.Model))
                {
                    return assistantMessage.Message.Model;
                }

                return currentModel ?? string.Empty;

            case ResultMessage resultMessage:
                if (resultMessage.Usage != null)
                {
                    // Each count falls back to the previous value when its key is missing or
                    // unreadable. For example, prior prompt 100 plus a result holding only
                    // output_tokens 40 gives prompt 100 and completion 40.
                    var promptTokens = TryGetIntFromUsage(resultMessage.Usage, "input_tokens")
                                       ?? currentUsage.PromptTokens;
                    // Cached prompt tokens are looked up under three key spellings, in this order.
                    var cachedPromptTokens = TryGetIntFromUsage(resultMessage.Usage, "cache_read_input_tokens")
                                             ?? TryGetIntFromUsage(resultMessage.Usage, "cached_input_tokens")
                                             ?? TryGetIntFromUsage(resultMessage.Usage, "cache_input_tokens")
                                             ?? currentUsage.CachedPromptTokens;
                    var completionTokens = TryGetIntFromUsage(resultMessage.Usage, "output_tokens")
                                           ?? currentUsage.CompletionTokens;

                    nextUsage = new ClaudeHelper.AI.Models.TokenUsage
                    {
                        PromptTokens = promptTokens,
                        CachedPromptTokens = cachedPromptTokens,
                        CompletionTokens = completionTokens
                    };
                }

                return currentModel ?? string.Empty;

            default:
                return currentModel ?? string.Empty;
        }
    }

    /// <summary>
    /// Returns null for a missing key or a null value, which lets callers fall back to earlier
    /// counts.
    /// </summary>
    private static int? TryGetIntFromUsage(Dictionary<string, object> usage, string key)
    {
        if (!usage.TryGetValue(key, out var rawValue) || rawValue is null)
        {
            return null;
        }

        switch (rawValue)
        {
            case int inlineInt:
                return inlineInt;
            case long inlineLong:
                // Longs are clamped instead of wrapping; for example, 5000000000 becomes
                // int.MaxValue.
                return (int)Math.Clamp(inlineLong, int.MinValue, int.MaxValue);
            case JsonElement { ValueKind: JsonValueKind.Number } jsonNumberElement:
                // A JSON number that does not fit Int32, such as 1.5, yields null.
                return jsonNumberElement.TryGetInt32(out var jsonInt) ? jsonInt : null;
            // A numeric JSON string such as "42" is parsed to 42; a non-numeric string falls
            // through to the default case and yields null.
            case JsonElement { ValueKind: JsonValueKind.String } jsonStringElement when int.TryParse(
                jsonStringElement.GetString(),
                out var jsonIntFromString):
                return jsonIntFromString;
            default:
                // Any other type is parsed from its string form; for example, a string "7" gives
                // 7, and text that is not an integer gives null.
                return int.TryParse(rawValue.ToString(), out var inlineValue) ? inlineValue : null;
        }
    }
}
