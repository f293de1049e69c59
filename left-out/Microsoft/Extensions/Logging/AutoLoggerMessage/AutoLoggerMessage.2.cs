using System;
using System.CodeDom.Compiler;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Orleans;

namespace Microsoft.Extensions.Logging.AutoLoggerMessage {
	internal partial class AutoLoggerMessage {
		// Log: PCode.Orleans.SessionGrain.HandlePendingMessageCoreAsync [1079, 28] #0
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1079_28(ILogger Logger, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1079_28Callback.Invoke(Logger, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.HandlePendingMessageCoreAsync [1133, 20] #1
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1133_20(ILogger Logger, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1133_20Callback.Invoke(Logger, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.HandlePendingMessageCoreAsync [1137, 20] #2
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1137_20(ILogger Logger, string SessionId, bool IsActiveDeactivated) {
			__Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1137_20Callback.Invoke(Logger, SessionId, IsActiveDeactivated, null);
		}
		// Log: PCode.Orleans.SessionGrain.HandlePendingMessageCoreAsync [1172, 28] #3
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1172_28(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1172_28Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.HandlePendingMessageCoreAsync [1178, 20] #4
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1178_20(ILogger Logger, Exception exception, string SessionId, int TotalChunks) {
			__Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1178_20Callback.Invoke(Logger, SessionId, TotalChunks, exception);
		}
		// Log: PCode.Orleans.SessionGrain.HandlePendingMessageCoreAsync [1194, 20] #5
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1194_20(ILogger Logger, string SessionId, int TotalChunks) {
			__Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1194_20Callback.Invoke(Logger, SessionId, TotalChunks, null);
		}
		// Log: PCode.Orleans.SessionGrain.HandlePendingMessageCoreAsync [1228, 20] #6
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1228_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_HandlePendingMessageCoreAsync_1228_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.BeginActiveProcessingScope [1285, 20] #7
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_BeginActiveProcessingScope_1285_20(ILogger Logger, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_BeginActiveProcessingScope_1285_20Callback.Invoke(Logger, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.WaitForRunTerminalAsync [1373, 20] #8
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_WaitForRunTerminalAsync_1373_20(ILogger Logger, string RunId, string SessionId, double TimeoutSeconds) {
			__Log_PCode_Orleans_SessionGrain_WaitForRunTerminalAsync_1373_20Callback.Invoke(Logger, RunId, SessionId, TimeoutSeconds, null);
		}
		// Log: PCode.Orleans.SessionGrain.StartProcessingHeartbeatAsync [1538, 24] #9
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_StartProcessingHeartbeatAsync_1538_24(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_StartProcessingHeartbeatAsync_1538_24Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.ResolveProposalStageSelectionAsync [1581, 24] #10
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ResolveProposalStageSelectionAsync_1581_24(ILogger Logger, string HeroId, string SessionId, string StageKey, string ScriptKey) {
			__Log_PCode_Orleans_SessionGrain_ResolveProposalStageSelectionAsync_1581_24Callback.Invoke(Logger, HeroId, SessionId, StageKey, ScriptKey, null);
		}
		// Log: PCode.Orleans.SessionGrain.ResolveProposalStageSelectionAsync [1590, 24] #11
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ResolveProposalStageSelectionAsync_1590_24(ILogger Logger, string HeroId, string SessionId, string StageKey, string ScriptKey) {
			__Log_PCode_Orleans_SessionGrain_ResolveProposalStageSelectionAsync_1590_24Callback.Invoke(Logger, HeroId, SessionId, StageKey, ScriptKey, null);
		}
		// Log: PCode.Orleans.SessionGrain.ReportSessionActivityAsync [1945, 24] #12
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ReportSessionActivityAsync_1945_24(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_ReportSessionActivityAsync_1945_24Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.ReportSessionActivityAsync [1964, 24] #13
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ReportSessionActivityAsync_1964_24(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_ReportSessionActivityAsync_1964_24Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.ReportSessionActivityAsync [1978, 20] #14
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ReportSessionActivityAsync_1978_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_ReportSessionActivityAsync_1978_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.ReportSessionFailureAsync [1995, 20] #15
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ReportSessionFailureAsync_1995_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_ReportSessionFailureAsync_1995_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrainDbService.NormalizePersonaPath [2163, 21] #16
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrainDbService_NormalizePersonaPath_2163_21(ILogger Logger, string Scope, string Path) {
			__Log_PCode_Orleans_SessionGrainDbService_NormalizePersonaPath_2163_21Callback.Invoke(Logger, Scope, Path, null);
		}
		// Log: PCode.Orleans.SessionGrainDbService.NormalizePersonaPath [2172, 21] #17
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrainDbService_NormalizePersonaPath_2172_21(ILogger Logger, string Scope, string Path) {
			__Log_PCode_Orleans_SessionGrainDbService_NormalizePersonaPath_2172_21Callback.Invoke(Logger, Scope, Path, null);
		}
		// Log: PCode.Orleans.SessionGrain.MapExecutorResponseBatchAsync [332, 28] #18
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_MapExecutorResponseBatchAsync_332_28(ILogger Logger, string Key) {
			__Log_PCode_Orleans_SessionGrain_MapExecutorResponseBatchAsync_332_28Callback.Invoke(Logger, Key, null);
		}
		// Log: PCode.Orleans.SessionGrain.ProcessExecutorResponseAsync [430, 24] #19
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ProcessExecutorResponseAsync_430_24(ILogger Logger, ExecutorResponseType ResponseType, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_ProcessExecutorResponseAsync_430_24Callback.Invoke(Logger, ResponseType, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.ProcessExecutorResponseAsync [467, 24] #20
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ProcessExecutorResponseAsync_467_24(ILogger Logger, string SessionId, string Stage, ExecutorResponseType ResponseType, string Subtype, int ContentLength, bool SawTextDelta) {
			__Log_PCode_Orleans_SessionGrain_ProcessExecutorResponseAsync_467_24Callback.Invoke(Logger, SessionId, Stage, ResponseType, Subtype, ContentLength, SawTextDelta, null);
		}
		// Log: PCode.Orleans.SessionGrain.ProcessExecutorResponseAsync [503, 20] #21
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ProcessExecutorResponseAsync_503_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_ProcessExecutorResponseAsync_503_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.UpdateSessionAsync [42, 16] #22
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_UpdateSessionAsync_42_16(ILogger Logger, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_UpdateSessionAsync_42_16Callback.Invoke(Logger, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.SetProposalNameAsync [67, 16] #23
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_SetProposalNameAsync_67_16(ILogger Logger, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_SetProposalNameAsync_67_16Callback.Invoke(Logger, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.DeleteAsync [98, 16] #24
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_DeleteAsync_98_16(ILogger Logger, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_DeleteAsync_98_16Callback.Invoke(Logger, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.HandleCalreroTaskDispatchFailureAsync [189, 20] #25
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_HandleCalreroTaskDispatchFailureAsync_189_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_HandleCalreroTaskDispatchFailureAsync_189_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.HandleCalreroTaskDispatchFailureAsync [204, 20] #26
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_HandleCalreroTaskDispatchFailureAsync_204_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_HandleCalreroTaskDispatchFailureAsync_204_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.HandleCalreroTaskDispatchFailureAsync [218, 20] #27
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_HandleCalreroTaskDispatchFailureAsync_218_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_HandleCalreroTaskDispatchFailureAsync_218_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.CancelSessionAsync [265, 16] #28
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_CancelSessionAsync_265_16(ILogger Logger, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_CancelSessionAsync_265_16Callback.Invoke(Logger, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.CancelSessionAsync [288, 20] #29
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_CancelSessionAsync_288_20(ILogger Logger, string SessionId, CalsaBex.Models.AIProviderType ExecutorType, int PendingCount) {
			__Log_PCode_Orleans_SessionGrain_CancelSessionAsync_288_20Callback.Invoke(Logger, SessionId, ExecutorType, PendingCount, null);
		}
		// Log: PCode.Orleans.SessionGrain.CancelSessionAsync [302, 16] #30
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_CancelSessionAsync_302_16(ILogger Logger, string RunId, string SessionId, CalsaBex.Models.AIProviderType ExecutorType, int PendingCount) {
			__Log_PCode_Orleans_SessionGrain_CancelSessionAsync_302_16Callback.Invoke(Logger, RunId, SessionId, ExecutorType, PendingCount, null);
		}
		// Log: PCode.Orleans.SessionGrain.UpdateStageExecutorMap [379, 20] #31
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_UpdateStageExecutorMap_379_20(ILogger Logger, string SessionId, string Stage, CalsaBex.Models.AIProviderType Executor) {
			__Log_PCode_Orleans_SessionGrain_UpdateStageExecutorMap_379_20Callback.Invoke(Logger, SessionId, Stage, Executor, null);
		}
		// Log: PCode.Orleans.SessionGrain.UpdateChatHero [418, 16] #32
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_UpdateChatHero_418_16(ILogger Logger, string SessionId, string HeroId) {
			__Log_PCode_Orleans_SessionGrain_UpdateChatHero_418_16Callback.Invoke(Logger, SessionId, HeroId, null);
		}
		// Log: PCode.Orleans.SessionGrain.RotateProposalPhaseExecutionContextAsync [446, 16] #33
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_RotateProposalPhaseExecutionContextAsync_446_16(ILogger Logger, string SessionId, string Phase, CalsaBex.Models.AIProviderType ExecutorType, string OldCessionId, string NewCessionId) {
			__Log_PCode_Orleans_SessionGrain_RotateProposalPhaseExecutionContextAsync_446_16Callback.Invoke(Logger, SessionId, Phase, ExecutorType, OldCessionId, NewCessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.RotateProposalPhaseExecutionContextAsync [462, 16] #34
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_RotateProposalPhaseExecutionContextAsync_462_16(ILogger Logger, string SessionId, string Phase, CalsaBex.Models.AIProviderType ExecutorType, string NewCessionId) {
			__Log_PCode_Orleans_SessionGrain_RotateProposalPhaseExecutionContextAsync_462_16Callback.Invoke(Logger, SessionId, Phase, ExecutorType, NewCessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.UpdateCessionIdAsync [490, 16] #35
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_UpdateCessionIdAsync_490_16(ILogger Logger, string SessionId, string OldCessionId, string NewCessionId) {
			__Log_PCode_Orleans_SessionGrain_UpdateCessionIdAsync_490_16Callback.Invoke(Logger, SessionId, OldCessionId, NewCessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.UpdateCessionIdAsync [515, 16] #36
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_UpdateCessionIdAsync_515_16(ILogger Logger, string SessionId, string NewCessionId) {
			__Log_PCode_Orleans_SessionGrain_UpdateCessionIdAsync_515_16Callback.Invoke(Logger, SessionId, NewCessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.StartNotificationsForRun [80, 20] #37
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_StartNotificationsForRun_80_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_StartNotificationsForRun_80_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.StopNotificationsForRunAsync [106, 20] #38
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_StopNotificationsForRunAsync_106_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_StopNotificationsForRunAsync_106_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.CancelPendingMessageAsync [216, 20] #39
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_CancelPendingMessageAsync_216_20(ILogger Logger, int QueueIndex, string SessionId, int QueueSize) {
			__Log_PCode_Orleans_SessionGrain_CancelPendingMessageAsync_216_20Callback.Invoke(Logger, QueueIndex, SessionId, QueueSize, null);
		}
		// Log: PCode.Orleans.SessionGrain.CancelPendingMessageAsync [238, 16] #40
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_CancelPendingMessageAsync_238_16(ILogger Logger, int QueueIndex, string SessionId, CalsaBex.Models.MessageMode Mode, string Content, int Count) {
			__Log_PCode_Orleans_SessionGrain_CancelPendingMessageAsync_238_16Callback.Invoke(Logger, QueueIndex, SessionId, Mode, Content, Count, null);
		}
		// Log: PCode.Orleans.SessionGrain.Callback [41, 20] #41
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_Callback_41_20(ILogger Logger, string SessionId, int QueueDepth) {
			__Log_PCode_Orleans_SessionGrain_Callback_41_20Callback.Invoke(Logger, SessionId, QueueDepth, null);
		}
		// Log: PCode.Orleans.SessionGrain.Callback [61, 28] #42
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_Callback_61_28(ILogger Logger, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_Callback_61_28Callback.Invoke(Logger, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.Callback [76, 24] #43
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_Callback_76_24(ILogger Logger, string SessionId, CalsaBex.Models.MessageMode Mode, string Message) {
			__Log_PCode_Orleans_SessionGrain_Callback_76_24Callback.Invoke(Logger, SessionId, Mode, Message, null);
		}
		// Log: PCode.Orleans.SessionGrain.Callback [112, 24] #44
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_Callback_112_24(ILogger Logger, string SessionId, int ProcessedMessages, int RemainingQueueDepth, int ElapsedSeconds) {
			__Log_PCode_Orleans_SessionGrain_Callback_112_24Callback.Invoke(Logger, SessionId, ProcessedMessages, RemainingQueueDepth, ElapsedSeconds, null);
		}
		// Log: PCode.Orleans.SessionGrain.HandlePendingMessageFailureAsync [135, 20] #45
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageFailureAsync_135_20(ILogger Logger, Exception exception, string SessionId, int Attempt, int MaxAttempts, double DelaySeconds) {
			__Log_PCode_Orleans_SessionGrain_HandlePendingMessageFailureAsync_135_20Callback.Invoke(Logger, SessionId, Attempt, MaxAttempts, DelaySeconds, exception);
		}
		// Log: PCode.Orleans.SessionGrain.HandlePendingMessageFailureAsync [148, 16] #46
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_HandlePendingMessageFailureAsync_148_16(ILogger Logger, Exception exception, string SessionId, string Reason) {
			__Log_PCode_Orleans_SessionGrain_HandlePendingMessageFailureAsync_148_16Callback.Invoke(Logger, SessionId, Reason, exception);
		}
		// Log: PCode.Orleans.SessionGrain.RefuseRetiredExecutorRunAsync [163, 16] #47
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_RefuseRetiredExecutorRunAsync_163_16(ILogger Logger, string SessionId, CalsaBex.Models.AIProviderType ExecutorType) {
			__Log_PCode_Orleans_SessionGrain_RefuseRetiredExecutorRunAsync_163_16Callback.Invoke(Logger, SessionId, ExecutorType, null);
		}
		// Log: PCode.Orleans.SessionGrain.MarkPendingDispatchFailedAsync [187, 20] #48
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_MarkPendingDispatchFailedAsync_187_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_MarkPendingDispatchFailedAsync_187_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.MarkPendingDispatchFailedAsync [201, 20] #49
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_MarkPendingDispatchFailedAsync_201_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_MarkPendingDispatchFailedAsync_201_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.ScheduleChatMessageAsync [74, 16] #50
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ScheduleChatMessageAsync_74_16(ILogger Logger, Guid ScheduledMessageId, string SessionId, DateTime DueAtUtc) {
			__Log_PCode_Orleans_SessionGrain_ScheduleChatMessageAsync_74_16Callback.Invoke(Logger, ScheduledMessageId, SessionId, DueAtUtc, null);
		}
		// Log: PCode.Orleans.SessionGrain.CancelScheduledMessageAsync [109, 20] #51
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_CancelScheduledMessageAsync_109_20(ILogger Logger, Guid ScheduledMessageId, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_CancelScheduledMessageAsync_109_20Callback.Invoke(Logger, ScheduledMessageId, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.CancelScheduledMessageAsync [116, 16] #52
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_CancelScheduledMessageAsync_116_16(ILogger Logger, Guid ScheduledMessageId, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_CancelScheduledMessageAsync_116_16Callback.Invoke(Logger, ScheduledMessageId, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.ReleaseDueScheduledMessagesAsync [162, 32] #53
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ReleaseDueScheduledMessagesAsync_162_32(ILogger Logger, Exception exception, Guid ScheduledMessageId, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_ReleaseDueScheduledMessagesAsync_162_32Callback.Invoke(Logger, ScheduledMessageId, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.ReleaseDueScheduledMessagesAsync [176, 28] #54
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ReleaseDueScheduledMessagesAsync_176_28(ILogger Logger, Guid ScheduledMessageId, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_ReleaseDueScheduledMessagesAsync_176_28Callback.Invoke(Logger, ScheduledMessageId, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.ReRegisterEarliestScheduledDueAsync [258, 20] #55
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ReRegisterEarliestScheduledDueAsync_258_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_ReRegisterEarliestScheduledDueAsync_258_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.DiscardScheduledMessagesAsync [293, 20] #56
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_DiscardScheduledMessagesAsync_293_20(ILogger Logger, int Count, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_DiscardScheduledMessagesAsync_293_20Callback.Invoke(Logger, Count, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.SteerRunAsync [50, 20] #57
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_SteerRunAsync_50_20(ILogger Logger, string SteerId, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_SteerRunAsync_50_20Callback.Invoke(Logger, SteerId, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.TryHandleSteerOutcomeAsync [170, 20] #58
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_TryHandleSteerOutcomeAsync_170_20(ILogger Logger, string SteerId, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_TryHandleSteerOutcomeAsync_170_20Callback.Invoke(Logger, SteerId, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.ResolveQueuedUserMessageAsync [217, 20] #59
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ResolveQueuedUserMessageAsync_217_20(ILogger Logger, Guid MessageId, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_ResolveQueuedUserMessageAsync_217_20Callback.Invoke(Logger, MessageId, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.TryDeliverSteerAsync [253, 20] #60
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_TryDeliverSteerAsync_253_20(ILogger Logger, Exception exception, string SteerId, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_TryDeliverSteerAsync_253_20Callback.Invoke(Logger, SteerId, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.FallbackSteerToQueueAsync [299, 16] #61
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_FallbackSteerToQueueAsync_299_16(ILogger Logger, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_FallbackSteerToQueueAsync_299_16Callback.Invoke(Logger, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.SetSteerStateAsync [357, 20] #62
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_SetSteerStateAsync_357_20(ILogger Logger, Guid MessageId, string SessionId, string State) {
			__Log_PCode_Orleans_SessionGrain_SetSteerStateAsync_357_20Callback.Invoke(Logger, MessageId, SessionId, State, null);
		}
		// Log: PCode.Orleans.SessionGrain.TryRecordTimelineAndCounterAsync [173, 20] #63
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_TryRecordTimelineAndCounterAsync_173_20(ILogger Logger, Exception exception, string SessionId, string Code) {
			__Log_PCode_Orleans_SessionGrain_TryRecordTimelineAndCounterAsync_173_20Callback.Invoke(Logger, SessionId, Code, exception);
		}
		// Log: PCode.Orleans.SessionGrain.ResolveArchiveRepositoryIdentityAsync [215, 20] #64
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ResolveArchiveRepositoryIdentityAsync_215_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_ResolveArchiveRepositoryIdentityAsync_215_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.ResolveArchiveRepositoryIdentityAsync [220, 20] #65
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_ResolveArchiveRepositoryIdentityAsync_220_20(ILogger Logger, Exception exception, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_ResolveArchiveRepositoryIdentityAsync_220_20Callback.Invoke(Logger, SessionId, exception);
		}
		// Log: PCode.Orleans.SessionGrain.HandleUserQuestionStateChangeAsync [76, 20] #66
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_HandleUserQuestionStateChangeAsync_76_20(ILogger Logger, string QuestionId, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_HandleUserQuestionStateChangeAsync_76_20Callback.Invoke(Logger, QuestionId, SessionId, null);
		}
		// Log: PCode.Orleans.SessionGrain.MarkRunQuestionsCancelledAsync [148, 24] #67
		[GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
		internal static void Log_PCode_Orleans_SessionGrain_MarkRunQuestionsCancelledAsync_148_24(ILogger Logger, Exception exception, string QuestionId, string RunId, string SessionId) {
			__Log_PCode_Orleans_SessionGrain_MarkRunQuestionsCancelledAsync_148_24Callback.Invoke(Logger, QuestionId, RunId, SessionId, exception);
		}
	}
}
