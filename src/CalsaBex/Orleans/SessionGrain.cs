/*
 * Switches the Agent bound to a stopped chat or proposal session, and tracks the agent work
 * snapshot of each run. A switch first checks the session in the database and the grain's own
 * runtime flags. It resolves the target hero twice, once as a database summary and once as an
 * executable, and both must report the same executor type. It then updates the chat hero or the
 * proposal stage maps and writes grain state, restoring the previous values if the write fails. It
 * finishes either by finalizing a hero continuation or by saving and pushing a system audit
 * message, then broadcasts the update. Agent work snapshots are bound to one run id at a time, and
 * every publish goes through PublishAgentWorkAsync, which bumps a revision counter that is never
 * reset.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Orleans;
using Orleans.Runtime;
using CalsaBex.ClaudeHelper.AI.Prompts;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.Models;
using CalsaBex.Application.LicenseClients;
using CalsaBex.DomainServices;
using CalsaBex.SignalR;
using CalsaBex.Orleans.Models;
using CalsaBex.Orleans.PostStateActions;
using Volo.Abp.DependencyInjection;
using SessionRuntimeState = CalsaBex.Models.SessionRuntimeState;
using static CalsaBex.Application.Contracts.Dto.ProposalPlanningDirections;
using Volo.Abp;

namespace CalsaBex.Orleans;

internal partial class SessionGrain : global::Orleans.Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
    {
        /// <summary>
        /// Error codes passed to BusinessException; the invalid-state code is also used when a
        /// finalized continuation no longer matches the grain's CessionId.
        /// </summary>
        private const string SwitchInvalidStateCode = "PCode.Session.SwitchStoppedAgent.InvalidState";
        private const string SwitchCurrentExecutorMissingCode = "PCode.Session.SwitchStoppedAgent.CurrentExecutorMissing";
        private const string SwitchTargetUnavailableCode = "PCode.Session.SwitchStoppedAgent.TargetUnavailable";
        private const string SwitchSameAgentCode = "PCode.Session.SwitchStoppedAgent.SameAgent";

        /// <summary>
        /// Switches the bound Agent of a stopped routable session and persists an explicit system audit message.
        /// </summary>
        public async Task<SessionResponseDto> SwitchStoppedSessionAgentAsync(string heroId)
        {
            var normalizedHeroId = heroId.Trim();
            // State must be initialized before any _state.State field below is read, and canonical
            // executor state is persisted first so the checks see settled values.
            await EnsureStateInitializedAsync();
            await PersistCanonicalExecutorStateIfNeededAsync();

            // The session is reloaded from the database in its own unit of work rather than taken
            // from grain state, so the stopped check uses the stored status.
            var sessionId = _state.State.SessionId;
            var session = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, DomainServices.Session>(
                db => db.SessionGrainGetAsync(sessionId));
            // The pending queue must be empty here because the rollback below clears the whole
            // queue, which only restores the prior state when the queue held nothing but the
            // continuation.
            if (!IsStoppedSwitchableSession(session)
                || _state.State.IsProcessing
                || _activeRun != null
                || !_state.State.PendingMessages.IsEmpty)
            {
                throw new BusinessException(SwitchInvalidStateCode,
                        "Only stopped chat or proposal sessions can switch Agents.");
            }

            // Rejects ids that are not GUIDs and the empty GUID before any database lookup; the
            // trimmed string, not the parsed Guid, is what the lookups receive.
            if (!Guid.TryParse(normalizedHeroId, out var targetHeroId)
                || targetHeroId == Guid.Empty)
            {
                throw new BusinessException(SwitchTargetUnavailableCode,
                        "The target Agent is unavailable.");
            }

            var resolvedTargetHero = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, ResolvedChatHero?>(
                db => db.GetHeroChatHeroSummaryDtoAsync(normalizedHeroId));
            if (resolvedTargetHero == null)
            {
                throw new BusinessException(SwitchTargetUnavailableCode,
                        "The target Agent is unavailable.");
            }

            var executableTarget = await TryResolveExecutableChatHeroAsync(normalizedHeroId, CancellationToken.None);
            // The executable resolution must agree with the summary's ExecutorType, so a hero
            // whose stored type differs from what can actually run is refused.
            if (executableTarget == null || executableTarget.Value.ExecutorType != resolvedTargetHero.ExecutorType)
            {
                throw new BusinessException(SwitchTargetUnavailableCode,
                        "The target Agent cannot execute.");
            }

            // Copies of the chat hero, both stage maps and the CessionId are taken before any
            // mutation so the catch block can restore them; the dictionaries are fresh copies, so
            // later map updates leave them untouched.
            string previousAgentName = string.Empty;
            var stateChanged = false;
            ProposalStageExecutorKey? currentStageKey = null;
            var previousChatHero = _state.State.ChatHero;
            var previousStageSelections = new Dictionary<ProposalStageExecutorKey, StageHeroSelectionDto>(
                _state.State.StageHeroSelectionMapByStageKey);
            var previousStageExecutors = new Dictionary<ProposalStageExecutorKey, StageExecutorInfo>(
                _state.State.StageExecutorMapByStageKey);
            var previousCessionId = _state.State.CessionId;
            PendingMessage? continuationMessage = null;

            if (session.Type == SessionType.Chat)
            {
                var currentExecutorType = _state.State.ChatHero?.ExecutorType;
                // A null ChatHero or a null ExecutorType both fail this type pattern, so a chat
                // with no resolvable binding is refused.
                if (currentExecutorType is not AIProviderType)
                {
                    throw new BusinessException(SwitchCurrentExecutorMissingCode,
                            "The current session Agent binding could not be resolved.");
                }

                // Hero ids are compared case-insensitively, so "ABC" and "abc" count as the same
                // Agent.
                if (string.Equals(_state.State.ChatHero?.HeroId, resolvedTargetHero.Summary.HeroId, StringComparison.OrdinalIgnoreCase))
                {
                    throw new BusinessException(SwitchSameAgentCode,
                            "The target Agent is already bound to this session.");
                }

                previousAgentName = ResolveAgentDisplayName(
                    _state.State.ChatHero?.Name,
                    _state.State.ChatHero?.HeroId);
                // A continuation is built only when the executor type changes; a switch within the
                // same executor type just rebinds and writes a plain audit message later.
                if (currentExecutorType != resolvedTargetHero.ExecutorType)
                {
                    continuationMessage = await BuildHeroContinuationAsync(session, resolvedTargetHero, null, previousAgentName);
                }
                stateChanged = UpdateChatHero(resolvedTargetHero.Summary);
            }
            else if (session.Type == SessionType.Proposal)
            {
                // The proposal stage is derived from the session type, current status and the
                // previous status used for responses; a status that maps to no stage cannot be
                // switched.
                currentStageKey = SessionExecutorSelectionResolver.ResolveStageKey(
                    MessageAssociationType.None,
                    session.Type,
                    session.Status,
                    SessionRuntimeState.ResolvePreviousStatusForResponse(session));
                if (currentStageKey == null)
                {
                    throw new BusinessException(SwitchCurrentExecutorMissingCode,
                            "The current session Agent binding could not be resolved.");
                }

                var currentStageSelection = TryGetExistingStageSelection(currentStageKey.Value);
                var currentExecutorType = currentStageSelection?.ExecutorType;
                // The current executor type comes from the stage's hero selection first and falls
                // back to the stage executor map when no selection exists.
                if (currentExecutorType == null
                    && _state.State.StageExecutorMapByStageKey.TryGetValue(currentStageKey.Value, out var currentExecutor))
                {
                    currentExecutorType = currentExecutor.ProviderType;
                }
                if (currentExecutorType == null)
                {
                    throw new BusinessException(SwitchCurrentExecutorMissingCode,
                            "The current session Agent binding could not be resolved.");
                }

                // When the stage has no selection, its HeroId is null and this comparison is
                // false, so the switch proceeds.
                if (string.Equals(currentStageSelection?.HeroId, resolvedTargetHero.Summary.HeroId, StringComparison.OrdinalIgnoreCase))
                {
                    throw new BusinessException(SwitchSameAgentCode,
                            "The target Agent is already bound to this session.");
                }

                previousAgentName = ResolveAgentDisplayName(
                    currentStageSelection?.HeroName,
                    currentStageSelection?.HeroId);
                if (currentExecutorType != resolvedTargetHero.ExecutorType)
                {
                    continuationMessage = await BuildHeroContinuationAsync(
                        session, resolvedTargetHero, currentStageKey, previousAgentName);
                }
                var proposalSelection = BuildStoppedProposalStageSelection(
                    currentStageKey.Value,
                    currentStageSelection,
                    resolvedTargetHero);
                var stageSelectionChanged = UpdateStageHeroSelectionMap(currentStageKey, proposalSelection);
                var stageExecutorChanged = UpdateStageExecutorMap(currentStageKey, resolvedTargetHero.ExecutorType);
                // The state needs writing if either map reported a change.
                stateChanged = stageSelectionChanged || stageExecutorChanged;
            }
            else
            {
                throw new BusinessException(SwitchInvalidStateCode,
                        "Only stopped chat or proposal sessions can switch Agents.");
            }

            // The continuation's CessionId becomes the grain's CessionId, and
            // FinalizeHeroContinuationAsync later checks that it is still the same.
            if (continuationMessage is { } cont)
            {
                _state.State.CessionId = cont.Continuation!.CessionId;
                _state.State.PendingMessages.Enqueue(cont);
            }

            try
            {
                // A switch that changed nothing and built no continuation skips the write.
                if (stateChanged || continuationMessage is not null)
                    await _state.WriteStateAsync();
            }
            catch
            {
                // On a failed write every mutated field is put back and the exception is rethrown,
                // so in-memory state matches what was last persisted.
                _state.State.ChatHero = previousChatHero;
                _state.State.StageHeroSelectionMapByStageKey = previousStageSelections;
                _state.State.StageExecutorMapByStageKey = previousStageExecutors;
                _state.State.CessionId = previousCessionId;
                if (continuationMessage is not null)
                    _state.State.PendingMessages.Clear();
                throw;
            }

            // With a continuation, the audit message is created under the continuation's
            // HistoryMessageId; otherwise a new message with a fresh id is saved and pushed here.
            if (continuationMessage is { } cm && cm.Continuation is { } continuation)
            {
                await FinalizeHeroContinuationAsync(continuation);
            }
            else
            {
                var newAgentName = ResolveAgentDisplayName(
                    resolvedTargetHero.Summary.Name,
                    resolvedTargetHero.Summary.HeroId);
                var switchMessage = CreateStoppedSessionAgentSwitchMessage(
                    sessionId,
                    previousAgentName,
                    newAgentName);
                await _serviceProvider.RunInUoWAsync<SessionGrainDbService>(
                    db => db.SaveStructuredMessageAsync(switchMessage));
                await _messageService.SendToSessionAsync(
                    sessionId,
                    MessageStreamingDto.CreateSingle(MessagePayloadMapper.ToMessageResponseDto(switchMessage)));
            }

            // Clients are notified of the session change before the response is built from the
            // updated state.
            await BroadcastSessionUpdatedAsync(sessionId);
            return await GetSessionResponseAsync();
        }

        /// <summary>
        /// Readonly carries over only when the prior mode was Readonly and the session is a chat,
        /// or a proposal at the Generate stage in Drafting; for example a Readonly proposal at
        /// another stage gets Edit, and any prior Edit or null gets Edit.
        /// </summary>
        internal static MessageMode ResolveHeroContinuationMode(
            SessionType type, SessionStatus status, ProposalStageExecutorKey? stage, MessageMode? priorMode)
            => priorMode == MessageMode.Readonly && (type != SessionType.Proposal || (stage == ProposalStageExecutorKey.Generate && status == SessionStatus.Drafting))
                ? MessageMode.Readonly : MessageMode.Edit;

        internal const string ImageOnlyExecutionPrompt = "Please look at the attached image(s) and respond.";
        /// <summary>
        /// Builds the instruction text for the replacement hero from the session id, kind, stage
        /// key, settled status, mode and scope; the surface word selects the chat or proposal form
        /// of the three read commands.
        /// </summary>
        internal static string BuildHeroContinuationPrompt(
            SessionId sessionId, SessionType type, HeroContinuation continuation, MessageMode mode, string scope, string? locale)
        {
            var surface = type == SessionType.Proposal ? "proposal" : "chat";
            var readCommands = $"""
                calrero {surface} get --session-id {sessionId.Value} --json
                calrero {surface} messages --session-id {sessionId.Value} --json
                calrero {surface} messages --session-id {sessionId.Value} --page 2 --page-size 50 --order desc --json
                """;
            // Non-Chinese locales get the English text; the Chinese template carries the same
            // values and rules.
            if (!IsChineseLocale(locale))
                return $"""
                    You are the replacement hero in a fresh provider thread. Continue the existing TallaTia session: {sessionId.Value}.
                    This is the prior and current TallaTia session ID, not either provider's thread ID. Do not create another session.
                    Session kind: {type}; current authorized stage: {continuation.StageKey}; status: {continuation.SettledStatus}; execution mode: {mode}.
                    First recover the task, decisions, latest user instructions, and remaining authorized work using these read-only CLI commands.
                    Read older pages as needed when the initial history is insufficient:
                    {readCommands}
                    Use the existing connection configuration. If calrero is not on PATH, use npx @tallatia/cli only when its required runtime is available.
                    If the CLI is unavailable or a required read fails, report the exact blocker. Do not guess history, credentials, or a backend address.
                    Do not send to this session, trigger a lifecycle command, or create a replacement session to make yourself continue.
                    Continue only already-authorized work in the current stage; do not initiate implementation, archiving, or another stage.
                    If no authorized work remains, report readiness. Readonly mode prohibits all writes.
                    The following scope is context only, not a request to generate or change artifacts:
                    {scope}
                    """;
            return $"""
                你是新提供方线程中的替换英雄。继续现有 TallaTia 会话：{sessionId.Value}。
                这是原来和当前的 TallaTia 会话 ID，不是任何提供方的线程 ID。不得创建新会话。
                会话类型：{type}；当前授权阶段：{continuation.StageKey}；状态：{continuation.SettledStatus}；执行模式：{mode}。
                先使用以下只读 CLI 命令恢复任务、决定、最新用户指令和剩余授权工作；上下文不足时继续读取更早的分页：
                {readCommands}
                使用现有连接配置。仅当所需运行时可用且 calrero 不在 PATH 时，可用 npx @tallatia/cli 替代 calrero。
                CLI 不可用或必要读取失败时，报告确切阻碍；不得猜测历史、凭据或后端地址。
                不得向本会话发送消息、自行触发生命周期命令或创建替代会话来继续工作。
                仅继续当前阶段已获授权的工作；不得开始实施、归档或其他阶段。无剩余授权工作时报告就绪。
                Readonly 模式禁止任何写入。下列范围仅用于恢复上下文，不是要求生成或修改工件：
                {scope}
                """;
        }

        /// <summary>
        /// Idempotent: the CessionId update and the lookup of the history message run in one unit
        /// of work, and an existing message is reused, so a repeated call pushes the same message
        /// instead of saving a second one.
        /// </summary>
        private async Task FinalizeHeroContinuationAsync(HeroContinuation continuation)
        {
            // Guards against a different switch having replaced the CessionId since this
            // continuation was accepted.
            if (_state.State.CessionId != continuation.CessionId)
                throw new BusinessException(SwitchInvalidStateCode, "The accepted continuation context has changed.");
            var message = await _serviceProvider.RunInUoWAsync<SessionGrainDbService,
                DomainServices.SessionMessage>(async db =>
            {
                await db.UpdateCessionIdAsync(_state.State.SessionId, continuation.CessionId);
                var persisted = await db.GetStructuredMessageAsync(
                    _state.State.SessionId, continuation.HistoryMessageId);
                if (persisted is not null) return persisted;
                var created = CreateStoppedSessionAgentSwitchMessage(
                    _state.State.SessionId, continuation.PreviousAgentName,
                    continuation.NewAgentName, continuation.HistoryMessageId);
                await db.SaveStructuredMessageAsync(created);
                return created;
            });
            await _messageService.SendToSessionAsync(_state.State.SessionId,
                MessageStreamingDto.CreateSingle(MessagePayloadMapper.ToMessageResponseDto(message)));
        }

        /// <summary>
        /// Only chat and proposal sessions qualify, and only when they are not executing, not
        /// waiting for a reply and not active for the summary.
        /// </summary>
        private static bool IsStoppedSwitchableSession(DomainServices.Session session)
        {
            if (session.Type != SessionType.Chat && session.Type != SessionType.Proposal)
            {
                return false;
            }

            if (session.Status == SessionStatus.Executing)
            {
                return false;
            }

            if (SessionRuntimeState.IsWaitingForReply(session.Status))
            {
                return false;
            }

            return !SessionRuntimeState.IsActiveForSummary(session);
        }

        /// <summary>
        /// The script key and scenario name are kept from the current selection; when missing, both
        /// fall back to the same stage script key. The selection is always marked manual, not a
        /// fallback, and stamped in UTC.
        /// </summary>
        private static StageHeroSelectionDto BuildStoppedProposalStageSelection(
            ProposalStageExecutorKey stageKey,
            StageHeroSelectionDto? currentSelection,
            ResolvedChatHero targetHero)
        {
            return new StageHeroSelectionDto
            {
                StageKey = SessionExecutorSelectionResolver.ToStorageKey(stageKey),
                ScriptKey = currentSelection?.ScriptKey
                    ?? HeroScenarioCatalog.GetStageScriptKey(stageKey),
                ScenarioName = currentSelection?.ScenarioName
                    ?? HeroScenarioCatalog.GetStageScriptKey(stageKey),
                HeroId = targetHero.Summary.HeroId,
                HeroName = targetHero.Summary.Name,
                HeroIcon = targetHero.Summary.Icon,
                ExecutorType = targetHero.ExecutorType,
                UsedFallback = false,
                SelectionSource = "manual-hero",
                SelectedAt = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Returns the trimmed name, else the trimmed id, else a fixed label; for example (" Writer
        /// ", "h1") gives "Writer" and (null, " h1 ") gives "h1".
        /// </summary>
        private static string ResolveAgentDisplayName(string? heroName, string? heroId)
        {
            if (!string.IsNullOrWhiteSpace(heroName))
            {
                return heroName.Trim();
            }

            if (!string.IsNullOrWhiteSpace(heroId))
            {
                return heroId.Trim();
            }

            return "Unknown Agent";
        }

        /// <summary>
        /// Creates a system message with one plain text block such as "Agent switched: A -&gt; B"
        /// plus structured metadata; passing messageId lets a continuation reuse a known id so its
        /// later lookup can find it.
        /// </summary>
        internal static DomainServices.SessionMessage CreateStoppedSessionAgentSwitchMessage(
            SessionId sessionId,
            string previousAgentName,
            string newAgentName,
            Guid? messageId = null)
        {
            var message = new DomainServices.SessionMessage(
                messageId ?? Guid.NewGuid(), sessionId, MessageType.System, "system");
            message.AddContentBlock(new TextContentBlock
            {
                Id = Guid.NewGuid().ToString("D"),
                Text = "Agent switched: " + previousAgentName + " -> " + newAgentName,
                Format = TextFormat.Plain
            });
            message.SetStructuredMetadata("event", "stopped-session-agent-switch");
            message.SetStructuredMetadata("previousAgentName", previousAgentName);
            message.SetStructuredMetadata("newAgentName", newAgentName);
            return message;
        }
  /// <summary>
  /// Status values compared ordinally; only "starting" and "running" count as active, and active
  /// items are rewritten to "stopped" when a run ends.
  /// </summary>
  private const string AgentWorkActiveStatusStarting = "starting";
        private const string AgentWorkActiveStatusRunning = "running";
        private const string AgentWorkStoppedStatus = "stopped";
        /// <summary>
        /// Latest published snapshot, the run id it is currently bound to, and a revision counter
        /// that grows across runs so clients can order updates.
        /// </summary>
        private SessionAgentWorkUpdatedDto? _agentWorkSnapshot;
        private string? _agentWorkRunId;
        private long _agentWorkRevision;

        /// <summary>
        /// Returns the latest agent work snapshot.
        /// </summary>
        public Task<SessionAgentWorkUpdatedDto?> GetAgentWorkSnapshotAsync() =>
            Task.FromResult(_agentWorkSnapshot);

        /// <summary>
        /// Binds the snapshot lifecycle to a run. The previous snapshot is discarded but its
        /// revision counter is kept.
        /// </summary>
        internal async Task BeginAgentWorkRunAsync(string runId)
        {
            // The run id is set before publishing so the clearing update is tagged with the new
            // run; nothing is sent when the previous snapshot was null or empty.
            _agentWorkRunId = runId;
            var previous = _agentWorkSnapshot;
            _agentWorkSnapshot = null;
            if (previous is not { Items.Count: > 0 })
            {
                return;
            }

            // Announce the next revision with the previous items dropped.
            await PublishAgentWorkAsync(runId, previous.Provider, new List<SessionAgentWorkItemDto>());
        }

        /// <summary>
        /// A snapshot failure is logged as a warning instead of failing the run.
        /// </summary>
        private async Task BeginAgentWorkRunSafelyAsync(string runId)
        {
            // Wraps BeginAgentWorkRunAsync so any failure is only logged and the run continues.
            try
            {
                await BeginAgentWorkRunAsync(runId);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "Failed to start the agent work scope of run {RunId} for session {SessionId}",
                    runId, _state.State.SessionId.Value);
            }
        }

        /// <summary>
        /// A snapshot that arrives after its run has ended or been discarded is a late callback
        /// from an abandoned run and must be dropped.
        /// </summary>
        internal async Task HandleAgentWorkSnapshotAsync(ExecutorAgentWorkSnapshot payload, string providerName)
        {
            if (payload is null)
            {
                return;
            }

            // With no bound run, whether none began or EndAgentWorkRunAsync already cleared it,
            // the snapshot is dropped.
            var runId = _agentWorkRunId;
            if (runId is null)
            {
                _logger.LogDebug(
                    "Dropping an agent work snapshot for session {SessionId} because no run is active",
                    _state.State.SessionId.Value);
                return;
            }

            // The payload's provider wins when not blank; otherwise providerName is lowercased, so
            // "MyProvider" becomes "myprovider" and null becomes an empty string.
            var provider = !string.IsNullOrWhiteSpace(payload.Provider)
                ? payload.Provider
                : (providerName ?? string.Empty).ToLowerInvariant();
            await PublishAgentWorkAsync(runId, provider, payload.Items.Select(ToAgentWorkItemDto).ToList());
        }

        /// <summary>
        /// Ends the snapshot lifecycle of a run. A final snapshot is published only when the current
        /// snapshot belongs to that run and still holds active or blocking entries; the active
        /// entries are reported as stopped.
        /// </summary>
        internal async Task EndAgentWorkRunAsync(string runId)
        {
            try
            {
                // Only the run currently bound may end the scope; a stale or repeated run id
                // returns without publishing.
                if (!string.Equals(_agentWorkRunId, runId, StringComparison.Ordinal))
                {
                    return;
                }

                // Closing the run first makes this exactly-once and stops any snapshot that is
                // still in flight from resurrecting the items being cleared below.
                _agentWorkRunId = null;
                var current = _agentWorkSnapshot;
                // No final update is sent unless the stored snapshot belongs to this run and holds
                // at least one active or completion-blocking item.
                if (current is null
                    || !string.Equals(current.RunId, runId, StringComparison.Ordinal)
                    || !current.Items.Any(item => IsAgentWorkActive(item.Status) || item.BlocksCompletion))
                {
                    return;
                }

                var endedAt = DateTimeOffset.UtcNow;
                // Active items become stopped, keeping an existing EndedAt or taking now; other
                // items are copied unchanged. For example running (no end) and completed (ended
                // t1) become stopped (now) and completed (t1).
                var items = current.Items
                    .Select(item => IsAgentWorkActive(item.Status)
                        ? CopyAgentWorkItem(item, AgentWorkStoppedStatus, item.EndedAt ?? endedAt)
                        : CopyAgentWorkItem(item, item.Status, item.EndedAt))
                    .ToList();
                // The run id is passed explicitly because the bound run id was already cleared
                // above.
                await PublishAgentWorkAsync(runId, current.Provider, items);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "Failed to publish the final agent work snapshot of run {RunId} for session {SessionId}",
                    runId, _state.State.SessionId.Value);
            }
        }

        /// <summary>
        /// The revision is incremented before the snapshot is created, for example 4 becomes 5, and
        /// the snapshot is stored before sending, so GetAgentWorkSnapshotAsync returns it even if
        /// the send fails; send failures are only logged.
        /// </summary>
        private async Task PublishAgentWorkAsync(string runId, string provider, List<SessionAgentWorkItemDto> items)
        {
            var sessionId = _state.State.SessionId;
            var update = SessionAgentWorkUpdatedDto.Create(sessionId.Value, runId,
                ++_agentWorkRevision, provider, items);
            _agentWorkSnapshot = update;
            try
            {
                await _messageService.SendSessionAgentWorkUpdatedAsync(sessionId, update);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "Failed to send agent work snapshot revision {Revision} of session {SessionId}",
                    update.Revision, sessionId.Value);
            }
        }

        private static bool IsAgentWorkActive(string? status)
        {
            return string.Equals(status, AgentWorkActiveStatusStarting, StringComparison.Ordinal)
                   || string.Equals(status, AgentWorkActiveStatusRunning, StringComparison.Ordinal);
        }
        /// <summary>
        /// Tool identities keyed by ordinal string, and a flag tracking whether the current turn
        /// has produced assistant text.
        /// </summary>
        private readonly Dictionary<string, ClaudeToolIdentity> _claudeToolIdentities = new(StringComparer.Ordinal);
        private bool _claudeTurnHasAssistantText;

        /// <summary>
        /// Services declared with null! must be assigned before any member here uses them.
        /// </summary>
        private ILogger<SessionGrain> _logger = null!;
        private IServiceProvider _serviceProvider = null!;
        private IExecutorGrainFactory _executorGrainFactory = null!;
        private IMessageService _messageService = null!;
        private ILicenseService _licenseService = null!;
        private IPromptProvider _promptProvider = null!;
        private IOpenSpecFileService _openSpecFileService = null!;
        private IMonoSpecsService _monoSpecsService = null!;
        /// <summary>
        /// Persisted grain state; the switch writes it through WriteStateAsync and restores its
        /// fields in memory when that write fails.
        /// </summary>
        private IPersistentState<SessionState> _state = null!;
        private global::Orleans.Runtime.IGrainTimer? _timer;
        private SessionRuntimeContext _runtimeContext = null!;
        private ChatSessionGrain _chatSessionComponent = null!;
        private ProposalSessionGrain _proposalSessionComponent = null!;
        private PostStateActionDispatcher _postStateActionDispatcher = null!;
        /// <summary>
        /// A non-null active run blocks an Agent switch.
        /// </summary>
        private ActiveRun? _activeRun;
        private const string DefaultUserId = "default";
        private const string ChatBindingMetadataKey = "chatBinding";
        private const string ChatHeroIdMetadataKey = "heroId";
        private TimeSpan _stopWaitTimeout;
        private DateTime? _runStartedAt;
        internal const int StreamingTextFlushThreshold = 48;
        /// <summary>
        /// 2000 milliseconds, a two-second delay.
        /// </summary>
        internal const int DefaultCalreroTaskDispatchDelayMilliseconds = 2000;
        private SessionNotificationChannel? _notificationChannel;
        private SessionNotificationRunScope? _notificationRunScope;
        private const string LegacyWorkspaceArchiveMarker = "__WORKSPACE_ARCHIVE__";
        private bool _pendingHeadActivated;
        /// <summary>
        /// A semaphore with one slot acts as an async lock over scheduled message handling.
        /// </summary>
        private readonly SemaphoreSlim _scheduledMessagesLock = new(1, 1);
        /// <summary>
        /// Steer records keyed by ordinal string, with a counter that hands out their order.
        /// </summary>
        private readonly Dictionary<string, SessionSteerRecord> _steerRecords = new(StringComparer.Ordinal);
        private long _nextSteerOrder;
        private const string AskUserQuestionToolName = "AskUserQuestion";
        private const string AnswerFallbackHeader = "My answers to your questions:";

        /// <summary>
        /// Question lookups and the in-progress and pending question id sets all use ordinal string
        /// comparison.
        /// </summary>
        private readonly Dictionary<string, UserQuestionReference> _userQuestionIndex = new(StringComparer.Ordinal);
        private readonly HashSet<string> _answeringQuestions = new(StringComparer.Ordinal);
        private readonly HashSet<string> _pendingUserQuestionIds = new(StringComparer.Ordinal);
        internal const string CopilotRejectedAnswerText = "The user gave no answer.";
        internal const string SecretAnswerPlaceholder = "[redacted]";
        private bool _waitingForReplyEntered;
        /// <summary>
        /// One-slot semaphore that serializes entry into the waiting-for-reply state tracked by the
        /// flag above.
        /// </summary>
        private readonly SemaphoreSlim _waitingForReplyGate = new(1, 1);
    }
