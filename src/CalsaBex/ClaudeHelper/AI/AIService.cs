/*
 * Wraps an AI provider so each request first gets a language instruction added to its system
 * message. The provider call then runs under a token linked to the caller's, with an optional
 * configured timeout, and is timed. The single-shot and streaming paths both open a telemetry
 * activity and record one outcome with token usage. They then try to store per-execution
 * statistics keyed by the request's execution message id. Telemetry, the statistics store, the
 * shard resolver and IQuavazoService are each looked up optionally from the service provider at
 * call time, so a missing one never fails a request. Provider errors are recorded and rethrown,
 * while persistence errors are only logged.
 */
using System.Diagnostics;
using Orleans.Serialization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.AutoLoggerMessage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.DomainServices;
using CalsaBex.Telemetry;
using HeroExecutionStatistic = CalsaBex.DomainServices.HeroExecutionStatistic;
using IHeroExecutionStatisticsShardResolver = CalsaBex.DomainServices.IHeroExecutionStatisticsShardResolver;
using IHeroExecutionStatisticsStore = CalsaBex.DomainServices.IHeroExecutionStatisticsStore;
using IQuavazoService = CalsaBex.DomainServices.IQuavazoService;
namespace CalsaBex.ClaudeHelper.AI;

/// <summary>
/// Service for executing AI requests through configured providers.
/// </summary>
public class AIService : IAIService
{
    private readonly ILogger<AIService> _logger;
    /// <summary>
    /// Default provider, used by the overload without a provider argument, by streaming and by
    /// capability queries.
    /// </summary>
    private readonly IAIProvider _provider;
    private readonly IServiceProvider _serviceProvider;
    private readonly AIServiceSettings _settings;

    /// <summary>
    /// Initializes a new instance of <see cref="AIService"/>.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    /// <param name="provider">AI provider.</param>
    /// <param name="serviceProvider">Service provider for hero resolution.</param>
    /// <param name="settings">AI service configuration settings.</param>
    public AIService(ILogger<AIService> logger, IAIProvider provider, IServiceProvider serviceProvider, IOptions<AIServiceSettings> settings)
    {
        _logger = logger;
        _provider = provider;
        _serviceProvider = serviceProvider;
        // The options value is read once here, so later configuration changes do not reach this
        // instance.
        _settings = settings.Value;
    }

