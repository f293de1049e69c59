using System.Runtime.CompilerServices;
using System.Text.Json;
using Orleans;
using Orleans.Runtime;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper;
using CalsaBex.Models;
using LocalDayBoundary = CalsaBex.Models.LocalDayBoundary;

namespace CalsaBex.Orleans;

/// <summary>
/// Provides extension methods for retrieving Orleans grains of specific types.
/// </summary>
public static class GrainFactoryExtensions
{
    /// <summary>
    /// Both scheduler keys are "default", which does not collide because Orleans keys grains by
    /// interface type as well as by string. Changing either key activates a new, empty grain and
    /// leaves the state stored under the old key.
    /// </summary>
    public const string ScheduledPlanSchedulerGrainKey = "default";
    public const string ScheduledMessageDispatcherGrainKey = "default";
    public const string TokenMonitorHistoryGrainKey = "token-monitor-history";

    /// <summary>
    /// Gets a <see cref="ISessionGrain"/> for the specified session ID.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <param name="sessionId">The session identifier.</param>
    /// <returns>An <see cref="ISessionGrain"/> instance. The grain will be automatically activated if not present.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ISessionGrain GetSessionGrain(this IGrainFactory grainFactory, SessionId sessionId) => grainFactory.GetGrain<ISessionGrain>(sessionId.Value);

    /// <summary>
    /// Gets a <see cref="IMessageBucketGrain"/> for the specified session ID.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <param name="sessionId">The session identifier.</param>
    /// <returns>An <see cref="IMessageBucketGrain"/> instance. The grain will be automatically activated if not present.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IMessageBucketGrain GetMessageBucketGrain(this IGrainFactory grainFactory, SessionId sessionId) => grainFactory.GetGrain<IMessageBucketGrain>(sessionId.Value);

    /// <summary>
    /// Gets a <see cref="ISessionManagerGrain"/> for the specified project ID.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <param name="projectId">The project identifier.</param>
    /// <returns>An <see cref="ISessionManagerGrain"/> instance. The grain will be automatically activated if not present.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ISessionManagerGrain GetSessionManagerGrain(this IGrainFactory grainFactory, ProjectId projectId) => grainFactory.GetGrain<ISessionManagerGrain>(projectId.Value.ToString("D"));

    /// <summary>
    /// Returns the one scheduler grain keyed by ScheduledPlanSchedulerGrainKey, so every caller in
    /// the cluster reaches the same activation.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IScheduledPlanSchedulerGrain GetScheduledPlanSchedulerGrain(this IGrainFactory grainFactory) =>
        grainFactory.GetGrain<IScheduledPlanSchedulerGrain>(ScheduledPlanSchedulerGrainKey);

    /// <summary>
    /// Returns the one dispatcher grain keyed by ScheduledMessageDispatcherGrainKey; it shares the
    /// string "default" with the scheduler but is a separate grain of another interface.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IScheduledMessageDispatcherGrain GetScheduledMessageDispatcherGrain(this IGrainFactory grainFactory) =>
        grainFactory.GetGrain<IScheduledMessageDispatcherGrain>(ScheduledMessageDispatcherGrainKey);

    /// <summary>
    /// Gets the singleton <see cref="ISessionManagerGrain"/> dedicated to the super concurrency overclock.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <returns>An <see cref="ISessionManagerGrain"/> instance scoped to the concurrency overclock grain key.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ISessionManagerGrain GetConcurrencyOverclockGrain(this IGrainFactory grainFactory) =>
        grainFactory.GetGrain<ISessionManagerGrain>("concurrency-overclock");

    /// <summary>
    /// Gets a <see cref="IProjectGitGrain"/> for the specified project ID.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <param name="projectId">The project identifier.</param>
    /// <returns>An <see cref="IProjectGitGrain"/> instance. The grain will be automatically activated if not present.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IProjectGitGrain GetProjectGitGrain(this IGrainFactory grainFactory, ProjectId projectId) => grainFactory.GetGrain<IProjectGitGrain>(projectId.Value.ToString("D"));

    /// <summary>
    /// Gets a <see cref="IClaudeCodeGrain"/> for the specified execution ID.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <param name="cessionId">The execution/session identifier.</param>
    /// <returns>An <see cref="IClaudeCodeGrain"/> instance. The grain will be automatically activated if not present.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IClaudeCodeGrain GetClaudeCodeGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<IClaudeCodeGrain>(cessionId.Value);

