/*
 * Resolves the hero data a session grain needs before it dispatches work to an executor: which
 * hero a chat message targets, hero snapshots stored on chat and proposal-stage messages, and the
 * system message built from the hero's traits and SOUL material. Trait and SOUL snapshots are
 * cached in the grain's persisted state, either per proposal stage key or in one chat slot. A
 * cached snapshot is reused only while ShouldReuseSnapshot accepts it for the current hero and
 * cession; otherwise it is reloaded inside a unit of work and the state is written back. The
 * system message is resolved at most once per cession, gated by
 * SessionSystemMessageDispatchTracker. The file also builds the grain's lazily created runtime
 * components and runs conversation title optimization, broadcasting a session update after some
 * outcomes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.Models;
using CalsaBex.ClaudeHelper.AI.Prompts;
using CalsaBex.DomainServices;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.LicenseClients;
using CalsaBex.Application.Services;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.Orleans.Models;
using CalsaBex.Orleans.PostStateActions;
using CalsaBex.Orleans.State;
using CalsaBex.SignalR;

namespace CalsaBex.Orleans;

/// <summary>
/// SessionGrain - handles session message queue and execution state
/// </summary>
internal partial class SessionGrain : Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    /// <summary>
    /// Asks the AI grain for an optimized title from the plan's current title and first user
    /// message, passing null scenario settings and a null final argument, then applies the result
    /// in a unit of work. Any exception is logged and recorded as a failure instead of being
    /// rethrown, so the task returned here does not fault from those errors.
    /// </summary>
    private async Task RunConversationTitleOptimizationInBackgroundAsync(ConversationTitleOptimizationDispatchPlan dispatchPlan)
    {
        try
        {
            var optimizationResult = await _serviceProvider.GetRequiredService<IGrainFactory>()
                .GetAIGrain()
                .OptimizeConversationTitleAsync(
                    dispatchPlan.CurrentTitle,
                    dispatchPlan.FirstUserMessage,
                    (ProposalOptimizationScenarioSettingsDto?)null,
                    (string?)null);
            var applyResult = await _serviceProvider
                .RunInUoWAsync<SessionGrainDbService, ConversationTitleOptimizationApplyResult>(dbService =>
                    dbService.ApplyConversationTitleOptimizationResultAsync(dispatchPlan.SessionId, optimizationResult));
            // A session update is broadcast only when the apply result reports
            // PersistedWithoutChanges; every other apply outcome sends nothing from this method.
            if (applyResult.PersistedWithoutChanges)
            {
                await BroadcastSessionUpdatedFromBackgroundAsync(dispatchPlan.SessionId);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Conversation title optimization failed for session {SessionId}",
                dispatchPlan.SessionId.Value);
            // The exception message is stored as the failure reason, and clients are notified only
            // when the database service reports that it actually marked the session.
            var markedFailed = await _serviceProvider
                .RunInUoWAsync<SessionGrainDbService, bool>(dbService =>
                    dbService.MarkConversationTitleOptimizationFailedAsync(dispatchPlan.SessionId, ex.Message));
            if (markedFailed)
            {
                await BroadcastSessionUpdatedFromBackgroundAsync(dispatchPlan.SessionId);
            }
        }
    }

    /// <summary>
    /// Reads the session response through the grain factory by session id rather than from this
    /// instance's fields, then pushes it to clients through the message service.
    /// </summary>
    private async Task BroadcastSessionUpdatedFromBackgroundAsync(SessionId sessionId)
    {
        var sessionResponse = await _serviceProvider.GetRequiredService<IGrainFactory>()
            .GetSessionGrain(sessionId)
            .GetSessionResponseAsync();
        await _messageService.SendSessionUpdatedAsync(sessionId, sessionResponse);
    }

    /// <summary>
    /// Created on first access and cached in _postStateActionDispatcher, so every later access
    /// returns the same dispatcher and claim set; the action host wraps this grain instance.
    /// </summary>
    internal CalsaBex.Orleans.PostStateActions.IPostStateActionPublisher PostStateActionPublisher =>
        _postStateActionDispatcher ??= new CalsaBex.Orleans.PostStateActions.PostStateActionDispatcher(
            Services.GetRequiredService<CalsaBex.Orleans.PostStateActions.PostStateCatalog>(),
            Services.GetRequiredService<CalsaBex.Orleans.PostStateActions.IPostStateRuleProvider>(),
            new SessionGrainActionHost(this),
            new CalsaBex.Orleans.PostStateActions.PostStateClaimSet(256),
            Services.GetRequiredService<ILogger<CalsaBex.Orleans.PostStateActions.PostStateActionDispatcher>>());

    /// <summary>
    /// Lazily created and cached; the chat and proposal components both receive this single
    /// RuntimeContext instance.
    /// </summary>
    internal SessionRuntimeContext RuntimeContext => _runtimeContext ??= new SessionRuntimeContext(this);
    internal ChatSessionGrain ChatSessionComponent => _chatSessionComponent ??= new ChatSessionGrain(RuntimeContext);
    internal ProposalSessionGrain ProposalSessionComponent => _proposalSessionComponent ??= new ProposalSessionGrain(RuntimeContext);
    /// <summary>
    /// Internal pass-through accessors that expose the grain's injected services, persisted state
    /// and grain factory to other code in the assembly.
    /// </summary>
    internal ILogger<SessionGrain> Logger => _logger;
    internal IServiceProvider Services => _serviceProvider;
    internal IExecutorGrainFactory ExecutorGrainFactory => _executorGrainFactory;
    internal IMessageService MessageService => _messageService;
    internal IPromptProvider PromptProvider => _promptProvider;
    internal IOpenSpecFileService OpenSpecFileService => _openSpecFileService;
    internal IPersistentState<SessionState> SessionPersistentState => _state;
    internal IGrainFactory OrleansGrainFactory => GrainFactory;

    /// <summary>
    /// Maps a session type to its cached component; any type other than Chat or Proposal throws
    /// NotSupportedException rather than returning null.
    /// </summary>
    internal ISessionRuntimeComponent GetRuntimeComponent(SessionType sessionType)
        => sessionType switch
        {
            SessionType.Chat => ChatSessionComponent,
            SessionType.Proposal => ProposalSessionComponent,
            _ => throw new NotSupportedException($"Session type {sessionType} is not supported")
        };

    internal async Task<ISessionRuntimeComponent> ResolveCurrentRuntimeComponentAsync(
        CancellationToken cancellationToken = default)
    {
        // State must be initialized first so that _state.State.SessionId is usable when the
        // session type is looked up.
        await EnsureStateInitializedAsync(cancellationToken);
        var sessionType = await GrainFactory.ResolveSessionTypeAsync(_serviceProvider, _state.State.SessionId, cancellationToken);
        return GetRuntimeComponent(sessionType);
    }

    /// <summary>
    /// Constructor with dependency injection via Orleans
    /// </summary>
    public SessionGrain(
        ILogger<SessionGrain> logger,
        IServiceProvider serviceProvider,
        IExecutorGrainFactory executorGrainFactory,
        IMessageService messageService,
        ILicenseService licenseService,
        IPromptProvider promptProvider,
        IOpenSpecFileService openSpecFileService,
        IMonoSpecsService monoSpecsService,
        [PersistentState("session")] IPersistentState<SessionState> state)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _executorGrainFactory = executorGrainFactory;
        _messageService = messageService;
        _licenseService = licenseService;
        _promptProvider = promptProvider;
        _openSpecFileService = openSpecFileService;
        _monoSpecsService = monoSpecsService;
        _state = state;
    }

    /// <summary>
    /// Returns false when no resolver is registered or when reading the setting throws, so a
    /// missing or failing setting starts the run with interactive questions off; cancellation is
    /// not caught and propagates to the caller.
    /// </summary>
    internal async Task<bool> IsInteractiveControlEnabledForDispatchAsync(
        AIProviderType executorType,
        CancellationToken cancellationToken)
    {
        var interactiveControlResolver = _serviceProvider.GetService<IAgentCliInteractiveControlResolver>();
        if (interactiveControlResolver == null)
        {
            return false;
        }

        try
        {
            return await interactiveControlResolver.IsInteractiveControlEnabledAsync(executorType, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(
                ex,
                "Failed to read the interactive control setting for executor {ExecutorType}; the run starts with interactive questions off.",
                executorType);
            return false;
        }
    }

    /// <summary>
    /// Resolve the chat hero identifier from PendingMessage Metadata.
    /// Returns null if metadata does not contain a heroId.
    /// </summary>
    internal static string? ResolveHeroIdFromPendingMessage(PendingMessage pendingMessage)
    {
        // A message without metadata, or whose metadata lacks the hero id key, yields null.
        if (pendingMessage.Metadata == null)
        {
            return null;
        }

        if (!pendingMessage.Metadata.TryGetValue(ChatHeroIdMetadataKey, out var rawHeroId))
        {
            return null;
        }

        // The value is trimmed, so "  abc  " becomes "abc"; a stored null stays null, while a
        // whitespace-only value becomes an empty string, not null.
        return rawHeroId?.Trim();
    }

    /// <summary>
    /// Create a chat hero snapshot for denormalization on ChatMessageEntity.
    /// Uses the session's current ChatHeroSummaryDto.
    /// </summary>
    internal async Task<MessageHeroSnapshotDto?> ResolveChatExecutionHeroSnapshotAsync(
        PendingMessage pendingMessage,
        (string HeroId, AIProviderType Executor, string ResolutionSource)? heroExecutionContext)
    {
        // The session's persisted ChatHero takes precedence; only when it is absent is a hero
        // resolved, from the message metadata first and the execution context's hero id second. If
        // that still finds nothing, the mapper receives a null summary.
        var heroSummary = _state.State.ChatHero;
        if (heroSummary == null)
        {
            var resolvedHeroId = ResolveHeroIdFromPendingMessage(pendingMessage) ?? heroExecutionContext?.HeroId;
            heroSummary = (await ResolveChatHeroForCreateAsync(resolvedHeroId))?.Summary;
        }

        return MessagePayloadMapper.CreateChatHeroSnapshot(heroSummary);
    }

    /// <summary>
    /// Create or retrieve a proposal stage snapshot for denormalization on ProposalStageMessageEntity.
    /// Uses runtimeProposalSelection first, then falls back to the persisted stage selection.
    /// </summary>
    internal Task<MessageHeroSnapshotDto?> ResolveProposalExecutionHeroSnapshotAsync(
        StageHeroSelectionDto? runtimeProposalSelection,
        ProposalStageExecutorKey? stageKey)
    {
        // An explicit runtime selection wins; the persisted stage selection is looked up only when
        // none is given and a stage key exists. With neither, the mapper receives null. The work
        // is synchronous, so the result is wrapped in a completed task.
        var selection = runtimeProposalSelection;
        if (selection == null && stageKey.HasValue)
        {
            selection = TryGetExistingStageSelection(stageKey.Value);
        }

        return Task.FromResult(MessagePayloadMapper.CreateStageHeroSnapshot(selection));
    }

    /// <summary>
    /// Resolve the system message that should be sent to the executor.
    /// When a session binds to a hero, this includes Trait guidance and SOUL material.
    /// </summary>
    internal async Task<string?> ResolveExecutionSystemMessageAsync(SessionExecutionRoute executionRoute, CancellationToken token)
    {
        // Traits are resolved before SOUL and each call may persist state. A missing or invalid
        // hero id gives an empty trait list and a null SOUL snapshot, and the compiler is still
        // called, with no existing system message to build on.
        var heroTraits = await ResolveHeroTraitSnapshotAsync(executionRoute.HeroId, executionRoute.StageKey, token);
        var heroSnapshot = await ResolveHeroSoulSnapshotAsync(executionRoute.HeroId, executionRoute.StageKey, token);
        var systemMessage = SessionSystemMessageCompiler.BuildSystemMessage(
            existingSystemMessage: null,
            traits: heroTraits,
            soul: heroSnapshot?.Soul,
            soulPath: heroSnapshot?.SoulPath);

        // The logged flags only report whether the compiled text contains each tag, using an
        // ordinal substring check.
        _logger.LogDebug(
            "Resolved execution system message for session {SessionId} cession {CessionId} hero {HeroId} stageKey {StageKey}: hasSystemMessage={HasSystemMessage}, hasHeroTraitTag={HasHeroTraitTag}, hasHeroSoulTag={HasHeroSoulTag}, hasLanguageDirective={HasLanguageDirective}",
            _state.State.SessionId.Value,
            _state.State.CessionId.Value,
            executionRoute.HeroId ?? "(none)",
            executionRoute.StageKeyForLog,
            !string.IsNullOrWhiteSpace(systemMessage),
            systemMessage?.Contains("<hero_traits>", StringComparison.Ordinal) == true,
            systemMessage?.Contains("<hero_soul>", StringComparison.Ordinal) == true,
            systemMessage?.Contains("<language_directive>", StringComparison.Ordinal) == true);

        return systemMessage;
    }

    internal async Task<string?> TryResolveExecutionSystemMessageForNewCessionAsync(
        SessionExecutionRoute executionRoute,
        CancellationToken token)
    {
        // Resolution happens once per cession: the first call for a cession resolves and marks it,
        // and later calls for the same cession return null so no system message is sent again.
        var currentCessionId = _state.State.CessionId;
        if (SessionSystemMessageDispatchTracker.IsInitialized(currentCessionId))
        {
            _logger.LogInformation(
                "Skipping execution system message resolution for session {SessionId} cession {CessionId} hero {HeroId} stageKey {StageKey}: system-message initialization already completed",
                _state.State.SessionId.Value,
                currentCessionId.Value,
                executionRoute.HeroId ?? "(none)",
                executionRoute.StageKeyForLog);
            return null;
        }

        // The cession is marked only after resolution succeeds, so if resolution throws, the
        // cession stays unmarked and the next call tries again.
        var systemMessage = await ResolveExecutionSystemMessageAsync(executionRoute, token);
        var trackedCessionCount = SessionSystemMessageDispatchTracker.MarkInitialized(currentCessionId);
        _logger.LogDebug(
            "Recorded execution system message initialization for session {SessionId} cession {CessionId} hero {HeroId} stageKey {StageKey}: hasSystemMessage={HasSystemMessage}, trackedCessionCount={TrackedCessionCount}, trackerCapacity={TrackerCapacity}",
            _state.State.SessionId.Value,
            currentCessionId.Value,
            executionRoute.HeroId ?? "(none)",
            executionRoute.StageKeyForLog,
            !string.IsNullOrWhiteSpace(systemMessage),
            trackedCessionCount,
            50);
        return systemMessage;
    }

    private async Task<IReadOnlyList<HeroTraitDto>> ResolveHeroTraitSnapshotAsync(
        string? heroId,
        ProposalStageExecutorKey? stageKey,
        CancellationToken token)
    {
        // A missing or blank hero id returns an empty trait list without touching the cache or
        // writing state.
        if (string.IsNullOrWhiteSpace(heroId))
        {
            _logger.LogWarning(
                "Skipping hero Trait resolution for session {SessionId} cession {CessionId}: no hero id provided (stageKey: {StageKey})",
                _state.State.SessionId.Value,
                _state.State.CessionId.Value,
                stageKey.HasValue ? SessionExecutorSelectionResolver.ToStorageKey(stageKey.Value) : "none");

            return Array.Empty<HeroTraitDto>();
        }

        var normalizedHeroId = heroId.Trim();
        // The trimmed id must parse as a Guid other than Guid.Empty; for example "not-a-guid" is
        // logged and an empty list is returned.
        if (!Guid.TryParse(normalizedHeroId, out var parsedHeroId) || parsedHeroId == Guid.Empty)
        {
            _logger.LogWarning(
                "Skipping hero Trait resolution for session {SessionId} cession {CessionId}: invalid hero id {HeroId} (stageKey: {StageKey})",
                _state.State.SessionId.Value,
                _state.State.CessionId.Value,
                normalizedHeroId,
                stageKey.HasValue ? SessionExecutorSelectionResolver.ToStorageKey(stageKey.Value) : "none");

            return Array.Empty<HeroTraitDto>();
        }

        var currentCessionId = _state.State.CessionId;

        // Try cached snapshot first
        HeroTraitSnapshotState? cachedSnapshot;
        // Proposal stages cache snapshots per stage key, while chat uses a single slot, so each
        // stage and the chat hero are cached independently.
        if (stageKey.HasValue)
        {
            _state.State.StageHeroTraitSnapshotMapByStageKey.TryGetValue(
                stageKey.Value,
                out cachedSnapshot);
        }
        else
        {
            cachedSnapshot = _state.State.ChatHeroTraitSnapshot;
        }

        // Whether a cached snapshot may be reused is decided from the hero id and current cession;
        // the null-forgiving operator relies on ShouldReuseSnapshot returning true only for a
        // non-null snapshot.
        if (SessionSystemMessageCompiler.ShouldReuseSnapshot(cachedSnapshot, normalizedHeroId, currentCessionId))
        {
            _logger.LogDebug(
                "Reusing cached hero Trait snapshot for session {SessionId} cession {CessionId} hero {HeroId} stageKey {StageKey}: traitCount={TraitCount}",
                _state.State.SessionId.Value,
                currentCessionId.Value,
                normalizedHeroId,
                stageKey.HasValue ? SessionExecutorSelectionResolver.ToStorageKey(stageKey.Value) : "chat",
                cachedSnapshot!.Traits.Count);
            return cachedSnapshot.Traits;
        }

        // Refresh from repository
        var traitRecords = await _serviceProvider
            .RunInUoWAsync<SessionGrainDbService, List<HeroTraitDto>>(dbService =>
                dbService.GetHeroTraitSnapshotAsync(CalsaBex.Models.HeroId.From(parsedHeroId)));

        _logger.LogDebug(
            "Loaded hero Trait snapshot from repository for session {SessionId} cession {CessionId} hero {HeroId} stageKey {StageKey}: traitCount={TraitCount}",
            _state.State.SessionId.Value,
            currentCessionId.Value,
            normalizedHeroId,
            stageKey.HasValue ? SessionExecutorSelectionResolver.ToStorageKey(stageKey.Value) : "chat",
            traitRecords.Count);

        // Update cache
        var snapshot = SessionSystemMessageCompiler.CreateTraitSnapshot(
            normalizedHeroId,
            traitRecords,
            currentCessionId,
            DateTime.UtcNow);

        // The fresh snapshot replaces whatever the slot held, including a snapshot for a different
        // hero or an earlier cession.
        if (stageKey.HasValue)
        {
            _state.State.StageHeroTraitSnapshotMapByStageKey[stageKey.Value] = snapshot;
        }
        else
        {
            _state.State.ChatHeroTraitSnapshot = snapshot;
        }

        // The cache update is persisted so it survives grain reactivation; a failed write
        // propagates and the loaded traits are not returned.
        await _state.WriteStateAsync(token);

        return snapshot.Traits;
    }

    private async Task<HeroSoulSnapshotState?> ResolveHeroSoulSnapshotAsync(
        string? heroId,
        ProposalStageExecutorKey? stageKey,
        CancellationToken token)
    {
        // A missing or blank hero id returns null, so the system message is built without SOUL
        // material and no state is written.
        if (string.IsNullOrWhiteSpace(heroId))
        {
            _logger.LogWarning(
                "Skipping hero SOUL resolution for session {SessionId} cession {CessionId}: no hero id provided (stageKey: {StageKey})",
                _state.State.SessionId.Value,
                _state.State.CessionId.Value,
                stageKey.HasValue ? SessionExecutorSelectionResolver.ToStorageKey(stageKey.Value) : "none");

            return null;
        }

        var normalizedHeroId = heroId.Trim();
        // The same Guid rule as trait resolution applies: an unparsable or empty Guid is logged
        // and yields null.
        if (!Guid.TryParse(normalizedHeroId, out var parsedHeroId) || parsedHeroId == Guid.Empty)
        {
            _logger.LogWarning(
                "Skipping hero SOUL resolution for session {SessionId} cession {CessionId}: invalid hero id {HeroId} (stageKey: {StageKey})",
                _state.State.SessionId.Value,
                _state.State.CessionId.Value,
                normalizedHeroId,
                stageKey.HasValue ? SessionExecutorSelectionResolver.ToStorageKey(stageKey.Value) : "none");

            return null;
        }

        var currentCessionId = _state.State.CessionId;

        // Try cached snapshot first
        HeroSoulSnapshotState? cachedSnapshot;
        // Same per-stage or single chat slot layout as the trait cache, held in separate SOUL maps
        // and fields.
        if (stageKey.HasValue)
        {
            _state.State.StageHeroSoulSnapshotMapByStageKey.TryGetValue(
                stageKey.Value,
                out cachedSnapshot);
        }
        else
        {
            cachedSnapshot = _state.State.ChatHeroSoulSnapshot;
        }

        // A reused snapshot is returned as is, even when its Soul text is blank, as the logged
        // hasSoul flag shows.
        if (SessionSystemMessageCompiler.ShouldReuseSnapshot(cachedSnapshot, normalizedHeroId, currentCessionId))
        {
            _logger.LogDebug(
                "Reusing cached hero SOUL snapshot for session {SessionId} cession {CessionId} hero {HeroId} stageKey {StageKey}: hasSoul={HasSoul}",
                _state.State.SessionId.Value,
                currentCessionId.Value,
                normalizedHeroId,
                stageKey.HasValue ? SessionExecutorSelectionResolver.ToStorageKey(stageKey.Value) : "chat",
                !string.IsNullOrWhiteSpace(cachedSnapshot!.Soul));
            return cachedSnapshot;
        }

        // Refresh from repository
        var soulSnapshot = await _serviceProvider
            .RunInUoWAsync<SessionGrainDbService, (string? Soul, string? SoulPath)>(dbService =>
                dbService.GetHeroSoulSnapshotAsync(CalsaBex.Models.HeroId.From(parsedHeroId)));

        _logger.LogDebug(
            "Loaded hero SOUL snapshot from repository for session {SessionId} cession {CessionId} hero {HeroId} stageKey {StageKey}: hasSoul={HasSoul}, hasSoulPath={HasSoulPath}",
            _state.State.SessionId.Value,
            currentCessionId.Value,
            normalizedHeroId,
            stageKey.HasValue ? SessionExecutorSelectionResolver.ToStorageKey(stageKey.Value) : "chat",
            !string.IsNullOrWhiteSpace(soulSnapshot.Soul),
            !string.IsNullOrWhiteSpace(soulSnapshot.SoulPath));

        // Update cache
        var snapshot = SessionSystemMessageCompiler.CreateSnapshot(
            normalizedHeroId,
            soulSnapshot.Soul,
            soulSnapshot.SoulPath,
            currentCessionId,
            DateTime.UtcNow);

        // The snapshot is stored even when the repository returned no SOUL or path, so a later
        // call in the same cession can reuse that empty result without querying again.
        if (stageKey.HasValue)
        {
            _state.State.StageHeroSoulSnapshotMapByStageKey[stageKey.Value] = snapshot;
        }
        else
        {
            _state.State.ChatHeroSoulSnapshot = snapshot;
        }

        // Persisting here keeps the SOUL cache consistent with the trait cache across
        // reactivation; a failed write propagates to the caller.
        await _state.WriteStateAsync(token);

        return snapshot;
    }

    /// <summary>
    /// The hero id is taken from the message metadata first and the session's ChatHero second. An
    /// executable hero returns with source "chat-hero"; otherwise the special emergency team is
    /// resolved, receiving the preferred id, which may be null.
    /// </summary>
    internal async Task<(string HeroId, AIProviderType ExecutorType, string ResolutionSource)?> ResolveChatHeroExecutionContextAsync(PendingMessage pendingMessage, CancellationToken token)
    {
        var preferredHeroId = ResolveHeroIdFromPendingMessage(pendingMessage)
                              ?? _state.State.ChatHero?.HeroId;

        if (!string.IsNullOrWhiteSpace(preferredHeroId))
        {
            var chatHeroContext = await TryResolveExecutableChatHeroAsync(preferredHeroId, token);
            if (chatHeroContext is not null)
            {
                // The first two tuple items are the hero id and executor type, matching the order
                // of the returned context.
                return (chatHeroContext.Value.Item1, chatHeroContext.Value.Item2, "chat-hero");
            }

            _logger.LogWarning(
                "Chat hero {HeroId} for session {SessionId} is unavailable. Falling back to the special emergency team.",
                preferredHeroId,
                _state.State.SessionId.Value);
        }

        // Chat sessions without a normal execution hero fall back to the special emergency team
        return await ResolveSpecialEmergencyTeamExecutionContextAsync(preferredHeroId, token);
    }
}
