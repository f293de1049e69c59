namespace Microsoft.Extensions.Logging.AutoLoggerMessage {
    using System;
    using System.Diagnostics.CodeAnalysis;

    partial class AutoLoggerMessage {

        /// <summary>
        /// Could not remove the owned process record after cleanup: {StateFilePath}.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CodexOwnedProcessCleanupCoordinator_RemoveOwnedProcessRecordAsync_163_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception, string StateFilePath)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CodexOwnedProcessCleanupCoordinator_RemoveOwnedProcessRecordAsync_163_21Callback(
                Logger,
                StateFilePath
            ,
                exception
            );
        }

        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_PingAsync_187_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_PingAsync_187_21Callback(
                Logger
            ,
                exception
            );
        }

        /// <summary>
        /// Fusion Copilot request could not be queued and will fall back to the original task queue.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_EnsureFusionRequestCanBeQueuedAsync_252_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_EnsureFusionRequestCanBeQueuedAsync_252_21Callback(
                Logger
            ,
                exception
            );
        }

        /// <summary>
        /// Using Copilot fast path since no embedded commands found in message. Provider={Provider}, HasEmbeddedCommand={HasEmbeddedCommand}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_322_17(
            global::Microsoft.Extensions.Logging.ILogger Logger, string Provider, Boolean HasEmbeddedCommand)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_322_17Callback(
                Logger
            ,
                Provider
            ,
                HasEmbeddedCommand
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// Observed Copilot stream event {EventType}, requestedSessionId={RequestedSessionId}, resolvedSessionId={ResolvedSessionId}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_345_25(
            global::Microsoft.Extensions.Logging.ILogger Logger, string EventType, string RequestedSessionId, string ResolvedSessionId)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_345_25Callback(
                Logger
            ,
                EventType
            ,
                RequestedSessionId
            ,
                ResolvedSessionId
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// {Diagnostic}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_357_29(
            global::Microsoft.Extensions.Logging.ILogger Logger, string Diagnostic)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_357_29Callback(
                Logger
            ,
                Diagnostic
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// Failed to mark Copilot session as lost after resume failure. SessionId={SessionId}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_581_29(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception, string SessionId)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_StreamCoreAsync_581_29Callback(
                Logger
            ,
                SessionId
            ,
                exception
            );
        }

        /// <summary>
        /// Copilot image input is unsupported: {Capability}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_PrepareChatImagesAsync_648_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, string Capability)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_PrepareChatImagesAsync_648_21Callback(
                Logger
            ,
                Capability
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// Copilot ping missing, image input disabled
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_ReadImageCapabilityAsync_698_21(
            global::Microsoft.Extensions.Logging.ILogger Logger)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_ReadImageCapabilityAsync_698_21Callback(
                Logger
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// Copilot image input unavailable: {Reason}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_ReadImageCapabilityAsync_703_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, string Reason)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_ReadImageCapabilityAsync_703_21Callback(
                Logger
            ,
                Reason
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// Copilot raw event type={RawEventType}, data={ContentPreview}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_LogRawEvent_1745_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, string RawEventType, string ContentPreview)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_LogRawEvent_1745_21Callback(
                Logger
            ,
                RawEventType
            ,
                ContentPreview
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// Copilot raw event type={RawEventType}, data={ContentPreview}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_LogRawEvent_1752_17(
            global::Microsoft.Extensions.Logging.ILogger Logger, string RawEventType, string ContentPreview)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CopilotAIProvider_LogRawEvent_1752_17Callback(
                Logger
            ,
                RawEventType
            ,
                ContentPreview
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// Copilot images accepted. ImageCount={ImageCount}, MediaTypes={MediaTypes}, Bytes={ByteCount}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CopilotChatImagePreparation_PrepareAsync_130_20(
            global::Microsoft.Extensions.Logging.ILogger Logger, int ImageCount, string MediaTypes, long ByteCount)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CopilotChatImagePreparation_PrepareAsync_130_20Callback(
                Logger
            ,
                ImageCount
            ,
                MediaTypes
            ,
                ByteCount
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// Copilot image skipped. ImageId={ImageId}, FileName={FileName}, Outcome={Outcome}, Reason={Reason}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_CopilotChatImagePreparation_Skip_175_16(
            global::Microsoft.Extensions.Logging.ILogger Logger, string ImageId, string FileName, string Outcome, string Reason)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_CopilotChatImagePreparation_Skip_175_16Callback(
                Logger
            ,
                ImageId
            ,
                FileName
            ,
                Outcome
            ,
                Reason
            ,
                ((global::System.Exception)null)
            );
        }

        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_DeepAgentsCliProvider_PingAsync_165_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_DeepAgentsCliProvider_PingAsync_165_21Callback(
                Logger
            ,
                exception
            );
        }

        /// <summary>
        /// DeepAgents 请求启动失败。SessionId={SessionId}, Model={Model}, WorkingDirectory={WorkingDirectory}, WorkspaceRoot={WorkspaceRoot}, PromptLength={PromptLength}, PromptPreview={PromptPreview}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_DeepAgentsCliProvider_StreamCoreAsync_267_25(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception, string CessionId, string Model, string WorkingDirectory, string WorkspaceRoot, int PromptLength, string PromptPreview)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_DeepAgentsCliProvider_StreamCoreAsync_267_25Callback(
                Logger
            ,
                CessionId
            ,
                Model
            ,
                WorkingDirectory
            ,
                WorkspaceRoot
            ,
                PromptLength
            ,
                PromptPreview
            ,
                exception
            );
        }

        /// <summary>
        /// DeepAgents 会话绑定已清理。SessionId={SessionId}, ProviderSessionId={ProviderSessionId}, Reason={Reason}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_DeepAgentsCliProvider_ClearSessionBinding_488_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, string CessionId, string SessionId, string Reason)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_DeepAgentsCliProvider_ClearSessionBinding_488_21Callback(
                Logger
            ,
                CessionId
            ,
                SessionId
            ,
                Reason
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// DSH images accepted. ImageCount={ImageCount}, Images={Images}, Bytes={ByteCount}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_DshChatImagePreparation_PrepareAsync_99_20(
            global::Microsoft.Extensions.Logging.ILogger Logger, int ImageCount, string Images, long ByteCount)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_DshChatImagePreparation_PrepareAsync_99_20Callback(
                Logger
            ,
                ImageCount
            ,
                Images
            ,
                ByteCount
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// DSH image skipped. ImageId={ImageId}, FileName={FileName}, Outcome={Outcome}, Reason={Reason}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_DshChatImagePreparation_Skip_127_16(
            global::Microsoft.Extensions.Logging.ILogger Logger, string ImageId, string FileName, string Outcome, string Reason)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_DshChatImagePreparation_Skip_127_16Callback(
                Logger
            ,
                ImageId
            ,
                FileName
            ,
                Outcome
            ,
                Reason
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// DSH ping missing, image input disabled; probing continues
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_DshCliProvider_PingAsync_151_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_DshCliProvider_PingAsync_151_21Callback(
                Logger
            ,
                exception
            );
        }

        /// <summary>
        /// Using DSH fast path since no embedded commands found in message. Provider={Provider}, Model={Model}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_DshCliProvider_StreamCoreAsync_202_17(
            global::Microsoft.Extensions.Logging.ILogger Logger, string Provider, string Model)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_DshCliProvider_StreamCoreAsync_202_17Callback(
                Logger
            ,
                Provider
            ,
                Model
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// DSH image input accepted. Model={Model}, ImageCount={ImageCount}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_DshCliProvider_PrepareChatImagesAsync_409_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, string Model, int ImageCount)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_DshCliProvider_PrepareChatImagesAsync_409_21Callback(
                Logger
            ,
                Model
            ,
                ImageCount
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// DSH image resolved. ImageId={ImageId}, MediaType={MediaType}, Bytes={Bytes}, Delivery={Delivery}, Reason={Reason}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_DshCliProvider_LogImageDelivery_434_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, string ImageId, string MediaType, string ByteCount, string Delivery, string Reason)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_DshCliProvider_LogImageDelivery_434_21Callback(
                Logger
            ,
                ImageId
            ,
                MediaType
            ,
                ByteCount
            ,
                Delivery
            ,
                Reason
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// Gemini CLI ping missing, image input disabled; probing continues
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_GeminiCliProvider_PingAsync_144_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_GeminiCliProvider_PingAsync_144_21Callback(
                Logger
            ,
                exception
            );
        }

        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_HermesCliProvider_PingAsync_153_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_HermesCliProvider_PingAsync_153_21Callback(
                Logger
            ,
                exception
            );
        }

        /// <summary>
        /// Starting Hermes stream. SessionId={SessionId}, HermesSessionId={HermesSessionId}, WorkspaceRoot={WorkspaceRoot}, ExecutablePath={ExecutablePath}, Model={Model}, ModeId={ModeId}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_HermesCliProvider_StreamCoreAsync_220_17(
            global::Microsoft.Extensions.Logging.ILogger Logger, string CessionId, string SessionId, string WorkingDirectory, string ExecutablePath, string Model, string ModeId)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_HermesCliProvider_StreamCoreAsync_220_17Callback(
                Logger
            ,
                CessionId
            ,
                SessionId
            ,
                WorkingDirectory
            ,
                ExecutablePath
            ,
                Model
            ,
                ModeId
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// Junie CLI ping missing, image input disabled; probing continues
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_JunieCliProvider_PingAsync_144_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_JunieCliProvider_PingAsync_144_21Callback(
                Logger
            ,
                exception
            );
        }

        /// <summary>
        /// Using Junie fast path since no embedded commands found in message. Provider={Provider}, Model={Model}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_JunieCliProvider_StreamCoreAsync_188_17(
            global::Microsoft.Extensions.Logging.ILogger Logger, string Provider, string Model)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_JunieCliProvider_StreamCoreAsync_188_17Callback(
                Logger
            ,
                Provider
            ,
                Model
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// Kimi CLI ping missing, image input disabled; probing continues
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_KimiCliProvider_PingAsync_144_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_KimiCliProvider_PingAsync_144_21Callback(
                Logger
            ,
                exception
            );
        }

        /// <summary>
        /// Kiro CLI ping missing, image input disabled; probing continues
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_KiroCliProvider_PingAsync_136_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_KiroCliProvider_PingAsync_136_21Callback(
                Logger
            ,
                exception
            );
        }

        /// <summary>
        /// OMP images accepted. ImageCount={ImageCount}, Images={Images}, Bytes={ByteCount}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OmpChatImagePreparation_PrepareAsync_114_20(
            global::Microsoft.Extensions.Logging.ILogger Logger, int ImageCount, string Images, long ByteCount)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OmpChatImagePreparation_PrepareAsync_114_20Callback(
                Logger
            ,
                ImageCount
            ,
                Images
            ,
                ByteCount
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// OMP image skipped. ImageId={ImageId}, FileName={FileName}, Outcome={Outcome}, Reason={Reason}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OmpChatImagePreparation_Skip_155_16(
            global::Microsoft.Extensions.Logging.ILogger Logger, string ImageId, string FileName, string Outcome, string Reason)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OmpChatImagePreparation_Skip_155_16Callback(
                Logger
            ,
                ImageId
            ,
                FileName
            ,
                Outcome
            ,
                Reason
            ,
                ((global::System.Exception)null)
            );
        }

        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OmpCliProvider_PingAsync_197_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OmpCliProvider_PingAsync_197_21Callback(
                Logger
            ,
                exception
            );
        }

        /// <summary>
        /// OMP image input disabled. Support={Support}, Reason={ReasonCode}, ImageCount={ImageCount}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OmpCliProvider_PrepareChatImagesAsync_500_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::CalsaBex.ClaudeHelper.AI.Providers.OmpImageInputSupport Support, string ReasonCode, int ImageCount)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OmpCliProvider_PrepareChatImagesAsync_500_21Callback(
                Logger
            ,
                Support
            ,
                ReasonCode
            ,
                ImageCount
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// OpenCode images accepted. ImageCount={ImageCount}, MediaTypes={MediaTypes}, Bytes={ByteCount}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeChatImagePreparation_PrepareAsync_95_20(
            global::Microsoft.Extensions.Logging.ILogger Logger, int ImageCount, string MediaTypes, long ByteCount)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeChatImagePreparation_PrepareAsync_95_20Callback(
                Logger
            ,
                ImageCount
            ,
                MediaTypes
            ,
                ByteCount
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// OpenCode image skipped. ImageId={ImageId}, FileName={FileName}, Outcome={Outcome}, Reason={Reason}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeChatImagePreparation_Skip_133_16(
            global::Microsoft.Extensions.Logging.ILogger Logger, string ImageId, string FileName, string Outcome, string Reason)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeChatImagePreparation_Skip_133_16Callback(
                Logger
            ,
                ImageId
            ,
                FileName
            ,
                Outcome
            ,
                Reason
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// OpenCode version resolution unavailable. SuppressionWindow={SuppressionWindow}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_LogVersionResolutionFailure_233_17(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception, global::System.TimeSpan SuppressionWindow)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_LogVersionResolutionFailure_233_17Callback(
                Logger
            ,
                SuppressionWindow
            ,
                exception
            );
        }

        /// <summary>
        /// OpenCode session created. OpenCodeSessionId={OpenCodeSessionId}, SessionId={SessionId}, ExecutionProfile={ExecutionProfile}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_CreateSessionAsync_593_17(
            global::Microsoft.Extensions.Logging.ILogger Logger, string OpenCodeSessionId, string CessionId, string ExecutionProfile)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_CreateSessionAsync_593_17Callback(
                Logger
            ,
                OpenCodeSessionId
            ,
                CessionId
            ,
                ExecutionProfile
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// Sending Prompt request. ExecutionMessageId={ExecutionMessageId}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_BuildPromptRequest_625_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, string ExecutionMessageId)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_BuildPromptRequest_625_21Callback(
                Logger
            ,
                ExecutionMessageId
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// {Diagnostic}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ExecutePromptAttemptCoreAsync_711_25(
            global::Microsoft.Extensions.Logging.ILogger Logger, string Diagnostic)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ExecutePromptAttemptCoreAsync_711_25Callback(
                Logger
            ,
                Diagnostic
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// OpenCode image input accepted. ImageCount={ImageCount}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_PrepareChatImagesAsync_746_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, int ImageCount)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_PrepareChatImagesAsync_746_21Callback(
                Logger
            ,
                ImageCount
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// OpenCode model image capability check. ProviderId={ProviderId}, ModelId={ModelId}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ModelAcceptsImageAsync_790_25(
            global::Microsoft.Extensions.Logging.ILogger Logger, string ProviderId, string ModelId)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ModelAcceptsImageAsync_790_25Callback(
                Logger
            ,
                ProviderId
            ,
                ModelId
            ,
                ((global::System.Exception)null)
            );
        }

        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ModelAcceptsImageAsync_805_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, string ExceptionType)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ModelAcceptsImageAsync_805_21Callback(
                Logger
            ,
                ExceptionType
            ,
                ((global::System.Exception)null)
            );
        }

        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ResolveModelSelectionAsync_911_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, string RawModel, string ProviderId, string ModelId)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_ResolveModelSelectionAsync_911_21Callback(
                Logger
            ,
                RawModel
            ,
                ProviderId
            ,
                ModelId
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// 检查 OpenCode 会话可恢复性失败：{OpenCodeSessionId}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_CanResumeSessionAsync_965_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception, string OpenCodeSessionId)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_CanResumeSessionAsync_965_21Callback(
                Logger
            ,
                OpenCodeSessionId
            ,
                exception
            );
        }

        /// <summary>
        /// 加载 OpenCode 会话绑定失败。DatabasePath={DatabasePath}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_LoadPersistedSessionBindings_1136_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception, string DatabasePath)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_LoadPersistedSessionBindings_1136_21Callback(
                Logger
            ,
                DatabasePath
            ,
                exception
            );
        }

        /// <summary>
        /// Failed to persist OpenCode session binding. BindingKey={BindingKey}, DatabasePath={DatabasePath}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_PersistSessionBinding_1171_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception, string BindingKey, string DatabasePath)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_PersistSessionBinding_1171_21Callback(
                Logger
            ,
                BindingKey
            ,
                DatabasePath
            ,
                exception
            );
        }

        /// <summary>
        /// 删除 OpenCode 会话绑定失败。BindingKey={BindingKey}, DatabasePath={DatabasePath}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_DeletePersistedSessionBinding_1202_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception, string BindingKey, string DatabasePath)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeCliProvider_DeletePersistedSessionBinding_1202_21Callback(
                Logger
            ,
                BindingKey
            ,
                DatabasePath
            ,
                exception
            );
        }

        /// <summary>
        /// OpenCode runtime lifecycle request. BaseUri={BaseUri}, OwnsRuntime={OwnsRuntime}, ExecutionProfile={ExecutionProfile}, LifecycleStage={LifecycleStage}, WorkingDirectory={WorkingDirectory}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeRuntimeCoordinator_GetRuntimeAsync_63_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Uri BaseUri, bool OwnsRuntime, string ExecutionProfile, string LifecycleStage, string WorkingDirectory)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeRuntimeCoordinator_GetRuntimeAsync_63_21Callback(
                Logger
            ,
                BaseUri
            ,
                OwnsRuntime
            ,
                ExecutionProfile
            ,
                LifecycleStage
            ,
                WorkingDirectory
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// OpenCode built-in runtime environment resolved. BaseUri={BaseUri}, Variables={Variables}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeRuntimeCoordinator_GetRuntimeAsync_73_25(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Uri BaseUri, string VariableNames)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeRuntimeCoordinator_GetRuntimeAsync_73_25Callback(
                Logger
            ,
                BaseUri
            ,
                VariableNames
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// OpenCode built-in runtime environment unavailable. Variable={Variable}, Reason={Reason}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_OpenCodeRuntimeCoordinator_ApplyBuiltInSkillsEnvironment_381_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception, string Variable, string Cause)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_OpenCodeRuntimeCoordinator_ApplyBuiltInSkillsEnvironment_381_21Callback(
                Logger
            ,
                Variable
            ,
                Cause
            ,
                exception
            );
        }

        /// <summary>
        /// PI images accepted. ImageCount={ImageCount}, Images={Images}, Bytes={ByteCount}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_PiChatImagePreparation_PrepareAsync_117_20(
            global::Microsoft.Extensions.Logging.ILogger Logger, int ImageCount, string Images, long ByteCount)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_PiChatImagePreparation_PrepareAsync_117_20Callback(
                Logger
            ,
                ImageCount
            ,
                Images
            ,
                ByteCount
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// PI image skipped. ImageId={ImageId}, FileName={FileName}, Outcome={Outcome}, Reason={Reason}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_PiChatImagePreparation_Skip_159_16(
            global::Microsoft.Extensions.Logging.ILogger Logger, string ImageId, string FileName, string Outcome, string Reason)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_PiChatImagePreparation_Skip_159_16Callback(
                Logger
            ,
                ImageId
            ,
                FileName
            ,
                Outcome
            ,
                Reason
            ,
                ((global::System.Exception)null)
            );
        }

        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_PiCliProvider_PingAsync_177_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_PiCliProvider_PingAsync_177_21Callback(
                Logger
            ,
                exception
            );
        }

        /// <summary>
        /// PI image input disabled. Support={Support}, Reason={ReasonCode}, ImageCount={ImageCount}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_PiCliProvider_PrepareChatImagesAsync_485_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::CalsaBex.ClaudeHelper.AI.Providers.PiImageInputSupport Support, string ReasonCode, int ImageCount)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_PiCliProvider_PrepareChatImagesAsync_485_21Callback(
                Logger
            ,
                Support
            ,
                ReasonCode
            ,
                ImageCount
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// Qoder CLI ping missing, image input disabled; probing continues
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_AI_Providers_QoderCliProvider_PingAsync_137_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, global::System.Exception exception)
        {
            __Log_PCode_ClaudeHelper_AI_Providers_QoderCliProvider_PingAsync_137_21Callback(
                Logger
            ,
                exception
            );
        }

        /// <summary>
        /// CLI 进程托管初始化开始。
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_CliProcessOwnershipStartupInitializer_InitializeAsync_27_21(
            global::Microsoft.Extensions.Logging.ILogger Logger)
        {
            __Log_PCode_ClaudeHelper_CliProcessOwnershipStartupInitializer_InitializeAsync_27_21Callback(
                Logger
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// CLI 进程托管初始化完成。RecoveredCount={RecoveredCount}, StateFilePath={StateFilePath}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_CliProcessOwnershipStartupInitializer_InitializeAsync_32_17(
            global::Microsoft.Extensions.Logging.ILogger Logger, int RecoveredCount, string StateFilePath)
        {
            __Log_PCode_ClaudeHelper_CliProcessOwnershipStartupInitializer_InitializeAsync_32_17Callback(
                Logger
                ,
                RecoveredCount
                ,
                StateFilePath

            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// 开始规范化 CLI 进程托管配置。
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_Configuration_CliProcessOwnershipOptionsPostConfigurer_PostConfigure_34_21(
            global::Microsoft.Extensions.Logging.ILogger Logger)
        {
            __Log_PCode_ClaudeHelper_Configuration_CliProcessOwnershipOptionsPostConfigurer_PostConfigure_34_21Callback(
                Logger
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// CLI 进程托管状态文件路径已解析：{StateFilePath}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_Configuration_CliProcessOwnershipOptionsPostConfigurer_PostConfigure_40_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, string StateFilePath)
        {
            __Log_PCode_ClaudeHelper_Configuration_CliProcessOwnershipOptionsPostConfigurer_PostConfigure_40_21Callback(
                Logger
            ,
                StateFilePath
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// 已完成 CLI 进程托管配置规范化：{StateFilePath}
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_Configuration_CliProcessOwnershipOptionsPostConfigurer_PostConfigure_48_17(
            global::Microsoft.Extensions.Logging.ILogger Logger, string StateFilePath)
        {
            __Log_PCode_ClaudeHelper_Configuration_CliProcessOwnershipOptionsPostConfigurer_PostConfigure_48_17Callback(
                Logger
            ,
                StateFilePath
            ,
                ((global::System.Exception)null)
            );
        }

        /// <summary>
        /// 无法为默认语言 {DefaultLocale} 加载系统提示词，回退到硬编码资源
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
        internal static void Log_PCode_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_75_21(
            global::Microsoft.Extensions.Logging.ILogger Logger, string DefaultLocale)
        {
            __Log_PCode_ClaudeHelper_Prompts_FilePromptLoaderV2_GetPrompt_75_21Callback(
                Logger
            ,
                DefaultLocale
            ,
                ((global::System.Exception)null)
            );
        }
    }
}
