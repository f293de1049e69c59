using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AcpImp;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Mappers;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.Models;
using TallaTia.Libs.Providers.Runtime;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Hermes over ACP: each request opens a Hermes session through the adapter, sends the prompt,
/// streams the session updates as chunks and ends with the merged final text and usage.
/// </summary>
public sealed class HermesCliProvider : IAIProvider
{
    private readonly ILogger<HermesCliProvider> _logger;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ProviderConfiguration _config;
    private readonly HermesPlatformConfiguration _platformConfiguration;
    private readonly IAcpToAIResponseMapper _mapper;
    private readonly ICliProcessOwnershipTracker? _processOwnershipTracker;

    public HermesCliProvider(
        ILogger<HermesCliProvider> logger,
        ILoggerFactory loggerFactory,
        IOptions<ProviderConfiguration> config,
        IOptions<PlatformConfigurationOptions> platformOptions,
        IAcpToAIResponseMapper? mapper = null,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        _config = config?.Value ?? throw new ArgumentNullException(nameof(config));
        _platformConfiguration = platformOptions?.Value?.HermesCli ?? new HermesPlatformConfiguration();
        // A non-blank ExecutablePath in the provider config takes precedence over the platform one
        // and is trimmed first.
        if (!string.IsNullOrWhiteSpace(_config.ExecutablePath))
        {
            _platformConfiguration.ExecutablePath = _config.ExecutablePath.Trim();
        }

        _mapper = mapper ?? new AcpToAIResponseMapper();
        _processOwnershipTracker = processOwnershipTracker;
    }

    public string Name => AIProviderType.HermesCli.ToStringValue();

    public bool SupportsStreaming => true;

    public ProviderCapabilities Capabilities { get; } = new()
    {
        SupportsStreaming = true,
        SupportsTools = true,
        SupportsSystemMessages = true,
    };

    /// <summary>
    /// Drains StreamAsync into one response. Deltas accumulate, and the completion chunk replaces
    /// them with the merged text. An error leaves the text gathered so far and sets
    /// FinishReason.Unknown.
    /// </summary>
    public async Task<AIResponse> ExecuteAsync(AIRequest request, CancellationToken cancellationToken = default)
    {
        var content = new StringBuilder();
        TokenUsage? usage = null;
        var finishReason = FinishReason.Stop;
        await foreach (var chunk in StreamAsync(request, cancellationToken))
        {
            // Error is tested before IsComplete because the error chunk is also marked complete.
            // Its empty content therefore never clears the gathered text.
            if (chunk.Type == StreamingChunkType.Error)
            {
                finishReason = FinishReason.Unknown;
            }
            else if (chunk.IsComplete)
            {
                // The completion carries the merged final text.
                content.Clear().Append(chunk.Content);
            }
            else if (chunk.Type == StreamingChunkType.ContentDelta)
            {
                content.Append(chunk.Content);
            }

            // A later usage replaces an earlier one; chunks without usage keep the last value.
            usage = chunk.Usage ?? usage;
        }

        return new AIResponse
        {
            Content = AIResultContentSanitizer.SanitizeResultContent(content.ToString()),
            FinishReason = finishReason,
            Provider = Name,
            Model = request.Model ?? _config.Model,
            Usage = usage ?? new TokenUsage(),
        };
    }

    /// <summary>
    /// The embedded prompt goes before the request's command prompt, with a blank line between, and
    /// the result is trimmed. With embedded "A" and CommandPrompt "B" this gives "A", two newlines,
    /// "B". With a null CommandPrompt it gives just "A".
    /// </summary>
    public IAsyncEnumerable<AIStreamingChunk> SendMessageAsync(
        AIRequest request,
        string? embeddedCommandPrompt = null,
        CancellationToken cancellationToken = default)
        => StreamAsync(
            string.IsNullOrWhiteSpace(embeddedCommandPrompt)
                ? request
                : request with { CommandPrompt = $"{embeddedCommandPrompt}{Environment.NewLine}{Environment.NewLine}{request.CommandPrompt}".Trim() },
            cancellationToken);

