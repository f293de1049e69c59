namespace Microsoft.Extensions.Logging.AutoLoggerMessage 
{   
    using System;
    using Microsoft.Extensions.Logging;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("AutoLoggerMessageGenerator", "1.0.17.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.Diagnostics.DebuggerStepThrough]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class LoggerInterceptors
    {
        public static void Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_107_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.Models.AIProviderType ProviderType)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_107_21(logger, ProviderType);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_114_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.Models.AIProviderType ProviderType)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_114_21(logger, ProviderType);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_120_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.Models.AIProviderType ProviderType, global::CalsaBex.Models.AIProviderType ConfiguredType)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_120_21(logger, ProviderType, ConfiguredType);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_129_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.Models.AIProviderType ProviderType, string ProviderImplementation)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_129_21(logger, ProviderType, ProviderImplementation);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_148_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_148_21(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_155_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ProviderName)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_155_21(logger, ProviderName);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_180_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.Models.AIProviderType ProviderType, string CacheKey)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_180_21(logger, ProviderType, CacheKey);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_191_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.Models.AIProviderType ProviderType, string ProviderImplementation)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_GetProviderAsync_191_21(logger, ProviderType, ProviderImplementation);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_CreateProvider_309_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, global::CalsaBex.Models.AIProviderType ProviderType, global::CalsaBex.Models.AIProviderType Type)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIProviderFactory_CreateProvider_309_21(logger, exception, ProviderType, Type);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIService_ExecuteAsync_62_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Provider)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIService_ExecuteAsync_62_17(logger, Provider);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIService_ExecuteAsync_103_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIService_ExecuteAsync_103_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIService_StreamAsync_118_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Provider)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIService_StreamAsync_118_17(logger, Provider);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIService_GetCapabilitiesAsync_215_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Provider)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIService_GetCapabilitiesAsync_215_17(logger, Provider);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIService_EnrichRequest_248_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Language)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIService_EnrichRequest_248_21(logger, Language);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_AIService_TryPersistStatisticsAsync_344_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string ExecutionMessageId, string HeroId, int ShardIndex)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_AIService_TryPersistStatisticsAsync_344_21(logger, exception, ExecutionMessageId, HeroId, ShardIndex);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetOpenspecV1ExplorePromptAsync_286_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ProjectPath, string RepoDir)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetOpenspecV1ExplorePromptAsync_286_25(logger, ProjectPath, RepoDir);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetOpenspecV1NewWithNamePromptAsync_337_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetOpenspecV1NewWithNamePromptAsync_337_21(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetOpenspecV1NewWithNamePromptAsync_353_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ChangeName, string Locale)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetOpenspecV1NewWithNamePromptAsync_353_17(logger, ChangeName, Locale);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetOpenspecV1ArchivePromptAsync_472_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ProjectPath, bool CommitWhenArchive)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetOpenspecV1ArchivePromptAsync_472_25(logger, ProjectPath, CommitWhenArchive);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptWithParametersAsync_595_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string DefaultLocale)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptWithParametersAsync_595_21(logger, DefaultLocale);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptWithParametersAsync_604_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.ClaudeHelper.Prompts.PromptScenario Scenario, string Locale)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptWithParametersAsync_604_21(logger, Scenario, Locale);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptWithParametersAsync_619_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ErrorMessage)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptWithParametersAsync_619_25(logger, ErrorMessage);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptWithParametersAsync_637_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.ClaudeHelper.Prompts.PromptScenario Scenario, string Parameters)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptWithParametersAsync_637_25(logger, Scenario, Parameters);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptWithParametersAsync_654_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.ClaudeHelper.Prompts.PromptScenario Scenario, string Locale)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptWithParametersAsync_654_17(logger, Scenario, Locale);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetOpenspecV1NewWithRepositoriesPromptAsync_673_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetOpenspecV1NewWithRepositoriesPromptAsync_673_21(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetOpenspecV1NewWithRepositoriesPromptAsync_685_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Count, string ChangeName, string Locale)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetOpenspecV1NewWithRepositoriesPromptAsync_685_17(logger, Count, ChangeName, Locale);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptByIdAsync_714_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string PromptId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptByIdAsync_714_21(logger, PromptId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptByIdAsync_724_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string DefaultLocale)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptByIdAsync_724_21(logger, DefaultLocale);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptByIdAsync_728_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string PromptId, string Scenario, string Locale)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptByIdAsync_728_17(logger, PromptId, Scenario, Locale);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptByIdAsync_736_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string PromptId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Prompts_FilePromptProvider_GetPromptByIdAsync_736_21(logger, PromptId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_AcpPlatformConfigurationResolver_Resolve_96_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ProviderName)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_AcpPlatformConfigurationResolver_Resolve_96_21(logger, ProviderName);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_AcpPlatformConfigurationResolver_Resolve_102_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ProviderName, global::CalsaBex.ClaudeHelper.AI.Providers.AcpTransportType TransportType)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_AcpPlatformConfigurationResolver_Resolve_102_17(logger, ProviderName, TransportType);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_EnsureSessionModelAsync_155_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string SessionId, string ModelId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_EnsureSessionModelAsync_155_25(logger, SessionId, ModelId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_EnsureSessionModelAsync_159_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string SessionId, string ModelId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_EnsureSessionModelAsync_159_21(logger, SessionId, ModelId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_EnsureSessionModeAsync_200_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string SessionId, string ModeId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_EnsureSessionModeAsync_200_25(logger, SessionId, ModeId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_EnsureSessionModeAsync_204_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string SessionId, string ModeId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_EnsureSessionModeAsync_204_21(logger, SessionId, ModeId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_SendPromptAsync_238_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string SessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_SendPromptAsync_238_17(logger, SessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeAsync_314_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string SessionId, global::CalsaBex.ClaudeHelper.AI.Providers.ACPSessionReleaseReason ReleaseReason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeAsync_314_17(logger, SessionId, ReleaseReason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeAsync_324_25(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string SessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeAsync_324_25(logger, exception, SessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeAsync_341_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string SessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeAsync_341_21(logger, exception, SessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeAgentClientAsync_361_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string SessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeAgentClientAsync_361_21(logger, exception, SessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeManagedProcessAsync_394_29(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Pid)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeManagedProcessAsync_394_29(logger, Pid);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeManagedProcessAsync_402_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string SessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeManagedProcessAsync_402_21(logger, exception, SessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeManagedProcessAsync_412_25(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string SessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_DisposeManagedProcessAsync_412_25(logger, exception, SessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReleaseTerminalProcessAsync_429_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string TerminalId, string SessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReleaseTerminalProcessAsync_429_21(logger, exception, TerminalId, SessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReleaseTerminalProcessAsync_439_25(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string TerminalId, string SessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReleaseTerminalProcessAsync_439_25(logger, exception, TerminalId, SessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_WriteTextFileAsync_495_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Path)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_WriteTextFileAsync_495_17(logger, Path);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_WriteTextFileAsync_509_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Path)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_WriteTextFileAsync_509_21(logger, Path);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_WriteTextFileAsync_515_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string Path)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_WriteTextFileAsync_515_21(logger, exception, Path);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReadTextFileAsync_529_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Path)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReadTextFileAsync_529_17(logger, Path);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReadTextFileAsync_562_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Path, int Bytes)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReadTextFileAsync_562_21(logger, Path, Bytes);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReadTextFileAsync_568_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Path)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReadTextFileAsync_568_21(logger, Path);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReadTextFileAsync_573_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string Path)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReadTextFileAsync_573_21(logger, exception, Path);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_CreateTerminalAsync_588_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TerminalId, string Command, string Args)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_CreateTerminalAsync_588_17(logger, TerminalId, Command, Args);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_CreateTerminalAsync_629_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TerminalId, int Pid)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_CreateTerminalAsync_629_21(logger, TerminalId, Pid);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_CreateTerminalAsync_635_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string Command)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_CreateTerminalAsync_635_21(logger, exception, Command);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReadOutputAsync_674_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string TerminalId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReadOutputAsync_674_21(logger, exception, TerminalId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_TerminalOutputAsync_687_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TerminalId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_TerminalOutputAsync_687_17(logger, TerminalId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_TerminalOutputAsync_716_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Bytes, string TerminalId, bool Truncated)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_TerminalOutputAsync_716_17(logger, Bytes, TerminalId, Truncated);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReleaseTerminalAsync_736_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TerminalId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReleaseTerminalAsync_736_17(logger, TerminalId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReleaseTerminalAsync_748_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TerminalId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_ReleaseTerminalAsync_748_17(logger, TerminalId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_WaitForTerminalExitAsync_762_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TerminalId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_WaitForTerminalExitAsync_762_17(logger, TerminalId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_WaitForTerminalExitAsync_783_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TerminalId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_WaitForTerminalExitAsync_783_21(logger, TerminalId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_WaitForTerminalExitAsync_788_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string TerminalId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_WaitForTerminalExitAsync_788_21(logger, exception, TerminalId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_KillTerminalCommandAsync_802_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TerminalId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_KillTerminalCommandAsync_802_17(logger, TerminalId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_KillTerminalCommandAsync_814_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TerminalId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_KillTerminalCommandAsync_814_25(logger, TerminalId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_KillTerminalCommandAsync_818_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TerminalId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_KillTerminalCommandAsync_818_25(logger, TerminalId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_KillTerminalCommandAsync_825_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string TerminalId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSession_KillTerminalCommandAsync_825_21(logger, exception, TerminalId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager__76_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager__76_17(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_CreateSessionAsync_110_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ProviderName)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_CreateSessionAsync_110_25(logger, ProviderName);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_CreateSessionAsync_121_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Port, string ProviderName)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_CreateSessionAsync_121_25(logger, Port, ProviderName);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_CreateSessionAsync_125_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Endpoint)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_CreateSessionAsync_125_25(logger, Endpoint);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_CreateSessionAsync_192_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ProviderName, string RequestFields)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_CreateSessionAsync_192_21(logger, ProviderName, RequestFields);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_CreateSessionAsync_217_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string SessionId, string ProviderName, int Port, global::CalsaBex.ClaudeHelper.AI.Providers.AcpTransportType TransportType, string BindingSessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_CreateSessionAsync_217_21(logger, SessionId, ProviderName, Port, TransportType, BindingSessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_TerminateSessionAsync_268_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string SessionId, global::CalsaBex.ClaudeHelper.AI.Providers.ACPSessionReleaseReason ReleaseReason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_TerminateSessionAsync_268_21(logger, SessionId, ReleaseReason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_ReleasePort_323_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Port)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_ReleasePort_323_17(logger, Port);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_ReleaseSessionOwnershipAsync_344_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string SessionId, global::CalsaBex.ClaudeHelper.AI.Providers.ACPSessionReleaseReason ReleaseReason, bool WasTracked, bool PortReclaimed)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_ReleaseSessionOwnershipAsync_344_17(logger, SessionId, ReleaseReason, WasTracked, PortReclaimed);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_StartPlatformProcess_410_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Executable, int Pid, int Port)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_StartPlatformProcess_410_17(logger, Executable, Pid, Port);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_StopPlatformProcess_442_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Pid)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_StopPlatformProcess_442_25(logger, Pid);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_StopPlatformProcess_448_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Pid)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_StopPlatformProcess_448_25(logger, Pid);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_StopPlatformProcess_453_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, int Pid)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_StopPlatformProcess_453_21(logger, exception, Pid);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_CreateStdioTransport_467_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Executable, string Arguments)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_CreateStdioTransport_467_17(logger, Executable, Arguments);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_InitializeAsync_483_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_InitializeAsync_483_17(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_InitializeAsync_507_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, ushort ProtocolVersion, string IsAuthenticated, string AdvertisedAuthMethods)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_InitializeAsync_507_17(logger, ProtocolVersion, IsAuthenticated, AdvertisedAuthMethods);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_AuthenticateAsync_522_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string MethodId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_AuthenticateAsync_522_17(logger, MethodId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_AuthenticateAsync_531_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_AuthenticateAsync_531_17(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_AuthenticateIfRequiredAsync_543_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ProviderName, string AdvertisedAuthMethods)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_AuthenticateIfRequiredAsync_543_21(logger, ProviderName, AdvertisedAuthMethods);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_AuthenticateIfRequiredAsync_561_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ProviderName, string MethodId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_AuthenticateIfRequiredAsync_561_17(logger, ProviderName, MethodId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_DisposeAsync_725_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Count)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_DisposeAsync_725_17(logger, Count);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_DisposeAsync_737_25(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string SessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ACPSessionManager_DisposeAsync_737_25(logger, exception, SessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeChatImagePreparation_PrepareAsync_89_20(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int ImageCount, string MediaTypes, long ByteCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeChatImagePreparation_PrepareAsync_89_20(logger, ImageCount, MediaTypes, ByteCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeChatImagePreparation_Skip_130_16(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ImageId, string FileName, string Outcome, string Reason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeChatImagePreparation_Skip_130_16(logger, ImageId, FileName, Outcome, Reason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_PingAsync_267_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_PingAsync_267_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_ExecuteClaudeCliMessagesAsync_374_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int MessageCount, string CessionId, string ResumeCessionId, string SessionId, string ConfiguredModel, string EffectiveModel)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_ExecuteClaudeCliMessagesAsync_374_17(logger, MessageCount, CessionId, ResumeCessionId, SessionId, ConfiguredModel, EffectiveModel);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_ExecuteClaudeCliMessagesAsync_439_29(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string SessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_ExecuteClaudeCliMessagesAsync_439_29(logger, exception, SessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_CreateSessionOptions_508_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Operation, string ConfiguredModel, string EffectiveModel, string RequestModel, string CessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_CreateSessionOptions_508_17(logger, Operation, ConfiguredModel, EffectiveModel, RequestModel, CessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_ResolveDebugFile_627_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_ResolveDebugFile_627_25(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_ResolveDebugFile_637_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string Cause)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_ResolveDebugFile_637_21(logger, exception, Cause);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_TryCreateClaudeStreamMessage_910_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string SessionId, string ErrorMessage)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_TryCreateClaudeStreamMessage_910_21(logger, SessionId, ErrorMessage);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_TryCreateClaudeStreamMessage_921_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string MessageType)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_TryCreateClaudeStreamMessage_921_21(logger, MessageType);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_TryCreateClaudeStreamMessage_943_29(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string MessageType, string PayloadPreview)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_TryCreateClaudeStreamMessage_943_29(logger, MessageType, PayloadPreview);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_TryCreateClaudeStreamMessage_951_25(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string MessageType, string FailureCode)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_TryCreateClaudeStreamMessage_951_25(logger, exception, MessageType, FailureCode);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_TryCreateClaudeStreamMessage_963_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string MessageType)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_ClaudeCodeCliProvider_TryCreateClaudeStreamMessage_963_21(logger, exception, MessageType);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodebuddyChatImagePreparation_PrepareAsync_107_20(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int ImageCount, string MediaTypes, long ByteCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodebuddyChatImagePreparation_PrepareAsync_107_20(logger, ImageCount, MediaTypes, ByteCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodebuddyChatImagePreparation_Skip_135_16(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ImageId, string FileName, string Outcome, string Reason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodebuddyChatImagePreparation_Skip_135_16(logger, ImageId, FileName, Outcome, Reason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodebuddyCliProvider_PingAsync_163_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodebuddyCliProvider_PingAsync_163_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodebuddyCliProvider_StreamCoreAsync_237_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CessionId, string SessionId, string WorkingDirectory, string ExecutablePath, string Model, string ModeId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodebuddyCliProvider_StreamCoreAsync_237_17(logger, CessionId, SessionId, WorkingDirectory, ExecutablePath, Model, ModeId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodebuddyCliProvider_LogImageDelivery_697_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ImageId, string MediaType, string ByteCount, string Delivery, string Reason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodebuddyCliProvider_LogImageDelivery_697_21(logger, ImageId, MediaType, ByteCount, Delivery, Reason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexChatImagePreparation_PrepareAsync_144_20(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int ImageCount, string Images, long ByteCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexChatImagePreparation_PrepareAsync_144_20(logger, ImageCount, Images, ByteCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexChatImagePreparation_Skip_185_16(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ImageId, string FileName, string Outcome, string Reason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexChatImagePreparation_Skip_185_16(logger, ImageId, FileName, Outcome, Reason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider__98_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider__98_21(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_PingAsync_216_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_PingAsync_216_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_StreamCoreAsync_326_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CessionId, string SessionBindingKey, string ThreadId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_StreamCoreAsync_326_25(logger, CessionId, SessionBindingKey, ThreadId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_BindSessionThread_650_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.Models.CessionId CessionId, string SessionBindingKey, string ThreadId, string CompatibilityFingerprint)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_BindSessionThread_650_17(logger, CessionId, SessionBindingKey, ThreadId, CompatibilityFingerprint);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_ResolveBoundThreadBinding_1509_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string SessionBindingKey, string ThreadId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_ResolveBoundThreadBinding_1509_21(logger, SessionBindingKey, ThreadId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_ResolveBoundThreadBinding_1527_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string SessionBindingKey, string ThreadId, string StoredCompatibilityFingerprint, string CurrentCompatibilityFingerprint)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_ResolveBoundThreadBinding_1527_17(logger, SessionBindingKey, ThreadId, StoredCompatibilityFingerprint, CurrentCompatibilityFingerprint);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_ResolvePersistedSessionThreadBinding_1570_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string BindingKey, string DatabasePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_ResolvePersistedSessionThreadBinding_1570_21(logger, exception, BindingKey, DatabasePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_LoadPersistedSessionThreadBindings_1631_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string DatabasePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_LoadPersistedSessionThreadBindings_1631_21(logger, exception, DatabasePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_PersistSessionThreadBinding_1668_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string BindingKey, string DatabasePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_PersistSessionThreadBinding_1668_21(logger, exception, BindingKey, DatabasePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_PrepareChatImagesAsync_1769_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string InstalledVersion, global::System.Version MinimumVersion, int ImageCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_PrepareChatImagesAsync_1769_21(logger, InstalledVersion, MinimumVersion, ImageCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_PrepareChatImagesAsync_1781_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int ImageCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_PrepareChatImagesAsync_1781_21(logger, ImageCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_ReadInstalledVersionForImagesAsync_1805_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexCliProvider_ReadInstalledVersionForImagesAsync_1805_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexOwnedProcessCleanupCoordinator_TryClaimOwnedProcessAsync_63_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ExecutablePath, string WorkingDirectory, int CandidateCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexOwnedProcessCleanupCoordinator_TryClaimOwnedProcessAsync_63_21(logger, ExecutablePath, WorkingDirectory, CandidateCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexOwnedProcessCleanupCoordinator_CleanupForRetryAsync_117_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Pid)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexOwnedProcessCleanupCoordinator_CleanupForRetryAsync_117_21(logger, Pid);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexOwnedProcessCleanupCoordinator_ReadOwnedProcessesAsync_141_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string StateFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexOwnedProcessCleanupCoordinator_ReadOwnedProcessesAsync_141_21(logger, exception, StateFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CodexOwnedProcessCleanupCoordinator_RemoveOwnedProcessRecordAsync_163_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string StateFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CodexOwnedProcessCleanupCoordinator_RemoveOwnedProcessRecordAsync_163_21(logger, exception, StateFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_PingAsync_187_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_PingAsync_187_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_EnsureFusionRequestCanBeQueuedAsync_252_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_EnsureFusionRequestCanBeQueuedAsync_252_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_322_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Provider, bool HasEmbeddedCommand)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_322_17(logger, Provider, HasEmbeddedCommand);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_345_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string EventType, string RequestedSessionId, string ResolvedSessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_345_25(logger, EventType, RequestedSessionId, ResolvedSessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_357_29(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Diagnostic)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_357_29(logger, Diagnostic);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_581_29(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string SessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_581_29(logger, exception, SessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_PrepareChatImagesAsync_648_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Capability)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_PrepareChatImagesAsync_648_21(logger, Capability);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_ReadImageCapabilityAsync_698_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_ReadImageCapabilityAsync_698_21(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_ReadImageCapabilityAsync_703_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Reason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_ReadImageCapabilityAsync_703_21(logger, Reason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_LogRawEvent_1745_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string RawEventType, string ContentPreview)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_LogRawEvent_1745_21(logger, RawEventType, ContentPreview);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_LogRawEvent_1752_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string RawEventType, string ContentPreview)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotAIProvider_LogRawEvent_1752_17(logger, RawEventType, ContentPreview);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotChatImagePreparation_PrepareAsync_130_20(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int ImageCount, string MediaTypes, long ByteCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotChatImagePreparation_PrepareAsync_130_20(logger, ImageCount, MediaTypes, ByteCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotChatImagePreparation_Skip_175_16(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ImageId, string FileName, string Outcome, string Reason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_CopilotChatImagePreparation_Skip_175_16(logger, ImageId, FileName, Outcome, Reason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_DeepAgentsCliProvider_PingAsync_165_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_DeepAgentsCliProvider_PingAsync_165_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_DeepAgentsCliProvider_StreamCoreAsync_267_25(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string CessionId, string Model, string WorkingDirectory, string WorkspaceRoot, int PromptLength, string PromptPreview)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_DeepAgentsCliProvider_StreamCoreAsync_267_25(logger, exception, CessionId, Model, WorkingDirectory, WorkspaceRoot, PromptLength, PromptPreview);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_DeepAgentsCliProvider_ClearSessionBinding_488_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CessionId, string SessionId, string Reason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_DeepAgentsCliProvider_ClearSessionBinding_488_21(logger, CessionId, SessionId, Reason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_DshChatImagePreparation_PrepareAsync_99_20(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int ImageCount, string Images, long ByteCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_DshChatImagePreparation_PrepareAsync_99_20(logger, ImageCount, Images, ByteCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_DshChatImagePreparation_Skip_127_16(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ImageId, string FileName, string Outcome, string Reason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_DshChatImagePreparation_Skip_127_16(logger, ImageId, FileName, Outcome, Reason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_DshCliProvider_PingAsync_151_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_DshCliProvider_PingAsync_151_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_DshCliProvider_StreamCoreAsync_202_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Provider, string Model)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_DshCliProvider_StreamCoreAsync_202_17(logger, Provider, Model);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_DshCliProvider_PrepareChatImagesAsync_409_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Model, int ImageCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_DshCliProvider_PrepareChatImagesAsync_409_21(logger, Model, ImageCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_DshCliProvider_LogImageDelivery_434_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ImageId, string MediaType, string ByteCount, string Delivery, string Reason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_DshCliProvider_LogImageDelivery_434_21(logger, ImageId, MediaType, ByteCount, Delivery, Reason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_GeminiCliProvider_PingAsync_144_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_GeminiCliProvider_PingAsync_144_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_HermesCliProvider_PingAsync_153_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_HermesCliProvider_PingAsync_153_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_HermesCliProvider_StreamCoreAsync_220_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CessionId, string SessionId, string WorkingDirectory, string ExecutablePath, string Model, string ModeId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_HermesCliProvider_StreamCoreAsync_220_17(logger, CessionId, SessionId, WorkingDirectory, ExecutablePath, Model, ModeId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_JunieCliProvider_PingAsync_144_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_JunieCliProvider_PingAsync_144_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_JunieCliProvider_StreamCoreAsync_188_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Provider, string Model)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_JunieCliProvider_StreamCoreAsync_188_17(logger, Provider, Model);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_KimiCliProvider_PingAsync_144_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_KimiCliProvider_PingAsync_144_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_KiroCliProvider_PingAsync_136_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_KiroCliProvider_PingAsync_136_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OmpChatImagePreparation_PrepareAsync_114_20(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int ImageCount, string Images, long ByteCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OmpChatImagePreparation_PrepareAsync_114_20(logger, ImageCount, Images, ByteCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OmpChatImagePreparation_Skip_155_16(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ImageId, string FileName, string Outcome, string Reason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OmpChatImagePreparation_Skip_155_16(logger, ImageId, FileName, Outcome, Reason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OmpCliProvider_PingAsync_197_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OmpCliProvider_PingAsync_197_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OmpCliProvider_PrepareChatImagesAsync_500_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.ClaudeHelper.AI.Providers.OmpImageInputSupport Support, string ReasonCode, int ImageCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OmpCliProvider_PrepareChatImagesAsync_500_21(logger, Support, ReasonCode, ImageCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeChatImagePreparation_PrepareAsync_95_20(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int ImageCount, string MediaTypes, long ByteCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeChatImagePreparation_PrepareAsync_95_20(logger, ImageCount, MediaTypes, ByteCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeChatImagePreparation_Skip_133_16(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ImageId, string FileName, string Outcome, string Reason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeChatImagePreparation_Skip_133_16(logger, ImageId, FileName, Outcome, Reason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_LogVersionResolutionFailure_233_17(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, System.TimeSpan SuppressionWindow)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_LogVersionResolutionFailure_233_17(logger, exception, SuppressionWindow);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_CreateSessionAsync_593_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string OpenCodeSessionId, string CessionId, string ExecutionProfile)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_CreateSessionAsync_593_17(logger, OpenCodeSessionId, CessionId, ExecutionProfile);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_BuildPromptRequest_625_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ExecutionMessageId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_BuildPromptRequest_625_21(logger, ExecutionMessageId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ExecutePromptAttemptCoreAsync_711_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Diagnostic)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ExecutePromptAttemptCoreAsync_711_25(logger, Diagnostic);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_PrepareChatImagesAsync_746_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int ImageCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_PrepareChatImagesAsync_746_21(logger, ImageCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ModelAcceptsImageAsync_790_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ProviderId, string ModelId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ModelAcceptsImageAsync_790_25(logger, ProviderId, ModelId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ModelAcceptsImageAsync_805_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ExceptionType)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ModelAcceptsImageAsync_805_21(logger, ExceptionType);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ResolveModelSelectionAsync_911_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string RawModel, string ProviderId, string ModelId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ResolveModelSelectionAsync_911_21(logger, RawModel, ProviderId, ModelId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_CanResumeSessionAsync_965_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string OpenCodeSessionId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_CanResumeSessionAsync_965_21(logger, exception, OpenCodeSessionId);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_LoadPersistedSessionBindings_1136_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string DatabasePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_LoadPersistedSessionBindings_1136_21(logger, exception, DatabasePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_PersistSessionBinding_1171_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string BindingKey, string DatabasePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_PersistSessionBinding_1171_21(logger, exception, BindingKey, DatabasePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_DeletePersistedSessionBinding_1202_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string BindingKey, string DatabasePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeCliProvider_DeletePersistedSessionBinding_1202_21(logger, exception, BindingKey, DatabasePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeRuntimeCoordinator_GetRuntimeAsync_63_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::System.Uri BaseUri, bool OwnsRuntime, string ExecutionProfile, string LifecycleStage, string WorkingDirectory)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeRuntimeCoordinator_GetRuntimeAsync_63_21(logger, BaseUri, OwnsRuntime, ExecutionProfile, LifecycleStage, WorkingDirectory);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeRuntimeCoordinator_GetRuntimeAsync_73_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::System.Uri BaseUri, string VariableNames)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeRuntimeCoordinator_GetRuntimeAsync_73_25(logger, BaseUri, VariableNames);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeRuntimeCoordinator_ApplyBuiltInSkillsEnvironment_381_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string Variable, string Cause)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_OpenCodeRuntimeCoordinator_ApplyBuiltInSkillsEnvironment_381_21(logger, exception, Variable, Cause);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_PiChatImagePreparation_PrepareAsync_117_20(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int ImageCount, string Images, long ByteCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_PiChatImagePreparation_PrepareAsync_117_20(logger, ImageCount, Images, ByteCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_PiChatImagePreparation_Skip_159_16(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ImageId, string FileName, string Outcome, string Reason)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_PiChatImagePreparation_Skip_159_16(logger, ImageId, FileName, Outcome, Reason);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_PiCliProvider_PingAsync_177_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_PiCliProvider_PingAsync_177_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_PiCliProvider_PrepareChatImagesAsync_485_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.ClaudeHelper.AI.Providers.PiImageInputSupport Support, string ReasonCode, int ImageCount)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_PiCliProvider_PrepareChatImagesAsync_485_21(logger, Support, ReasonCode, ImageCount);
        }

        public static void Log_CalsaBex_ClaudeHelper_AI_Providers_QoderCliProvider_PingAsync_137_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_AI_Providers_QoderCliProvider_PingAsync_137_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_CliProcessOwnershipStartupInitializer_InitializeAsync_27_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_CliProcessOwnershipStartupInitializer_InitializeAsync_27_21(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_CliProcessOwnershipStartupInitializer_InitializeAsync_32_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int RecoveredCount, string StateFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_CliProcessOwnershipStartupInitializer_InitializeAsync_32_17(logger, RecoveredCount, StateFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Configuration_CliProcessOwnershipOptionsPostConfigurer_PostConfigure_34_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Configuration_CliProcessOwnershipOptionsPostConfigurer_PostConfigure_34_21(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_Configuration_CliProcessOwnershipOptionsPostConfigurer_PostConfigure_40_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string StateFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Configuration_CliProcessOwnershipOptionsPostConfigurer_PostConfigure_40_21(logger, StateFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Configuration_CliProcessOwnershipOptionsPostConfigurer_PostConfigure_48_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string StateFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Configuration_CliProcessOwnershipOptionsPostConfigurer_PostConfigure_48_17(logger, StateFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_75_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string DefaultLocale)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_75_21(logger, DefaultLocale);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_80_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Scenario, string Locale)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_80_17(logger, Scenario, Locale);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_85_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CacheKey)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_85_21(logger, CacheKey);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_95_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CacheKey, string DefaultKey)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_95_25(logger, CacheKey, DefaultKey);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_102_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Scenario, string Locale)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_102_17(logger, Scenario, Locale);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_110_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string DefaultLocale)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_110_21(logger, DefaultLocale);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_116_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.ClaudeHelper.Prompts.PromptScenario ScenarioEnum, string ScenarioString)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_116_17(logger, ScenarioEnum, ScenarioString);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_Reload_208_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_Reload_208_17(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_Reload_219_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Count)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_Reload_219_17(logger, Count);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPrompts_237_29(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPrompts_237_29(logger, Message);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPrompts_242_29(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string RootPath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPrompts_242_29(logger, RootPath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPrompts_248_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string RootPath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPrompts_248_21(logger, RootPath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPrompts_261_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Count, long Duration)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPrompts_261_21(logger, Count, Duration);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPrompts_269_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string RootPath, long Duration)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPrompts_269_21(logger, exception, RootPath, Duration);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptsFromDirectory_290_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string DirectoryPath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptsFromDirectory_290_21(logger, DirectoryPath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptsFromDirectory_294_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Count, string DirectoryPath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptsFromDirectory_294_17(logger, Count, DirectoryPath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptsFromDirectory_311_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int SuccessCount, string DirectoryPath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptsFromDirectory_311_17(logger, SuccessCount, DirectoryPath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_324_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string MetadataFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_324_21(logger, MetadataFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_335_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string MetadataFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_335_25(logger, MetadataFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_342_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string MetadataFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_342_25(logger, MetadataFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_348_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string MetadataFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_348_25(logger, MetadataFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_373_29(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string MetadataFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_373_29(logger, MetadataFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_389_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TemplatePath, string Errors)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_389_25(logger, TemplatePath, Errors);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_405_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Scenario, string Locale, string MetadataFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_405_21(logger, Scenario, Locale, MetadataFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_412_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string MetadataFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_412_21(logger, exception, MetadataFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_417_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string MetadataFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_LoadPromptFileV2_417_21(logger, exception, MetadataFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateLinks_427_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateLinks_427_17(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateLinks_437_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateLinks_437_25(logger, Message);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateLinks_442_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateLinks_442_25(logger, Message);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateLinks_447_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int LinkedPairs)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateLinks_447_21(logger, LinkedPairs);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateAllScenariosOnStartup_456_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateAllScenariosOnStartup_456_17(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateAllScenariosOnStartup_466_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string MissingReport)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateAllScenariosOnStartup_466_25(logger, MissingReport);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateAllScenariosOnStartup_471_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string MissingReport)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateAllScenariosOnStartup_471_25(logger, MissingReport);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateAllScenariosOnStartup_476_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int ValidScenarios, int TotalScenarios)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_FilePromptLoaderV2_ValidateAllScenariosOnStartup_476_21(logger, ValidScenarios, TotalScenarios);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer__45_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int CacheSize)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer__45_17(logger, CacheSize);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_Render_72_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Count, string Parameters)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_Render_72_21(logger, Count, Parameters);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_Render_84_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Preview)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_Render_84_21(logger, Preview);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_Render_92_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, long Duration)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_Render_92_25(logger, Duration);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_Render_98_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, long Duration)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_Render_98_25(logger, Duration);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_Render_108_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, long Duration)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_Render_108_21(logger, exception, Duration);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_Render_114_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, long Duration)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_Render_114_21(logger, exception, Duration);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_ValidateSyntax_141_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TemplatePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_ValidateSyntax_141_21(logger, TemplatePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_ValidateSyntax_147_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TemplatePath, string Error)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_ValidateSyntax_147_21(logger, TemplatePath, Error);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_ValidateSyntax_159_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message, string TemplatePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_ValidateSyntax_159_21(logger, exception, TemplatePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_GetOrCompileTemplate_180_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CacheKey)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_GetOrCompileTemplate_180_21(logger, CacheKey);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_GetOrCompileTemplate_184_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CacheKey)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_GetOrCompileTemplate_184_17(logger, CacheKey);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_GetOrCompileTemplate_196_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string EvictedKey)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_GetOrCompileTemplate_196_25(logger, EvictedKey);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_GetOrCompileTemplate_204_21(this global::Microsoft.Extensions.Logging.ILogger logger, System.Exception exception, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_GetOrCompileTemplate_204_21(logger, exception);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_RegisterCustomHelpers_293_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Count)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_HandlebarsTemplateRenderer_RegisterCustomHelpers_293_17(logger, Count);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_GetOrAdd_65_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CacheKey)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_GetOrAdd_65_21(logger, CacheKey);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_GetOrAdd_72_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CacheKey)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_GetOrAdd_72_17(logger, CacheKey);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_GetOrAdd_83_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CacheKey, int Length)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_GetOrAdd_83_17(logger, CacheKey, Length);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_GetCached_104_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CacheKey)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_GetCached_104_21(logger, CacheKey);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_GetCached_110_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CacheKey)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_GetCached_110_17(logger, CacheKey);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_Invalidate_141_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CacheKey)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_Invalidate_141_21(logger, CacheKey);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_Invalidate_160_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string PromptId)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_Invalidate_160_21(logger, PromptId);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_InvalidateAll_178_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int Count)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateCache_InvalidateAll_178_17(logger, Count);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ResolveTemplatePath_57_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string CacheKey)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ResolveTemplatePath_57_21(logger, CacheKey);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ResolveTemplatePath_61_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Scenario, string Locale, string TemplateRef)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ResolveTemplatePath_61_17(logger, Scenario, Locale, TemplateRef);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ResolveTemplatePath_80_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TemplatePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ResolveTemplatePath_80_21(logger, TemplatePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ResolveTemplatePath_85_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ScribanPath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ResolveTemplatePath_85_21(logger, ScribanPath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ResolveTemplatePath_94_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string HbsPath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ResolveTemplatePath_94_21(logger, HbsPath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ValidateLink_111_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string MetadataFilePath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ValidateLink_111_21(logger, MetadataFilePath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ValidateLink_121_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string FileName)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_ValidateLink_121_21(logger, FileName);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_DetectOrphanedMetadata_141_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string PromptsRootPath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_DetectOrphanedMetadata_141_21(logger, PromptsRootPath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_DetectOrphanedMetadata_162_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ReferenceNote, string MetadataFile)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_DetectOrphanedMetadata_162_25(logger, ReferenceNote, MetadataFile);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_DetectOrphanedTemplates_181_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string PromptsRootPath)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_DetectOrphanedTemplates_181_21(logger, PromptsRootPath);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_DetectOrphanedTemplates_196_25(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string TemplateFile)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_DetectOrphanedTemplates_196_25(logger, TemplateFile);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_VerifyAllLinks_209_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_VerifyAllLinks_209_17(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_VerifyAllLinks_226_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, int TotalMetadata, int TotalTemplates, int LinkedPairs, int OrphanedMetadata, int OrphanedTemplates)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_VerifyAllLinks_226_17(logger, TotalMetadata, TotalTemplates, LinkedPairs, OrphanedMetadata, OrphanedTemplates);
        }

        public static void Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_InvalidateCache_242_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Prompts_TemplateLinkResolver_InvalidateCache_242_17(logger);
        }

        public static void Log_CalsaBex_ClaudeHelper_Utils_AgentCliLocator_DiscoverAsync_145_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ProviderName)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Utils_AgentCliLocator_DiscoverAsync_145_21(logger, ProviderName);
        }

        public static void Log_CalsaBex_ClaudeHelper_Utils_AgentCliLocator_VerifyResolvedPathAsync_192_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string ProviderName)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Utils_AgentCliLocator_VerifyResolvedPathAsync_192_21(logger, ProviderName);
        }

        public static void Log_CalsaBex_ClaudeHelper_Utils_AgentCliLocator_LogMissingMetadata_331_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, global::CalsaBex.Models.AIProviderType ProviderType)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Utils_AgentCliLocator_LogMissingMetadata_331_17(logger, ProviderType);
        }

        public static void Log_CalsaBex_ClaudeHelper_Utils_LocalBackendEnvironmentResolver_ResolveAsync_76_17(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string Added, string LeftOut, string RunContext)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Utils_LocalBackendEnvironmentResolver_ResolveAsync_76_17(logger, Added, LeftOut, RunContext);
        }

        public static void Log_CalsaBex_ClaudeHelper_Utils_LocalBackendEnvironmentResolver_AddIfMissing_112_21(this global::Microsoft.Extensions.Logging.ILogger logger, string message, string VariableName, string Cause)
        {
            AutoLoggerMessage.Log_CalsaBex_ClaudeHelper_Utils_LocalBackendEnvironmentResolver_AddIfMissing_112_21(logger, VariableName, Cause);
        }
    }
}
