namespace Microsoft.Extensions.Logging.AutoLoggerMessage
{
    using System;
    using System.CodeDom.Compiler;
    using Microsoft.Extensions.Logging;
#nullable enable
    internal partial class AutoLoggerMessage
    {
        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_MessageBucketStartupActivationTask_Execute_72_16(ILogger Logger, int ScheduledCount, int CandidateCount, int ArchivedSkippedCount, int TotalSessionCount)
        {
            __Log_PCode_Orleans_MessageBucketStartupActivationTask_Execute_72_16Callback.Invoke(Logger, ScheduledCount, CandidateCount, ArchivedSkippedCount, TotalSessionCount, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_MessageBucketStartupActivationTask_EnsureActivatedAsync_87_20(ILogger Logger, global::CalsaBex.Models.SessionId SessionId)
        {
            __Log_PCode_Orleans_MessageBucketStartupActivationTask_EnsureActivatedAsync_87_20Callback.Invoke(Logger, SessionId, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_MessageBucketStartupActivationTask_EnsureActivatedAsync_93_20(ILogger Logger, global::CalsaBex.Models.SessionId SessionId)
        {
            __Log_PCode_Orleans_MessageBucketStartupActivationTask_EnsureActivatedAsync_93_20Callback.Invoke(Logger, SessionId, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_MessageBucketStartupActivationTask_EnsureActivatedAsync_99_20(ILogger Logger, System.Exception exception, global::CalsaBex.Models.SessionId SessionId)
        {
            __Log_PCode_Orleans_MessageBucketStartupActivationTask_EnsureActivatedAsync_99_20Callback.Invoke(Logger, SessionId, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ModelCatalogStartupTask_Execute_12_16(ILogger Logger)
        {
            __Log_PCode_Orleans_ModelCatalogStartupTask_Execute_12_16Callback.Invoke(Logger, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ModelCatalogStartupTask_Execute_14_16(ILogger Logger)
        {
            __Log_PCode_Orleans_ModelCatalogStartupTask_Execute_14_16Callback.Invoke(Logger, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_PostStateActions_PostStateActionDispatcher_PublishAsync_67_21(ILogger Logger, System.Exception exception, string SessionId, global::CalsaBex.Models.SessionStatus Status)
        {
            __Log_PCode_Orleans_PostStateActions_PostStateActionDispatcher_PublishAsync_67_21Callback.Invoke(Logger, SessionId, Status, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_PostStateActions_PostStateActionDispatcher_DispatchAsync_151_25(ILogger Logger, System.Exception exception, string Action, string SessionId)
        {
            __Log_PCode_Orleans_PostStateActions_PostStateActionDispatcher_DispatchAsync_151_25Callback.Invoke(Logger, Action, SessionId, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_PostStateActions_PostStateCatalog_DistinctByKey_83_20(ILogger Logger, string ItemLabel, string Key)
        {
            __Log_PCode_Orleans_PostStateActions_PostStateCatalog_DistinctByKey_83_20Callback.Invoke(Logger, ItemLabel, Key, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectDataVaultStartupTask_Execute_12_16(ILogger Logger)
        {
            __Log_PCode_Orleans_ProjectDataVaultStartupTask_Execute_12_16Callback.Invoke(Logger, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectDataVaultStartupTask_Execute_17_20(ILogger Logger, string VaultId, string PhysicalPath)
        {
            __Log_PCode_Orleans_ProjectDataVaultStartupTask_Execute_17_20Callback.Invoke(Logger, VaultId, PhysicalPath, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectGitWarmupStartupTask_Execute_16_16(ILogger Logger)
        {
            __Log_PCode_Orleans_ProjectGitWarmupStartupTask_Execute_16_16Callback.Invoke(Logger, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectGitWarmupStartupTask_Execute_24_24(ILogger Logger)
        {
            __Log_PCode_Orleans_ProjectGitWarmupStartupTask_Execute_24_24Callback.Invoke(Logger, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectGitWarmupStartupTask_Execute_41_20(ILogger Logger, System.Exception exception)
        {
            __Log_PCode_Orleans_ProjectGitWarmupStartupTask_Execute_41_20Callback.Invoke(Logger, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectGitWarmupStartupTask_Execute_50_24(ILogger Logger, CalsaBex.Models.ProjectId ProjectId, string ProjectPath)
        {
            __Log_PCode_Orleans_ProjectGitWarmupStartupTask_Execute_50_24Callback.Invoke(Logger, ProjectId, ProjectPath, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectGitWarmupStartupTask_Execute_61_16(ILogger Logger, int ScheduledCount, int TotalCount)
        {
            __Log_PCode_Orleans_ProjectGitWarmupStartupTask_Execute_61_16Callback.Invoke(Logger, ScheduledCount, TotalCount, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectGitWarmupStartupTask_WarmProjectAsync_75_20(ILogger Logger, CalsaBex.Models.ProjectId ProjectId, string ProjectPath)
        {
            __Log_PCode_Orleans_ProjectGitWarmupStartupTask_WarmProjectAsync_75_20Callback.Invoke(Logger, ProjectId, ProjectPath, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectGitWarmupStartupTask_WarmProjectAsync_82_20(ILogger Logger, CalsaBex.Models.ProjectId ProjectId)
        {
            __Log_PCode_Orleans_ProjectGitWarmupStartupTask_WarmProjectAsync_82_20Callback.Invoke(Logger, ProjectId, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectGitWarmupStartupTask_WarmProjectAsync_88_20(ILogger Logger, System.Exception exception, CalsaBex.Models.ProjectId ProjectId, string ProjectPath)
        {
            __Log_PCode_Orleans_ProjectGitWarmupStartupTask_WarmProjectAsync_88_20Callback.Invoke(Logger, ProjectId, ProjectPath, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectGitWatcherRegistry_DispatchRefreshAsync_125_21(ILogger Logger, System.Exception exception, CalsaBex.Models.ProjectId ProjectId, string RepositoryPath, string Reason)
        {
            __Log_PCode_Orleans_ProjectGitWatcherRegistry_DispatchRefreshAsync_125_21Callback.Invoke(Logger, ProjectId, RepositoryPath, Reason, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectRegistration_ReconcileResourcesLocked_233_25(ILogger Logger, CalsaBex.Models.ProjectId ProjectId, string RepositoryPath)
        {
            __Log_PCode_Orleans_ProjectRegistration_ReconcileResourcesLocked_233_25Callback.Invoke(Logger, ProjectId, RepositoryPath, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectRegistration_ReconcileResourcesLocked_254_29(ILogger Logger, System.Exception exception, string RepositoryPath)
        {
            __Log_PCode_Orleans_ProjectRegistration_ReconcileResourcesLocked_254_29Callback.Invoke(Logger, RepositoryPath, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectRegistration_DispatchAsync_365_25(ILogger Logger, CalsaBex.Models.ProjectId ProjectId, string RepositoryPath, bool AllRepositories, string Reason)
        {
            __Log_PCode_Orleans_ProjectRegistration_DispatchAsync_365_25Callback.Invoke(Logger, ProjectId, RepositoryPath, AllRepositories, Reason, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectScheduledPlanWatcherRegistry_SafeRescanAsync_167_21(ILogger Logger, System.Exception exception, string Reason)
        {
            __Log_PCode_Orleans_ProjectScheduledPlanWatcherRegistry_SafeRescanAsync_167_21Callback.Invoke(Logger, Reason, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectScheduledPlanWatcherRegistry_CheckSafelyAsync_179_21(ILogger Logger, System.Exception exception, string Reason, System.Guid ProjectId)
        {
            __Log_PCode_Orleans_ProjectScheduledPlanWatcherRegistry_CheckSafelyAsync_179_21Callback.Invoke(Logger, Reason, ProjectId, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectScheduledPlanWatcherRegistry_CheckAsync_202_21(ILogger Logger, System.Guid ProjectId, string Reason)
        {
            __Log_PCode_Orleans_ProjectScheduledPlanWatcherRegistry_CheckAsync_202_21Callback.Invoke(Logger, ProjectId, Reason, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProjectRegistration_CreateWatcher_331_25(ILogger Logger, System.Exception exception, string Path)
        {
            __Log_PCode_Orleans_ProjectRegistration_CreateWatcher_331_25Callback.Invoke(Logger, Path, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ProposalOptimizationBundleWorkflowService_ExecuteAsync_44_20(ILogger Logger, System.Exception exception, CalsaBex.Models.SessionId SessionId)
        {
            __Log_PCode_Orleans_ProposalOptimizationBundleWorkflowService_ExecuteAsync_44_20Callback.Invoke(Logger, SessionId, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ScheduledMessageDispatcherStartupTask_Execute_21_20(ILogger Logger, System.Exception exception)
        {
            __Log_PCode_Orleans_ScheduledMessageDispatcherStartupTask_Execute_21_20Callback.Invoke(Logger, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_ScheduledPlanSchedulerStartupTask_Execute_23_20(ILogger Logger, System.Exception exception)
        {
            __Log_PCode_Orleans_ScheduledPlanSchedulerStartupTask_Execute_23_20Callback.Invoke(Logger, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_SiloGrainWarmupStartupTask_Execute_52_20(ILogger Logger, string SectionName)
        {
            __Log_PCode_Orleans_SiloGrainWarmupStartupTask_Execute_52_20Callback.Invoke(Logger, SectionName, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunInBackgroundAsync_76_20(ILogger Logger)
        {
            __Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunInBackgroundAsync_76_20Callback.Invoke(Logger, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunInBackgroundAsync_80_20(ILogger Logger, System.Exception exception)
        {
            __Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunInBackgroundAsync_80_20Callback.Invoke(Logger, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunGroupsAsync_92_16(ILogger Logger, int MaxConcurrency, bool Aggregate, bool Tips, bool Singletons, bool Managers, bool Recent)
        {
            __Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunGroupsAsync_92_16Callback.Invoke(Logger, MaxConcurrency, Aggregate, Tips, Singletons, Managers, Recent, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunGroupAsync_222_32(ILogger Logger, string Group, string Target)
        {
            __Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunGroupAsync_222_32Callback.Invoke(Logger, Group, Target, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunGroupAsync_230_32(ILogger Logger, System.Exception exception, string Group, string Target)
        {
            __Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunGroupAsync_230_32Callback.Invoke(Logger, Group, Target, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunGroupAsync_240_20(ILogger Logger, string Group)
        {
            __Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunGroupAsync_240_20Callback.Invoke(Logger, Group, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunGroupAsync_244_20(ILogger Logger, System.Exception exception, string Group)
        {
            __Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunGroupAsync_244_20Callback.Invoke(Logger, Group, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunGroupAsync_250_20(ILogger Logger, string Group, double ElapsedMs, int Succeeded, int Failed, int Skipped)
        {
            __Log_PCode_Orleans_SiloGrainWarmupStartupTask_RunGroupAsync_250_20Callback.Invoke(Logger, Group, ElapsedMs, Succeeded, Failed, Skipped, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_SiloGrainWarmupStartupTask_LogClampedSettings_264_20(ILogger Logger, int Configured, int Min, int Max, int Effective)
        {
            __Log_PCode_Orleans_SiloGrainWarmupStartupTask_LogClampedSettings_264_20Callback.Invoke(Logger, Configured, Min, Max, Effective, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_SiloGrainWarmupStartupTask_LogClampedSettings_274_20(ILogger Logger, int Configured, int HardMax, int Effective)
        {
            __Log_PCode_Orleans_SiloGrainWarmupStartupTask_LogClampedSettings_274_20Callback.Invoke(Logger, Configured, HardMax, Effective, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_Storage_GrainStateResetTarget_ResetAsync_62_25(ILogger Logger, System.Exception exception, string GrainType, Orleans.Runtime.GrainId GrainId)
        {
            __Log_PCode_Orleans_Storage_GrainStateResetTarget_ResetAsync_62_25Callback.Invoke(Logger, GrainType, GrainId, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_Storage_SqliteGrainShardConnectionFactory_EnsureBaseDirectory_73_17(ILogger Logger, string Directory)
        {
            __Log_PCode_Orleans_Storage_SqliteGrainShardConnectionFactory_EnsureBaseDirectory_73_17Callback.Invoke(Logger, Directory, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_Storage_SqliteGrainShardLayoutGuard_Verify_47_21(ILogger Logger, string ManifestPath, int ShardCount)
        {
            __Log_PCode_Orleans_Storage_SqliteGrainShardLayoutGuard_Verify_47_21Callback.Invoke(Logger, ManifestPath, ShardCount, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_Storage_SqliteGrainShardSchemaInitializer_InitializeAsync_57_17(ILogger Logger, string Path)
        {
            __Log_PCode_Orleans_Storage_SqliteGrainShardSchemaInitializer_InitializeAsync_57_17Callback.Invoke(Logger, Path, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_Storage_SqliteGrainStorage_InitializeDatabaseAsync_44_21(ILogger Logger, string Name, int ShardCount, string ShardRootPath)
        {
            __Log_PCode_Orleans_Storage_SqliteGrainStorage_InitializeDatabaseAsync_44_21Callback.Invoke(Logger, Name, ShardCount, ShardRootPath, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_Storage_SqliteGrainStorage_InitializeDatabaseAsync_52_21(ILogger Logger, System.Exception exception, string Name)
        {
            __Log_PCode_Orleans_Storage_SqliteGrainStorage_InitializeDatabaseAsync_52_21Callback.Invoke(Logger, Name, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_Storage_SqliteGrainStorage_ReadStateAsync_76_25(ILogger Logger, string GrainType, string GrainId, string ShardKey, string ShardPath, string ETag)
        {
            __Log_PCode_Orleans_Storage_SqliteGrainStorage_ReadStateAsync_76_25Callback.Invoke(Logger, GrainType, GrainId, ShardKey, ShardPath, ETag, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_Storage_SqliteGrainStorage_ReadStateAsync_91_21(ILogger Logger, string GrainType, string GrainId, string ShardKey, string ShardPath)
        {
            __Log_PCode_Orleans_Storage_SqliteGrainStorage_ReadStateAsync_91_21Callback.Invoke(Logger, GrainType, GrainId, ShardKey, ShardPath, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_Storage_SqliteGrainStorage_ReadStateAsync_100_21(ILogger Logger, System.Exception exception, string GrainType, string GrainId, string ShardKey)
        {
            __Log_PCode_Orleans_Storage_SqliteGrainStorage_ReadStateAsync_100_21Callback.Invoke(Logger, GrainType, GrainId, ShardKey, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_Storage_SqliteGrainStorage_WriteStateAsync_157_21(ILogger Logger, string GrainType, string GrainId, string ShardKey, string ShardPath, string ETag)
        {
            __Log_PCode_Orleans_Storage_SqliteGrainStorage_WriteStateAsync_157_21Callback.Invoke(Logger, GrainType, GrainId, ShardKey, ShardPath, ETag, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_Storage_SqliteGrainStorage_WriteStateAsync_171_21(ILogger Logger, System.Exception exception, string GrainType, string GrainId, string ShardKey)
        {
            __Log_PCode_Orleans_Storage_SqliteGrainStorage_WriteStateAsync_171_21Callback.Invoke(Logger, GrainType, GrainId, ShardKey, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_Storage_SqliteGrainStorage_ClearStateAsync_198_21(ILogger Logger, string GrainType, string GrainId, string ShardKey, string ShardPath)
        {
            __Log_PCode_Orleans_Storage_SqliteGrainStorage_ClearStateAsync_198_21Callback.Invoke(Logger, GrainType, GrainId, ShardKey, ShardPath, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_Storage_SqliteGrainStorage_ClearStateAsync_207_21(ILogger Logger, System.Exception exception, string GrainType, string GrainId, string ShardKey)
        {
            __Log_PCode_Orleans_Storage_SqliteGrainStorage_ClearStateAsync_207_21Callback.Invoke(Logger, GrainType, GrainId, ShardKey, exception);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_TurboEngineDlcAchievementBootstrapTask_Execute_17_16(ILogger Logger)
        {
            __Log_PCode_Orleans_TurboEngineDlcAchievementBootstrapTask_Execute_17_16Callback.Invoke(Logger, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_TurboEngineDlcAchievementBootstrapTask_BootstrapAsync_29_20(ILogger Logger, string Status, string LifecycleState, bool IsVerified, bool IsEnabled)
        {
            __Log_PCode_Orleans_TurboEngineDlcAchievementBootstrapTask_BootstrapAsync_29_20Callback.Invoke(Logger, Status, LifecycleState, IsVerified, IsEnabled, null);
        }

        [GeneratedCode(tool: "AutoLoggerMessageGenerator", version: "1.0.17.0")]
        internal static void Log_PCode_Orleans_TurboEngineDlcAchievementBootstrapTask_BootstrapAsync_46_16(ILogger Logger)
        {
            __Log_PCode_Orleans_TurboEngineDlcAchievementBootstrapTask_BootstrapAsync_46_16Callback.Invoke(Logger, null);
        }
    }
#nullable restore
}
