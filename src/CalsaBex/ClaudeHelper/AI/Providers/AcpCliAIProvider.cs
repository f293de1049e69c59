/*
 * Runs one prompt turn of an ACP command-line agent through the provider library and relays the
 * library's normalized messages as streaming chunks. StreamCoreAsync is the single path. It pushes
 * the runtime environment scope, builds options from a seed record plus configuration, and joins
 * command prompts, system message and prompt into one text. It then maps assistant, thinking,
 * tool-call and terminal messages to chunks. StreamAsync, SendMessageAsync and ExecuteAsync all
 * consume that path, and ExecuteAsync folds the text deltas into one response. The session id seen
 * in a run is stored per cession id and passed back as SessionId on that cession's next request,
 * so the agent resumes its conversation.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.Acp;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// An ACP tool driven through the provider library's normalized messages: the request becomes one
/// prompt turn, assistant text and tool calls stream out as chunks, and the agent session of a
/// cession is resumed on its next request.
/// </summary>
public abstract class AcpCliAIProvider<TOptions> : IAIProvider, IVersionedAIProvider
    where TOptions : AcpCliRunOptions
{
    private readonly ILogger _logger;
    private readonly ProviderConfiguration _config;
    private readonly ICliProvider<TOptions> _provider;
    private readonly IAcpPlatformConfiguration _platformConfiguration;
    private readonly AIProviderType _providerType;
    /// <summary>
    /// Template copied with a `with` expression in BuildOptions. Fields the subclass sets survive,
    /// while path, directory, model, session, timeout, environment and arguments are replaced on
    /// every request.
    /// </summary>
    private readonly TOptions _seed;
    private readonly IRuntimeEnvironmentResolver? _runtimeEnvironmentResolver;
    private readonly AgentCliLocator _agentCliLocator;
    /// <summary>
    /// Maps a cession id, compared ordinally, to the last agent session id seen for it. Written at
    /// the end of StreamCoreAsync and read by BuildOptions. It is a concurrent dictionary, so
    /// streams running at the same time can read and write it.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _sessionBindings = new(StringComparer.Ordinal);

    protected AcpCliAIProvider(
        ILogger logger,
        ProviderConfiguration config,
        ICliProvider<TOptions> provider,
        IAcpPlatformConfiguration platformConfiguration,
        AIProviderType providerType,
        TOptions seed,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver,
        AgentCliLocator? agentCliLocator)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        _platformConfiguration = platformConfiguration;
        // Validate runs in the constructor, so invalid platform settings fail at construction
        // rather than on the first request.
        _platformConfiguration.Validate();
        _providerType = providerType;
        _seed = seed;
        _runtimeEnvironmentResolver = runtimeEnvironmentResolver;
        // Falls back to the shared default locator when none is injected.
        _agentCliLocator = agentCliLocator ?? AgentCliLocator.Default;

        Capabilities = new ProviderCapabilities
        {
            SupportsStreaming = true,
            SupportsTools = true,
            SupportsSystemMessages = true,
            SupportsArtifacts = false,
        };
    }

    public string Name => _providerType.ToStringValue();

    public bool SupportsStreaming => true;

    public ProviderCapabilities Capabilities { get; }

    public async Task<AIResponse> ExecuteAsync(AIRequest request, CancellationToken cancellationToken = default)
    {
        var content = new StringBuilder();
        var finishReason = FinishReason.Stop;
        TokenUsage? usage = null;

        // Only ContentDelta text is kept; thinking and tool-call chunks are dropped. An error
        // chunk marks the finish reason Unknown but keeps any text gathered before it, and usage
        // takes the last non-null value, normally from the closing metadata chunk.
        await foreach (var chunk in StreamCoreAsync(request, embeddedCommandPrompt: null, cancellationToken))
        {
            if (chunk.Type == StreamingChunkType.ContentDelta && ResponseTextFidelity.HasText(chunk.Content))
            {
                content.Append(chunk.Content);
            }

            if (chunk.Type == StreamingChunkType.Error)
            {
                finishReason = FinishReason.Unknown;
            }

            usage = chunk.Usage ?? usage;
        }

        return new AIResponse
        {
            Content = AIResultContentSanitizer.SanitizeResultContent(content.ToString()),
            FinishReason = finishReason,
            Provider = Name,
            Model = ResolveModel(request),
            CompletedAt = DateTimeOffset.UtcNow,
            Usage = usage ?? new TokenUsage(),
        };
    }

    public IAsyncEnumerable<AIStreamingChunk> StreamAsync(AIRequest request, CancellationToken cancellationToken = default)
        => StreamCoreAsync(request, embeddedCommandPrompt: null, cancellationToken);

    public IAsyncEnumerable<AIStreamingChunk> SendMessageAsync(
        AIRequest request,
        string? embeddedCommandPrompt = null,
        CancellationToken cancellationToken = default)
        => StreamCoreAsync(request, embeddedCommandPrompt, cancellationToken);

    public async Task<ProviderTestResult> PingAsync(CancellationToken cancellationToken = default)
    {
        var stopwatch = Stopwatch.StartNew();
        // The scope stays pushed until the method returns, so the ping runs with the resolved
        // environment.
        await using var _ = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(_runtimeEnvironmentResolver, cancellationToken);
        var result = await _provider.PingAsync(cancellationToken);
        stopwatch.Stop();

        return new ProviderTestResult
        {
            ProviderName = Name,
            Success = result.Success,
            ResponseTimeMs = stopwatch.ElapsedMilliseconds,
            ErrorMessage = result.ErrorMessage,
            Timestamp = DateTimeOffset.UtcNow,
        };
    }

    public async Task<string?> GetVersionAsync(CancellationToken cancellationToken = default)
    {
        await using var _ = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(_runtimeEnvironmentResolver, cancellationToken);
        // Version discovery uses the same executable path that runs would use, and the environment
        // of the scope just pushed.
        var discovery = await _agentCliLocator.DiscoverAsync(
            _providerType,
            ResolveExecutablePath(),
            AgentCliRuntimeEnvironmentScope.CurrentEnvironment,
            cancellationToken);

        return discovery.Version;
    }

    public ValueTask DisposeAsync() => _provider.DisposeAsync();

    private async IAsyncEnumerable<AIStreamingChunk> StreamCoreAsync(
        AIRequest request,
        string? embeddedCommandPrompt,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Held for the whole enumeration, so BuildOptions and the library run both see
        // CurrentEnvironment. It is disposed when the consumer stops enumerating.
        await using var runtimeEnvironmentScope = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(_runtimeEnvironmentResolver, cancellationToken);
        // Null when the request has no cession, in which case no session is resumed and none is
        // stored.
        var bindingKey = request.CessionId?.Value;
        var options = BuildOptions(request, bindingKey);
        var prompt = BuildPrompt(request, embeddedCommandPrompt);
        // Kept for the whole run and passed to every tool_call and tool_call_update message, so
        // the adapter can relate an update to earlier calls.
        var toolCalls = new Dictionary<string, NormalizedAcpCliAdapter.ToolCallSnapshot>(StringComparer.Ordinal);
        string? sessionId = null;
        string? lastAssistantText = null;
        var emittedAssistantText = false;
        var failed = false;
        TokenUsage? usage = null;

        await foreach (var message in _provider.ExecuteAsync(options, prompt, cancellationToken))
        {
            // Any object message may carry session_id. A later value replaces an earlier one, and
            // a null string keeps the previous one.
            if (message.Content.ValueKind == JsonValueKind.Object
                && message.Content.TryGetProperty("session_id", out var sessionElement)
                && sessionElement.ValueKind == JsonValueKind.String)
            {
                sessionId = sessionElement.GetString() ?? sessionId;
            }

            // A failure ends the stream. The error chunk is final, the loop is left, and the
            // binding below is still stored, but neither the no-output error nor the metadata
            // chunk follows.
            if (NormalizedAcpCliAdapter.TryGetFailureMessage(message.Content, out var failure))
            {
                failed = true;
                yield return new AIStreamingChunk
                {
                    Content = string.Empty,
                    Type = StreamingChunkType.Error,
                    ErrorMessage = failure,
                    IsComplete = true,
                    ProviderSessionId = sessionId,
                };
                break;
            }

            switch (message.Type)
            {
                case "assistant":
                    // lastAssistantText is passed by ref so the adapter can compare against the
                    // text already seen and yield only what it judges new. A chunk is emitted only
                    // when it reports a delta.
                    if (message.Content.TryGetProperty("text", out var text)
                        && NormalizedAcpCliAdapter.TryCreateIncrementalAssistantDelta(text.GetString(), ref lastAssistantText, out var delta))
                    {
                        emittedAssistantText = true;
                        yield return new AIStreamingChunk { Content = delta, Type = StreamingChunkType.ContentDelta };
                    }

                    break;
                case "thinking":
                    // Thinking text is passed whole in ThinkingContent with empty Content, so
                    // ExecuteAsync does not collect it.
                    if (message.Content.TryGetProperty("text", out var thought) && ResponseTextFidelity.HasText(thought.GetString()))
                    {
                        yield return new AIStreamingChunk
                        {
                            Content = string.Empty,
                            Type = StreamingChunkType.ThinkingDelta,
                            ThinkingContent = thought.GetString(),
                        };
                    }

                    break;
                case "tool_call":
                case "tool_call_update":
                    if (NormalizedAcpCliAdapter.TryBuildToolCallDelta(message.Content, toolCalls, out var toolCallDelta))
                    {
                        yield return new AIStreamingChunk
                        {
                            Content = string.Empty,
                            Type = StreamingChunkType.ToolCallDelta,
                            ToolCallDelta = toolCallDelta,
                        };
                    }

                    break;
                case "terminal.completed":
                    // Usage comes only from terminal.completed messages. If several arrive, the
                    // last one wins, and one without a usage object resets it to null.
                    usage = ReadUsage(message.Content);
                    break;
            }
        }

        // Runs only if the enumeration reaches this point, including after a failure. If the
        // consumer stops early, the session of that turn is not recorded.
        if (bindingKey is not null && !string.IsNullOrWhiteSpace(sessionId))
        {
            _sessionBindings[bindingKey] = sessionId;
        }

        if (failed)
        {
            yield break;
        }

        // A run that produced thinking or tool calls but no assistant text is still reported as an
        // error.
        if (!emittedAssistantText)
        {
            yield return new AIStreamingChunk
            {
                Content = string.Empty,
                Type = StreamingChunkType.Error,
                ErrorMessage = $"{Name} completed without returning any assistant output.",
                IsComplete = true,
                ProviderSessionId = sessionId,
            };
            yield break;
        }

        // Closing chunk carries usage and session id; usage defaults to an empty TokenUsage when
        // no terminal message supplied one.
        yield return new AIStreamingChunk
        {
            Content = string.Empty,
            Type = StreamingChunkType.Metadata,
            IsComplete = true,
            Usage = usage ?? new TokenUsage(),
            ProviderSessionId = sessionId,
        };
    }

    private TOptions BuildOptions(AIRequest request, string? bindingKey)
    {
        // Environment is built in two layers: scope values first, skipping nulls, then platform
        // variables, which overwrite equal keys. For example, scope PATH=/a with platform PATH=/b
        // gives /b.
        var environment = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (key, value) in AgentCliRuntimeEnvironmentScope.CurrentEnvironment ?? new Dictionary<string, string?>())
        {
            if (value is not null)
            {
                environment[key] = value;
            }
        }

        foreach (var (key, value) in _platformConfiguration.GetEnvironmentVariables() ?? new Dictionary<string, string>())
        {
            environment[key] = value;
        }

        return _seed with
        {
            ExecutablePath = ResolveExecutablePath(),
            WorkingDirectory = NormalizeOptional(request.WorkingDirectory) ?? NormalizeOptional(_config.WorkingDirectory),
            Model = ResolveModel(request),
            SessionId = bindingKey is not null && _sessionBindings.TryGetValue(bindingKey, out var sessionId) ? sessionId : null,
            StartupTimeout = _platformConfiguration.GetStartupTimeout(),
            EnvironmentVariables = environment,
            ExtraArguments = SplitArguments(_platformConfiguration.GetArguments()),
        };
    }

    /// <summary>
    /// Returns null when usage is missing or not an object. Missing or unreadable fields become 0,
    /// so {"inputTokens":12} gives 12, 0, 0.
    /// </summary>
    private static TokenUsage? ReadUsage(JsonElement content)
    {
        if (!content.TryGetProperty("usage", out var usage) || usage.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        return new TokenUsage
        {
            PromptTokens = ReadInt(usage, "inputTokens"),
            CachedPromptTokens = ReadInt(usage, "cachedInputTokens"),
            CompletionTokens = ReadInt(usage, "outputTokens"),
        };
    }

    private static int ReadInt(JsonElement usage, string name)
        => usage.TryGetProperty(name, out var value) && value.TryGetInt32(out var parsed) ? parsed : 0;

    /// <summary>
    /// A null separator splits on whitespace with no quote handling. For example, "--a  --b x"
    /// gives ["--a", "--b", "x"], and a quoted "a b" would become two pieces.
    /// </summary>
    private static IReadOnlyList<string> SplitArguments(string? arguments)
        => string.IsNullOrWhiteSpace(arguments)
            ? []
            : arguments.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// A configured path overrides the platform's executable path.
    /// </summary>
    private string ResolveExecutablePath()
        => NormalizeOptional(_config.ExecutablePath) ?? _platformConfiguration.GetExecutablePath();

    /// <summary>
    /// Request model first, then configured model; both blank gives null, leaving the choice to the
    /// tool.
    /// </summary>
    private string? ResolveModel(AIRequest request)
        => NormalizeOptional(request.Model) ?? NormalizeOptional(_config.Model);

    /// <summary>
    /// Order: embedded command prompt, then request command prompt, each trimmed and followed by a
    /// blank line; then a "[System]" block; then the trimmed prompt. For example, embedded "X",
    /// system "S" and prompt " hi " give "X", blank, "[System]", "S", blank, "hi".
    /// </summary>
    private static string BuildPrompt(AIRequest request, string? embeddedCommandPrompt)
    {
        var builder = new StringBuilder();
        foreach (var part in new[] { embeddedCommandPrompt, request.CommandPrompt })
        {
            if (!string.IsNullOrWhiteSpace(part))
            {
                builder.AppendLine(part.Trim());
                builder.AppendLine();
            }
        }

        if (!string.IsNullOrWhiteSpace(request.SystemMessage))
        {
            builder.AppendLine("[System]");
            builder.AppendLine(request.SystemMessage.Trim());
            builder.AppendLine();
        }

        builder.Append(request.Prompt.Trim());
        return builder.ToString();
    }

    /// <summary>
    /// Blank or whitespace-only text becomes null; anything else is trimmed.
    /// </summary>
    private static string? NormalizeOptional(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
