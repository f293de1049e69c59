/*
 * Gives session orchestration helpers one object through which they reach the owning session
 * grain's services, persisted state and runtime operations. Every member forwards to the owner on
 * each call and keeps no state of its own, so any order of calls the owner needs still holds. A
 * few members add behaviour on the way: the pending-message handler gets a default for its current
 * message, unit-of-work calls run on the owner's service provider, and the AI language lookup has
 * a fallback value.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.ClaudeHelper.AI.Prompts;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Models;
using ValidationResult = CalsaBex.DomainServices.Models.ValidationResult;
using CalsaBex.Models;
using CalsaBex.Orleans.Handlers;
using CalsaBex.Orleans.Models;
using CalsaBex.Orleans.State;
using CalsaBex.SignalR;

namespace CalsaBex.Orleans;

/// <summary>
/// Encapsulates the execution dependencies of <see cref="SessionGrain"/> so non-grain orchestration
/// classes can invoke runtime helpers without receiving the grain instance directly.
/// </summary>
internal sealed class SessionRuntimeContext(SessionGrain owner) {
    /// <summary>
    /// Each property reads the owner on every access rather than caching a value, so callers always
    /// see the owner's current instances.
    /// </summary>
    internal ILogger<SessionGrain> Logger => owner.Logger;

    internal IServiceProvider Services => owner.Services;

    internal IExecutorGrainFactory ExecutorGrainFactory => owner.ExecutorGrainFactory;

    internal IMessageService MessageService => owner.MessageService;

    internal IPromptProvider PromptProvider => owner.PromptProvider;

    internal IOpenSpecFileService OpenSpecFileService => owner.OpenSpecFileService;

    /// <summary>
    /// Returns the owner's in-memory persisted state object; changes made through it are not stored
    /// until WriteStateAsync is called.
    /// </summary>
    internal SessionState State => owner.SessionPersistentState.State;

    /// <summary>
    /// Persists whatever is currently in State, so mutate State first and then call this.
    /// </summary>
    internal Task WriteStateAsync(CancellationToken cancellationToken = default) =>
        owner.SessionPersistentState.WriteStateAsync(cancellationToken);

    internal Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default) =>
        owner.EnsureStateInitializedAsync(cancellationToken);

    internal Task PersistCanonicalExecutorStateIfNeededAsync() =>
        owner.PersistCanonicalExecutorStateIfNeededAsync();

    internal Task BroadcastSessionUpdatedAsync(SessionId sessionId) =>
        owner.BroadcastSessionUpdatedAsync(sessionId);

    internal Task DiscardScheduledMessagesAsync() =>
        owner.DiscardScheduledMessagesAsync();

    internal Task SendProposalErrorAsync(SessionId sessionId, string error) =>
        owner.SendProposalErrorAsync(sessionId, error);

    internal Task SendProposalValidationFailedNotificationAsync(SessionId sessionId, ValidationResult validation) =>
        owner.SendProposalValidationFailedNotificationAsync(sessionId, validation);

    internal Task UpdateCalreroTaskDispatchLifecycleAsync(CalreroTaskInitialMessageCommand command, string status, string? error = null) =>
        owner.UpdateCalreroTaskDispatchLifecycleAsync(command, status, error);

    /// <summary>
    /// The owner runs the callback once after the due time; this wrapper adds no delay or retry of
    /// its own.
    /// </summary>
    internal void ScheduleOneShot(Func<Task> callback, TimeSpan dueTime) =>
        owner.ScheduleOneShot(callback, dueTime);

    internal Task HandleCalreroTaskDispatchFailureAsync(CalreroTaskInitialMessageCommand command, Exception exception) =>
        owner.HandleCalreroTaskDispatchFailureAsync(command, exception);

    internal Task InterruptWaitingForReplyAsync(WaitingForReplyInterruptReason reason) =>
        owner.InterruptWaitingForReplyAsync(reason);

    internal Task<bool> IsProposalOptimizedAsync() =>
        owner.IsProposalOptimizedAsync();

    internal Task<SessionResponseDto> UpdateSessionAsync(SessionUpdateCommand command) =>
        owner.UpdateSessionAsync(command);

    internal Task<StageHeroSelectionDto> ResolveProposalStageSelectionAsync(ProposalStageExecutorKey stage, string? preferredHeroId) =>
        owner.ResolveProposalStageSelectionAsync(stage, preferredHeroId);

    internal Task<ResolvedChatHero> ResolveChatHeroForCreateAsync(string? heroId) =>
        owner.ResolveChatHeroForCreateAsync(heroId);

    internal bool UpdateChatHero(ChatHeroSummaryDto? chatHero) =>
        owner.UpdateChatHero(chatHero);

    internal bool UpdateStageHeroSelectionMap(ProposalStageExecutorKey? stage, StageHeroSelectionDto selection) =>
        owner.UpdateStageHeroSelectionMap(stage, selection);

    internal bool UpdateStageExecutorMap(ProposalStageExecutorKey? stage, AIProviderType executorType) =>
        owner.UpdateStageExecutorMap(stage, executorType);

    internal Task<(string KeyPrefix, AIProviderType ExecutorType, string? Model)?> ResolveChatHeroExecutionContextAsync(
        PendingMessage pendingMessage,
        CancellationToken cancellationToken) =>
        owner.ResolveChatHeroExecutionContextAsync(pendingMessage, cancellationToken);

    internal Task<MessageHeroSnapshotDto?> ResolveChatExecutionHeroSnapshotAsync(
        PendingMessage pendingMessage,
        (string KeyPrefix, AIProviderType ExecutorType, string? Model)? heroExecutionContext) =>
        owner.ResolveChatExecutionHeroSnapshotAsync(pendingMessage, heroExecutionContext);

    internal Task<MessageHeroSnapshotDto?> ResolveProposalExecutionHeroSnapshotAsync(
        StageHeroSelectionDto? runtimeProposalSelection,
        ProposalStageExecutorKey? stageKey) =>
        owner.ResolveProposalExecutionHeroSnapshotAsync(runtimeProposalSelection, stageKey);

    internal Task<SessionGrain.ProposalPhaseContextTransition> RotateProposalPhaseExecutionContextAsync(
        ProposalStageExecutorKey phase,
        AIProviderType executorType,
        CancellationToken cancellationToken = default) =>
        owner.RotateProposalPhaseExecutionContextAsync(phase, executorType, cancellationToken);

    /// <summary>
    /// Reorders the arguments to match the owner's core handler. A null currentPendingMessage is
    /// replaced by pendingMessage, so the core handler always receives a non-null current message.
    /// </summary>
    internal Task HandlePendingMessageAsync(
        Session session,
        PendingMessage pendingMessage,
        PendingMessage? currentPendingMessage,
        ISessionHandler handler,
        CancellationToken cancellationToken) =>
        owner.HandlePendingMessageCoreAsync(handler, session, pendingMessage, currentPendingMessage ?? pendingMessage, cancellationToken);

    /// <summary>
    /// Runs the action against a TService resolved inside a unit of work on the owner's service
    /// provider and returns its result.
    /// </summary>
    internal Task<TResult> RunInUoWAsync<TService, TResult>(Func<TService, Task<TResult>> action)
        where TService : notnull =>
        owner.Services.RunInUoWAsync(action);

    internal Task RunInUoWAsync<TService>(Func<TService, Task> action)
        where TService : notnull =>
        owner.Services.RunInUoWAsync(action);

    internal IAIGrain GetAIGrain() => owner.OrleansGrainFactory.GetAIGrain();

    /// <summary>
    /// Sends the achievement event to the daily achievement grain from the owner's grain factory.
    /// </summary>
    internal async Task ApplyAchievementEventAsync(AchievementEventRequest request) =>
        await owner.OrleansGrainFactory.GetDailyAchievementGrain().ApplyAchievementEventAsync(request);

    /// <summary>
    /// Uses "en-US" when the system configuration grain returns null, so callers always get a
    /// language string.
    /// </summary>
    internal async Task<string> GetEffectiveAILanguageAsync() =>
        await owner.OrleansGrainFactory.GetSystemConfigurationGrain().GetEffectiveAILanguageAsync()
        ?? "en-US";
}
