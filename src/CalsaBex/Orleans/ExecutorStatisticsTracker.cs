/*
 * Accumulates statistics for one executor stream and reports them when the stream is done. Observe
 * is called for each chunk: it collects distinct tool-call keys, keeps the latest token usage and
 * notes when a completion or error chunk arrives. PersistAsync runs afterwards and records a
 * telemetry request if telemetry is registered. It then writes a HeroExecutionStatistic, adds
 * tokens through the quavazo service, bumps global token counters and records a timeline event,
 * but only when an execution message id, at least one store and a terminal chunk are all present.
 * Failures during that persistence are logged as warnings and not rethrown.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.DomainServices;
using CalsaBex.Telemetry;
using OrleansModel = global::Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// 跟踪单次执行的 token 与工具调用统计。
/// </summary>
internal sealed class ExecutorStatisticsTracker
{
    private readonly CalsaBex.ClaudeHelper.AI.Models.AIRequest _request;
    private readonly string? _providerName;
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger _logger;
    /// <summary>
    /// Distinct tool-call keys built by GetToolCallKey; the set's count becomes ToolCallCount.
    /// </summary>
    private readonly HashSet<string> _toolCallKeys;
    /// <summary>
    /// Numbers tool calls that have neither an id nor a timestamp, so each one gets its own key.
    /// </summary>
    private int _anonymousToolCallIndex;
    /// <summary>
    /// Replaced by each chunk that carries usage, so the last reported usage is persisted; values
    /// are never summed.
    /// </summary>
    private TokenUsage _usage;
    private readonly CalsaBexAIAgentTelemetry? _telemetry;
    private readonly DateTime _startedAtUtc;
    private DateTime _completedAtUtc;
    private bool _hasTerminalChunk;
    private bool _endedWithError;
    private string? _terminalErrorMessage;

    /// <summary>
    /// 初始化执行统计追踪器。
    /// </summary>
    public ExecutorStatisticsTracker(
        CalsaBex.ClaudeHelper.AI.Models.AIRequest request,
        string? providerName,
        IServiceProvider serviceProvider,
        ILogger logger)
    {
        _request = request;
        _providerName = providerName;
        _serviceProvider = serviceProvider;
        _logger = logger;
        _toolCallKeys = new HashSet<string>(StringComparer.Ordinal);
        _usage = new TokenUsage();
        _telemetry = _serviceProvider.GetService<CalsaBexAIAgentTelemetry>();
        _startedAtUtc = DateTime.UtcNow;
        // Starts equal to the construction time and moves only when a terminal chunk is observed,
        // so a stream without one reports an elapsed time of about zero.
        _completedAtUtc = DateTime.UtcNow;
    }

    /// <summary>
    /// 记录流式事件中的统计信息。
    /// </summary>
    public void Observe(AIStreamingChunk chunk)
    {
        if (chunk.ToolCallDelta is not null)
        {
            // The index is passed by ref so that the counter advances across calls for anonymous
            // deltas.
            _toolCallKeys.Add(GetToolCallKey(chunk.ToolCallDelta, ref _anonymousToolCallIndex));
        }

        if (chunk.Usage is not null)
        {
            _usage = chunk.Usage;
        }

        // A later terminal chunk overwrites the outcome, error message and completion time set by
        // an earlier one.
        if (chunk.IsComplete || chunk.Type == StreamingChunkType.Error)
        {
            _hasTerminalChunk = true;
            _endedWithError = chunk.Type == StreamingChunkType.Error;
            _terminalErrorMessage = chunk.Type == StreamingChunkType.Error ? chunk.ErrorMessage : null;
            _completedAtUtc = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// 如果存在业务主键，则按 executionMessageId 持久化执行统计。
    /// </summary>
    [SuppressMessage("AI", "MEAI035:AIExecutorStatistics.ToolCallCount is experimental in this release", Justification = "This internal persistence layer intentionally maps the experimental tool-call statistic from the upstream executor contract.")]
    public async Task PersistAsync(CancellationToken cancellationToken)
    {
        var elapsed = _completedAtUtc - _startedAtUtc;

        if (_hasTerminalChunk)
        {
            // On error, usage is left out and the error type is derived from the message alone.
            _telemetry?.RecordAiRequest(
                CreateTelemetryContext(),
                elapsed,
                _endedWithError ? null : CreateTelemetryUsage(),
                _endedWithError ? "failure" : "success",
                _endedWithError ? CalsaBexTelemetryTagNormalizer.NormalizeErrorType(null, _terminalErrorMessage) : null);
        }
        else
        {
            // A stream that never produced a completion or error chunk is reported as a failure
            // tagged "incomplete_stream".
            _telemetry?.RecordAiRequest(
                CreateTelemetryContext(),
                elapsed,
                (TokenTelemetryUsage?)null,
                "failure",
                "incomplete_stream");
        }

        var executionMessageId = NormalizeCorrelationField(_request.ExecutionMessageId);
        // Telemetry has already been recorded at this point, even when persistence is skipped
        // below.
        if (executionMessageId is null)
        {
            _logger.LogWarning(
                "Skipping executor hero statistics because execution correlation is missing. Provider={Provider}, HeroId={HeroId}",
                _providerName,
                _request.HeroId);
            return;
        }

        var quavazoService = _serviceProvider.GetService<IQuavazoService>();
        var statisticsStore = _serviceProvider.GetService<IHeroExecutionStatisticsStore>();
        // With neither store registered, the counters and timeline event below are skipped as
        // well, and no warning is logged.
        if (statisticsStore is null && quavazoService is null)
        {
            return;
        }

        if (!_hasTerminalChunk)
        {
            _logger.LogWarning(
                "Skipping executor hero statistics because the stream ended without a terminal chunk. Provider={Provider}, ExecutionMessageId={ExecutionMessageId}, HeroId={HeroId}",
                _providerName,
                executionMessageId,
                _request.HeroId);
            return;
        }

        var heroId = NormalizeCorrelationField(_request.HeroId);

        // Negative durations are clamped to zero, and the cast drops fractions, so 12.9 ms is
        // stored as 12.
        var totalDurationMs = Math.Max(0L, (long)elapsed.TotalMilliseconds);

        var statistic = new HeroExecutionStatistic
        {
            ExecutionMessageId = executionMessageId,
            HeroId = heroId,
            ToolCallCount = _toolCallKeys.Count,
            InputTokens = _usage.PromptTokens,
            CacheInputTokens = _usage.CachedPromptTokens,
            OutputTokens = _usage.CompletionTokens,
            CacheOutputTokens = _usage.CachedCompletionTokens,
            TotalDurationMs = totalDurationMs,
            Provider = _providerName,
            Model = _request.Model,
            CreatedAtUtc = _startedAtUtc,
            CompletedAtUtc = _completedAtUtc
        };

        // The steps run in order, and the first exception skips all later ones, for example the
        // counters when SaveAsync fails.
        try
        {
            if (statisticsStore is not null)
            {
                await statisticsStore.SaveAsync(statistic, cancellationToken);
            }

            if (quavazoService is not null)
            {
                await quavazoService.AddFromExecutionAsync(
                    executionMessageId,
                    heroId,
                    statistic.TotalTokens,
                    _completedAtUtc,
                    cancellationToken);
            }

            var grainFactory = _serviceProvider.GetService<OrleansModel.IGrainFactory>();
            if (grainFactory is not null)
            {
                // Each counter is incremented only for a positive value and carries a dedupe key
                // built from the execution id, for example "token-input:abc" for execution id
                // "abc".
                if (statistic.InputTokens > 0)
                {
                    await grainFactory.GetGlobalCounterGrain().IncrementAsync(SystemHistoryFactory.CreateCounterMutation(
                        "tokenInputTotal",
                        statistic.InputTokens,
                        dedupeKey: "token-input:" + executionMessageId,
                        occurredAtUtc: _completedAtUtc));
                }

                if (statistic.CacheInputTokens > 0)
                {
                    await grainFactory.GetGlobalCounterGrain().IncrementAsync(SystemHistoryFactory.CreateCounterMutation(
                        "tokenCachedInputTotal",
                        statistic.CacheInputTokens,
                        dedupeKey: "token-cached-input:" + executionMessageId,
                        occurredAtUtc: _completedAtUtc));
                }

                if (statistic.OutputTokens > 0)
                {
                    await grainFactory.GetGlobalCounterGrain().IncrementAsync(SystemHistoryFactory.CreateCounterMutation(
                        "tokenOutputTotal",
                        statistic.OutputTokens,
                        dedupeKey: "token-output:" + executionMessageId,
                        occurredAtUtc: _completedAtUtc));
                }

                if (statistic.CacheOutputTokens > 0)
                {
                    await grainFactory.GetGlobalCounterGrain().IncrementAsync(SystemHistoryFactory.CreateCounterMutation(
                        "tokenCachedOutputTotal",
                        statistic.CacheOutputTokens,
                        dedupeKey: "token-cached-output:" + executionMessageId,
                        occurredAtUtc: _completedAtUtc));
                }

                // The event key combines the execution id and the outcome, for example
                // "agent:abc:failed" when the stream ended with an error.
                await grainFactory.GetHistoricalTimelineGrain().RecordAsync(SystemHistoryFactory.CreateTimelineEvent(
                    "agent",
                    executionMessageId,
                    _endedWithError ? "agent.failed" : "agent.completed",
                    $"agent:{executionMessageId}:{(_endedWithError ? "failed" : "completed")}",
                    new
                    {
                        Provider = _providerName,
                        ProviderName = _providerName,
                        HeroId = heroId,
                        Model = _request.Model,
                        OperationName = _request.OperationName,
                        Status = _endedWithError ? "failed" : "completed",
                        Error = _terminalErrorMessage,
                        ToolCallCount = _toolCallKeys.Count,
                        statistic.InputTokens,
                        statistic.CacheInputTokens,
                        statistic.OutputTokens,
                        statistic.CacheOutputTokens,
                        statistic.TotalDurationMs
                    },
                    _completedAtUtc,
                    projectId: NormalizeCorrelationField(_request.ProjectId),
                    source: "executor-statistics",
                    correlationId: executionMessageId));
            }
        }
        catch (Exception ex)
        {
            // Persistence errors, including cancellation, are logged here and swallowed, so the
            // caller never sees them.
            _logger.LogWarning(
                ex,
                "Failed to persist executor hero statistics. Provider={Provider}, ExecutionMessageId={ExecutionMessageId}, HeroId={HeroId}",
                _providerName,
                executionMessageId,
                heroId);
        }
    }

    private static string? NormalizeCorrelationField(string? value)
    {
        // Blank or whitespace-only values become null, and other values are trimmed, so "  abc "
        // becomes "abc".
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// 工具调用去重键：有 ID 用 ID，没有 ID 但有时间戳则用时间戳，两者都没有则退化为名称+参数+调用顺序的稳定键。
    /// </summary>
    private static string GetToolCallKey(AIToolCallDelta toolCallDelta, ref int anonymousToolCallIndex)
    {
        // A non-blank id is used as the key, so repeated deltas for the same call count once.
        if (!string.IsNullOrWhiteSpace(toolCallDelta.Id))
        {
            return toolCallDelta.Id;
        }
        if (toolCallDelta.Timestamp.HasValue)
        {
            // The "O" round-trip format keeps the full timestamp precision, so deltas with the
            // same name and arguments but different times stay distinct.
            return $"{toolCallDelta.Name}|{toolCallDelta.Arguments}|{toolCallDelta.Timestamp.Value:O}";
        }
        // Two anonymous deltas named "read" with arguments "x" become "read|x|anonymous-1" and
        // "read|x|anonymous-2", so they count as two calls.
        anonymousToolCallIndex = anonymousToolCallIndex + 1;
        return $"{toolCallDelta.Name}|{toolCallDelta.Arguments}|anonymous-{anonymousToolCallIndex}";
    }

    private AITelemetryContext CreateTelemetryContext()
    {
        // When the request has no operation name, "executor_stream" is used.
        return new AITelemetryContext(
            Provider: _providerName,
            Model: _request.Model,
            Operation: _request.OperationName ?? "executor_stream",
            ProjectId: _request.ProjectId,
            UserId: _request.UserId);
    }

    private TokenTelemetryUsage CreateTelemetryUsage()
    {
        return new TokenTelemetryUsage(
            _usage.PromptTokens,
            _usage.CachedPromptTokens,
            _usage.CompletionTokens,
            _usage.CachedCompletionTokens);
    }
}
