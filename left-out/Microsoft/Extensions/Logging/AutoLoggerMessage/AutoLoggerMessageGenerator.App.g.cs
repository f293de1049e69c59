// ReSharper disable All
#pragma warning disable CS1591
#nullable enable

namespace Microsoft.Extensions.Logging.AutoLoggerMessage
{
    using global::System;
    using global::System.CodeDom.Compiler;
    using global::System.Collections.Generic;

    internal partial class AutoLoggerMessage
    {
#region Methods

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_ChannelVersionService_GetLatestVersionAsync_29_21(ILogger Logger)
        {
            __Log_PCode_Application_Services_ChannelVersionService_GetLatestVersionAsync_29_21Callback(Logger, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_ChannelVersionService_GetLatestVersionAsync_36_21(ILogger Logger, string Channel)
        {
            __Log_PCode_Application_Services_ChannelVersionService_GetLatestVersionAsync_36_21Callback(Logger, Channel, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_ChannelVersionService_GetLatestVersionAsync_45_21(ILogger Logger, string Version)
        {
            __Log_PCode_Application_Services_ChannelVersionService_GetLatestVersionAsync_45_21Callback(Logger, Version, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_ChannelVersionService_GetAllVersionsAsync_65_21(ILogger Logger)
        {
            __Log_PCode_Application_Services_ChannelVersionService_GetAllVersionsAsync_65_21Callback(Logger, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_ChannelVersionService_GetAllVersionsAsync_72_21(ILogger Logger, string Channel)
        {
            __Log_PCode_Application_Services_ChannelVersionService_GetAllVersionsAsync_72_21Callback(Logger, Channel, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_ChannelVersionService_GetAllVersionsAsync_88_25(ILogger Logger, string Version)
        {
            __Log_PCode_Application_Services_ChannelVersionService_GetAllVersionsAsync_88_25Callback(Logger, Version, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_ChannelVersionService_ValidateChannelOrderingAsync_125_25(ILogger Logger, string Channel, string Current, string Next)
        {
            __Log_PCode_Application_Services_ChannelVersionService_ValidateChannelOrderingAsync_125_25Callback(Logger, Channel, Current, Next, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_ChannelVersionService_GetVersionIndexAsync_179_25(ILogger Logger)
        {
            __Log_PCode_Application_Services_ChannelVersionService_GetVersionIndexAsync_179_25Callback(Logger, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_ChannelVersionService_GetVersionIndexAsync_190_25(ILogger Logger, global::System.Net.HttpStatusCode StatusCode)
        {
            __Log_PCode_Application_Services_ChannelVersionService_GetVersionIndexAsync_190_25Callback(Logger, StatusCode, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_ChannelVersionService_GetVersionIndexAsync_204_21(ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_Application_Services_ChannelVersionService_GetVersionIndexAsync_204_21Callback(Logger, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_ChatProfileAppService_SafeDeleteAvatarAsync_170_20(ILogger Logger, global::System.Exception exception, string OwnerId, string ImageId)
        {
            __Log_PCode_Application_Services_ChatProfileAppService_SafeDeleteAvatarAsync_170_20Callback(Logger, OwnerId, ImageId, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CliVersionService_ResolveCliVersionAsync_178_20(ILogger Logger, global::CalsaBex.Models.AIProviderType ProviderType, global::System.TimeSpan Timeout)
        {
            __Log_PCode_Application_Services_CliVersionService_ResolveCliVersionAsync_178_20Callback(Logger, ProviderType, Timeout, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CliVersionService_ResolveCliVersionAsync_186_20(ILogger Logger, global::CalsaBex.Models.AIProviderType ProviderType, string FailureType)
        {
            __Log_PCode_Application_Services_CliVersionService_ResolveCliVersionAsync_186_20Callback(Logger, ProviderType, FailureType, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CliVersionService_ResolveRegisteredExecutableVersionAsync_225_24(ILogger Logger, global::CalsaBex.Models.AIProviderType ProviderType)
        {
            __Log_PCode_Application_Services_CliVersionService_ResolveRegisteredExecutableVersionAsync_225_24Callback(Logger, ProviderType, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CommunityPresetInstallationAppService_RefreshAsync_96_16(ILogger Logger)
        {
            __Log_PCode_Application_Services_CommunityPresetInstallationAppService_RefreshAsync_96_16Callback(Logger, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CommunityPresetInstallationService_PublishValidatedAsync_391_24(ILogger Logger, global::System.Exception exception, string PresetId)
        {
            __Log_PCode_Application_Services_CommunityPresetInstallationService_PublishValidatedAsync_391_24Callback(Logger, PresetId, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CommunityPresetInstallationStore_CleanupStaging_212_20(ILogger Logger, string DirectoryPath)
        {
            __Log_PCode_Application_Services_CommunityPresetInstallationStore_CleanupStaging_212_20Callback(Logger, DirectoryPath, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_DatabaseCleanupAppService_GetDatabaseInfoAsync_21_17(ILogger Logger)
        {
            __Log_PCode_Application_Services_DatabaseCleanupAppService_GetDatabaseInfoAsync_21_17Callback(Logger, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_DatabaseCleanupAppService_GetDatabaseInfoAsync_34_17(ILogger Logger, string DatabaseType, string Size, int ArchivedCount)
        {
            __Log_PCode_Application_Services_DatabaseCleanupAppService_GetDatabaseInfoAsync_34_17Callback(Logger, DatabaseType, Size, ArchivedCount, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_DatabaseCleanupAppService_CleanArchivedSessionsAsync_55_17(ILogger Logger)
        {
            __Log_PCode_Application_Services_DatabaseCleanupAppService_CleanArchivedSessionsAsync_55_17Callback(Logger, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_DatabaseCleanupAppService_CleanArchivedSessionsAsync_63_21(ILogger Logger, int Count)
        {
            __Log_PCode_Application_Services_DatabaseCleanupAppService_CleanArchivedSessionsAsync_63_21Callback(Logger, Count, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_DatabaseCleanupAppService_CleanArchivedSessionsAsync_67_25(ILogger Logger)
        {
            __Log_PCode_Application_Services_DatabaseCleanupAppService_CleanArchivedSessionsAsync_67_25Callback(Logger, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_DatabaseCleanupAppService_CleanArchivedSessionsAsync_74_29(ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_Application_Services_DatabaseCleanupAppService_CleanArchivedSessionsAsync_74_29Callback(Logger, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_DatabaseCleanupAppService_CleanArchivedSessionsAsync_86_21(ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_Application_Services_DatabaseCleanupAppService_CleanArchivedSessionsAsync_86_21Callback(Logger, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_DocsPresetAppService_ProxyJsonAsync_86_24(ILogger Logger, string RelativePath)
        {
            __Log_PCode_Application_Services_DocsPresetAppService_ProxyJsonAsync_86_24Callback(Logger, RelativePath, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_DocsPresetAppService_ProxyJsonAsync_96_20(ILogger Logger, global::System.Exception exception, string RelativePath)
        {
            __Log_PCode_Application_Services_DocsPresetAppService_ProxyJsonAsync_96_20Callback(Logger, RelativePath, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_DocsPresetAppService_ProxyJsonAsync_103_20(ILogger Logger, global::System.Exception exception, string RelativePath)
        {
            __Log_PCode_Application_Services_DocsPresetAppService_ProxyJsonAsync_103_20Callback(Logger, RelativePath, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_DocsPresetAppService_ProxyJsonAsync_110_20(ILogger Logger, global::System.Exception exception, string RelativePath)
        {
            __Log_PCode_Application_Services_DocsPresetAppService_ProxyJsonAsync_110_20Callback(Logger, RelativePath, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_DocsPresetAppService_CreateUpstreamFailure_122_20(ILogger Logger, string RelativePath)
        {
            __Log_PCode_Application_Services_DocsPresetAppService_CreateUpstreamFailure_122_20Callback(Logger, RelativePath, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_DocsPresetAppService_CreateUpstreamFailure_131_16(ILogger Logger, int StatusCode, string RelativePath)
        {
            __Log_PCode_Application_Services_DocsPresetAppService_CreateUpstreamFailure_131_16Callback(Logger, StatusCode, RelativePath, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_FrontendConfigAppService_ApplyTokenMonitorConfigurationAsync_156_20(ILogger Logger, string ExceptionType)
        {
            __Log_PCode_Application_Services_FrontendConfigAppService_ApplyTokenMonitorConfigurationAsync_156_20Callback(Logger, ExceptionType, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_FrontendConfigAppService_GetTurboEngineAccessStateAsync_193_20(ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_Application_Services_FrontendConfigAppService_GetTurboEngineAccessStateAsync_193_20Callback(Logger, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_FrontendConfigAppService_SafeDeleteBrandLogoAsync_685_20(ILogger Logger, global::System.Exception exception, string OwnerId, string ImageId)
        {
            __Log_PCode_Application_Services_FrontendConfigAppService_SafeDeleteBrandLogoAsync_685_20Callback(Logger, OwnerId, ImageId, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_FrontendConfigStore_RepairLegacyFrontendConfigPlacementAsync_845_17(ILogger Logger, string LegacyDirectory, string CurrentDirectory)
        {
            __Log_PCode_Application_Services_FrontendConfigStore_RepairLegacyFrontendConfigPlacementAsync_845_17Callback(Logger, LegacyDirectory, CurrentDirectory, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_FrontendConfigStore_ReadYamlAsync_2503_21(ILogger Logger, global::System.Exception exception, string FilePath)
        {
            __Log_PCode_Application_Services_FrontendConfigStore_ReadYamlAsync_2503_21Callback(Logger, FilePath, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_GitConfigStore_ReadNormalizedAsync_192_20(ILogger Logger, global::System.Exception exception, string Path)
        {
            __Log_PCode_Application_Services_GitConfigStore_ReadNormalizedAsync_192_20Callback(Logger, Path, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_GitConfigStore_DetectDefaultIdentityAsync_262_20(ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_Application_Services_GitConfigStore_DetectDefaultIdentityAsync_262_20Callback(Logger, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_GitConfigStore_DetectDefaultIdentityAsync_268_20(ILogger Logger)
        {
            __Log_PCode_Application_Services_GitConfigStore_DetectDefaultIdentityAsync_268_20Callback(Logger, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_QuavazoStatisticsReportService_GetReportAsync_39_17(ILogger Logger, string RangeKey, int BucketCount)
        {
            __Log_PCode_Application_Services_QuavazoStatisticsReportService_GetReportAsync_39_17Callback(Logger, RangeKey, BucketCount, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskCommunityGalleryAppService_GetIndexAsync_42_16(ILogger Logger, string Error)
        {
            __Log_PCode_Application_Services_CalreroTaskCommunityGalleryAppService_GetIndexAsync_42_16Callback(Logger, Error, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskCommunityGalleryAppService_InstallAsync_87_16(ILogger Logger, string TaskId, string Error)
        {
            __Log_PCode_Application_Services_CalreroTaskCommunityGalleryAppService_InstallAsync_87_16Callback(Logger, TaskId, Error, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskCommunityGalleryAppService_UpgradeAsync_110_16(ILogger Logger, string TaskId, string Error)
        {
            __Log_PCode_Application_Services_CalreroTaskCommunityGalleryAppService_UpgradeAsync_110_16Callback(Logger, TaskId, Error, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskCommunityGalleryService_GetIndexAsync_78_25(ILogger Logger, global::System.Uri Uri, string Error)
        {
            __Log_PCode_Application_Services_CalreroTaskCommunityGalleryService_GetIndexAsync_78_25Callback(Logger, Uri, Error, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskCommunityGalleryService_GetDetailAsync_144_21(ILogger Logger, global::System.Uri Uri, string Error)
        {
            __Log_PCode_Application_Services_CalreroTaskCommunityGalleryService_GetDetailAsync_144_21Callback(Logger, Uri, Error, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskCommunityGalleryService_InstallAsync_234_21(ILogger Logger, string TaskId, string Expected, string Actual)
        {
            __Log_PCode_Application_Services_CalreroTaskCommunityGalleryService_InstallAsync_234_21Callback(Logger, TaskId, Expected, Actual, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskCommunityGalleryService_ServeStaleOrFailAsync_418_17(ILogger Logger, string Error)
        {
            __Log_PCode_Application_Services_CalreroTaskCommunityGalleryService_ServeStaleOrFailAsync_418_17Callback(Logger, Error, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskSessionCreationService_TryRecordAutoComposeCommitAchievementAsync_172_21(ILogger Logger, global::System.Exception exception, string SessionId)
        {
            __Log_PCode_Application_Services_CalreroTaskSessionCreationService_TryRecordAutoComposeCommitAchievementAsync_172_21Callback(Logger, SessionId, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskSessionCreationService_IsCalreroTaskHeroProviderExecutableAsync_249_21(ILogger Logger, string HeroId)
        {
            __Log_PCode_Application_Services_CalreroTaskSessionCreationService_IsCalreroTaskHeroProviderExecutableAsync_249_21Callback(Logger, HeroId, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskSessionCreationService_IsCalreroTaskHeroProviderExecutableAsync_263_21(ILogger Logger, global::System.Exception exception, string HeroId)
        {
            __Log_PCode_Application_Services_CalreroTaskSessionCreationService_IsCalreroTaskHeroProviderExecutableAsync_263_21Callback(Logger, HeroId, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskSessionCreationService_CreateAsync_1093_25(ILogger Logger, string DlcId, string Status)
        {
            __Log_PCode_Application_Services_CalreroTaskSessionCreationService_CreateAsync_1093_25Callback(Logger, DlcId, Status, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskSessionCreationService_CreateAsync_1160_29(ILogger Logger, global::System.Guid ProjectId, string RepositoryPath, string WorkingDirectory, string ScriptKey, string CurrentBranch)
        {
            __Log_PCode_Application_Services_CalreroTaskSessionCreationService_CreateAsync_1160_29Callback(Logger, ProjectId, RepositoryPath, WorkingDirectory, ScriptKey, CurrentBranch, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskSessionCreationService_CreateAsync_1424_21(ILogger Logger, string SessionId, string PromptId, string RepositoryPath, string WorkingDirectory)
        {
            __Log_PCode_Application_Services_CalreroTaskSessionCreationService_CreateAsync_1424_21Callback(Logger, SessionId, PromptId, RepositoryPath, WorkingDirectory, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskSessionCreationService_CreateAsync_1682_21(ILogger Logger, string SessionId, string PromptId, string TargetType, string RepositoryPath, string WorkingDirectory, string ScriptKey)
        {
            __Log_PCode_Application_Services_CalreroTaskSessionCreationService_CreateAsync_1682_21Callback(Logger, SessionId, PromptId, TargetType, RepositoryPath, WorkingDirectory, ScriptKey, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskSessionCreationService_CreateAsync_1693_21(ILogger Logger, global::System.Exception exception, string SessionId, string TargetType, string RepositoryPath, string WorkingDirectory, string ScriptKey)
        {
            __Log_PCode_Application_Services_CalreroTaskSessionCreationService_CreateAsync_1693_21Callback(Logger, SessionId, TargetType, RepositoryPath, WorkingDirectory, ScriptKey, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskSessionCreationService_MarkCalreroTaskDispatchFailedAsync_1901_21(ILogger Logger, global::System.Exception exception, string SessionId)
        {
            __Log_PCode_Application_Services_CalreroTaskSessionCreationService_MarkCalreroTaskDispatchFailedAsync_1901_21Callback(Logger, SessionId, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskSessionCreationService_TryResolveTargetRepositoriesAsync_890_25(ILogger Logger, string TargetId, global::System.Guid ProjectId, string FailureMessage)
        {
            __Log_PCode_Application_Services_CalreroTaskSessionCreationService_TryResolveTargetRepositoriesAsync_890_25Callback(Logger, TargetId, ProjectId, FailureMessage, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskSourceRegistry_ReadStateCore_190_21(ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_Application_Services_CalreroTaskSourceRegistry_ReadStateCore_190_21Callback(Logger, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskSourcesAppService_AddAsync_36_20(ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_Application_Services_CalreroTaskSourcesAppService_AddAsync_36_20Callback(Logger, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_CalreroTaskSourceService_RefreshCatalogAsync_196_21(ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_Application_Services_CalreroTaskSourceService_RefreshCatalogAsync_196_21Callback(Logger, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_HeroAgentCliPresetProvider_LoadSnapshotAsync_310_16(ILogger Logger, int AgentCliCount, string PresetFilePath)
        {
            __Log_PCode_Application_Services_HeroAgentCliPresetProvider_LoadSnapshotAsync_310_16Callback(Logger, AgentCliCount, PresetFilePath, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_HeroBuiltInSkillSettings_Get_36_20(ILogger Logger, string HeroId)
        {
            __Log_PCode_Application_Services_HeroBuiltInSkillSettings_Get_36_20Callback(Logger, HeroId, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_HeroBuiltInSkillSettings_LoadAsync_68_20(ILogger Logger, global::System.Exception exception, string HeroId, string Cause)
        {
            __Log_PCode_Application_Services_HeroBuiltInSkillSettings_LoadAsync_68_20Callback(Logger, HeroId, Cause, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_HeroBuiltInSkillSettings_ReadStates_102_20(ILogger Logger, global::System.Exception exception, global::System.Guid HeroId, string Cause)
        {
            __Log_PCode_Application_Services_HeroBuiltInSkillSettings_ReadStates_102_20Callback(Logger, HeroId, Cause, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_LocalSkillManagedInstallMetadataStore_TryRead_68_24(ILogger Logger, string MetadataPath)
        {
            __Log_PCode_Application_Services_LocalSkillManagedInstallMetadataStore_TryRead_68_24Callback(Logger, MetadataPath, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_LocalSkillManagedInstallMetadataStore_TryRead_86_20(ILogger Logger, global::System.Exception exception, string MetadataPath)
        {
            __Log_PCode_Application_Services_LocalSkillManagedInstallMetadataStore_TryRead_86_20Callback(Logger, MetadataPath, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_LocalSkillManagedInstallMetadataStore_TryWrite_130_20(ILogger Logger, global::System.Exception exception, string MetadataPath)
        {
            __Log_PCode_Application_Services_LocalSkillManagedInstallMetadataStore_TryWrite_130_20Callback(Logger, MetadataPath, exception);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_MagpieAgentModelCatalogService_RefreshAsync_100_20(ILogger Logger, string ExecutorId, global::CalsaBex.Application.Services.MagpieFetchKind Kind, int EntryCount)
        {
            __Log_PCode_Application_Services_MagpieAgentModelCatalogService_RefreshAsync_100_20Callback(Logger, ExecutorId, Kind, EntryCount, null);
        }

        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_Application_Services_MagpieAgentModelCatalogService_RefreshAsync_108_20(ILogger Logger, string ExecutorId, global::CalsaBex.Application.Services.MagpieFetchKind Kind, string Reason)
        {
            __Log_PCode_Application_Services_MagpieAgentModelCatalogService_RefreshAsync_108_20Callback(Logger, ExecutorId, Kind, Reason, null);
        }

#endregion
    }
}
