/*
 * Turns a stream of executor responses into a stream of SessionMessage values for the session
 * grain. The general entry point hands the work to TransformStreamAsync and passes on each item it
 * yields. The Claude entry point clears per-run Claude state, lets steer responses be consumed,
 * and yields each non-null processed message. For a single response, MapExecutorResponseBatchAsync
 * pushes it into an aggregator, drops repeated tool-call events by key, maps the rest, and resets
 * the aggregator's turn state at top-level completions. The caller supplies the aggregator, key
 * set and tool window tracker, so their state lasts beyond one response.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using TallaTia.Libs.Providers.Runtime;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Orleans.Core;
using Orleans.Runtime;
using CalsaBex.ClaudeHelper;
using CalsaBex.DomainServices;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// SessionGrain 的公开流映射入口：将 Executor 响应流转换为统一的 SessionMessage 流。
/// </summary>
internal partial class SessionGrain
{
    /// <summary>
    /// 映射 Executor 流式响应到统一的 SessionMessage 流（核心管线）。
    /// </summary>
    /// <param name="responseStream">Executor 响应流</param>
    /// <param name="providerName">Provider 名称（用于日志和协议适配）</param>
    /// <param name="modelName">模型名称</param>
    /// <param name="debugPlatform">调试平台标记</param>
    /// <param name="heroSnapshot">Hero Snapshot 上下文</param>
    /// <param name="executionMessageId">执行消息 ID（用于步骤关联）</param>
    /// <param name="token">取消令牌</param>
    /// <returns>异步枚举的 SessionMessage 流</returns>
    public async IAsyncEnumerable<SessionMessage> MapExecutorResponsesAsync(
        IAsyncEnumerable<ExecutorResponse> responseStream,
        string providerName,
        string? modelName = null,
        string? debugPlatform = null,
        MessageHeroSnapshotDto? heroSnapshot = null,
        string? executionMessageId = null,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        // await using disposes the inner enumerator even if the consumer stops early. The token
        // goes straight into TransformStreamAsync, so cancellation is handled there.
        await using var enumerator = TransformStreamAsync(
                responseStream, providerName, modelName, debugPlatform,
                heroSnapshot, executionMessageId, token)
            .GetAsyncEnumerator();

        while (await enumerator.MoveNextAsync())
        {
            yield return enumerator.Current;
        }
    }

    /// <summary>
    /// 向后兼容的 Claude 专用入口。
    /// </summary>
    public async IAsyncEnumerable<SessionMessage> MapExecutorResponsesAsync(
        IAsyncEnumerable<ClaudeCodeResponse> responseStream,
        MessageHeroSnapshotDto? heroSnapshot = null,
        string? executionMessageId = null,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        // Tool identities and the assistant-text flag are kept per run, and clearing them keeps a
        // previous stream's values out of this one. Because this is an async iterator, the
        // clearing happens only when enumeration starts.
        _claudeToolIdentities.Clear();
        _claudeTurnHasAssistantText = false;

        await foreach (var claudeResponse in responseStream.WithCancellation(token))
        {
            // A response that the steer handler reports as handled produces no message.
            if (await TryHandleSteerResponseAsync(claudeResponse))
            {
                continue;
            }

            // A null result means this response has nothing to emit, so it is skipped.
            var sessionMessage = await ProcessClaudeResponseAsync(claudeResponse, heroSnapshot, executionMessageId);
            if (sessionMessage is not null)
            {
                yield return sessionMessage;
            }
        }
    }

    /// <summary>
    /// 将单个 Executor 响应推入聚合器，并把聚合后的响应映射为 SessionMessage。
    /// </summary>
    private async IAsyncEnumerable<SessionMessage> MapExecutorResponseBatchAsync(
        ExecutorResponse response,
        string providerName,
        string? modelName,
        string? debugPlatform,
        MessageHeroSnapshotDto? heroSnapshot,
        string? executionMessageId,
        ExecutorStreamingResponseAggregator aggregator,
        HashSet<string> emittedToolEventKeys,
        ExecutorToolWindowTracker toolWindowTracker)
    {
        // The flag is true only when the provider name equals "GitHubCopilot" ignoring case and
        // the response carries CopilotSourceTracked. For any other provider it is false.
        var copilotSourceTracked = string.Equals(providerName, "GitHubCopilot", StringComparison.OrdinalIgnoreCase)
                                   && response.CopilotSourceTracked;

        // One pushed response can come out as zero, one or several aggregated responses.
        foreach (var aggregatedResponse in aggregator.Push(response, copilotSourceTracked))
        {
            // 检查工具事件去重键
            if (aggregatedResponse.Type == ExecutorResponseType.ToolCall)
            {
                var dedupKey = BuildExecutorToolEventKey(aggregatedResponse);
                // HashSet.Add returns false for a key already present, so a tool call whose key
                // was seen earlier in this set is logged and not mapped.
                if (!emittedToolEventKeys.Add(dedupKey))
                {
                    _logger.LogDebug("Skipping duplicated executor tool event: {Key}", dedupKey);
                    continue;
                }
            }

            // SawTextDeltaInCurrentTurn is read here, before any reset below, so the mapping sees
            // the flag for the turn still in progress.
            var sessionMessage = await ProcessExecutorResponseAsync(
                aggregatedResponse,
                providerName, modelName, heroSnapshot, executionMessageId,
                toolWindowTracker,
                aggregator.SawTextDeltaInCurrentTurn);

            if (sessionMessage != null)
            {
                // The outbound stage is logged only when a message is actually produced.
                LogExecutorPipelineStage("outbound", _state.State.SessionId, providerName, aggregatedResponse.Type,
                    ExtractExecutorSubtype(aggregatedResponse, sessionMessage),
                    GetContentLengthFromSessionMessage(sessionMessage),
                    aggregator.SawTextDeltaInCurrentTurn);
                yield return sessionMessage;
            }

            // turn 结束时重置聚合器
            if (aggregatedResponse.Type is ExecutorResponseType.Completion or ExecutorResponseType.Completion
                && string.IsNullOrWhiteSpace(aggregatedResponse.ParentToolUseId))
            {
                aggregator.ResetTurnState();
            }
        }
    }
}