    /// <summary>
    /// Each provider getter keys its grain by the raw cession value, so one cession maps to one
    /// activation per provider interface.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ICodexGrain GetCodexGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<ICodexGrain>(cessionId.Value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ICodebuddyGrain GetCodebuddyGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<ICodebuddyGrain>(cessionId.Value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IOpenCodeGrain GetOpenCodeGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<IOpenCodeGrain>(cessionId.Value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IGitHubCopilotGrain GetGitHubCopilotGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<IGitHubCopilotGrain>(cessionId.Value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IQoderGrain GetQoderGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<IQoderGrain>(cessionId.Value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IKiroGrain GetKiroGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<IKiroGrain>(cessionId.Value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IKimiGrain GetKimiGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<IKimiGrain>(cessionId.Value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IGeminiGrain GetGeminiGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<IGeminiGrain>(cessionId.Value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IJunieGrain GetJunieGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<IJunieGrain>(cessionId.Value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IDshGrain GetDshGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<IDshGrain>(cessionId.Value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IDeepAgentsGrain GetDeepAgentsGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<IDeepAgentsGrain>(cessionId.Value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IPiGrain GetPiGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<IPiGrain>(cessionId.Value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IOmpGrain GetOmpGrain(this IGrainFactory grainFactory, CessionId cessionId) => grainFactory.GetGrain<IOmpGrain>(cessionId.Value);

    /// <summary>
    /// Gets the execution-specific grain for the requested AI provider.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <param name="executorType">The AI provider type whose execution grain should be resolved.</param>
    /// <param name="cessionId">The execution/session identifier.</param>
    /// <returns>The matching execution grain.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IAddressable GetExecutorGrain(this IGrainFactory grainFactory, AIProviderType executorType, CessionId cessionId)
    {
        // Compatibility-only providers are rejected first, before the switch can route them, and
        // callers get a migration message rather than the generic routing error.
        if (executorType.IsCompatibilityOnlyProviderType())
        {
            throw new NotSupportedException($"{executorType} is no longer supported. Please migrate to another supported provider.");
        }

        // Hermes has no dedicated getter and is resolved inline. A provider added to
        // AIProviderType without a case here falls through to the default arm and throws
        // NotSupportedException.
        return executorType switch
        {
            AIProviderType.ClaudeCodeCli => grainFactory.GetClaudeCodeGrain(cessionId),
            AIProviderType.CodexCli => grainFactory.GetCodexGrain(cessionId),
            AIProviderType.CodebuddyCli => grainFactory.GetCodebuddyGrain(cessionId),
            AIProviderType.OpenCodeCli => grainFactory.GetOpenCodeGrain(cessionId),
            AIProviderType.GitHubCopilot => grainFactory.GetGitHubCopilotGrain(cessionId),
            AIProviderType.HermesCli => grainFactory.GetGrain<IHermesGrain>(cessionId.Value),
            AIProviderType.QoderCli => grainFactory.GetQoderGrain(cessionId),
            AIProviderType.KiroCli => grainFactory.GetKiroGrain(cessionId),
            AIProviderType.KimiCli => grainFactory.GetKimiGrain(cessionId),
            AIProviderType.GeminiCli => grainFactory.GetGeminiGrain(cessionId),
            AIProviderType.JunieCli => grainFactory.GetJunieGrain(cessionId),
            AIProviderType.DshCli => grainFactory.GetDshGrain(cessionId),
            AIProviderType.DeepAgentsCli => grainFactory.GetDeepAgentsGrain(cessionId),
            AIProviderType.PiCli => grainFactory.GetPiGrain(cessionId),
            AIProviderType.OmpCli => grainFactory.GetOmpGrain(cessionId),
            _ => throw new NotSupportedException($"Executor grain routing is not configured for provider '{executorType}'.")
        };
    }

    /// <summary>
    /// Gets a <see cref="IAIGrain"/> for AI operations.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <returns>An <see cref="IAIGrain"/> instance with a new unique identifier. The grain will be automatically activated and will deactivate after content generation completes.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IAIGrain GetAIGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<IAIGrain>(Guid.NewGuid().ToString());

    /// <summary>
    /// Gets a <see cref="IProposalDescriptionGrain"/> for the specified session ID.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <param name="sessionId">The session identifier.</param>
    /// <returns>An <see cref="IProposalDescriptionGrain"/> instance. The grain will be automatically activated if not present.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IProposalDescriptionGrain GetProposalDescriptionGrain(this IGrainFactory grainFactory, SessionId sessionId) => grainFactory.GetGrain<IProposalDescriptionGrain>(sessionId.Value);

