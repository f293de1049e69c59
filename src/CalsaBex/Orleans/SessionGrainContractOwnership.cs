namespace CalsaBex.Orleans;

/// <summary>
/// Declares whether each inherited SessionGrain method is owned by the shared base,
/// proposal-session component, or chat-session component.
/// </summary>
internal static class SessionGrainContractOwnership
{
    /// <summary>
    /// Keys come from nameof, so renaming a SessionGrain method renames its entry and a removed
    /// method stops compiling. Ordinal comparison means lookups must match the method name's case
    /// exactly. A method with no entry has no declared owner, and adding a method with a name
    /// already present throws when this type is first used, since the collection initializer calls
    /// Add. Shared entries are handled by the base for every session type; Proposal and Chat
    /// entries belong to the component for that session type. The two archive methods are split by
    /// type, and SendCalreroTaskInitialMessageAsync and the chat hero getter and setter are chat only,
    /// while ordinary chat sending, questions, queueing, scheduling and steering stay shared.
    /// </summary>
    internal static IReadOnlyDictionary<string, SessionContractOwner> Methods { get; } = new Dictionary<string, SessionContractOwner>(StringComparer.Ordinal)
    {
        [nameof(SessionGrain.InitializeAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.GetSessionResponseAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.GetAgentWorkSnapshotAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.GetNotificationsAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.GetProposalNameCorrectionSnapshotAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.UpdateSessionAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.AddUserMetadataAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.SetProposalNameAsync)] = SessionContractOwner.Proposal,
        [nameof(SessionGrain.CompleteAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.SwitchStoppedSessionAgentAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.DeleteAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.IsProposalOptimizedAsync)] = SessionContractOwner.Proposal,
        [nameof(SessionGrain.StartManualDescriptionOptimizationAsync)] = SessionContractOwner.Proposal,
        [nameof(SessionGrain.CompleteManualDescriptionOptimizationAsync)] = SessionContractOwner.Proposal,
        [nameof(SessionGrain.RecoverManualDescriptionOptimizationAsync)] = SessionContractOwner.Proposal,
        [nameof(SessionGrain.InitializeProposalSessionAsync)] = SessionContractOwner.Proposal,
        [nameof(SessionGrain.SendCalreroTaskInitialMessageAsync)] = SessionContractOwner.Chat,
        [nameof(SessionGrain.SendChatMessageAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.SendInteractiveChatMessageAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.AnswerQuestionAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.AnswerQuestionsAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.GenerateProposalAsync)] = SessionContractOwner.Proposal,
        [nameof(SessionGrain.ExecuteProposalAsync)] = SessionContractOwner.Proposal,
        [nameof(SessionGrain.ProcessAnnotationsAsync)] = SessionContractOwner.Proposal,
        [nameof(SessionGrain.ArchiveProposalAsync)] = SessionContractOwner.Proposal,
        [nameof(SessionGrain.ArchiveChatAsync)] = SessionContractOwner.Chat,
        [nameof(SessionGrain.UpdateCessionIdAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.CancelSessionAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.GetQueueStatusAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.GetPendingMessageCountAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.GetProcessingStatusAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.GetProcessingStartedAtAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.CancelPendingMessageAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.ScheduleChatMessageAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.CancelScheduledMessageAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.ReleaseDueScheduledMessagesAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.GetScheduledSummaryAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.SteerRunAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.SteerQueuedMessageAsync)] = SessionContractOwner.Shared,
        [nameof(SessionGrain.GetAllStageExecutorsAsync)] = SessionContractOwner.Proposal,
        [nameof(SessionGrain.GetAllStageHeroSelectionsAsync)] = SessionContractOwner.Proposal,
        [nameof(SessionGrain.ResolveProposalStageSelectionAsync)] = SessionContractOwner.Proposal,
        [nameof(SessionGrain.GetChatHeroAsync)] = SessionContractOwner.Chat,
        [nameof(SessionGrain.SetChatHeroAsync)] = SessionContractOwner.Chat,
    };
}
