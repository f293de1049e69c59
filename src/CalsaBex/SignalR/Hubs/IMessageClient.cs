/*
 * Declares the typed SignalR client for the hubs: each method is a server-to-client call, and the
 * client registers its handler under that method name. Renaming a method or changing its parameter
 * type therefore breaks any client that listens under the old name. ReceiveMessage takes the
 * shared SignalRDtoBase, while every other method takes one concrete response or Dto type.
 */
using CalsaBex.Models;

namespace CalsaBex.SignalR.Hubs
{
    /// <summary>
    /// hubクライアントに送信するメッセージタイプ宣言
    /// connectionId単位で結果を返すもの以外はここで定義 
    /// </summary>
    public interface IMessageClient
    {
        /// <summary>
        /// Attachしている全connectionに対して結果を送信する
        /// <remarks>
        /// 返す側は{response class name without "Dto"}という名前で定義する
        /// </remarks>
        /// </summary>
        Task ReceiveMessage(SignalRDtoBase message);

        /// <summary>
        /// Attachしている特定のconnectionのみに対して結果を送信する
        /// </summary>
        Task SubscriptionConfirmed(SubscriptionConfirmedResponse response);
        /// <summary>
        /// Takes the same UnsubscriptionConfirmedResponse type that
        /// ISubscriptionDomainService.UnsubscribeFromSessionAsync returns.
        /// </summary>
        Task UnsubscriptionConfirmed(UnsubscriptionConfirmedResponse response);
        /// <summary>
        /// A client sees these ErrorResponse events only if it registers a handler under this
        /// method name.
        /// </summary>
        Task ErrorOccurred(ErrorResponse error);
        /// <summary>
        /// The remote voice input events: the join, leave and send confirmations go to the caller,
        /// dictated text and command requests to the other connections of the voice input group, a
        /// command's result to the connection that asked for it.
        /// </summary>
        Task RemoteVoiceInputSubscriptionConfirmed(RemoteVoiceInputSubscriptionConfirmedResponse response);
        Task RemoteVoiceInputUnsubscriptionConfirmed(RemoteVoiceInputUnsubscriptionConfirmedResponse response);
        Task RemoteVoiceInputSendAccepted(RemoteVoiceInputSendAcceptedResponse response);
        Task RemoteVoiceInputReceived(RemoteVoiceInputReceivedDto message);
        Task RemoteVoiceInputCommandRequested(RemoteVoiceInputCommandRequestedDto request);
        Task RemoteVoiceInputCommandResult(RemoteVoiceInputCommandResultDto result);
        /// <summary>
        /// Several methods from here down share a name with an IMessageService method, such as
        /// SessionUpdated and SendSessionUpdatedAsync, but most of those take models or raw values.
        /// Only a few, such as SendTokenUsageAlertAsync, take the client's Dto type directly.
        /// </summary>
        Task SessionUpdated(SessionUpdatedDto update);
        Task TokenThroughputUpdated(TokenThroughputUpdatedDto update);
        Task QuavazoSnapshotUpdated(QuavazoSnapshotUpdatedDto update);
        Task DailyAchievementSnapshotUpdated(DailyAchievementSnapshotUpdatedDto update);
        Task GlobalAchievementSnapshotUpdated(GlobalAchievementSnapshotUpdatedDto update);
        Task SystemTimelineUpdated(SystemTimelineUpdatedDto update);
        Task ProjectGitSnapshotUpdated(ProjectGitSnapshotUpdatedDto update);
        Task RecentChangedRemotesUpdated(RecentChangedRemotesUpdatedDto update);
        Task AgentCliMonitoringSnapshotUpdated(AgentCliMonitoringSnapshotUpdatedDto update);
        Task CodeServerHealthSnapshotUpdated(CodeServerHealthSnapshotUpdatedDto update);
        Task TokenMonitorUsageUpdated(TokenMonitorUsageUpdatedDto update);
        Task TokenUsageAlertRaised(TokenUsageAlertRaisedDto update);
        Task AutoComposeCommitCompleted(AutoComposeCommitCompletedDto update);
        Task SessionActivitySummaryUpdated(SessionActivitySummaryUpdatedDto update);
        Task SessionAgentWorkUpdated(SessionAgentWorkUpdatedDto update);
        Task SessionNotificationUpdated(SessionNotificationUpdatedDto update);
        /// <summary>
        /// IScheduledPlanChangeNotifier uses the same event name, but its method takes a project
        /// Guid rather than this Dto.
        /// </summary>
        Task ScheduledPlansChanged(ScheduledPlansChangedDto update);
        Task AdventureRunSnapshotUpdated(AdventureRunSnapshotUpdatedDto update);
        Task AdventureRunStepUpdated(AdventureRunStepUpdatedDto update);
        Task AdventureRunCompleted(AdventureRunCompletedDto update);
        Task QuavazoAdventureProbeRequested(QuavazoAdventureProbeRequestedDto update);
        Task HeroStatusBarHistoryUpdated(HeroStatusBarHistoryUpdatedDto update);
        Task OmniRouteStatusSummaryUpdated(OmniRouteStatusSummaryUpdatedDto update);
    }
}
