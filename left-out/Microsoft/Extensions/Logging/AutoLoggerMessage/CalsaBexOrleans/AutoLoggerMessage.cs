using System;
using System.CodeDom.Compiler;
using CalsaBex.Models;

namespace Microsoft.Extensions.Logging.AutoLoggerMessage;

internal partial class AutoLoggerMessage
{
    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ResourceLock_ResourceLockGrain_LogEvents_208_28(
        ILogger Logger,
        string LockId,
        string RequesterOwnerId,
        string DisplacedOwnerId,
        string Reason
    )
    {
        __Log_PCode_Orleans_Grains_ResourceLock_ResourceLockGrain_LogEvents_208_28Callback.Invoke(Logger, LockId, RequesterOwnerId, DisplacedOwnerId, Reason, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledMessageDispatcherGrain_OnTickAsync_123_20(
        ILogger Logger,
        Exception exception
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledMessageDispatcherGrain_OnTickAsync_123_20Callback.Invoke(Logger, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledMessageDispatcherGrain_ReleaseAsync_188_20(
        ILogger Logger,
        Exception exception,
        string SessionId
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledMessageDispatcherGrain_ReleaseAsync_188_20Callback.Invoke(Logger, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledMessageDispatcherGrain_PersistAsync_210_20(
        ILogger Logger,
        Exception exception
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledMessageDispatcherGrain_PersistAsync_210_20Callback.Invoke(Logger, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_StartManualRunAsync_66_20(
        ILogger Logger,
        Exception exception,
        string PlanId
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_StartManualRunAsync_66_20Callback.Invoke(Logger, PlanId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_StartManualRunAsync_72_20(
        ILogger Logger,
        string PlanId
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_StartManualRunAsync_72_20Callback.Invoke(Logger, PlanId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_StartConfirmedRunAsync_90_20(
        ILogger Logger,
        Exception exception,
        string PlanId
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_StartConfirmedRunAsync_90_20Callback.Invoke(Logger, PlanId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_StartConfirmedRunAsync_96_20(
        ILogger Logger,
        string PlanId
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_StartConfirmedRunAsync_96_20Callback.Invoke(Logger, PlanId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_ReconcileInputFilesAsync_116_20(
        ILogger Logger,
        Exception exception
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_ReconcileInputFilesAsync_116_20Callback.Invoke(Logger, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_OnTickAsync_129_20(
        ILogger Logger,
        Exception exception
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_OnTickAsync_129_20Callback.Invoke(Logger, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_EvaluateDueAsync_143_20(
        ILogger Logger,
        Exception exception,
        string Reason
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_EvaluateDueAsync_143_20Callback.Invoke(Logger, Reason, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_EvaluateDueAsync_167_20(
        ILogger Logger,
        Exception exception,
        string Reason
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_EvaluateDueAsync_167_20Callback.Invoke(Logger, Reason, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_NotifyChangedProjectsAsync_187_24(
        ILogger Logger,
        Exception exception,
        string Reason,
        Guid ProjectId
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_NotifyChangedProjectsAsync_187_24Callback.Invoke(Logger, Reason, ProjectId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_RunClaimedAsync_199_24(
        ILogger Logger,
        string PlanId,
        string Trigger
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_RunClaimedAsync_199_24Callback.Invoke(Logger, PlanId, Trigger, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_RunClaimedAsync_203_24(
        ILogger Logger,
        string PlanId,
        string Trigger,
        string? Reason
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_RunClaimedAsync_203_24Callback.Invoke(Logger, PlanId, Trigger, Reason, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_RunClaimedAsync_213_20(
        ILogger Logger,
        Exception exception,
        string PlanId,
        string Trigger
    )
    {
        __Log_PCode_Orleans_Grains_ScheduledPlanSchedulerGrain_RunClaimedAsync_213_20Callback.Invoke(Logger, PlanId, Trigger, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionActivityAggregateGrain_OnActivateAsync_85_16(
        ILogger Logger,
        string StreamId
    )
    {
        __Log_PCode_Orleans_SessionActivityAggregateGrain_OnActivateAsync_85_16Callback.Invoke(Logger, StreamId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionActivityAggregateGrain_OnActivateAsync_95_20(
        ILogger Logger,
        Exception exception
    )
    {
        __Log_PCode_Orleans_SessionActivityAggregateGrain_OnActivateAsync_95_20Callback.Invoke(Logger, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionActivityAggregateGrain_OnDeactivateAsync_110_16(
        ILogger Logger,
        string StreamId
    )
    {
        __Log_PCode_Orleans_SessionActivityAggregateGrain_OnDeactivateAsync_110_16Callback.Invoke(Logger, StreamId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionActivityAggregateGrain_ReportSessionAsync_127_20(
        ILogger Logger,
        Exception exception,
        SessionId SessionId
    )
    {
        __Log_PCode_Orleans_SessionActivityAggregateGrain_ReportSessionAsync_127_20Callback.Invoke(Logger, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionActivityAggregateGrain_ReportFailureAsync_145_20(
        ILogger Logger,
        Exception exception,
        SessionId SessionId
    )
    {
        __Log_PCode_Orleans_SessionActivityAggregateGrain_ReportFailureAsync_145_20Callback.Invoke(Logger, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionActivityAggregateGrain_BroadcastNowAsync_302_20(
        ILogger Logger,
        long Revision,
        int Running,
        int Queued,
        int Awaiting,
        int Failures
    )
    {
        __Log_PCode_Orleans_SessionActivityAggregateGrain_BroadcastNowAsync_302_20Callback.Invoke(Logger, Revision, Running, Queued, Awaiting, Failures, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionActivityAggregateGrain_BroadcastNowAsync_308_20(
        ILogger Logger,
        Exception exception
    )
    {
        __Log_PCode_Orleans_SessionActivityAggregateGrain_BroadcastNowAsync_308_20Callback.Invoke(Logger, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionActivityAggregateGrain_BroadcastNowAsync_326_28(
        ILogger Logger,
        Exception exception
    )
    {
        __Log_PCode_Orleans_SessionActivityAggregateGrain_BroadcastNowAsync_326_28Callback.Invoke(Logger, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionActivityAggregateGrain_ReconcileCallback_385_20(
        ILogger Logger,
        Exception exception
    )
    {
        __Log_PCode_Orleans_SessionActivityAggregateGrain_ReconcileCallback_385_20Callback.Invoke(Logger, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_BeginAgentWorkRunSafelyAsync_52_20(
        ILogger Logger,
        Exception exception,
        string RunId,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_BeginAgentWorkRunSafelyAsync_52_20Callback.Invoke(Logger, RunId, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_HandleAgentWorkSnapshotAsync_74_20(
        ILogger Logger,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_HandleAgentWorkSnapshotAsync_74_20Callback.Invoke(Logger, SessionId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_EndAgentWorkRunAsync_119_20(
        ILogger Logger,
        Exception exception,
        string RunId,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_EndAgentWorkRunAsync_119_20Callback.Invoke(Logger, RunId, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_PublishAgentWorkAsync_140_20(
        ILogger Logger,
        Exception exception,
        long Revision,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_PublishAgentWorkAsync_140_20Callback.Invoke(Logger, Revision, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_BroadcastSessionUpdatedAsync_25_20(
        ILogger Logger,
        Exception exception,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_BroadcastSessionUpdatedAsync_25_20Callback.Invoke(Logger, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ResolveUserMessageLocaleAsync_92_20(
        ILogger Logger,
        Exception exception
    )
    {
        __Log_PCode_Orleans_SessionGrain_ResolveUserMessageLocaleAsync_92_20Callback.Invoke(Logger, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_BuildExecutionImageContextsAsync_60_24(
        ILogger Logger,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_BuildExecutionImageContextsAsync_60_24Callback.Invoke(Logger, SessionId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_BuildExecutionImageContextsAsync_92_24(
        ILogger Logger,
        string SessionId,
        string ImageId
    )
    {
        __Log_PCode_Orleans_SessionGrain_BuildExecutionImageContextsAsync_92_24Callback.Invoke(Logger, SessionId, ImageId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ProcessClaudeResponseAsync_148_20(
        ILogger Logger,
        Exception exception,
        string SessionId,
        string FailureCode,
        string PayloadPreview
    )
    {
        __Log_PCode_Orleans_SessionGrain_ProcessClaudeResponseAsync_148_20Callback.Invoke(Logger, SessionId, FailureCode, PayloadPreview, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ProcessClaudeResponseAsync_213_28(
        ILogger Logger,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_ProcessClaudeResponseAsync_213_28Callback.Invoke(Logger, SessionId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ProcessClaudeResponseAsync_238_20(
        ILogger Logger,
        Exception exception,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_ProcessClaudeResponseAsync_238_20Callback.Invoke(Logger, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_EmitToolResultImageMessagesAsync_269_20(
        ILogger Logger,
        Exception exception,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_EmitToolResultImageMessagesAsync_269_20Callback.Invoke(Logger, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ReportTokenUsageAsync_332_20(
        ILogger Logger,
        Exception exception,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_ReportTokenUsageAsync_332_20Callback.Invoke(Logger, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_TryScheduleConversationTitleOptimizationAsync_40_20(
        ILogger Logger,
        Exception exception,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_TryScheduleConversationTitleOptimizationAsync_40_20Callback.Invoke(Logger, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_RunConversationTitleOptimizationInBackgroundAsync_71_20(
        ILogger Logger,
        Exception exception,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_RunConversationTitleOptimizationInBackgroundAsync_71_20Callback.Invoke(Logger, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_IsInteractiveControlEnabledForDispatchAsync_166_20(
        ILogger Logger,
        Exception exception,
        AIProviderType ExecutorType
    )
    {
        __Log_PCode_Orleans_SessionGrain_IsInteractiveControlEnabledForDispatchAsync_166_20Callback.Invoke(Logger, ExecutorType, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_TryResolveExecutionSystemMessageForNewCessionAsync_244_20(
        ILogger Logger,
        string SessionId,
        string CessionId,
        string HeroId,
        string StageKey
    )
    {
        __Log_PCode_Orleans_SessionGrain_TryResolveExecutionSystemMessageForNewCessionAsync_244_20Callback.Invoke(Logger, SessionId, CessionId, HeroId, StageKey, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ResolveHeroTraitSnapshotAsync_276_20(
        ILogger Logger,
        string SessionId,
        string CessionId,
        string StageKey
    )
    {
        __Log_PCode_Orleans_SessionGrain_ResolveHeroTraitSnapshotAsync_276_20Callback.Invoke(Logger, SessionId, CessionId, StageKey, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ResolveHeroTraitSnapshotAsync_289_20(
        ILogger Logger,
        string SessionId,
        string CessionId,
        string HeroId,
        string StageKey
    )
    {
        __Log_PCode_Orleans_SessionGrain_ResolveHeroTraitSnapshotAsync_289_20Callback.Invoke(Logger, SessionId, CessionId, HeroId, StageKey, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ResolveHeroTraitSnapshotAsync_307_20(
        ILogger Logger,
        string SessionId,
        string CessionId,
        string HeroId,
        string StageKey,
        int TraitCount
    )
    {
        __Log_PCode_Orleans_SessionGrain_ResolveHeroTraitSnapshotAsync_307_20Callback.Invoke(Logger, SessionId, CessionId, HeroId, StageKey, TraitCount, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ResolveHeroTraitSnapshotAsync_321_16(
        ILogger Logger,
        string SessionId,
        string CessionId,
        string HeroId,
        string StageKey,
        int TraitCount
    )
    {
        __Log_PCode_Orleans_SessionGrain_ResolveHeroTraitSnapshotAsync_321_16Callback.Invoke(Logger, SessionId, CessionId, HeroId, StageKey, TraitCount, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ResolveHeroSoulSnapshotAsync_358_20(
        ILogger Logger,
        string SessionId,
        string CessionId,
        string StageKey
    )
    {
        __Log_PCode_Orleans_SessionGrain_ResolveHeroSoulSnapshotAsync_358_20Callback.Invoke(Logger, SessionId, CessionId, StageKey, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ResolveHeroSoulSnapshotAsync_371_20(
        ILogger Logger,
        string SessionId,
        string CessionId,
        string HeroId,
        string StageKey
    )
    {
        __Log_PCode_Orleans_SessionGrain_ResolveHeroSoulSnapshotAsync_371_20Callback.Invoke(Logger, SessionId, CessionId, HeroId, StageKey, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ResolveHeroSoulSnapshotAsync_389_20(
        ILogger Logger,
        string SessionId,
        string CessionId,
        string HeroId,
        string StageKey,
        bool HasSoul
    )
    {
        __Log_PCode_Orleans_SessionGrain_ResolveHeroSoulSnapshotAsync_389_20Callback.Invoke(Logger, SessionId, CessionId, HeroId, StageKey, HasSoul, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ResolveHeroSoulSnapshotAsync_403_16(
        ILogger Logger,
        string SessionId,
        string CessionId,
        string HeroId,
        string StageKey,
        bool HasSoul,
        bool HasSoulPath
    )
    {
        __Log_PCode_Orleans_SessionGrain_ResolveHeroSoulSnapshotAsync_403_16Callback.Invoke(Logger, SessionId, CessionId, HeroId, StageKey, HasSoul, HasSoulPath, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_ResolveChatHeroExecutionContextAsync_449_20(
        ILogger Logger,
        string? HeroId,
        string? SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_ResolveChatHeroExecutionContextAsync_449_20Callback.Invoke(Logger, HeroId, SessionId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_TryResolveExecutableChatHeroAsync_470_20(
        ILogger Logger,
        string HeroId
    )
    {
        __Log_PCode_Orleans_SessionGrain_TryResolveExecutableChatHeroAsync_470_20Callback.Invoke(Logger, HeroId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_TryResolveExecutableChatHeroAsync_478_20(
        ILogger Logger,
        string HeroId
    )
    {
        __Log_PCode_Orleans_SessionGrain_TryResolveExecutableChatHeroAsync_478_20Callback.Invoke(Logger, HeroId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_TryResolveExecutableChatHeroAsync_489_20(
        ILogger Logger,
        Exception exception,
        string HeroId
    )
    {
        __Log_PCode_Orleans_SessionGrain_TryResolveExecutableChatHeroAsync_489_20Callback.Invoke(Logger, HeroId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_EnsureSessionReleasedAsync_644_20(
        ILogger Logger,
        Exception exception,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_EnsureSessionReleasedAsync_644_20Callback.Invoke(Logger, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_EnsureSessionReleasedAsync_651_20(
        ILogger Logger,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_EnsureSessionReleasedAsync_651_20Callback.Invoke(Logger, SessionId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_EnsureSessionReleasedAsync_656_20(
        ILogger Logger,
        Exception exception,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_EnsureSessionReleasedAsync_656_20Callback.Invoke(Logger, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_TryReportDailyAchievementConcurrencyAsync_691_20(
        ILogger Logger,
        Exception exception,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_TryReportDailyAchievementConcurrencyAsync_691_20Callback.Invoke(Logger, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_OnActivateAsync_742_20(
        ILogger Logger,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_OnActivateAsync_742_20Callback.Invoke(Logger, SessionId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_OnActivateAsync_757_16(
        ILogger Logger,
        int MaxLimit,
        string Source
    )
    {
        __Log_PCode_Orleans_SessionGrain_OnActivateAsync_757_16Callback.Invoke(Logger, MaxLimit, Source, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_OnDeactivateAsync_787_20(
        ILogger Logger,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_OnDeactivateAsync_787_20Callback.Invoke(Logger, SessionId, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_OnDeactivateAsync_792_20(
        ILogger Logger,
        Exception exception,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_OnDeactivateAsync_792_20Callback.Invoke(Logger, SessionId, exception);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_860_20(
        ILogger Logger,
        string SessionId,
        int Current,
        int Max,
        string Reason
    )
    {
        __Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_860_20Callback.Invoke(Logger, SessionId, Current, Max, Reason, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_876_16(
        ILogger Logger,
        string SessionId,
        int Current,
        int Max
    )
    {
        __Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_876_16Callback.Invoke(Logger, SessionId, Current, Max, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_919_16(
        ILogger Logger,
        string SessionId,
        bool IsActiveChanged
    )
    {
        __Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_919_16Callback.Invoke(Logger, SessionId, IsActiveChanged, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_957_20(
        ILogger Logger,
        string SessionId,
        bool IsActiveChanged
    )
    {
        __Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_957_20Callback.Invoke(Logger, SessionId, IsActiveChanged, null);
    }

    [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_964_20(
        ILogger Logger,
        Exception exception,
        string SessionId
    )
    {
        __Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_964_20Callback.Invoke(Logger, SessionId, exception);
    }
}