    /// <summary>
    /// Gets a <see cref="IAIGrain"/> for health check execution with an isolated unique identifier.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <returns>An <see cref="IAIGrain"/> instance. Each health check request gets a separate grain instance with a health-check prefix.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IAIGrain GetHealthCheckAIGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<IAIGrain>($"health-check/{Guid.NewGuid():N}");

    /// <summary>
    /// Gets a <see cref="IAgentCliHealthMonitorGrain"/> for the specified CLI identifier.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <param name="cliId">The CLI identifier.</param>
    /// <returns>An <see cref="IAgentCliHealthMonitorGrain"/> instance. The grain will be automatically activated if not present.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IAgentCliHealthMonitorGrain GetAgentCliHealthMonitorGrain(this IGrainFactory grainFactory, string cliId)
    {
        // Trimming and lower-casing make " Codex " and "codex" share one monitor. A null, empty or
        // whitespace id goes to the shared "unknown" grain instead of failing.
        var normalizedCliId = string.IsNullOrWhiteSpace(cliId)
            ? "unknown"
            : cliId.Trim().ToLowerInvariant();

        return grainFactory.GetGrain<IAgentCliHealthMonitorGrain>(normalizedCliId);
    }

    /// <summary>
    /// Uses the same normalization as the CLI health monitor: trimmed and lower-cased, with blank
    /// ids collapsed into one "unknown" catalog.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IMagpieAgentCatalogGrain GetMagpieAgentCatalogGrain(this IGrainFactory grainFactory, string executorId)
    {
        var normalizedExecutorId = string.IsNullOrWhiteSpace(executorId)
            ? "unknown"
            : executorId.Trim().ToLowerInvariant();

        return grainFactory.GetGrain<IMagpieAgentCatalogGrain>(normalizedExecutorId);
    }

    /// <summary>
    /// Gets a <see cref="ITokenThroughputStatisticsGrain"/> for the specified user ID.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <param name="userId">The user identifier.</param>
    /// <returns>An <see cref="ITokenThroughputStatisticsGrain"/> instance. The grain will be automatically activated if not present.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ITokenThroughputStatisticsGrain GetTokenThroughputStatisticsGrain(this IGrainFactory grainFactory, string userId) => grainFactory.GetGrain<ITokenThroughputStatisticsGrain>(userId);

    /// <summary>
    /// Gets the singleton <see cref="ISystemConfigurationGrain"/> instance.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <returns>An <see cref="ISystemConfigurationGrain"/> instance with the system configuration unique identifier.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ISystemConfigurationGrain GetSystemConfigurationGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<ISystemConfigurationGrain>("system-config");

    /// <summary>
    /// DLC ids are compared without regard to case or surrounding space. Every blank id shares the
    /// "unknown" state grain.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IDlcAccessStateGrain GetDlcAccessStateGrain(this IGrainFactory grainFactory, string dlcId)
    {
        var normalizedDlcId = string.IsNullOrWhiteSpace(dlcId) ? "unknown" : dlcId.Trim().ToLowerInvariant();
        return grainFactory.GetGrain<IDlcAccessStateGrain>(normalizedDlcId);
    }

    /// <summary>
    /// Each of the following fixed-key getters returns a cluster-wide singleton. Renaming a key
    /// string orphans the state persisted under the old key.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IHeroScenarioConfigurationGrain GetHeroScenarioConfigurationGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<IHeroScenarioConfigurationGrain>("hero-scenario-config");

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IQuavazoGrain GetQuavazoGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<IQuavazoGrain>("quavazo");

    /// <summary>
    /// One game driver runs the probe rounds for every hero.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IGameDriverGrain GetGameDriverGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<IGameDriverGrain>("quavazo-game-driver");

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IDailyAchievementGrain GetDailyAchievementGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<IDailyAchievementGrain>("daily-achievement");

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IGlobalAchievementGrain GetGlobalAchievementGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<IGlobalAchievementGrain>("global-achievement");

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ITokenMonitorHistoryGrain GetTokenMonitorHistoryGrain(this IGrainFactory grainFactory) =>
        grainFactory.GetGrain<ITokenMonitorHistoryGrain>(TokenMonitorHistoryGrainKey);

