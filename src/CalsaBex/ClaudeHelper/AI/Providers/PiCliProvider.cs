/*
 * Adapts a Pi command-line agent to the provider interface: each request becomes a flat text
 * prompt plus PiOptions, runs through the injected CLI provider, and the JSON events it returns
 * are translated into streaming chunks. StreamCoreAsync is the single path behind ExecuteAsync,
 * StreamAsync and SendMessageAsync, and ExecuteAsync folds those chunks into one response.
 * Settings are read from the request options first and from the configuration settings second, and
 * the configuration keys are checked against a fixed list on every run. Session ids that Pi
 * reports are remembered per CessionId in an instance-wide dictionary, so later requests with the
 * same CessionId resume that session. Pinging, version lookup and streaming each run inside a
 * runtime environment scope that is held for the whole call.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Core.Transport;
using TallaTia.Libs.Imaging;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.Pi;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.BuiltInSkills;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Mappers;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using AIProviderType = CalsaBex.Models.AIProviderType;

namespace CalsaBex.ClaudeHelper.AI.Providers;

public sealed class PiCliProvider : IAIProvider, IVersionedAIProvider, IAsyncDisposable
{
    /// <summary>
    /// Only these keys may appear in the configuration settings; ValidateConfigurationOverrides
    /// throws on any other key, matched case-insensitively. Keys such as sessionId can therefore
    /// take effect only through request settings.
    /// </summary>
    private static readonly IReadOnlyList<string> SupportedSettingKeys = ["provider", "thinking", "sessionDirectory", "noSession", "disableAllTools", "disableBuiltinTools"];

    private readonly ILogger<PiCliProvider> _logger;
    private readonly ProviderConfiguration _config;
    private readonly ICliProvider<PiOptions> _provider;
    private readonly IRuntimeEnvironmentResolver? _runtimeEnvironmentResolver;
    private readonly AgentCliLocator _agentCliLocator;
    /// <summary>
    /// Maps a trimmed CessionId value to the last Pi session id seen for it. It lives for the
    /// lifetime of this instance and is shared by every stream, which is why it is a concurrent
    /// map. BuildOptions reads it and BindSession writes it.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _sessionBindings = new(StringComparer.Ordinal);
    private readonly IBuiltInSkillLaunchResolver? _builtInSkillLaunchResolver;
    private readonly IModelImagePreparer _imagePreparer;

    public PiCliProvider(
        ILogger<PiCliProvider> logger,
        IOptions<ProviderConfiguration> config,
        ICliProvider<PiOptions> provider,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null,
        IBuiltInSkillLaunchResolver? builtInSkillLaunchResolver = null,
        IModelImagePreparer? imagePreparer = null)
    {
        // The logger, config and CLI provider are required. The remaining dependencies are
        // optional: the locator and image preparer fall back to defaults, and the two resolvers
        // stay null and are skipped where they are used.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _config = config?.Value ?? throw new ArgumentNullException(nameof(config));
        _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        _runtimeEnvironmentResolver = runtimeEnvironmentResolver;
        _agentCliLocator = agentCliLocator ?? AgentCliLocator.Default;
        _builtInSkillLaunchResolver = builtInSkillLaunchResolver;
        _imagePreparer = imagePreparer ?? new ModelImagePreparer();

        // Capabilities are fixed when the instance is built and do not depend on the request or
        // the configuration.
        Capabilities = new ProviderCapabilities
        {
            SupportsStreaming = true,
            SupportsTools = true,
            SupportsSystemMessages = true,
            SupportsArtifacts = false,
            SupportsRunSteering = true
        };
    }

    public string Name => AIProviderType.PiCli.ToStringValue();

    public bool SupportsStreaming => true;

    public ProviderCapabilities Capabilities { get; }

    /// <summary>
    /// Runs the shared stream to its end and returns a single response. The text is the
    /// concatenation of every non-empty Content or ContentDelta chunk, run through the result
    /// sanitizer. Usage is the last usage that any chunk carried, and CompletedAt is the event
    /// timestamp of the last chunk. An Error chunk sets FinishReason to Unknown but does not throw,
    /// so the partial content is still returned.
    /// </summary>
    public async Task<AIResponse> ExecuteAsync(
        AIRequest request,
        CancellationToken cancellationToken = default)
    {
        var responseBuilder = new StringBuilder();
        var toolCalls = new Dictionary<string, AIToolCall>(StringComparer.Ordinal);
        var finishReason = FinishReason.Stop;
        var anonymousToolIndex = 0;
        var usage = new TokenUsage();
        var completedAt = DateTimeOffset.UtcNow;

        // Consumes the whole stream and folds it into one response; Content and ContentDelta
        // chunks are appended to form the response Content.
        await foreach (var chunk in StreamCoreAsync(request, null, cancellationToken))
        {
            if ((chunk.Type == StreamingChunkType.Content || chunk.Type == StreamingChunkType.ContentDelta)
                && HasMeaningfulChunkContent(chunk.Content))
            {
                _ = responseBuilder.Append(chunk.Content);
            }

            if (chunk.Usage != null)
            {
                usage = chunk.Usage;
            }

            completedAt = new DateTimeOffset(
                DateTime.SpecifyKind(chunk.EventTimestampUtc, DateTimeKind.Utc));

            // Tool call deltas are keyed by Id, so a later delta for the same Id replaces the
            // earlier entry and its Arguments. A delta with a blank Id gets a new synthetic key
            // each time, such as pi-tool-1 and then pi-tool-2, so those deltas are never merged.
            // Deltas without a name are ignored.
            if (chunk.ToolCallDelta is { Name.Length: > 0 } delta)
            {
                var toolId = !string.IsNullOrWhiteSpace(delta.Id)
                    ? delta.Id!
                    : $"pi-tool-{++anonymousToolIndex}";

                toolCalls[toolId] = new AIToolCall
                {
                    Id = toolId,
                    Name = delta.Name,
                    Arguments = delta.Arguments
                };
            }

            if (chunk.Type == StreamingChunkType.Error)
            {
                finishReason = FinishReason.Unknown;
            }
        }

        return new AIResponse
        {
            Content = AIResultContentSanitizer.SanitizeResultContent(responseBuilder.ToString()),
            ToolCalls = [.. toolCalls.Values],
            FinishReason = finishReason,
            Provider = Name,
            Model = ResolveModel(request),
            CompletedAt = completedAt,
            Usage = usage
        };
    }

    /// <summary>
    /// Passes the shared stream through unchanged, with no embedded command prompt.
    /// </summary>
    public async IAsyncEnumerable<AIStreamingChunk> StreamAsync(
        AIRequest request,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var chunk in StreamCoreAsync(request, null, cancellationToken).WithCancellation(cancellationToken))
        {
            yield return chunk;
        }
    }

    /// <summary>
    /// Same as StreamAsync, except that a non-blank embeddedCommandPrompt is placed in front of the
    /// request's own command prompt before the prompt text is built.
    /// </summary>
    public async IAsyncEnumerable<AIStreamingChunk> SendMessageAsync(
        AIRequest request,
        string? embeddedCommandPrompt = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var chunk in StreamCoreAsync(request, embeddedCommandPrompt, cancellationToken).WithCancellation(cancellationToken))
        {
            yield return chunk;
        }
    }

    /// <summary>
    /// Measures the wall-clock time of the CLI provider's ping. Any exception is logged and turned
    /// into a failed result that carries the exception message, so callers receive a result instead
    /// of an error.
    /// </summary>
    public async Task<ProviderTestResult> PingAsync(CancellationToken cancellationToken = default)
    {
        var stopwatch = Stopwatch.StartNew();
        await using var runtimeEnvironmentScope = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(
            _runtimeEnvironmentResolver,
            cancellationToken);

        try
        {
            var result = await _provider.PingAsync(cancellationToken);
            stopwatch.Stop();

            return new ProviderTestResult
            {
                ProviderName = Name,
                Success = result.Success,
                ResponseTimeMs = stopwatch.ElapsedMilliseconds,
                ErrorMessage = result.ErrorMessage,
                Timestamp = DateTimeOffset.UtcNow
            };
        }
        catch (Exception ex)
        {
            stopwatch.Stop();

            _logger.LogWarning(ex, "Pi ping failed.");

            return new ProviderTestResult
            {
                ProviderName = Name,
                Success = false,
                ResponseTimeMs = stopwatch.ElapsedMilliseconds,
                ErrorMessage = ex.Message,
                Timestamp = DateTimeOffset.UtcNow
            };
        }
    }

    /// <summary>
    /// Asks the CLI locator for the version of the same executable that streaming would launch,
    /// inside the pushed runtime environment. The result is null when the locator reports no
    /// version.
    /// </summary>
    public async Task<string?> GetVersionAsync(CancellationToken cancellationToken = default)
    {
        await using var runtimeEnvironmentScope = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(
            _runtimeEnvironmentResolver,
            cancellationToken);

        var result = await _agentCliLocator.DiscoverAsync(
            AIProviderType.PiCli,
            ResolveExecutablePath(),
            AgentCliRuntimeEnvironmentScope.CurrentEnvironment,
            cancellationToken);
        return result.Version;
    }

    /// <summary>
    /// Disposing this provider also disposes the injected CLI provider, so this instance owns it.
    /// </summary>
    public ValueTask DisposeAsync()
        => _provider.DisposeAsync();

    /// <summary>
    /// The steps run in this order: build the request and options, start the CLI, translate each
    /// event, then finish. Within the loop, the order of the checks matters. UI requests are
    /// handled before anything else. Usage, timestamp and session id are then read from every other
    /// event. Lifecycle events are absorbed into the debug context and are not forwarded. A failure
    /// ends the stream. Events that match no branch are dropped silently.
    /// </summary>
    private async IAsyncEnumerable<AIStreamingChunk> StreamCoreAsync(
        AIRequest request,
        string? embeddedCommandPrompt,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        // The environment scope is disposed only when enumeration ends or is abandoned, so it
        // covers the whole CLI run and not just its start.
        await using var runtimeEnvironmentScope = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(
            _runtimeEnvironmentResolver,
            cancellationToken);

        var effectiveRequest = ApplyEmbeddedCommandPrompt(request, embeddedCommandPrompt);
        var imagePlan = await PrepareChatImagesAsync(effectiveRequest, cancellationToken)
            .ConfigureAwait(false);
        // PrepareChatImagesAsync always returns a system message with the image markers removed,
        // and it may add a manifest of images that were skipped. Replacing the system message here
        // keeps the markers out of the prompt that BuildPrompt writes next.
        effectiveRequest = effectiveRequest with { SystemMessage = imagePlan.SystemMessage };
        var options = BuildOptions(effectiveRequest, imagePlan.Images
            .Select(static image => image.Attachment)
            .ToArray());
        var prompt = BuildPrompt(effectiveRequest);
        // The binding key is computed for the debug metadata even when noSession is set. In that
        // case BuildOptions has already kept it from selecting a resumed session.
        var bindingKey = BuildBindingKey(effectiveRequest.CessionId);
        var debugMetadataContext = ProviderDebugMetadataBuilder.Create(
            Name,
            options.SessionId,
            bindingKey,
            effectiveRequest.CessionId?.Value,
            options.ExecutablePath,
            options.WorkingDirectory,
            options.Model,
            options.Provider,
            options.Thinking,
            options.SessionDirectory,
            options.NoSession ? "no-session" : null,
            options.DisableAllTools ? "no-tools" : null,
            options.DisableBuiltinTools ? "no-builtin-tools" : null);
        string? observedSessionId = null;
        string? previousProjectedText = null;
        // This map carries the state of each tool call from one event to the next, so
        // TryBuildToolCallDelta can turn repeated tool events into deltas.
        var toolCallSnapshots = new Dictionary<string, NormalizedAcpCliAdapter.ToolCallSnapshot>(StringComparer.Ordinal);
        var responseSegmentTracker = new PiResponseSegmentTracker();
        var usage = new TokenUsage();
        var failureObserved = false;
        var toolCallObserved = false;
        var completionObserved = false;
        DateTime? lastEventTimestampUtc = null;

        // TryCreate may return null when the request has no steering. The binding is disposed when
        // the stream ends, and its handle is passed to the CLI through the start options.
        using var steering = PiSteeringBinding.TryCreate(effectiveRequest.Steering);
        var startOptions = options with
        {
            SessionId = observedSessionId ?? options.SessionId,
            Steering = steering?.Handle
        };

        await foreach (var next in _provider.ExecuteAsync(startOptions, prompt, cancellationToken))
        {
            // Steering outcomes that are queued are released before each event is handled, so they
            // appear in the stream close to the point where they happened. Each one is tagged with
            // the session id known at that moment.
            foreach (var outcomeChunk in steering?.TakeOutcomeChunks(observedSessionId) ?? [])
            {
                yield return debugMetadataContext.Apply(outcomeChunk);
            }

            // UI requests from Pi extensions become UserQuestion chunks. A request that cannot be
            // parsed is skipped. Because this check runs first, these events never update the
            // usage, the timestamp or the session binding.
            if (string.Equals(next.Type, "extension_ui_request", StringComparison.Ordinal))
            {
                if (!PiUserInputRequest.TryFromCliMessage(next, out var questionRequest))
                {
                    continue;
                }

                yield return debugMetadataContext.Apply(new AIStreamingChunk
                {
                    Content = string.Empty,
                    Type = StreamingChunkType.UserQuestion,
                    UserQuestion = ToNeutralQuestion(questionRequest),
                    IsComplete = false,
                    ProviderSessionId = observedSessionId,
                    ResponseSegmentId = responseSegmentTracker.CurrentSegmentId
                });

                continue;
            }

            // Each usage object replaces the previous one rather than adding to it, so the final
            // usage is the last one Pi reported.
            if (TryGetUsage(next.Content, out var observedUsage))
            {
                usage = observedUsage;
            }

            // The timestamp is reset for every event, so a chunk never inherits the time of an
            // earlier event. Events without a readable timestamp pass null to Apply.
            lastEventTimestampUtc = TryGetEventTimestampUtc(next.Content, out var eventTimestampUtc)
                ? eventTimestampUtc
                : null;

            // The session is bound as soon as Pi reports it. A failure or an abandoned stream
            // later on therefore still leaves the CessionId mapped to the new session.
            if (TryGetSessionId(next.Content, out var sessionId))
            {
                observedSessionId = sessionId;
                debugMetadataContext = debugMetadataContext.WithObservedSession(
                    providerSessionId: sessionId,
                    resumeMode: null);
                BindSession(effectiveRequest, options, sessionId);
            }

            // Lifecycle events only update the debug context, including any resume mode Pi
            // reports, and produce no chunk of their own.
            if (ProviderDebugMetadataBuilder.TryCaptureLifecycle(next, debugMetadataContext, out var capturedContext))
            {
                debugMetadataContext = ApplyReportedResumeMode(capturedContext, next.Content);
                continue;
            }

            // The first failure message ends the stream. It emits one completed Error chunk with
            // the usage seen so far, and the code after the loop then stops without adding a
            // completion chunk.
            if (NormalizedAcpCliAdapter.TryGetFailureMessage(next.Content, out var failureMessage))
            {
                failureObserved = true;

                yield return debugMetadataContext.Apply(new AIStreamingChunk
                {
                    Content = string.Empty,
                    Type = StreamingChunkType.Error,
                    ErrorMessage = failureMessage,
                    IsComplete = true,
                    ProviderSessionId = observedSessionId,
                    Usage = usage,
                    ResponseSegmentId = responseSegmentTracker.CurrentSegmentId
                }, lastEventTimestampUtc);

                break;
            }

            if (NormalizedAcpCliAdapter.TryBuildToolCallDelta(
                    next.Content,
                    toolCallSnapshots,
                    out var toolCallDelta))
            {
                toolCallObserved = true;

                yield return debugMetadataContext.Apply(new AIStreamingChunk
                {
                    Content = string.Empty,
                    Type = StreamingChunkType.ToolCallDelta,
                    ToolCallDelta = toolCallDelta,
                    IsComplete = false,
                    ProviderSessionId = observedSessionId,
                    ResponseSegmentId = responseSegmentTracker.CurrentSegmentId
                }, lastEventTimestampUtc);
                continue;
            }

            // Thought events marked as deltas are forwarded as thinking text without changes.
            if (string.Equals(next.Type, "assistant.thought", StringComparison.OrdinalIgnoreCase)
                && IsIncrementalDelta(next.Content)
                && TryGetText(next.Content, out var thinkingDelta))
            {
                yield return debugMetadataContext.Apply(new AIStreamingChunk
                {
                    Content = string.Empty,
                    ThinkingContent = thinkingDelta,
                    Type = StreamingChunkType.ThinkingDelta,
                    IsComplete = false,
                    ProviderSessionId = observedSessionId
                }, lastEventTimestampUtc);
                continue;
            }

            // Thought events that are cumulative snapshots are reduced to their new tail.
            // previousProjectedText holds the last snapshot and is used only for thinking text,
            // not for the answer segments.
            if (string.Equals(next.Type, "assistant.thought", StringComparison.OrdinalIgnoreCase)
                && TryGetText(next.Content, out var thinkingSnapshot)
                && NormalizedAcpCliAdapter.TryCreateIncrementalAssistantDelta(
                    thinkingSnapshot,
                    ref previousProjectedText,
                    out var adaptedThinkingDelta))
            {
                yield return debugMetadataContext.Apply(new AIStreamingChunk
                {
                    Content = string.Empty,
                    ThinkingContent = adaptedThinkingDelta,
                    Type = StreamingChunkType.ThinkingDelta,
                    IsComplete = false,
                    ProviderSessionId = observedSessionId
                }, lastEventTimestampUtc);
                continue;
            }

            if (string.Equals(next.Type, "assistant", StringComparison.OrdinalIgnoreCase)
                && TryGetText(next.Content, out var text))
            {
                // Incremental protocol events already have append shape and are passed on
                // as they are; cumulative snapshots are reconciled against the current segment.
                var update = IsIncrementalDelta(next.Content)
                    ? responseSegmentTracker.AppendDelta(text)
                    : responseSegmentTracker.ReconcileSnapshot(text);
                // A null update means the snapshot repeated or shortened text that was already
                // sent. The event then falls through, matches no later branch because of its type,
                // and is dropped.
                if (update is { } segmentUpdate)
                {
                    yield return debugMetadataContext.Apply(new AIStreamingChunk
                    {
                        Content = segmentUpdate.Content,
                        Type = StreamingChunkType.ContentDelta,
                        IsComplete = false,
                        ProviderSessionId = observedSessionId,
                        ResponseSegmentId = segmentUpdate.ResponseSegmentId,
                        StartsResponseSegment = segmentUpdate.StartsResponseSegment
                    }, lastEventTimestampUtc);
                    continue;
                }
            }

            // Pi's final text is reconciled like a snapshot, so any tail that the streamed events
            // did not carry is still emitted before the completed Metadata chunk. Reading stops
            // after that chunk.
            if (string.Equals(next.Type, "terminal.completed", StringComparison.OrdinalIgnoreCase))
            {
                completionObserved = true;
                if (TryGetText(next.Content, out var completedText))
                {
                    var completion = responseSegmentTracker.ReconcileCompletion(completedText);
                    if (completion is { } segmentCompletion)
                    {
                        yield return debugMetadataContext.Apply(new AIStreamingChunk
                        {
                            Content = segmentCompletion.Content,
                            Type = StreamingChunkType.ContentDelta,
                            IsComplete = false,
                            ProviderSessionId = observedSessionId,
                            ResponseSegmentId = segmentCompletion.ResponseSegmentId,
                            StartsResponseSegment = segmentCompletion.StartsResponseSegment
                        }, lastEventTimestampUtc);
                    }
                }

                yield return debugMetadataContext.Apply(new AIStreamingChunk
                {
                    Content = string.Empty,
                    Type = StreamingChunkType.Metadata,
                    IsComplete = true,
                    Usage = usage,
                    ProviderSessionId = observedSessionId,
                    ResponseSegmentId = responseSegmentTracker.CurrentSegmentId
                }, lastEventTimestampUtc);
                break;
            }
        }

        // Emit pending steering outcomes before committing a session id.
        foreach (var outcomeChunk in steering?.TakeOutcomeChunks(observedSessionId) ?? [])
        {
            yield return debugMetadataContext.Apply(outcomeChunk);
        }

        // This final bind is a no-op when no session id was seen. Otherwise it stores the last id
        // reported during the run.
        BindSession(effectiveRequest, options, observedSessionId);

        if (failureObserved)
        {
            yield break;
        }

        // The error is raised only when nothing at all came back. A run that produced only tool
        // calls, or that reached terminal.completed with no text, counts as a valid result.
        if (!completionObserved && !responseSegmentTracker.HasVisibleAssistantContent && !toolCallObserved)
        {
            yield return debugMetadataContext.Apply(new AIStreamingChunk
            {
                Content = string.Empty,
                Type = StreamingChunkType.Error,
                ErrorMessage = "PiCli completed without returning any assistant output.",
                IsComplete = true,
                ProviderSessionId = observedSessionId,
                Usage = usage,
                ResponseSegmentId = responseSegmentTracker.CurrentSegmentId
            });

            yield break;
        }

        // The stream ended without terminal.completed but did produce output. A synthetic
        // completed Metadata chunk is added so consumers still see IsComplete and the usage.
        if (!completionObserved)
        {
            yield return debugMetadataContext.Apply(new AIStreamingChunk
            {
                Content = string.Empty,
                Type = StreamingChunkType.Metadata,
                IsComplete = true,
                Usage = usage,
                ProviderSessionId = observedSessionId,
                ResponseSegmentId = responseSegmentTracker.CurrentSegmentId
            });
        }
    }

    /// <summary>
    /// Converts request-scoped chat-image context into transport-neutral file attachments.
    /// </summary>
    private async Task<PiImagePlan> PrepareChatImagesAsync(
        AIRequest request,
        CancellationToken cancellationToken)
    {
        // There are three outcomes. With no image context, the markers are stripped and nothing is
        // attached. When the chosen model rejects images, every image is listed in the skipped
        // manifest and nothing is attached. Otherwise the prepared images are attached and only
        // the ones that failed preparation are listed.
        if (!ChatImageExecutionContextCodec.TryExtractFromSystemMessage(
                request.SystemMessage,
                out var cleanSystemMessage,
                out var chatImages)
            || chatImages.Count == 0)
        {
            return new PiImagePlan(
                ChatImageExecutionContextCodec.RemoveMarkers(request.SystemMessage),
                []);
        }

        // The decision uses the provider setting and the resolved model, the same values that
        // BuildOptions passes to Pi, so images are sent only to a model the resolver accepts.
        var imageDecision = PiImageInputResolver.Decide(
            ResolveOptionalSetting(request, "provider", "Provider"),
            ResolveModel(request),
            agentDirectory: null);
        if (!imageDecision.AcceptsImages)
        {
            _logger.LogInformation(
                "Pi model image input is {Support} ({ReasonCode}); {ImageCount} chat image(s) are listed as paths only.",
                imageDecision.Support,
                imageDecision.ReasonCode,
                chatImages.Count);
            return new PiImagePlan(
                PiChatImagePreparation.AppendSkippedManifest(cleanSystemMessage, chatImages),
                []);
        }

        var preparation = await PiChatImagePreparation.PrepareAsync(
                chatImages,
                _imagePreparer,
                _logger,
                cancellationToken)
            .ConfigureAwait(false);

        return new PiImagePlan(
            PiChatImagePreparation.AppendSkippedManifest(cleanSystemMessage, preparation.Skipped),
            preparation.Images);
    }

    /// <summary>
    /// Precedence for the session is as follows. An explicit sessionId setting wins, then the
    /// session bound to the CessionId, and then none. When noSession is true, both are suppressed
    /// and a fresh run starts. Configuration validation runs first, so an unsupported key fails
    /// before anything is launched.
    /// </summary>
    private PiOptions BuildOptions(AIRequest request, IReadOnlyList<PiImageAttachment> images)
    {
        ValidateConfigurationOverrides();

        var workingDirectory = ResolveWorkingDirectory(request);
        var executablePath = ResolveExecutablePath();
        var model = ResolveModel(request);
        var selectedModel = string.IsNullOrWhiteSpace(request.Model) ? _config.Model : request.Model;
        var normalizedSelectedModel = selectedModel?.Trim();
        // A selection counts as magpie only when the trimmed selection starts with magpie::
        // (ignoring case) and ResolveModel changed it. In that case the provider is forced to
        // magpie, whatever the provider setting says.
        var isMagpieSelection = !string.Equals(normalizedSelectedModel, model, StringComparison.Ordinal)
            && (normalizedSelectedModel?.StartsWith("magpie::", StringComparison.OrdinalIgnoreCase) ?? false);
        var noSession = ResolveBooleanSetting(request, "noSession", "NoSession");
        var bindingKey = noSession ? null : BuildBindingKey(request.CessionId);
        var explicitSessionId = noSession ? null : ResolveOptionalSetting(request, "sessionId", "SessionId");

        return new PiOptions
        {
            ExecutablePath = executablePath,
            WorkingDirectory = workingDirectory,
            // Magpie source selections are routed through Pi's built-in Magpie provider.
            Provider = isMagpieSelection ? "magpie" : ResolveOptionalSetting(request, "provider", "Provider"),
            Model = model,
            Thinking = ResolveOptionalSetting(request, "thinking", "Thinking"),
            SessionDirectory = ResolveOptionalSetting(request, "sessionDirectory", "SessionDirectory"),
            NoSession = noSession,
            DisableAllTools = ResolveBooleanSetting(request, "disableAllTools", "DisableAllTools"),
            DisableBuiltinTools = ResolveBooleanSetting(request, "disableBuiltinTools", "DisableBuiltinTools"),
            SessionId = explicitSessionId
                        ?? (bindingKey is not null && _sessionBindings.TryGetValue(bindingKey, out var resumedSessionId)
                            ? resumedSessionId
                            : null),
            UserInputHandler = request.UserInputHandler is { } userInputHandler
                ? WrapUserInputHandler(userInputHandler)
                : null,
            ExtraArguments = ResolveExtraArguments(request.HeroId),
            Images = images
        };
    }

    /// <summary>
    /// Each skill directory becomes a pair of arguments, --skill followed by the directory.
    /// Built-in directories come first, then user directories. For example, one built-in and one
    /// user directory give four arguments. Without a resolver or any skills, the list is empty.
    /// </summary>
    private List<string> ResolveExtraArguments(string? heroId)
    {
        var arguments = new List<string>();
        var launchMaterial = _builtInSkillLaunchResolver?.Resolve(AIProviderType.PiCli, heroId)
            ?? BuiltInSkillLaunchMaterial.None;
        if (launchMaterial.HasBuiltInSkills)
        {
            foreach (var skillDirectory in launchMaterial.SkillDirectories)
            {
                arguments.Add("--skill");
                arguments.Add(skillDirectory);
            }
        }

        if (launchMaterial.HasUserSkills)
        {
            foreach (var skillDirectory in launchMaterial.UserSkills?.SkillDirectories ?? [])
            {
                arguments.Add("--skill");
                arguments.Add(skillDirectory);
            }
        }

        return arguments;
    }

    /// <summary>
    /// Adapts the caller's neutral question handler to the shape Pi expects. Questions are
    /// converted to the neutral form, and a null answer from the caller is passed back as null.
    /// </summary>
    private static Func<PiUserInputRequest, CancellationToken, Task<PiUserInputResponse?>> WrapUserInputHandler(
        Func<AIUserQuestionRequest, CancellationToken, Task<AIUserQuestionResponse?>> handler)
        => async (question, cancellationToken) =>
        {
            var response = await handler(ToNeutralQuestion(question), cancellationToken)
                .ConfigureAwait(false);
            return response is null
                ? null
                : new PiUserInputResponse(response.Answers);
        };

    /// <summary>
    /// Copies the tool call id, the questions and their options into the neutral model.
    /// AllowCustomAnswer is always true, whatever Pi sent.
    /// </summary>
    private static AIUserQuestionRequest ToNeutralQuestion(PiUserInputRequest request)
        => new(
            request.ToolCallId,
            request.Questions
                .Select(question => new AIUserQuestion(
                    question.Question,
                    question.Header,
                    question.MultiSelect,
                    question.Options
                        .Select(option => new AIUserQuestionOption(option.Label, option.Description))
                        .ToList(),
                    AllowCustomAnswer: true))
                .ToList());

    /// <summary>
    /// Nothing is stored when there is no CessionId, when the session id is blank, or when the run
    /// uses noSession. A later id for the same key overwrites the earlier one.
    /// </summary>
    private void BindSession(AIRequest request, PiOptions options, string? sessionId)
    {
        if (request.CessionId is null || string.IsNullOrWhiteSpace(sessionId) || options.NoSession)
        {
            return;
        }

        var bindingKey = BuildBindingKey(request.CessionId);
        if (bindingKey is null)
        {
            return;
        }

        _sessionBindings[bindingKey] = sessionId;
    }

    /// <summary>
    /// A configured path is trimmed and used as given. Otherwise the bare command name is used, and
    /// resolving it is left to the CLI provider and the locator.
    /// </summary>
    private string ResolveExecutablePath()
    {
        if (!string.IsNullOrWhiteSpace(_config.ExecutablePath))
        {
            return _config.ExecutablePath.Trim();
        }

        return "pi";
    }

    /// <summary>
    /// A non-blank request directory overrides the configured one. The result is trimmed, and blank
    /// values become null.
    /// </summary>
    private string? ResolveWorkingDirectory(AIRequest request)
    {
        var workingDirectory = string.IsNullOrWhiteSpace(request.WorkingDirectory)
            ? _config.WorkingDirectory
            : request.WorkingDirectory;

        return string.IsNullOrWhiteSpace(workingDirectory) ? null : workingDirectory.Trim();
    }

    /// <summary>
    /// A non-blank request model overrides the configured model. The trimmed value then goes
    /// through the magpie selector rewrite, and a blank result becomes null so that no model is
    /// passed.
    /// </summary>
    private string? ResolveModel(AIRequest request)
    {
        var model = string.IsNullOrWhiteSpace(request.Model) ? _config.Model : request.Model;
        if (string.IsNullOrWhiteSpace(model))
        {
            return null;
        }

        model = MagpieModelSelector.ToNativeSelector(model.Trim(), "pi", "magpie/");
        return string.IsNullOrWhiteSpace(model) ? null : model;
    }

    /// <summary>
    /// A missing or blank value means false. Anything that bool.TryParse rejects, such as yes or 1,
    /// throws and names the first key, for example noSession.
    /// </summary>
    private bool ResolveBooleanSetting(AIRequest request, params string[] keys)
    {
        var value = ResolveSettingValue(request, keys);
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        if (bool.TryParse(value, out var parsed))
        {
            return parsed;
        }

        throw new InvalidOperationException(
            $"PiCli setting '{keys[0]}' must be a boolean value, but received '{value}'.");
    }

    private string? ResolveOptionalSetting(AIRequest request, params string[] keys)
        => NormalizeOptional(ResolveSettingValue(request, keys));

    /// <summary>
    /// A non-blank request setting wins. A blank or missing one falls back to the configuration, so
    /// a request cannot clear a configured value by sending an empty string.
    /// </summary>
    private string? ResolveSettingValue(AIRequest request, params string[] keys)
    {
        var value = GetRequestSetting(request, keys);
        return !string.IsNullOrWhiteSpace(value)
            ? value
            : ResolveConfigurationSettingValue(keys);
    }

    /// <summary>
    /// First, each key is tried in turn with a direct lookup. Then the settings are scanned
    /// ignoring case. With the keys noSession and NoSession, a configured entry named NOSESSION is
    /// found only by the second pass.
    /// </summary>
    private string? ResolveConfigurationSettingValue(params string[] keys)
    {
        foreach (var key in keys)
        {
            if (_config.Settings.TryGetValue(key, out var directValue))
            {
                return directValue;
            }
        }

        foreach (var pair in _config.Settings)
        {
            if (keys.Any(key => string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase)))
            {
                return pair.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the converted value of the first request setting whose name matches any key,
    /// ignoring case. When several entries match, the dictionary's enumeration order decides which
    /// one is used.
    /// </summary>
    private static string? GetRequestSetting(AIRequest request, params string[] keys)
    {
        if (request.Options?.Settings is null || request.Options.Settings.Count == 0)
        {
            return null;
        }

        foreach (var pair in request.Options.Settings)
        {
            if (keys.Any(key => string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase)))
            {
                return ConvertToString(pair.Value);
            }
        }

        return null;
    }

    /// <summary>
    /// A JSON string yields its unquoted value, and other JSON kinds yield their JSON text. A JSON
    /// true therefore becomes text that bool.TryParse accepts, while a JSON object is passed
    /// through as raw text.
    /// </summary>
    private static string? ConvertToString(object? value)
        => value switch
        {
            null => null,
            string text => text,
            JsonElement { ValueKind: JsonValueKind.String } jsonElement => jsonElement.GetString(),
            JsonElement jsonElement => jsonElement.ToString(),
            _ => value.ToString()
        };

    /// <summary>
    /// Unsupported keys are sorted without regard to case, so the error message is stable. For
    /// example, zeta and Alpha are reported as Alpha, zeta.
    /// </summary>
    private void ValidateConfigurationOverrides()
    {
        var unsupported = _config.Settings.Keys
            .Where(key => !SupportedSettingKeys.Any(supportedKey =>
                string.Equals(supportedKey, key, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(key => key, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        if (unsupported.Length == 0)
        {
            return;
        }

        throw new InvalidOperationException(
            $"PiCli runtime settings [{string.Join(", ", unsupported)}] are not supported. " +
            $"Supported settings: {string.Join(", ", SupportedSettingKeys)}.");
    }

    /// <summary>
    /// The embedded prompt goes first, followed by a blank line and then the request's own command
    /// prompt. When either one is blank, only the other is used.
    /// </summary>
    private static AIRequest ApplyEmbeddedCommandPrompt(AIRequest request, string? embeddedCommandPrompt)
    {
        if (string.IsNullOrWhiteSpace(embeddedCommandPrompt))
        {
            return request;
        }

        var combinedCommandPrompt = string.IsNullOrWhiteSpace(request.CommandPrompt)
            ? embeddedCommandPrompt
            : embeddedCommandPrompt + Environment.NewLine + Environment.NewLine + request.CommandPrompt;

        return request with { CommandPrompt = combinedCommandPrompt };
    }

    /// <summary>
    /// Builds a single text block from the command prompt, the system message under a [System] tag,
    /// each non-blank message under its role tag, and finally the prompt. For example, command Do
    /// X, system Be brief, a user message hi and the prompt go produce Do X, [System], Be brief,
    /// [user], hi and go, separated by blank lines. Prompt must not be null, because it is trimmed
    /// without a check.
    /// </summary>
    private static string BuildPrompt(AIRequest request)
    {
        var builder = new StringBuilder();

        if (!string.IsNullOrWhiteSpace(request.CommandPrompt))
        {
            builder.AppendLine(request.CommandPrompt.Trim());
            builder.AppendLine();
        }

        if (!string.IsNullOrWhiteSpace(request.SystemMessage))
        {
            builder.AppendLine("[System]");
            builder.AppendLine(request.SystemMessage.Trim());
            builder.AppendLine();
        }

        foreach (var message in request.Messages)
        {
            if (string.IsNullOrWhiteSpace(message.Content))
            {
                continue;
            }

            builder.Append('[').Append(message.Role).AppendLine("]")
                .AppendLine(message.Content.Trim())
                .AppendLine();
        }

        builder.Append(request.Prompt.Trim());
        return builder.ToString();
    }

    /// <summary>
    /// Accepts only a non-blank string session_id on an object event. A number or an empty string
    /// is treated as absent.
    /// </summary>
    private static bool TryGetSessionId(JsonElement content, out string? sessionId)
    {
        sessionId = null;

        if (content.ValueKind != JsonValueKind.Object ||
            !content.TryGetProperty("session_id", out var sessionElement) ||
            sessionElement.ValueKind != JsonValueKind.String)
        {
            return false;
        }

        sessionId = sessionElement.GetString();
        return !string.IsNullOrWhiteSpace(sessionId);
    }

    /// <summary>
    /// Whitespace-only text counts as present, because only null or empty text is rejected.
    /// </summary>
    private static bool TryGetText(JsonElement content, out string? text)
    {
        text = null;

        if (content.ValueKind != JsonValueKind.Object ||
            !content.TryGetProperty("text", out var textElement) ||
            textElement.ValueKind != JsonValueKind.String)
        {
            return false;
        }

        text = textElement.GetString();
        return HasMeaningfulChunkContent(text);
    }

    private static string? NormalizeOptional(string? value)
        => !string.IsNullOrWhiteSpace(value) ? value.Trim() : null;

    private static bool HasMeaningfulChunkContent(string? text)
        => !string.IsNullOrEmpty(text);

    /// <summary>
    /// Only a literal JSON true marks an event as a delta. A string "true" or the number 1 leaves
    /// it to be treated as a cumulative snapshot.
    /// </summary>
    private static bool IsIncrementalDelta(JsonElement content)
        => content.ValueKind == JsonValueKind.Object &&
           content.TryGetProperty("delta", out var element) &&
           element.ValueKind == JsonValueKind.True;

    /// <summary>
    /// The reported resume mode is trimmed and lowercased and then accepted only if it is started,
    /// resumed or restarted. For example, " Resumed " becomes resumed, while any other value leaves
    /// the context unchanged.
    /// </summary>
    private static ProviderDebugMetadataContext ApplyReportedResumeMode(
        ProviderDebugMetadataContext context,
        JsonElement content)
    {
        if (content.ValueKind != JsonValueKind.Object ||
            !content.TryGetProperty("resumeMode", out var resumeModeElement) ||
            resumeModeElement.ValueKind != JsonValueKind.String)
        {
            return context;
        }

        var normalizedResumeMode = resumeModeElement.GetString()?.Trim().ToLowerInvariant();
        var hasKnownResumeMode = normalizedResumeMode is "started" or "resumed" or "restarted";
        return hasKnownResumeMode
            ? context.WithObservedSession(null, normalizedResumeMode)
            : context;
    }

    /// <summary>
    /// Each count takes the first numeric field found among its alternative names, and a missing
    /// count becomes 0. An event whose usage value is not an object reports no usage at all.
    /// </summary>
    private static bool TryGetUsage(JsonElement content, out TokenUsage usage)
    {
        usage = new TokenUsage();

        if (content.ValueKind != JsonValueKind.Object ||
            !content.TryGetProperty("usage", out var usageElement) ||
            usageElement.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        usage = new TokenUsage
        {
            PromptTokens = ReadInt32(usageElement, "inputTokens", "promptTokens", "input"),
            CachedPromptTokens = ReadInt32(usageElement, "cachedInputTokens", "cacheReadInputTokens", "cachedPromptTokens", "cacheRead"),
            CompletionTokens = ReadInt32(usageElement, "outputTokens", "completionTokens", "output"),
            CachedCompletionTokens = ReadInt32(usageElement, "cachedOutputTokens", "cacheReadOutputTokens", "cachedCompletionTokens"),
            ReasoningTokens = ReadInt32(usageElement, "reasoning")
        };

        return true;
    }

    /// <summary>
    /// Names are tried in order, and non-numbers are skipped. A value that does not fit a whole
    /// Int32, such as 1.5 or 5000000000, is also skipped so the next name is tried. If none
    /// qualifies, the result is 0.
    /// </summary>
    private static int ReadInt32(JsonElement source, params string[] propertyNames)
    {
        foreach (var propertyName in propertyNames)
        {
            if (!source.TryGetProperty(propertyName, out var element))
            {
                continue;
            }

            if (element.ValueKind != JsonValueKind.Number)
            {
                continue;
            }

            if (element.TryGetInt32(out var intValue))
            {
                return intValue;
            }

            if (element.TryGetInt64(out var longValue) &&
                longValue is >= int.MinValue and <= int.MaxValue)
            {
                return (int)longValue;
            }
        }

        return 0;
    }

    /// <summary>
    /// The first of the three property names that parses wins. A string without an offset is taken
    /// as UTC, and a string with an offset is converted to UTC. A number is read as Unix
    /// milliseconds.
    /// </summary>
    private static bool TryGetEventTimestampUtc(JsonElement content, out DateTime timestampUtc)
    {
        timestampUtc = default;

        if (content.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        foreach (var propertyName in new[] { "timestamp", "event_timestamp", "eventTimestamp" })
        {
            if (!content.TryGetProperty(propertyName, out var element))
            {
                continue;
            }

            switch (element.ValueKind)
            {
                case JsonValueKind.String:
                    if (DateTimeOffset.TryParse(
                            element.GetString(),
                            System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.AdjustToUniversal |
                            System.Globalization.DateTimeStyles.AssumeUniversal,
                            out var parsedTimestamp))
                    {
                        timestampUtc = parsedTimestamp.UtcDateTime;
                        return true;
                    }

                    break;
                case JsonValueKind.Number:
                    if (element.TryGetInt64(out var epochMilliseconds))
                    {
                        timestampUtc = DateTimeOffset.FromUnixTimeMilliseconds(epochMilliseconds).UtcDateTime;
                        return true;
                    }

                    break;
            }
        }

        return false;
    }

    /// <summary>
    /// The key is the trimmed CessionId value. A missing or blank value gives null, which disables
    /// binding.
    /// </summary>
    private static string? BuildBindingKey(CessionId? cessionId)
        => NormalizeOptional(cessionId?.Value);

    /// <summary>
    /// Holds the system message with markers removed and any manifest added, together with the
    /// images that will be attached.
    /// </summary>
    private sealed record PiImagePlan(
        string SystemMessage,
        IReadOnlyList<PiChatImagePreparation.InlineImage> Images);

    /// <summary>
    /// Rebuilds Pi's cumulative assistant snapshots back into ordinary append deltas
    /// while maintaining the provider-neutral response segment identity contract.
    /// </summary>
    private sealed class PiResponseSegmentTracker
    {
        /// <summary>
        /// The counter only grows, so segment ids within one stream are unique and ordered:
        /// segment-0001, then segment-0002.
        /// </summary>
        private int _nextSegmentNumber;
        private string? _currentSegmentId;
        /// <summary>
        /// Holds the full text of the current segment as the consumer has already received it.
        /// Snapshots are compared against this text to find what is new.
        /// </summary>
        private string? _currentSegmentText;

        public string? CurrentSegmentId => _currentSegmentId;
        public bool HasVisibleAssistantContent { get; private set; }

        /// <summary>
        /// An incremental piece either starts the first segment or is appended to the current one.
        /// Keeping the running text lets a later cumulative snapshot be compared against everything
        /// already sent.
        /// </summary>
        public PiResponseSegmentUpdate? AppendDelta(string text)
        {
            ArgumentNullException.ThrowIfNull(text);
            if (text.Length == 0)
            {
                return null;
            }

            if (_currentSegmentText is null)
            {
                return StartNewSegment(text);
            }

            _currentSegmentText += text;
            HasVisibleAssistantContent = true;
            return new PiResponseSegmentUpdate(_currentSegmentId!, text, false);
        }

        /// <summary>
        /// Current Hello and snapshot Hello world emit the suffix " world". A snapshot of Hel is an
        /// older prefix and emits nothing. A snapshot of Bye starts segment-0002 with Bye.
        /// </summary>
        public PiResponseSegmentUpdate? ReconcileSnapshot(string text)
        {
            ArgumentNullException.ThrowIfNull(text);
            if (_currentSegmentText is null)
            {
                return StartNewSegment(text);
            }

            if (text.StartsWith(_currentSegmentText, StringComparison.Ordinal))
            {
                var suffix = text[_currentSegmentText.Length..];
                _currentSegmentText = text;
                if (suffix.Length == 0)
                {
                    return null;
                }

                HasVisibleAssistantContent = true;
                return new PiResponseSegmentUpdate(_currentSegmentId!, suffix, false);
            }

            if (_currentSegmentText.StartsWith(text, StringComparison.Ordinal))
            {
                return null;
            }

            // Text that neither extends nor repeats the segment opens a new segment, so later
            // cumulative snapshots of that message extend it.
            return StartNewSegment(text);
        }

        /// <summary>
        /// Applies the same prefix rules as ReconcileSnapshot to Pi's final text. Only a tail not
        /// yet sent is emitted, and a completion that differs from what was sent opens a new
        /// segment.
        /// </summary>
        public PiResponseSegmentUpdate? ReconcileCompletion(string text)
        {
            ArgumentNullException.ThrowIfNull(text);
            if (_currentSegmentText is null)
            {
                return StartNewSegment(text);
            }

            if (text.StartsWith(_currentSegmentText, StringComparison.Ordinal))
            {
                var suffix = text[_currentSegmentText.Length..];
                _currentSegmentText = text;
                if (suffix.Length == 0)
                {
                    return null;
                }

                HasVisibleAssistantContent = true;
                return new PiResponseSegmentUpdate(_currentSegmentId!, suffix, false);
            }

            return _currentSegmentText.StartsWith(text, StringComparison.Ordinal)
                ? null
                : StartNewSegment(text);
        }

        /// <summary>
        /// Empty text leaves the tracker unchanged and returns null. Any non-empty text gets the
        /// next id, becomes the segment's text, and marks that assistant output has been seen.
        /// </summary>
        private PiResponseSegmentUpdate? StartNewSegment(string text)
        {
            if (text.Length == 0)
            {
                return null;
            }

            _currentSegmentId = $"segment-{++_nextSegmentNumber:D4}";
            _currentSegmentText = text;
            HasVisibleAssistantContent = true;
            return new PiResponseSegmentUpdate(_currentSegmentId, text, true);
        }
    }

    /// <summary>
    /// StartsResponseSegment is true only for the first piece of a new segment. Consumers use it to
    /// tell a new segment apart from text added to the current one.
    /// </summary>
    private readonly record struct PiResponseSegmentUpdate(
        string ResponseSegmentId,
        string Content,
        bool StartsResponseSegment);
}