    public async IAsyncEnumerable<AIStreamingChunk> StreamAsync(
        AIRequest request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Each call opens its own Hermes session. await using disposes the adapter when
        // enumeration ends, including when the caller stops early.
        await using var adapter = await HermesAcpSessionAdapter.CreateAsync(
            _platformConfiguration,
            request.WorkingDirectory ?? _config.WorkingDirectory,
            _loggerFactory,
            cancellationToken,
            _processOwnershipTracker);

        var prompt = string.IsNullOrWhiteSpace(request.CommandPrompt)
            ? request.Prompt
            : $"{request.CommandPrompt}{Environment.NewLine}{Environment.NewLine}{request.Prompt}";
        // Linked so that caller cancellation also stops the update stream, while the prompt
        // continuation can stop it alone.
        using var updatesCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The prompt is sent before updates are read, and it runs while they are drained. It uses
        // the caller's token, not the linked one.
        var promptTask = adapter.Session.SendPromptAsync(prompt, cancellationToken);
        // A turn that ends other than by end_turn raises no completion update; the update stream
        // is stopped once the prompt has answered.
        _ = promptTask.ContinueWith(
            task =>
            {
                // The || order matters: task.Result is read only after faulted and cancelled tasks
                // are ruled out.
                if (task.IsFaulted || task.IsCanceled || task.Result.StopReason != StopReason.EndTurn)
                {
                    updatesCancellation.Cancel();
                }
            },
            TaskScheduler.Default);

        var streamed = new StringBuilder();
        var updates = adapter.Session.ReceiveUpdatesAsync(updatesCancellation.Token).GetAsyncEnumerator(updatesCancellation.Token);
        try
        {
            while (true)
            {
                bool hasNext;
                try
                {
                    hasNext = await updates.MoveNextAsync();
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // The prompt-complete update ends the loop and is not yielded.
                if (!hasNext || _mapper.IsPromptComplete(updates.Current))
                {
                    break;
                }

                if (_mapper.TryConvertToStreamingChunk(updates.Current, out var chunk) && chunk is not null)
                {
                    // Only delta text counts toward the streamed text later merged with the prompt
                    // result.
                    if (chunk.Type == StreamingChunkType.ContentDelta)
                    {
                        streamed.Append(chunk.Content);
                    }

                    yield return chunk;
                }
            }
        }
        finally
        {
            // In finally so the enumerator is released even when the consumer abandons the stream
            // mid-loop.
            await updates.DisposeAsync();
        }

        PromptResponse response;
        string? failure = null;
        try
        {
            // Awaited only after the updates, so the final chunk always follows every streamed
            // chunk. Cancellation propagates instead of becoming an error chunk.
            response = await promptTask;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger.LogWarning(exception, "Hermes prompt failed");
            // response is never read on this path; the error branch below ends the stream first.
            response = null!;
            failure = exception.Message;
        }

        if (failure is not null)
        {
            // A failed prompt ends the stream with one complete Error chunk carrying the message,
            // with no usage and no session id.
            yield return new AIStreamingChunk
            {
                Content = string.Empty,
                Type = StreamingChunkType.Error,
                ErrorMessage = failure,
                IsComplete = true,
            };
            yield break;
        }

        // The last chunk is Metadata, marked complete. It merges the streamed text with the prompt
        // result's text and carries usage and the session id.
        yield return new AIStreamingChunk
        {
            Content = HermesPromptAggregator.MergeFinalText(streamed.ToString(), HermesPromptAggregator.ExtractPromptText(response)),
            Type = StreamingChunkType.Metadata,
            IsComplete = true,
            Usage = HermesPromptAggregator.ExtractUsage(response.Meta),
            ProviderSessionId = adapter.Session.SessionId,
        };
    }

    /// <summary>
    /// Success means only that a session adapter could be created; no prompt is sent. The elapsed
    /// time is read before the adapter is disposed, so disposal is not counted.
    /// </summary>
    public async Task<ProviderTestResult> PingAsync(CancellationToken cancellationToken = default)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            await using var adapter = await HermesAcpSessionAdapter.CreateAsync(_platformConfiguration, _config.WorkingDirectory, _loggerFactory, cancellationToken, _processOwnershipTracker);
            return new ProviderTestResult { ProviderName = Name, Success = true, ResponseTimeMs = stopwatch.ElapsedMilliseconds };
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return new ProviderTestResult { ProviderName = Name, Success = false, ResponseTimeMs = stopwatch.ElapsedMilliseconds, ErrorMessage = exception.Message };
        }
    }
}