    /// <summary>
    /// Blank or null ids go to one shared single-user balance. Ids are trimmed but keep their case,
    /// so "Bob" and "bob" are separate balances.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IUserPointsGrain GetUserPointsGrain(this IGrainFactory grainFactory, string? userId = null)
    {
        var normalizedUserId = string.IsNullOrWhiteSpace(userId)
            ? "__global_single_user__"
            : userId.Trim();
        // The "user-points:" prefix is part of the persisted key. For example, user " ab "
        // resolves to "user-points:ab".
        return grainFactory.GetGrain<IUserPointsGrain>("user-points:" + normalizedUserId);
    }

    /// <summary>
    /// Gets a <see cref="IAchievementReportArchiveGrain"/> for one exact local report date.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <param name="reportDate">The archive day represented as an exact local date.</param>
    /// <returns>An <see cref="IAchievementReportArchiveGrain"/> instance dedicated to the supplied archive day.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IAchievementReportArchiveGrain GetAchievementReportArchiveGrain(this IGrainFactory grainFactory, DateOnly reportDate)
    {
        // The key comes only from LocalDayBoundary.FormatDateKey, so readers and writers of one
        // day must format the date the same way to reach the same archive.
        var grainKey = LocalDayBoundary.FormatDateKey(reportDate);
        return grainFactory.GetGrain<IAchievementReportArchiveGrain>(grainKey);
    }

    /// <summary>
    /// Gets the singleton <see cref="IQuavazoStatisticsGrain"/> instance.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <returns>An <see cref="IQuavazoStatisticsGrain"/> instance with the statistics unique identifier.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IQuavazoStatisticsGrain GetQuavazoStatisticsGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<IQuavazoStatisticsGrain>("quavazo-statistics");

    /// <summary>
    /// Gets the singleton <see cref="IHistoricalTimelineGrain"/> instance.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <returns>An <see cref="IHistoricalTimelineGrain"/> instance with the default timeline key.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IHistoricalTimelineGrain GetHistoricalTimelineGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<IHistoricalTimelineGrain>("default");

    /// <summary>
    /// "default" is reused across several singletons here; Orleans keeps them apart by interface
    /// type.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IGlobalCounterGrain GetGlobalCounterGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<IGlobalCounterGrain>("default");

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ISessionActivityAggregateGrain GetSessionActivityAggregateGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<ISessionActivityAggregateGrain>("session-activity-aggregate");

    /// <summary>
    /// Gets the singleton <see cref="IRecentChangedRepoGrain"/> instance.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <returns>An <see cref="IRecentChangedRepoGrain"/> instance with the recent changed repo unique identifier.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IRecentChangedRepoGrain GetRecentChangedRepoGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<IRecentChangedRepoGrain>("recent-changed-repo");

    /// <summary>
    /// The hero dashboard is another "default"-keyed singleton, distinct from the timeline and
    /// counter grains through its interface type.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IHeroRealtimeDashboardGrain GetHeroRealtimeDashboardGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<IHeroRealtimeDashboardGrain>("default");

    /// <summary>
    /// Gets a <see cref="IModelCatalogGrain"/> for the specified user ID.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <param name="userId">The user identifier.</param>
    /// <returns>An <see cref="IModelCatalogGrain"/> instance. The grain will be automatically activated if not present.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IModelCatalogGrain GetModelCatalogGrain(this IGrainFactory grainFactory, string userId)
    {
        // Trimmed but case-preserving, so catalogs are separated by the exact user id. Blank ids
        // share the "default" catalog.
        var normalizedUserId = string.IsNullOrWhiteSpace(userId)
            ? "default"
            : userId.Trim();
        return grainFactory.GetGrain<IModelCatalogGrain>(normalizedUserId);
    }

    /// <summary>
    /// One library is shared by all users, not kept per user.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ISharedCustomAvatarLibraryGrain GetSharedCustomAvatarLibraryGrain(this IGrainFactory grainFactory) =>
        grainFactory.GetGrain<ISharedCustomAvatarLibraryGrain>("shared-custom-avatar-library");

    /// <summary>
    /// Gets the singleton <see cref="ITipsCacheGrain"/> instance.
    /// </summary>
    /// <param name="grainFactory">The grain factory.</param>
    /// <returns>An <see cref="ITipsCacheGrain"/> instance with the tips cache unique identifier.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ITipsCacheGrain GetTipsCacheGrain(this IGrainFactory grainFactory) => grainFactory.GetGrain<ITipsCacheGrain>("tips-cache");

}
