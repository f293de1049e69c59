using System;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
#pragma warning disable CAP1001 // Type marked with 'GeneratedCodeAttribute' but was not run through the incremental generator.
#nullable enable

namespace Microsoft.Extensions.Logging.AutoLoggerMessage;
partial class AutoLoggerMessage
{
    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_SessionRuntimeStartupResetInitializer_InitializeAsync_39_20(global::Microsoft.Extensions.Logging.ILogger Logger, string SessionId, global::CalsaBex.Models.SessionStatus PreviousStatus, bool PreviousIsActive, global::CalsaBex.Models.SessionStatus CurrentStatus, bool CurrentIsActive)
    {
        __Log_PCode_Application_SessionRuntimeStartupResetInitializer_InitializeAsync_39_20Callback(
            Logger, SessionId, PreviousStatus, PreviousIsActive, CurrentStatus, CurrentIsActive, null);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_SessionRuntimeStartupResetInitializer_InitializeAsync_48_16(global::Microsoft.Extensions.Logging.ILogger Logger, int NormalizedCount)
    {
        __Log_PCode_Application_SessionRuntimeStartupResetInitializer_InitializeAsync_48_16Callback(
            Logger, NormalizedCount, null);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_SharedCustomAvatarLibraryYamlStore_ReadAsync_38_20(global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception, string ManifestPath)
    {
        __Log_PCode_Application_SharedCustomAvatarLibraryYamlStore_ReadAsync_38_20Callback(
            Logger, ManifestPath, exception);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_SteamAchievementSyncService_QueueAchievementSyncAsync_33_20(global::Microsoft.Extensions.Logging.ILogger Logger, string LocalAchievementId)
    {
        __Log_PCode_Application_SteamAchievementSyncService_QueueAchievementSyncAsync_33_20Callback(
            Logger, LocalAchievementId, null);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_SteamAchievementSyncService_QueueAchievementSyncAsync_41_20(global::Microsoft.Extensions.Logging.ILogger Logger, string LocalAchievementId)
    {
        __Log_PCode_Application_SteamAchievementSyncService_QueueAchievementSyncAsync_41_20Callback(
            Logger, LocalAchievementId, null);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_SteamAchievementSyncService_SyncAsync_61_20(global::Microsoft.Extensions.Logging.ILogger Logger)
    {
        __Log_PCode_Application_SteamAchievementSyncService_SyncAsync_61_20Callback(
            Logger, null);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_SteamAchievementSyncService_SyncCandidateAsync_176_20(global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception, string LocalAchievementId, string SteamAchievementId)
    {
        __Log_PCode_Application_SteamAchievementSyncService_SyncCandidateAsync_176_20Callback(
            Logger, LocalAchievementId, SteamAchievementId, exception);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_SteamAchievementSyncStartupService_StartAsync_19_24(global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
    {
        __Log_PCode_Application_SteamAchievementSyncStartupService_StartAsync_19_24Callback(
            Logger, exception);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_SteamConfigurationStore_ReadUnsafeAsync_126_20(global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception, string Path)
    {
        __Log_PCode_Application_SteamConfigurationStore_ReadUnsafeAsync_126_20Callback(
            Logger, Path, exception);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_SteamWebApiClient_GetPlayerAchievementsAsync_144_16(global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
    {
        __Log_PCode_Application_SteamWebApiClient_GetPlayerAchievementsAsync_144_16Callback(
            Logger, exception);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_SystemManagedVaultStartupActivator_StartAsync_19_21(global::Microsoft.Extensions.Logging.ILogger Logger, int VaultCount, int ReservedSaveVaultCount)
    {
        __Log_PCode_Application_SystemManagedVaultStartupActivator_StartAsync_19_21Callback(
            Logger, VaultCount, ReservedSaveVaultCount, null);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_SystemManagedVaultStartupActivator_StartAsync_30_21(global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
    {
        __Log_PCode_Application_SystemManagedVaultStartupActivator_StartAsync_30_21Callback(
            Logger, exception);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_VoiceReminderCatalogService_BuildSnapshot_176_21(global::Microsoft.Extensions.Logging.ILogger Logger, string PluginIds)
    {
        __Log_PCode_Application_VoiceReminderCatalogService_BuildSnapshot_176_21Callback(
            Logger, PluginIds, null);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_VoiceReminderCatalogService_BuildSnapshot_189_17(global::Microsoft.Extensions.Logging.ILogger Logger, string CatalogVersion, int ActivePlugins, int DisabledPlugins)
    {
        __Log_PCode_Application_VoiceReminderCatalogService_BuildSnapshot_189_17Callback(
            Logger, CatalogVersion, ActivePlugins, DisabledPlugins, null);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_VoiceReminderPluginLoader_Load_34_25(global::Microsoft.Extensions.Logging.ILogger Logger, string PluginId, string PluginRootPath)
    {
        __Log_PCode_Application_VoiceReminderPluginLoader_Load_34_25Callback(
            Logger, PluginId, PluginRootPath, null);
    }

    [System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    internal static void Log_PCode_Application_VoiceReminderPluginLoader_Load_94_21(global::Microsoft.Extensions.Logging.ILogger Logger, int Count, string PluginIds)
    {
        __Log_PCode_Application_VoiceReminderPluginLoader_Load_94_21Callback(
            Logger, Count, PluginIds, null);
    }
}
