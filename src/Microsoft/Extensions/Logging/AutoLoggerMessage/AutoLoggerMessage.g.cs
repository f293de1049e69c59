using System.CodeDom.Compiler;

namespace Microsoft.Extensions.Logging.AutoLoggerMessage
{
    internal partial class AutoLoggerMessage
    {
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_CodexSettingsPostConfigurer_PostConfigure_29_21Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "⚠️ 警告: Codex 配置文件路径未设置");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_CodexSettingsPostConfigurer_PostConfigure_38_21Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(1, "Unknown"), "✓ 已配置 Codex 配置文件路径: {ConfigFilePath}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_CodexSettingsPostConfigurer_PostConfigure_43_17Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(2, "Unknown"), "⚠️ 警告: 配置文件不存在: {ConfigFilePath}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_DatabaseConnectionStringPostConfigurer_PostConfigure_39_29Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, "Unknown"), "✓ 已从 MainDatabase:ConnectionStrings 加载连接字符串: {ConnectionString}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_DatabaseConnectionStringPostConfigurer_PostConfigure_45_25Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(1, "Unknown"), "✓ 已从 MainDatabase:ConnectionString 加载连接字符串: {ConnectionString}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_DebugDatabaseOptionsPostConfigurer_PostConfigure_37_25Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, "Unknown"), "✓ 已从 DebugDatabase:ConnectionStrings 加载连接字符串: {ConnectionString}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_DebugDatabaseOptionsPostConfigurer_PostConfigure_42_21Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(1, "Unknown"), "✓ 调试数据库默认连接字符串: {DefaultConnectionString}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_DebugDatabaseOptionsPostConfigurer_PostConfigure_46_21Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(2, "Unknown"), "⚠️ 未找到调试数据库连接字符串配置");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_HeroExecutionStatisticsOptionsPostConfigurer_PostConfigure_34_17Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, "Unknown"), "✓ Hero 执行统计已启用，存储路径: {StoragePath}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_HeroHistoryStorageOptionsPostConfigurer_PostConfigure_34_17Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, "Unknown"), "✓ Hero 历史存储已启用，根路径: {BasePath}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_MessageStorageOptionsPostConfigurer_PostConfigure_30_21Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, "Unknown"), "✓ 消息存储路径已配置: {StoragePath}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_OpenCodeSettingsPostConfigurer_PostConfigure_29_21Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "⚠️ 警告: OpenCode 配置文件路径未设置");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_OpenCodeSettingsPostConfigurer_PostConfigure_38_21Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(1, "Unknown"), "✓ 已配置 OpenCode 配置文件路径: {ConfigFilePath}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Configuration_PostConfigurers_OpenCodeSettingsPostConfigurer_PostConfigure_43_17Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(2, "Unknown"), "⚠️ 警告: 配置文件不存在: {ConfigFilePath}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, string, System.Exception?> __Log_PCode_Web_Controllers_AILanguageController_SetAILanguage_44_21Callback =
            LoggerMessage.Define<string, string>(LogLevel.Warning, new EventId(0, "Unknown"), "无效的本地化 key {Key}, executor={ExecutorType}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_AILanguageController_SetAILanguage_55_21Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(1, "Unknown"), "AI language preference updated to {Language}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_AILanguageController_SetAILanguage_60_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(2, "Unknown"), "设置 AI 语言偏好失败");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_AILanguageController_GetAILanguage_84_21Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "无效的本地化 key {Key}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_AILanguageController_GetAILanguage_94_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(1, "Unknown"), "获取 AI 语言偏好失败");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_AILanguageController_GetLastKnownInterfaceLanguage_114_21Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "无效的本地化 key {Key}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_AILanguageController_GetLastKnownInterfaceLanguage_120_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(1, "Unknown"), "获取上一次界面语言失败");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_AILanguageController_GetEffectiveAILanguage_140_21Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "无效的本地化 key {Key}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_AILanguageController_GetEffectiveAILanguage_146_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(1, "Unknown"), "获取有效 AI 语言失败");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_AppController_GetDatabaseInfoAsync_36_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "Failed to retrieve database information");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_AppController_CleanArchivedSessionsAsync_58_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "Failed to clean archived sessions");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_AppController_CleanArchivedSessionsAsync_64_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(1, "Unknown"), "Failed to clean archived sessions");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_AppController_GetMessageDatabaseOverviewAsync_24_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "Failed to retrieve message database overview");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_AppController_GetMessageDatabaseFilesAsync_43_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "Failed to retrieve message database files");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_AppController_GetMessageDatabaseFileDetailAsync_67_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to retrieve message database file detail {Path}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_AppController_ValidateMessageDatabaseFileAsync_85_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to validate message database file {Path}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_AppController_DeleteMessageDatabaseFileAsync_103_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to delete message database file {Path}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_ConcurrencyController_GetStatus_79_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to get concurrency status for provider {ProviderName}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_ConcurrencyController_GetLimit_103_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to get concurrency limit for provider {ProviderName}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_DataManagementController_ExportDataAsync_51_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to export data for table \'{TableName}\'");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_DataManagementController_ImportDataAsync_95_25Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "Import rejected: invalid Content-Type");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, long, System.Exception?> __Log_PCode_Web_Controllers_DataManagementController_ImportDataAsync_105_25Callback =
            LoggerMessage.Define<long>(LogLevel.Warning, new EventId(0, "Unknown"), "Import rejected: file too large {FileSize}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_DataManagementController_ImportDataAsync_116_25Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "Import rejected: invalid manifest {ManifestError}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_DataManagementController_ImportDataAsync_139_25Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "Import rejected: invalid CSV format for table codex_index_file");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, int, int, System.Exception?> __Log_PCode_Web_Controllers_DataManagementController_ImportDataAsync_151_25Callback =
            LoggerMessage.Define<int, int>(LogLevel.Information, new EventId(0, "Unknown"), "Imported {TotalRowsImported} rows from CSV for table codex_index_file, skipped {SkippedRows}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_DataManagementController_ImportDataAsync_167_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "Failed to import data");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_DataManagementController_ValidateImportDataAsync_253_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "Failed to validate import file");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_DoubaoVoiceController_TestConnection_63_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "VolcanoAsrConfig not found in configuration");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.ProjectId, string, System.Exception?> __Log_PCode_Web_Controllers_GitController_GetStatus_47_21Callback =
            LoggerMessage.Define<CalsaBex.Models.ProjectId, string>(LogLevel.Warning, new EventId(0, "Unknown"), "Project [{ProjectId}] does not have WorkingDirectory configured: {ProjectName}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.ProjectId, string, System.Exception?> __Log_PCode_Web_Controllers_GitController_GetStatus_67_25Callback =
            LoggerMessage.Define<CalsaBex.Models.ProjectId, string>(LogLevel.Information, new EventId(1, "Unknown"), "Project [{ProjectId}] Git status retrieved: IsGitRepo={IsGitRepo}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_GitController_GetBranch_232_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(0, "Unknown"), "Project {ProjectId} does not have WorkingDirectory configured");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_GitController_StageFile_283_21Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "尝试暂存被拒绝的路径: {FilePath}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_GitController_UnstageFile_334_21Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "尝试取消暂存被拒绝的路径: {FilePath}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_GitController_StageAll_377_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "通过add_all暂存被拒绝的文件: 所有文件");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_GitController_UnstageAll_420_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "通过add_all取消暂存被拒绝的文件: 所有文件");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_GitController_Commit_470_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "提交被拒绝: 工作目录不合法");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_GitHubOAuthController_Callback_40_21Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "OAuth authorization denied or missing code");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_GitHubOAuthController_Callback_47_25Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "OAuth state parameter missing, potential CSRF attack");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Net.HttpStatusCode, string, System.Exception?> __Log_PCode_Web_Controllers_GitHubOAuthController_Callback_80_25Callback =
            LoggerMessage.Define<System.Net.HttpStatusCode, string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to exchange access token. Status: {StatusCode}, Error: {Error}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_GitHubOAuthController_Callback_90_21Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "OAuth token exchange error: {Error}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_GitHubOAuthController_Callback_99_25Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "Access token is null in response");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_GitHubOAuthController_Callback_107_21Callback =
            LoggerMessage.Define(LogLevel.Information, new EventId(0, "Unknown"), "Successfully obtained GitHub access token");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Net.HttpStatusCode, System.Exception?> __Log_PCode_Web_Controllers_GitHubOAuthController_Callback_120_25Callback =
            LoggerMessage.Define<System.Net.HttpStatusCode>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to fetch user info. Status: {StatusCode}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_GitHubOAuthController_Callback_136_25Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "Failed to deserialize GitHub user response");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_GitHubOAuthController_Callback_144_21Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, "Unknown"), "Successfully authenticated GitHub user: {Login}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_GitHubOAuthController_Callback_163_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "Unexpected error during OAuth callback");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_HealthController_GetHealth_154_17Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "Health status: Unhealthy");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, long, System.Exception?> __Log_PCode_Web_Controllers_HealthController_CheckClaudeCodeHealthAsync_192_21Callback =
            LoggerMessage.Define<string, long>(LogLevel.Warning, new EventId(0, "Unknown"), "Claude Code failed: {Error} [{Duration}ms]");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, long, System.Exception?> __Log_PCode_Web_Controllers_HealthController_CheckClaudeCodeHealthAsync_210_21Callback =
            LoggerMessage.Define<long>(LogLevel.Warning, new EventId(0, "Unknown"), "Claude Code check timeout (5s) [{Duration}ms]");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_HealthController_CheckProviderHealthAsync_237_25Callback =
            LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, "Unknown"), "Provider health check not applicable for type: {ExecutorType}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, bool, long, System.Exception?> __Log_PCode_Web_Controllers_HealthController_CheckProviderHealthAsync_254_21Callback =
            LoggerMessage.Define<string, bool, long>(LogLevel.Warning, new EventId(0, "Unknown"), "Provider health check failed for {ExecutorType}, HttpOk: {HttpOk}, Content found [{Duration}ms]");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, long, System.Exception?> __Log_PCode_Web_Controllers_HealthController_CheckProviderHealthAsync_273_21Callback =
            LoggerMessage.Define<string, long>(LogLevel.Information, new EventId(0, "Unknown"), "Provider health check passed for {ExecutorType} [{Duration}ms]");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, long, string, System.Exception?> __Log_PCode_Web_Controllers_ImagesController_Upload_57_17Callback =
            LoggerMessage.Define<string, long, string>(LogLevel.Information, new EventId(0, "Unknown"), "Image uploaded successfully: {FileName}, Size: {Size} bytes, Hash: {Hash}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_ImagesController_Upload_72_17Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Error uploading image: {FileName}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, string, System.Exception?> __Log_PCode_Web_Controllers_ImagesController_Delete_96_17Callback =
            LoggerMessage.Define<string, string>(LogLevel.Information, new EventId(0, "Unknown"), "Image deleted successfully: {FileName}, Hash: {Hash}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, bool, System.Exception?> __Log_PCode_Web_Controllers_ImagesController_Delete_100_17Callback =
            LoggerMessage.Define<bool>(LogLevel.Warning, new EventId(1, "Unknown"), "Image deletion failed (file not found): {FileName}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, string, System.Exception?> __Log_PCode_Web_Controllers_OpenSpecController_GetOpenSpecChanges_57_25Callback =
            LoggerMessage.Define<string, string>(LogLevel.Warning, new EventId(0, "Unknown"), "路径过深，已截断: {RelativePath} -> {TruncatedPath}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_OpenSpecController_GetOpenSpecChanges_66_29Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(1, "Unknown"), "截断后路径仍无效，跳过: {Path}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_OpenSpecController_GetOpenSpecChanges_141_21Callback =
            LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, "Unknown"), "获取OpenSpec目录结构成功，路径: {FolderPath}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_OpenSpecController_GetFolderFileCount_171_21Callback =
            LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, "Unknown"), "统计文件夹文件数: {FolderPath}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_OpenInVsCodeAsync_80_21Callback =
            LoggerMessage.Define<System.Guid, string>(LogLevel.Warning, new EventId(0, "Unknown"), "Project {ProjectId} does not have WorkingDirectory: {ProjectName}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_OpenInVsCodeAsync_85_21Callback =
            LoggerMessage.Define<System.Guid, string>(LogLevel.Warning, new EventId(1, "Unknown"), "Project {ProjectId} working directory does not exist: {WorkingDirectory}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_OpenInVsCodeAsync_90_21Callback =
            LoggerMessage.Define<System.Guid, string>(LogLevel.Warning, new EventId(2, "Unknown"), "Session {SessionId} does not have VsCodeExecutablePath configured: {ProjectName}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_OpenInVsCodeAsync_95_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(3, "Unknown"), "Session {SessionId} not found, cannot open VSCode for proposal session");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Guid, string, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_ValidateBranchAsync_161_21Callback =
            LoggerMessage.Define<string, System.Guid, string>(LogLevel.Warning, new EventId(0, "Unknown"), "路径安全验证失败 - 分支路径: {Path}, ProjectId: {ProjectId}, 路径错误: {Error}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_ValidatePathAsync_198_21Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "路径安全验证失败 - Path: {Path}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_ScanGitReposAsync_236_21Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "路径安全验证失败 - 扫描路径: {Path}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_ValidateMonoSpecsConfigAsync_274_21Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "路径安全验证失败 - MonoSpecs配置文件路径: {Path}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_GetKnowledgeOverviewAsync_24_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(0, "Unknown"), "Project {ProjectId} does not have WorkingDirectory configured");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_GetKnowledgeOverviewAsync_29_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(1, "Unknown"), "Project {ProjectId} knowledge directory not found");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_GetKnowledgeGraphAsync_49_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(0, "Unknown"), "Project {ProjectId} does not have WorkingDirectory configured");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_GetKnowledgeGraphAsync_54_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(1, "Unknown"), "Project {ProjectId} knowledge directory not found");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_HandleKnowledgeMutationAsync_115_21Callback =
            LoggerMessage.Define<string, System.Guid>(LogLevel.Warning, new EventId(0, "Unknown"), "Skip {OperationType} because file path is invalid, project {ProjectId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_HandleKnowledgeMutationAsync_128_21Callback =
            LoggerMessage.Define<string, System.Guid>(LogLevel.Debug, new EventId(1, "Unknown"), "Handle {OperationType} after codex mutation, project {ProjectId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, string, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_HandleKnowledgeMutationAsync_133_21Callback =
            LoggerMessage.Define<string, string, System.Guid>(LogLevel.Information, new EventId(0, "Unknown"), "OpenSpec: Archived completed change {ChangeName} on {OperationType} for project {ProjectId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, string, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_HandleKnowledgeMutationAsync_143_21Callback =
            LoggerMessage.Define<string, string, System.Guid>(LogLevel.Information, new EventId(1, "Unknown"), "OpenSpec: Deleted merged change {ChangeName} on {OperationType} for project {ProjectId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_HandleKnowledgeMutationAsync_153_21Callback =
            LoggerMessage.Define<string, System.Guid>(LogLevel.Information, new EventId(0, "Unknown"), "OpenSpec: Archived non-completed change {ChangeName} for project {ProjectId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, string, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_ProjectController_HandleKnowledgeMutationAsync_158_21Callback =
            LoggerMessage.Define<string, string, System.Guid>(LogLevel.Information, new EventId(1, "Unknown"), "OpenSpec: Deleted non-completed change {ChangeName} on {OperationType} for project {ProjectId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_PromptsController_GetPrompts_43_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "Failed to get prompts");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_PromptsController_RefreshPromptImages_64_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "Failed to refresh prompt images");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_PromptsController_GetPrompt_93_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to get prompt {Key}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_PromptsController_SavePrompt_119_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to save prompt {Key}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_PromptsController_SavePrompt_124_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(1, "Unknown"), "Failed to save prompt {Key}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_PromptsController_DeleteOverride_151_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to delete override for {Key}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_PromptsController_ValidatePrompt_175_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to validate prompt {Key}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_PromptsController_PreviewPrompt_201_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to preview prompt {Key}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_PromptsController_PreviewPrompt_206_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(1, "Unknown"), "Failed to preview prompt {Key}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_PromptsController_UndoPrompt_235_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to undo prompt {Key}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_QuickActionsController_ExecuteAsync_63_21Callback =
            LoggerMessage.Define<string, System.Guid>(LogLevel.Debug, new EventId(0, "Unknown"), "ExecuteAsync 开始 - ActionKey: {ActionKey}, SessionId: {SessionId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, bool, int, long, System.Exception?> __Log_PCode_Web_Controllers_QuickActionsController_ExecuteAsync_74_21Callback =
            LoggerMessage.Define<string, bool, int, long>(LogLevel.Debug, new EventId(1, "Unknown"), "调用 Orleans Grain 成功 - ActionKey: {ActionKey}, IsStartedExecution: {IsStartedExecution}, ContentLength: {ContentLength}, 总耗时: {TotalMs}ms");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_QuickActionsController_ExecuteAsync_82_21Callback =
            LoggerMessage.Define<string>(LogLevel.Debug, new EventId(2, "Unknown"), "编译后的 Prompt 预览 (前500字符):\n{Preview}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_QuickActionsController_GetConfigsAsync_123_21Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "获取 Quick Action 配置列表失败");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_ReportsController_GetHeroBattleReport_63_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to retrieve hero battle report for session {SessionId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, string, System.Exception?> __Log_PCode_Web_Controllers_SchemaController_ServeJsonFile_79_25Callback =
            LoggerMessage.Define<string, string>(LogLevel.Warning, new EventId(0, "Unknown"), "检测到路径遍历攻击 - RequestedPath: '{RequestedPath}', ResolvedPath: '{ResolvedPath}'");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_SchemaController_ServeJsonFile_98_25Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "拒绝访问非JSON文件");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, int, string, System.Exception?> __Log_PCode_Web_Controllers_SchemaController_ServeJsonFile_110_21Callback =
            LoggerMessage.Define<string, int, string>(LogLevel.Debug, new EventId(0, "Unknown"), "[SchemaController] 开始提供文件 - FilePath: '{FilePath}', Size: {Size} 字节, ETag: {ETag}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_SchemaController_ServeJsonFile_116_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "[SchemaController] 提供文件时发生错误 - FilePath: '{FilePath}'");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_SetStatusOptimizedAsync_25_17Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Warning, new EventId(0, "Unknown"), "✗ {SessionId} 会话不存在");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_SetStatusOptimizingAsync_32_17Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Warning, new EventId(0, "Unknown"), "✗ {SessionId} 会话不存在");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_OptimizeSessionDescriptionAsync_72_17Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Warning, new EventId(0, "Unknown"), "✗ {SessionId} 会话不存在");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_OptimizeSessionDescriptionAsync_77_21Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Information, new EventId(1, "Unknown"), "ℹ {SessionId} 已优化描述，跳过");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_OptimizeSessionDescriptionAsync_91_17Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Warning, new EventId(2, "Unknown"), "✗ {SessionId} 描述优化500错误，最终失败");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_IsProposalOptimizedAsync_102_21Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Information, new EventId(0, "Unknown"), "ℹ 提案 {SessionId} 已优化");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, int, int, CalsaBex.Models.SessionId, string, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_OptimizeDescriptionWithRetryAsync_122_25Callback =
            LoggerMessage.Define<int, int, CalsaBex.Models.SessionId, string>(LogLevel.Information, new EventId(0, "Unknown"), "⚡ {SessionId} 描述优化尝试 {Attempt}/{MaxRetries} - {Error}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, int, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_OptimizeDescriptionWithRetryAsync_128_29Callback =
            LoggerMessage.Define<int>(LogLevel.Information, new EventId(1, "Unknown"), "⏳ 等待 {Interval} 秒后重试...");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, int, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_OptimizeDescriptionWithRetryAsync_135_29Callback =
            LoggerMessage.Define<int, CalsaBex.Models.SessionId>(LogLevel.Information, new EventId(2, "Unknown"), "✓ {SessionId} 描述优化成功 - 尝试 {Attempt} 次");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, int, int, CalsaBex.Models.SessionId, string, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_GenerateProposalNameWithRetryAsync_156_25Callback =
            LoggerMessage.Define<int, int, CalsaBex.Models.SessionId, string>(LogLevel.Information, new EventId(0, "Unknown"), "⚡ {SessionId} 提案名称生成尝试 {Attempt}/{MaxRetries} - {Error}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, int, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_GenerateProposalNameWithRetryAsync_162_29Callback =
            LoggerMessage.Define<int>(LogLevel.Information, new EventId(1, "Unknown"), "⏳ 等待 {Interval} 秒后重试...");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, int, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_GenerateProposalNameWithRetryAsync_169_29Callback =
            LoggerMessage.Define<int, CalsaBex.Models.SessionId>(LogLevel.Information, new EventId(2, "Unknown"), "✓ {SessionId} 提案名称生成成功 - 尝试 {Attempt} 次");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_GenerateProposalNameAsync_181_17Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Warning, new EventId(0, "Unknown"), "✗ {SessionId} 会话不存在");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_GenerateProposalNameAsync_186_21Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Information, new EventId(1, "Unknown"), "ℹ 提案 {SessionId} 已经生成过名称，跳过生成");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, string, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_GenerateProposalNameAsync_198_17Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId, string>(LogLevel.Warning, new EventId(2, "Unknown"), "✗ {SessionId} 提案名称生成失败最终 - 错误: {Error}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_GenerateTitleAsync_206_17Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Warning, new EventId(0, "Unknown"), "✗ {SessionId} 会话不存在");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_GenerateTitleAsync_211_21Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Information, new EventId(1, "Unknown"), "ℹ 提案 {SessionId} 已经生成过标题，跳过生成");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, string, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_GenerateTitleAsync_223_21Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId, string>(LogLevel.Information, new EventId(2, "Unknown"), "ℹ 提案 {SessionId} 已经有名称: {Name}，跳过标题生成");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_GenerateTitleAsync_230_21Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Information, new EventId(3, "Unknown"), "⚡ {SessionId} 提案无名称，开始先生成名称");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, int, int, CalsaBex.Models.SessionId, string, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_GenerateTitleWithRetryAsync_245_25Callback =
            LoggerMessage.Define<int, int, CalsaBex.Models.SessionId, string>(LogLevel.Information, new EventId(0, "Unknown"), "⚡ {SessionId} 标题生成尝试 {Attempt}/{MaxRetries} - {Error}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, int, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_GenerateTitleWithRetryAsync_251_29Callback =
            LoggerMessage.Define<int>(LogLevel.Information, new EventId(1, "Unknown"), "⏳ 等待 {Interval} 秒后重试...");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, int, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionOptimizationService_GenerateTitleWithRetryAsync_258_29Callback =
            LoggerMessage.Define<int, CalsaBex.Models.SessionId>(LogLevel.Information, new EventId(2, "Unknown"), "✓ {SessionId} 标题生成成功 - 尝试 {Attempt} 次");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, string, string, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_CreateAutoTask_353_29Callback =
            LoggerMessage.Define<System.Guid, string, string, string, string>(LogLevel.Information, new EventId(1, "Unknown"), "✓ 子会话 {AssistantSessionId} 使用工作目录: {WorkingDirectory} (规则: {Rule}, 主会话: {MainSessionName}, 标题: {Title})");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, string, string, string, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_CreateAutoTask_573_21Callback =
            LoggerMessage.Define<string, string, string, string, string>(LogLevel.Information, new EventId(0, "Unknown"), "✓ 自动任务 Hero 创建成功，SessionId={SessionId}, WorkingDirectory={WorkingDirectory}, WorkingDirectoryRule={WorkingDirectoryRule}, MainSessionName={MainSessionName}, 合法监测时间={Time}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, string, string, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_CreateAutoTask_583_21Callback =
            LoggerMessage.Define<string, string, string, string>(LogLevel.Warning, new EventId(2, "Unknown"), "自动任务 Job 入队失败，SessionId={SessionId}, WorkingDirectory={WorkingDirectory}, WorkingDirectoryRule={WorkingDirectoryRule}, MainSessionName={MainSessionName}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_MarkAutoTaskDispatchFailedAsync_641_21Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "标记自动任务 Hero dispatch-failed 失败，SessionId={SessionId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_ArchiveChatSession_38_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(0, "Unknown"), "Session {SessionId} is proposal session, use proposal archive API instead");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, CalsaBex.Models.SessionType, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_ArchiveChatSession_45_21Callback =
            LoggerMessage.Define<System.Guid, CalsaBex.Models.SessionType>(LogLevel.Warning, new EventId(1, "Unknown"), "Session {SessionId} type is {Type}, use proposal archive API instead");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_ArchiveChatSession_56_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Information, new EventId(2, "Unknown"), "Successfully archived chat session {SessionId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_ArchiveChatSession_62_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(3, "Unknown"), "ChatSessionGrain {SessionId} not found, but SessionStateDataMessage cleared");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_ArchiveChatSession_67_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Information, new EventId(4, "Unknown"), "Already deleted all HistoryMessage records for chat session {SessionId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, int, CalsaBex.Models.ProjectId, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_CreateSession_340_21Callback =
            LoggerMessage.Define<int, CalsaBex.Models.ProjectId>(LogLevel.Information, new EventId(0, "Unknown"), "Successfully created new session {SessionId} for project {ProjectId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_FetchQueueCountAsync_582_21Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Debug, new EventId(0, "Unknown"), "FetchQueueCountAsync: 会话 {SessionId} 不在 Hero 模式");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_FetchChatBindingAsync_598_21Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Debug, new EventId(0, "Unknown"), "FetchChatBindingAsync: 会话 {SessionId} 不在 ChatSession 模式");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_FetchProposalHeroMetadataAsync_620_21Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Debug, new EventId(0, "Unknown"), "FetchProposalHeroMetadataAsync: 会话 {SessionId} 不在 Proposal 模式");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_FetchProposalHeroMetadataAsync_630_21Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Debug, new EventId(1, "Unknown"), "FetchProposalHeroMetadataAsync: 会话 {SessionId} 没有 ExecutionContext");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_FetchProposalHeroMetadataAsync_653_21Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Debug, new EventId(2, "Unknown"), "FetchProposalHeroMetadataAsync: 会话 {SessionId} 没有 HeroContext");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_FetchProposalHeroMetadataAsync_666_21Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Debug, new EventId(3, "Unknown"), "FetchProposalHeroMetadataAsync: 会话 {SessionId} 的 HeroContext 为空");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_DeleteSession_711_25Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "Proposal session {SessionId} does not exist");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, CalsaBex.Models.SessionType, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_DeleteSession_719_25Callback =
            LoggerMessage.Define<string, CalsaBex.Models.SessionType>(LogLevel.Warning, new EventId(1, "Unknown"), "{SessionId} is not a proposal session, type is {Type}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_DeleteSession_735_21Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(2, "Unknown"), "Proposal session {SessionId} cache deleted successfully");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_CancelSession_59_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(0, "Unknown"), "Attempted to cancel non-existent session {SessionId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_GetProcessingStatus_112_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to get processing status for session {SessionId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, int, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_CancelPendingMessage_185_21Callback =
            LoggerMessage.Define<System.Guid, int>(LogLevel.Information, new EventId(0, "Unknown"), "Cancel pending message {MessageIndex} for session {SessionId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_SubmitAnnotations_381_25Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Warning, new EventId(0, "Unknown"), "✗ PromptAnnotationMessage被拒绝 - Session {SessionId} 不处于啄木鸟AI模式");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, CalsaBex.Models.SessionId, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_SubmitAnnotations_387_25Callback =
            LoggerMessage.Define<CalsaBex.Models.SessionId>(LogLevel.Warning, new EventId(1, "Unknown"), "✗ PromptAnnotationMessage被拒绝 - Session {SessionId} 没有ExecutionContext或不是PromptRefinement类型");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_SubmitAnnotations_402_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Information, new EventId(2, "Unknown"), "PromptAnnotationMessage提交成功 - Session {SessionId}, 已发送PromptAnnotationDataMessage并切换到Completed状态");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_GenerateProposalName_74_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(0, "Unknown"), "Chat session {SessionId} does not exist");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, CalsaBex.Models.SessionType, string, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_OptimizeDescription_129_21Callback =
            LoggerMessage.Define<System.Guid, CalsaBex.Models.SessionType, string, string>(LogLevel.Information, new EventId(1, "Unknown"), "接收到描述优化请求 - SessionId: {SessionId}, Type: {Type}, Title长度: {TitleLength}, Desc长度: {DescLength}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_OptimizeDescription_140_21Callback =
            LoggerMessage.Define<System.Guid, string, string>(LogLevel.Warning, new EventId(0, "Unknown"), "会话 {SessionId} 不存在，尝试以用户原始输入继续优化 - Title: {Title}, Description: {DescriptionPreview}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, CalsaBex.Models.SessionStatus, string, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_OptimizeDescription_150_21Callback =
            LoggerMessage.Define<System.Guid, CalsaBex.Models.SessionStatus, string, string>(LogLevel.Information, new EventId(0, "Unknown"), "会话 {SessionId} 已优化，但允许重新优化 - 状态: {Status}, Title: {Title}, Description: {DescriptionPreview}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, string, string, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_OptimizeDescription_215_37Callback =
            LoggerMessage.Define<System.Guid, string, string, string, string>(LogLevel.Information, new EventId(0, "Unknown"), "✓ 描述优化已启动（前端将轮询进度）- SessionId: {SessionId}, Type: {Type}, Title: {Title}, OptimizedTitle: {OptimizedTitle}, OptimizedDescription: {DescriptionPreview}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, string, string, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_OptimizeDescription_222_29Callback =
            LoggerMessage.Define<System.Guid, string, string, string, string>(LogLevel.Information, new EventId(1, "Unknown"), "✓ 后台描述优化成功 - SessionId: {SessionId}, Type: {Type}, Title: {Title}, OptimizedTitle: {OptimizedTitle}, OptimizedDescription: {DescriptionPreview}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_OptimizeDescription_239_21Callback =
            LoggerMessage.Define<System.Guid, string, string>(LogLevel.Error, new EventId(2, "Unknown"), "✗ 后台描述优化失败 - SessionId: {SessionId}, Type: {Type}, Title: {Title}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_OptimizeTitle_302_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Information, new EventId(0, "Unknown"), "开始提案标题优化流程 - SessionId: {SessionId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_GenerateProposal_359_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(0, "Unknown"), "Chat session {SessionId} does not exist");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_ArchiveSession_419_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Information, new EventId(0, "Unknown"), "Session {SessionId}: Description optimization completed by job");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_ExecuteProposal_482_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Information, new EventId(0, "Unknown"), "Session {SessionId}: Description optimization completed by job");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_CompleteSession_533_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Information, new EventId(0, "Unknown"), "Session {SessionId} assistant reply processing completed");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_ValidateExecute_55_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(0, "Unknown"), "Chat session {SessionId} does not exist");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_ValidateStart_94_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(0, "Unknown"), "Chat session {SessionId} does not exist");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_ValidateArchive_133_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(0, "Unknown"), "Chat session {SessionId} does not exist");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_GetOpenSpecFile_86_21Callback =
            LoggerMessage.Define<string, System.Guid>(LogLevel.Warning, new EventId(0, "Unknown"), "路径安全验证失败 - FilePath: {FilePath}, SessionId: {SessionId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_UpdateCessionId_122_21Callback =
            LoggerMessage.Define<System.Guid, string>(LogLevel.Warning, new EventId(0, "Unknown"), "Proposal session {SessionId} does not exist, ProviderSessionId: {ProviderSessionId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_UpdateCessionId_131_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Information, new EventId(0, "Unknown"), "Successfully updated ProviderSessionId for session {SessionId} and persisted to database");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_OpenInVsCode_191_25Callback =
            LoggerMessage.Define<System.Guid, string>(LogLevel.Warning, new EventId(0, "Unknown"), "Session {SessionId} does not have WorkingDirectory: {TaskTitle}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_OpenInVsCode_200_25Callback =
            LoggerMessage.Define<System.Guid, string>(LogLevel.Warning, new EventId(1, "Unknown"), "Session {SessionId} working directory does not exist: {WorkingDirectory}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_OpenInVsCode_215_21Callback =
            LoggerMessage.Define<System.Guid, string>(LogLevel.Warning, new EventId(2, "Unknown"), "Session {SessionId} working directory does not exist when clicking status bar: {WorkingDirectory}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_OpenInVsCode_221_21Callback =
            LoggerMessage.Define<System.Guid, string>(LogLevel.Information, new EventId(3, "Unknown"), "Opened VSCode for session {SessionId} from status bar click: {WorkingDirectory}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_OpenInVsCode_226_21Callback =
            LoggerMessage.Define<System.Guid, string>(LogLevel.Warning, new EventId(4, "Unknown"), "Chat session {SessionId} does not have VsCodeExecutablePath configured: {Title}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_OpenInVsCode_231_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(5, "Unknown"), "Chat session {SessionId} not found, cannot open VSCode");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, string, string, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_CorrectProposalName_345_21Callback =
            LoggerMessage.Define<System.Guid, string, string>(LogLevel.Information, new EventId(0, "Unknown"), "提案名称已校正 - SessionId: {SessionId}, Origin: {Origin}, Corrected: {Corrected}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_CorrectProposalName_358_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(1, "Unknown"), "提案 {SessionId} 未提供名称，跳过校正");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Guid, System.Exception?> __Log_PCode_Web_Controllers_SessionsController_DeleteWorkspace_418_21Callback =
            LoggerMessage.Define<System.Guid>(LogLevel.Warning, new EventId(0, "Unknown"), "Proposal session {SessionId} does not exist");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, bool, System.Exception?> __Log__SystemController_GetContainerSettings_98_17Callback =
            LoggerMessage.Define<string, bool>(LogLevel.Warning, new EventId(0, "Unknown"), "[SystemController.GetContainerSettings] 读取 .env.json 失败或不存在: {EnvFilePath}, ClientId 已配置={ClientIdConfigured}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log__SystemController_GetGitHubClientId_112_21Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "获取 GitHub Client ID 失败: .env.json 不存在");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log__SystemController_GetDefaultExecutorType_145_17Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "获取默认执行器类型失败，返回默认值: {ErrorMessage}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log__SystemController_GetDeploymentInfoAsync_180_21Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "读取部署信息失败，使用默认值");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log__SystemController_GetRssFeed_209_21Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "获取 RSS 数据失败");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_TokenThroughputController_GetStatistics_38_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to get token throughput statistics for session {SessionId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_TokenThroughputController_GetHistory_75_21Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to get token throughput history for session {SessionId}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_VersionController_GetLatestVersion_42_20Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "Failed to get release version for channel {Channel}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_VersionController_GetAvailableChannels_62_20Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "Failed to get available channels");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_VersionController_GetVersionsForChannel_90_20Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Failed to get versions for channel {Channel}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_VersionController_GetVersionIndex_117_20Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "Failed to get version index");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_Controllers_VersionController_ValidateChannelOrdering_138_20Callback =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "Unknown"), "Version ordering invalid for channel {Channel}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_Controllers_VersionInfoController_GetVersionInfo_34_20Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "获取应用版本信息失败");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_DoubaoVoice_WebProxy_Handlers_DoubaoWebSocketHandler_InitializeUpstreamConnectionAsync_211_21Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, "Unknown"), "[DoubaoWS:{SessionId}] 上游连接已建立");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, int, System.Exception?> __Log_PCode_Web_DoubaoVoice_WebProxy_Handlers_DoubaoWebSocketHandler_ReceiveMessagesAsync_239_25Callback =
            LoggerMessage.Define<string, int>(LogLevel.Information, new EventId(0, "Unknown"), "[DoubaoWS:{SessionId}] 收到消息（第 {Count} 条）");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, CalsaBex.Web.DoubaoVoice.WebProxy.Services.SessionState, CalsaBex.Web.DoubaoVoice.WebProxy.Services.UpstreamConnectionState, System.Exception?> __Log_PCode_Web_DoubaoVoice_WebProxy_Handlers_DoubaoWebSocketHandler_HandleAudioMessageAsync_419_21Callback =
            LoggerMessage.Define<string, CalsaBex.Web.DoubaoVoice.WebProxy.Services.SessionState, CalsaBex.Web.DoubaoVoice.WebProxy.Services.UpstreamConnectionState>(LogLevel.Warning, new EventId(0, "Unknown"), "[DoubaoWS:{SessionId}] 收到二进制消息但状态不允许转发（当前会话状态：{State}，上游连接状态：{UpstreamState}）");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_DoubaoVoice_WebProxy_Handlers_DoubaoWebSocketHandler_StartRecognitionAsync_467_21Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, "Unknown"), "[DoubaoWS:{SessionId}] 开始语音识别");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_DoubaoVoice_WebProxy_Handlers_DoubaoWebSocketHandler_BeginRecognitionAsync_532_21Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, "Unknown"), "[DoubaoWS:{SessionId}] 已发送 start，等待模型响应");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, CalsaBex.Web.DoubaoVoice.WebProxy.Services.SessionState, System.Exception?> __Log_PCode_Web_DoubaoVoice_WebProxy_Handlers_DoubaoWebSocketHandler_EndRecognitionAsync_596_17Callback =
            LoggerMessage.Define<string, CalsaBex.Web.DoubaoVoice.WebProxy.Services.SessionState>(LogLevel.Information, new EventId(0, "Unknown"), "[DoubaoWS:{SessionId}] 按钮松开（音频已由状态机发送 finish），进入处理状态，等待模型返回最终结果（当前状态：{State}）");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_DoubaoVoice_WebProxy_Handlers_DoubaoWebSocketHandler_HandleHeartbeatAckMessageAsync_741_17Callback =
            LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, "Unknown"), "[DoubaoWS:{SessionId}] 跳过非 binary/heartbeat_ack 消息");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, double, System.Exception?> __Log_PCode_Web_DoubaoVoice_WebProxy_Handlers_DoubaoWebSocketHandler_ProcessHeartbeatAsync_833_25Callback =
            LoggerMessage.Define<string, double>(LogLevel.Information, new EventId(0, "Unknown"), "[DoubaoWS:{SessionId}] 收到心跳 ACK，延迟: {LatencyMs}ms");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_DoubaoVoice_WebProxy_Handlers_DoubaoWebSocketHandler_ProcessHeartbeatAsync_862_21Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "[DoubaoWS:{SessionId}] 处理心跳 ACK 异常");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_214_20Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "Hero 数据库迁移失败，但应用程序将继续启动。重试机制已用尽。");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_220_24Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "Debug 数据库迁移失败，但应用程序将继续启动。重试机制已用尽。");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_239_20Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "路径安全配置初始化失败，但应用程序将继续启动: {Error}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_243_20Callback =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "Unknown"), "路径安全配置初始化发生意外错误，但应用程序将继续启动");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_245_20Callback =
            LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, "Unknown"), "✓ 路径安全配置初始化完成。允许 {Count} 个根目录。");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_248_16Callback =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "Unknown"), "Container initialization failed, but application will continue: {Error}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_270_24Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "MainDatabase ConnectionString 未配置。将使用 Orleans Grain 存储而非文件系统存储。如需启用消息文件存储，请配置 Storage:FilePathPrefix 和 ConnectionString。");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_284_24Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "Proposal 消息将无法存储到文件系统，只有 Orleans Grain 存储可用");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_295_24Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "消息文件存储未启用（FilePathPrefix 或 ConnectionString 为空）");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_303_20Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "Hero 历史文件存储未启用（FilePathPrefix 为空）");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_311_20Callback =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "Unknown"), "Orleans Grain 存储未启用（Enabled = false）");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_318_20Callback =
            LoggerMessage.Define(LogLevel.Information, new EventId(0, "Unknown"), "存储配置检查完成");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, int, string, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_328_24Callback =
            LoggerMessage.Define<string, int, string>(LogLevel.Information, new EventId(0, "Unknown"), "Proposal 消息存储已配置 - 连接字符串: {ConnectionString}, 根路径: {ProposalFilePathPrefix}, 级别: {Path}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_333_24Callback =
            LoggerMessage.Define(LogLevel.Information, new EventId(0, "Unknown"), "Debug 消息存储已配置");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_338_24Callback =
            LoggerMessage.Define(LogLevel.Information, new EventId(0, "Unknown"), "消息文件存储将以根级别模式运行（FilePath = 0），需要 ConnectionString 用于目录组织");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, bool, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_378_24Callback =
            LoggerMessage.Define<bool>(LogLevel.Information, new EventId(0, "Unknown"), "Hero 执行统计已配置，运行Hero统计功能。Enabled={Enabled}");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, System.Exception?> __Log_PCode_Web_PCodeWebModule_OnApplicationInitializationAsync_388_28Callback =
            LoggerMessage.Define(LogLevel.Information, new EventId(0, "Unknown"), "Hero 执行统计已启用，但统计存储路径未配置，Hero统计功能启动失败");
        [GeneratedCode("AutoLoggerMessageGenerator", "1.0.15.0")]
        private static readonly System.Action<ILogger, string, int, string, System.Exception?> __Log_PCode_Web_Services_EnvironmentVariableManifestGeneratorService_GenerateEnvironmentVariableManifestAsync_58_17Callback =
            LoggerMessage.Define<string, int, string>(LogLevel.Information, new EventId(0, "Unknown"), "[EnvVarManifest] {Source} 已生成 {VariableCount} 个环境变量到容器记录文件: {FilePath}");
    }
}
