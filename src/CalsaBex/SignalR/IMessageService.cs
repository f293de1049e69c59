/*
 * Declares the server-side calls that push updates to hub clients: one generic send for a session,
 * plus one method per update kind taking domain models, raw numbers or Dtos. Methods that take a
 * SessionId receive it alongside the payload. The others take only the payload and, for a few,
 * optional arguments.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;

namespace CalsaBex.SignalR
{
    public interface IMessageService
    {
        /// <summary>
        /// T is limited to SignalRDtoBase, the same base type that IMessageClient.ReceiveMessage
        /// accepts.
        /// </summary>
        Task SendToSessionAsync<T>(SessionId sessionId, T payload)
            where T : SignalRDtoBase;

        Task SendSessionUpdatedAsync(SessionId sessionId, SessionResponseDto sessionDto);

        /// <summary>
        /// Per-minute rates are int while running totals are long, since accumulated totals can
        /// pass int's maximum of 2,147,483,647.
        /// </summary>
        Task SendTokenThroughputUpdatedAsync(
            int inputTokensPerMinute,
            int regularInputTokensPerMinute,
            int cacheInputTokensPerMinute,
            int outputTokensPerMinute,
            long totalInputTokens,
            long totalRegularInputTokens,
            long totalCacheInputTokens,
            long totalOutputTokens);

        /// <summary>
        /// With only the snapshot passed, viewerUserId is null and broadcastSharedBalanceUpdate is
        /// true.
        /// </summary>
        Task SendQuavazoSnapshotUpdatedAsync(
            QuavazoSnapshot snapshot,
            string? viewerUserId = null,
            bool broadcastSharedBalanceUpdate = true);

        Task SendDailyAchievementSnapshotUpdatedAsync(DailyAchievementSnapshot snapshot);

        Task SendGlobalAchievementSnapshotUpdatedAsync(GlobalAchievementSnapshot snapshot);

        Task SendSystemTimelineUpdatedAsync(HistoricalTimelineEventWriteModel item);

        /// <summary>
        /// The reason is optional and stays null when omitted.
        /// </summary>
        Task SendProjectGitSnapshotUpdatedAsync(ProjectGitSnapshot snapshot, string? reason = null);

        Task SendRecentChangedRemotesUpdatedAsync(IReadOnlyList<RecentChangedRepoEntry> entries);

        Task SendAgentCliMonitoringSnapshotUpdatedAsync(AgentCliMonitoringChannelDto snapshot);

        Task SendCodeServerHealthSnapshotUpdatedAsync(CodeServerHealthSnapshotDto snapshot);

        Task SendTokenMonitorUsageUpdatedAsync(TokenMonitorUsageSnapshotDto snapshot);

        Task SendTokenUsageAlertAsync(TokenUsageAlertRaisedDto alert);

        Task SendSessionActivitySummaryUpdatedAsync(SessionActivitySummaryUpdatedDto summary);

        /// <summary>
        /// Unlike SendSessionActivitySummaryUpdatedAsync, this takes a SessionId in addition to the
        /// Dto.
        /// </summary>
        Task SendSessionAgentWorkUpdatedAsync(SessionId sessionId, SessionAgentWorkUpdatedDto update);

        Task SendSessionNotificationUpdatedAsync(SessionId sessionId, SessionNotificationDto notification);

        Task SendAdventureRunSnapshotUpdatedAsync(AdventureRunSnapshotDto run);

        /// <summary>
        /// Takes the whole run together with the single step being reported.
        /// </summary>
        Task SendAdventureRunStepUpdatedAsync(AdventureRunSnapshotDto run, AdventureRunStepDto step);

        Task SendAdventureRunCompletedAsync(AdventureRunSnapshotDto run);

        Task SendQuavazoAdventureProbeRequestedAsync(AdventureProbePayloadDto probe);

        Task SendHeroStatusBarHistoryUpdatedAsync(HeroStatusBarHistoryRecord item);

        Task SendOmniRouteStatusSummaryUpdatedAsync(OmniRouteSettingsResponseDto summary);
    }
}