    /// <inheritdoc/>
    public async Task<AIResponse> ExecuteAsync(AIRequest request, CancellationToken cancellationToken = default)
    {
        return await ExecuteAsync(request, _provider, cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<AIResponse> ExecuteAsync(AIRequest request, IAIProvider provider, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(provider);

        _logger.LogInformation("Executing AI request with provider: {Provider}", provider.Name);

        var enrichedRequest = EnrichRequest(request);
        // Used as the completion time when the provider's response leaves CompletedAt unset.
        var startedAtUtc = DateTime.UtcNow;
        var stopwatch = Stopwatch.StartNew();
        var telemetry = ResolveTelemetry();
        var telemetryContext = CreateTelemetryContext(enrichedRequest, provider.Name, enrichedRequest.Model, "execute");
        using var activity = telemetry?.StartAiRequestActivity(telemetryContext);

        try
        {
            // Persistence below gets the caller's token rather than this one, so the configured
            // timeout bounds only the provider call.
            using var cts = CreateCancellationTokenSource(cancellationToken);
            var response = await provider.ExecuteAsync(enrichedRequest, cts.Token);
            stopwatch.Stop();
            // The response's model replaces the requested one in the recorded metric when the
            // provider reports it.
            telemetry?.RecordAiRequest(
                telemetryContext with { Model = response.Model ?? telemetryContext.Model },
                stopwatch.Elapsed,
                ToTelemetryUsage(response.Usage),
                "success");
            // Exceptions from persistence are caught and logged inside this call, so a successful
            // response is still returned.
            await TryPersistStatisticsAsync(
                enrichedRequest,
                provider.Name,
                response.ToolCalls.Count,
                response.Usage,
                ResolveCompletedAtUtc(response.CompletedAt, startedAtUtc),
                stopwatch.ElapsedMilliseconds,
                cancellationToken);
            return response;
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            // The failure path records no usage. A timeout from the linked token is labelled
            // "cancelled" when it surfaces as an OperationCanceledException.
            telemetry?.RecordAiRequest(
                telemetryContext,
                stopwatch.Elapsed,
                usage: null,
                outcome: ex is OperationCanceledException ? "cancelled" : "failure",
                errorType: CalsaBexTelemetryTagNormalizer.NormalizeErrorType(ex));
            _logger.LogError(ex, "Error executing AI request");
            throw;
        }
    }

    /// <inheritdoc/>
    public async IAsyncEnumerable<AIStreamingChunk> StreamAsync(
        AIRequest request,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Streaming has no provider overload and always goes through the default provider.
        _logger.LogInformation("Executing streaming AI request with provider: {Provider}", _provider.Name);

        var enrichedRequest = EnrichRequest(request);
        var startedAtUtc = DateTime.UtcNow;
        var stopwatch = Stopwatch.StartNew();
        // Deltas for one tool call can arrive across many chunks, so distinct keys are counted
        // instead of deltas.
        var usedToolCallKeys = new HashSet<string>(StringComparer.Ordinal);
        var anonymousToolCallIndex = 0;
        // Each usage chunk overwrites the previous one, so only the last reported usage is kept;
        // it stays empty if none arrives.
        var latestUsage = new TokenUsage();
        var completedAtUtc = startedAtUtc;
        var completed = false;
        var completionState = "success";
        string? completionErrorType = null;
        var telemetry = ResolveTelemetry();
        var telemetryContext = CreateTelemetryContext(enrichedRequest, _provider.Name, enrichedRequest.Model, "stream");
        using var activity = telemetry?.StartAiRequestActivity(telemetryContext);

        // The token source lives as long as the iterator, so it stays valid until the consumer
        // finishes or disposes the enumeration.
        using var cts = CreateCancellationTokenSource(cancellationToken);
        var enumerator = _provider.StreamAsync(enrichedRequest, cts.Token).GetAsyncEnumerator(cts.Token);

        try
        {
            while (true)
            {
                AIStreamingChunk? chunk;

                // Keep the try scope narrow so a downstream consumer Break/Throw cannot be converted into a yield-in-catch error.
                try
                {
                    if (!await enumerator.MoveNextAsync())
                    {
                        break;
                    }

                    chunk = enumerator.Current;
                }
                catch (Exception ex)
                {
                    // A provider failure mid-stream records telemetry and rethrows, and no
                    // statistics are stored for it.
                    stopwatch.Stop();
                    telemetry?.RecordAiRequest(
                        telemetryContext,
                        stopwatch.Elapsed,
                        usage: null,
                        outcome: ex is OperationCanceledException ? "cancelled" : "failure",
                        errorType: CalsaBexTelemetryTagNormalizer.NormalizeErrorType(ex));
                    throw;
                }

                if (chunk.ToolCallDelta != null)
                {
                    // Passed by ref so the anonymous counter keeps advancing across chunks.
                    usedToolCallKeys.Add(GetToolCallKey(chunk.ToolCallDelta, ref anonymousToolCallIndex));
                }

                if (chunk.Usage != null)
                {
                    latestUsage = chunk.Usage;
                }

                // An error chunk also counts as completion, but the loop keeps reading; if several
                // such chunks arrive, the last sets the state and time.
                if (chunk.IsComplete || chunk.Type == StreamingChunkType.Error)
                {
                    completed = true;
                    completionState = chunk.Type == StreamingChunkType.Error ? "failure" : "success";
                    completionErrorType = chunk.Type == StreamingChunkType.Error
                        ? CalsaBexTelemetryTagNormalizer.NormalizeErrorType(exception: null, explicitType: chunk.ErrorMessage)
                        : null;
                    completedAtUtc = DateTime.UtcNow;
                }

                // If the consumer stops early, the code after the loop never runs, so neither
                // telemetry nor statistics are recorded; only the finally block executes.
                yield return chunk;
            }

            stopwatch.Stop();
            // A stream that ends without a completion or error chunk is reported as a failure of
            // type "incomplete_stream".
            if (!completed)
            {
                completionState = "failure";
                completionErrorType = "incomplete_stream";
            }

            // Usage is attached only when the stream completed successfully.
            telemetry?.RecordAiRequest(
                telemetryContext,
                stopwatch.Elapsed,
                completed && completionState == "success" ? ToTelemetryUsage(latestUsage) : null,
                completionState,
                completionErrorType);

            // Runs for completed, errored and incomplete streams alike, using whatever usage was
            // last seen.
            await TryPersistStatisticsAsync(
                enrichedRequest,
                _provider.Name,
                usedToolCallKeys.Count,
                latestUsage,
                completedAtUtc,
                stopwatch.ElapsedMilliseconds,
                cancellationToken);
        }
        finally
        {
            if (enumerator is not null)
            {
                // Disposes the provider's enumerator whether the loop ended normally, threw, or
                // the consumer stopped early.
                await enumerator.DisposeAsync();
            }
        }
    }

    /// <inheritdoc/>
    public Task<ProviderCapabilities> GetCapabilitiesAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Getting capabilities for provider: {Provider}", _provider.Name);
        // Returns the default provider's Capabilities as an already-completed task.
        return Task.FromResult(_provider.Capabilities);
    }

    /// <summary>
    /// Enriches AI request with language constraint from preferences.
    /// </summary>
    /// <param name="request">Original AI request.</param>
    /// <returns>Enriched AI request with language constraint if a language preference is set.</returns>
    private AIRequest EnrichRequest(AIRequest request)
    {
        // Add language instruction if a preference is set
        if (!string.IsNullOrEmpty(request.LanguagePreference) &&
            request.LanguagePreference != "follow")
        {
            // For example, "zh-CN" with the system message "Be brief" gives the Chinese
            // instruction, a blank line, then "Be brief". Empty or "follow" preferences leave the
            // request untouched.
            var languageInstruction = GetLanguageInstruction(request.LanguagePreference);
            var systemMessage = string.IsNullOrEmpty(request.SystemMessage)
                ? languageInstruction
                : $"{languageInstruction}\n\n{request.SystemMessage}";

            // Produces a modified copy, so the caller's request object keeps its original system
            // message.
            request = request with { SystemMessage = systemMessage };

            _logger.LogInformation(
                "Added language constraint to AI request: {Language}",
                request.LanguagePreference);
        }

        return request;
    }

    private static string GetLanguageInstruction(string languagePreference)
    {
        // Matching ignores case, so "EN-US" hits the English branch. Any other value, such as
        // "fr-FR", is inserted verbatim by the default branch.
        return languagePreference.ToLowerInvariant() switch
        {
            "zh-cn" => "Output language: Simplified Chinese (简体中文). All generated content must be in Chinese.",
            "en-us" => "Output language: English (US). All generated content must be in English.",
            _ => $"Output language: {languagePreference}. All generated content must be in this language.",
        };
    }

    /// <summary>
    /// Creates a linked cancellation token source with optional timeout.
    /// </summary>
    /// <param name="parentCancellationToken">Parent cancellation token.</param>
    /// <returns>Configured <see cref="CancellationTokenSource"/>.</returns>
    private CancellationTokenSource CreateCancellationTokenSource(CancellationToken parentCancellationToken)
    {
        // A value of zero or less means no timeout. For example, 30 cancels the token after 30
        // seconds unless the parent cancels first. Both branches return a linked source, so
        // disposing it never cancels the caller's token.
        if (_settings.RequestTimeoutSeconds > 0)
        {
            var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(parentCancellationToken);
            timeoutCts.CancelAfter(TimeSpan.FromSeconds(_settings.RequestTimeoutSeconds));
            return timeoutCts;
        }

        return CancellationTokenSource.CreateLinkedTokenSource(parentCancellationToken);
    }

    private async Task TryPersistStatisticsAsync(
        AIRequest request,
        string providerName,
        int toolCallCount,
        TokenUsage usage,
        DateTime completedAtUtc,
        long totalDurationMs,
        CancellationToken cancellationToken)
    {
        // Without an execution message id there is nothing to key the statistics by, so nothing is
        // stored.
        if (string.IsNullOrWhiteSpace(request.ExecutionMessageId))
        {
            return;
        }

        var quavazoService = _serviceProvider.GetService<IQuavazoService>();
        var statisticsStore = _serviceProvider.GetService<IHeroExecutionStatisticsStore>();
        // At least one sink must be registered; each one is optional on its own.
        if (statisticsStore is null && quavazoService is null)
        {
            return;
        }

        var shardResolver = _serviceProvider.GetService<IHeroExecutionStatisticsShardResolver>();
        // Defaults to shard 0 without a resolver; here the index only appears in the error log.
        var shardIndex = shardResolver?.ResolveShardIndex(request.HeroId) ?? 0;
        // The start time is derived backwards: a completion time T with 1500 ms gives T minus 1.5
        // s. Negative durations are clamped to zero.
        var createdAtUtc = completedAtUtc.AddMilliseconds(-Math.Max(0L, totalDurationMs));
        var statistic = new HeroExecutionStatistic
        {
            ExecutionMessageId = request.ExecutionMessageId,
            HeroId = request.HeroId,
            ToolCallCount = toolCallCount,
            InputTokens = usage.PromptTokens,
            CacheInputTokens = usage.CachedPromptTokens,
            OutputTokens = usage.CompletionTokens,
            CacheOutputTokens = usage.CachedCompletionTokens,
            TotalDurationMs = Math.Max(0L, totalDurationMs),
            Provider = providerName,
            Model = request.Model,
            CreatedAtUtc = createdAtUtc,
            CompletedAtUtc = completedAtUtc,
        };

        try
        {
            // The store is written before IQuavazoService is called, and both share one try, so a
            // store failure skips the second call.
            if (statisticsStore is not null)
            {
                await statisticsStore.SaveAsync(statistic, cancellationToken);
            }

            if (quavazoService is not null)
            {
                await quavazoService.AddFromExecutionAsync(
                    request.ExecutionMessageId,
                    request.HeroId,
                    statistic.TotalTokens,
                    completedAtUtc,
                    cancellationToken);
            }
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation of the caller's token, is logged with the
            // shard index and swallowed.
            _logger.LogError(
                ex,
                "Failed to persist hero execution statistics. ExecutionMessageId={ExecutionMessageId}, HeroId={HeroId}, ShardIndex={ShardIndex}",
                request.ExecutionMessageId,
                request.HeroId,
                shardIndex);
        }
    }

    private static DateTime ResolveCompletedAtUtc(DateTimeOffset completedAt, DateTime fallbackUtc)
    {
        // A default DateTimeOffset is treated as "not reported" and replaced by the fallback.
        return completedAt == default
            ? fallbackUtc
            : completedAt.UtcDateTime;
    }

    private static string GetToolCallKey(AIToolCallDelta toolCallDelta, ref int anonymousToolCallIndex)
    {
        // A provider id wins, so repeated deltas carrying the same id collapse into one counted
        // call.
        if (!string.IsNullOrWhiteSpace(toolCallDelta.Id))
        {
            return toolCallDelta.Id;
        }

        if (toolCallDelta.Timestamp.HasValue)
        {
            // The round-trip "O" format keeps the timestamp exact, so deltas differing only in
            // time stay distinct.
            return $"{toolCallDelta.Name}|{toolCallDelta.Arguments}|{toolCallDelta.Timestamp.Value:O}";
        }

        // Each delta with neither id nor timestamp gets a fresh key, such as "x|args|anonymous-1"
        // and then "-2", so it counts as a separate call.
        anonymousToolCallIndex++;
        return $"{toolCallDelta.Name}|{toolCallDelta.Arguments}|anonymous-{anonymousToolCallIndex}";
    }

    private CalsaBexAIAgentTelemetry? ResolveTelemetry()
    {
        // Returns null when telemetry is not registered; every caller uses null-conditional calls
        // for that case.
        return _serviceProvider.GetService<CalsaBexAIAgentTelemetry>();
    }

    private static AITelemetryContext CreateTelemetryContext(
        AIRequest request,
        string providerName,
        string? modelName,
        string defaultOperation)
    {
        // A request's OperationName overrides the "execute" or "stream" default. The fifth context
        // value is always null here.
        return new AITelemetryContext(
            providerName,
            modelName,
            request.OperationName ?? defaultOperation,
            request.ProjectId,
            null,
            request.UserId);
    }

    private static TokenTelemetryUsage? ToTelemetryUsage(TokenUsage usage)
    {
        // Always returns a new object, even when every count is zero.
        return new TokenTelemetryUsage(
            usage.PromptTokens,
            usage.CachedPromptTokens,
            usage.CompletionTokens,
            usage.CachedCompletionTokens);
    }
}
