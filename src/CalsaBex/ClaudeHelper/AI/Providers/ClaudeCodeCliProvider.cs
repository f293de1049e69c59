/*
 * Runs Claude Code through the provider library and exposes it in two forms: as AIStreamingChunk
 * streams through StreamAsync, SendMessageAsync and ExecuteAsync, and as ClaudeStreamMessage
 * streams through ExecuteClaudeStreamAsync. Both paths push the runtime environment scope, create
 * an optional steering binding and build ClaudeCodeOptions. They parse each library message with
 * MessageParser, skip lines that fail to parse, and place steering outcomes ahead of each message.
 * The chunk path converts parsed messages with ClaudeStreamingAdapter and stores the session id
 * per cession id for the next request. The message path resumes whatever session the context names
 * and stores nothing.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Adapters;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Exceptions;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.ClaudeCode;
using ICliProvider = TallaTia.Libs.Providers.ICliProvider<TallaTia.Libs.Providers.ClaudeCode.ClaudeCodeOptions>;
using PermissionMode = CalsaBex.ClaudeHelper.Types.PermissionMode;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Claude Code through the provider library: the request becomes one stream-json run, each line
/// Claude writes is parsed into a message and turned into a streaming chunk. The Claude session
/// of a cession is remembered and resumed on its next request.
/// </summary>
public sealed class ClaudeCodeCliProvider : IClaudeStreamProvider, IVersionedAIProvider
{
    /// <summary>
    /// Used when the configuration gives no executable path.
    /// </summary>
    private const string DefaultExecutable = "claude";

    private readonly ILogger<ClaudeCodeCliProvider> _logger;
    private readonly ProviderConfiguration _config;
    private readonly ICliProvider _provider;
    private readonly IRuntimeEnvironmentResolver? _runtimeEnvironmentResolver;
    private readonly AgentCliLocator _agentCliLocator;
    /// <summary>
    /// Cession id to the Claude session id seen in its last chunk-path run. Only StreamCoreAsync
    /// writes it, and BuildOptions reads it when given a binding key.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _sessionBindings = new(StringComparer.Ordinal);

    public ClaudeCodeCliProvider(
        ILogger<ClaudeCodeCliProvider> logger,
        IOptions<ProviderConfiguration> config,
        ICliProvider provider,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _config = config?.Value ?? throw new ArgumentNullException(nameof(config));
        _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        _runtimeEnvironmentResolver = runtimeEnvironmentResolver;
        _agentCliLocator = agentCliLocator ?? AgentCliLocator.Default;

        Capabilities = new ProviderCapabilities
        {
            SupportsStreaming = true,
            SupportsTools = true,
            SupportsSystemMessages = true,
            SupportsArtifacts = false,
            SupportsRunSteering = true,
        };
    }

    public string Name => AIProviderType.ClaudeCodeCli.ToStringValue();

    public bool SupportsStreaming => true;

    public ProviderCapabilities Capabilities { get; }

    public async Task<AIResponse> ExecuteAsync(AIRequest request, CancellationToken cancellationToken = default)
    {
        var content = new StringBuilder();
        var finishReason = FinishReason.Stop;
        TokenUsage? usage = null;
        string? errorMessage = null;

        // Error chunks set Unknown and keep only the first error message; their content is never
        // appended.
        await foreach (var chunk in StreamCoreAsync(request, embeddedCommandPrompt: null, cancellationToken))
        {
            if (chunk.Type == StreamingChunkType.Error)
            {
                finishReason = FinishReason.Unknown;
                errorMessage ??= chunk.ErrorMessage;
                continue;
            }

            // The result chunk repeats the final text, so only the assistant text is gathered.
            if (chunk.Type is StreamingChunkType.Content or StreamingChunkType.ToolCall && !chunk.IsComplete)
            {
                content.Append(chunk.Content);
            }
            else if (chunk.IsComplete && content.Length == 0)
            {
                // Falls back to a complete chunk's content only when nothing was gathered, such as
                // a run whose only text is in the result.
                content.Append(chunk.Content);
            }

            usage = chunk.Usage ?? usage;
        }

        return new AIResponse
        {
            Content = content.Length > 0 ? AIResultContentSanitizer.SanitizeResultContent(content.ToString()) : errorMessage ?? string.Empty,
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

    /// <summary>
    /// The Claude Code grain's form of a run: each line Claude writes is parsed and handed on as a
    /// message, with the steering outcomes between them. The Claude session to resume is the one
    /// the context names.
    /// </summary>
    public async IAsyncEnumerable<ClaudeStreamMessage> ExecuteClaudeStreamAsync(
        string prompt,
        ClaudeProviderContext context,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(context);

        await using var runtimeEnvironmentScope = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(_runtimeEnvironmentResolver, cancellationToken);
        // Null when the context carries no steering; in that case no steering handle is passed and
        // no outcomes are produced.
        using var steering = ClaudeSteeringBinding.TryCreate(context.Steering);
        // This request exists only to feed BuildOptions. The binding key is null, so
        // _sessionBindings is neither read nor written on this path.
        var request = new AIRequest
        {
            Prompt = prompt,
            CessionId = context.CessionId,
            Model = context.Model,
            WorkingDirectory = context.WorkingDirectory,
            SystemMessage = context.SystemMessage,
            AllowedTools = context.AllowedTools,
            PermissionMode = context.PermissionMode,
        };
        // Overrides the built options: the session comes from ResumeCessionId, disallowed tools
        // from the context if non-empty else from configuration, and the context's handler is used
        // as is. The raw prompt is sent, so no command prompts are added.
        var options = BuildOptions(request, bindingKey: null, steering?.Handle) with
        {
            SessionId = NormalizeOptional(context.ResumeCessionId),
            DisallowedTools = context.DisallowedTools is { Length: > 0 } disallowedTools ? disallowedTools : _config.DisallowedTools ?? [],
            UserInputHandler = context.UserInputHandler,
        };

        await foreach (var message in _provider.ExecuteAsync(options, prompt, cancellationToken))
        {
            // Outcomes gathered by the steering binding are taken before each library message is
            // handled, so they appear ahead of it in the stream.
            foreach (var outcome in steering?.TakeOutcomeMessages() ?? [])
            {
                if (SteerOutcomeMessage.TryFromCliMessage(outcome, out var steerOutcome))
                {
                    yield return new ClaudeStreamMessage { Type = steerOutcome.Type, Message = steerOutcome, IsSuccess = true };
                }
            }

            // A question that TryFromControlRequest cannot read is not yielded here and falls
            // through to MessageParser like any other line.
            if (message.Type == "user_question" && ClaudeUserInputRequest.TryFromControlRequest(message.Content, out var question))
            {
                var asked = new UserQuestionMessage(question);
                yield return new ClaudeStreamMessage { Type = asked.Type, Message = asked, IsSuccess = true };
                continue;
            }

            IMessage parsed;
            try
            {
                parsed = MessageParser.ParseMessage(message);
            }
            catch (MessageParseException exception)
            {
                // A bad line is logged and skipped; the stream continues with the next one.
                _logger.LogWarning(exception, "Skipping a Claude Code line of type {Type} that could not be read", message.Type);
                continue;
            }

            // IsSuccess is false only for a ResultMessage flagged as an error.
            yield return new ClaudeStreamMessage { Type = parsed.Type, Message = parsed, IsSuccess = parsed is not ResultMessage { IsError: true } };
        }
    }

    public async Task<ProviderTestResult> PingAsync(CancellationToken cancellationToken = default)
    {
        var stopwatch = Stopwatch.StartNew();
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
        var discovery = await _agentCliLocator.DiscoverAsync(
            AIProviderType.ClaudeCodeCli,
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

        await using var runtimeEnvironmentScope = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(_runtimeEnvironmentResolver, cancellationToken);
        // Disposed when enumeration ends; the steering handle goes into the options so steering
        // can reach the running process.
        using var steering = ClaudeSteeringBinding.TryCreate(request.Steering);
        var bindingKey = request.CessionId?.Value;
        var options = BuildOptions(request, bindingKey, steering?.Handle);
        var prompt = BuildPrompt(request, embeddedCommandPrompt);
        string? observedSessionId = null;

        await foreach (var message in _provider.ExecuteAsync(options, prompt, cancellationToken))
        {
            foreach (var outcome in steering?.TakeOutcomeMessages() ?? [])
            {
                if (SteerOutcomeMessage.TryFromCliMessage(outcome, out var steerOutcome))
                {
                    yield return new AIStreamingChunk
                    {
                        Content = string.Empty,
                        Type = StreamingChunkType.Metadata,
                        SteerId = steerOutcome.SteerId,
                        SteerOutcome = steerOutcome.Outcome,
                    };
                }
            }

            // Questions are answered through the UserInputHandler in the options, so the chunk
            // stream carries nothing for them.
            if (message.Type == "user_question")
            {
                continue;
            }

            IMessage parsed;
            try
            {
                parsed = MessageParser.ParseMessage(message);
            }
            catch (MessageParseException exception)
            {
                _logger.LogWarning(exception, "Skipping a Claude Code line of type {Type} that could not be read", message.Type);
                continue;
            }

            // Only system and result messages update the session id; a null id keeps the earlier
            // value.
            observedSessionId = parsed switch
            {
                SystemMessage system => system.SessionId ?? observedSessionId,
                ResultMessage result => result.SessionId ?? observedSessionId,
                _ => observedSessionId,
            };

            var chunk = ClaudeStreamingAdapter.ConvertToChunk(parsed, Name);
            if (parsed is ResultMessage resultMessage && !resultMessage.IsError)
            {
                // A successful result's own usage, when present, replaces whatever usage the
                // adapter set; a null reading keeps the adapter's value.
                chunk = chunk with { Usage = ReadUsage(resultMessage) ?? chunk.Usage };
            }

            // Every chunk carries the latest session id, which stays null until a system or result
            // message supplies one.
            yield return chunk with { ProviderSessionId = observedSessionId };
        }

        // Runs only when the stream is enumerated to its end; stopping early leaves the previous
        // binding in place.
        if (bindingKey is not null && !string.IsNullOrWhiteSpace(observedSessionId))
        {
            _sessionBindings[bindingKey] = observedSessionId;
        }
    }

    private ClaudeCodeOptions BuildOptions(AIRequest request, string? bindingKey, ClaudeRunSteering? steering)
    {
        // Non-empty request tools win; otherwise configured tools, or an empty list.
        var allowedTools = request.AllowedTools is { Length: > 0 } requestTools ? requestTools : _config.AllowedTools ?? [];
        // Null values are dropped; without an active scope the options get an empty dictionary.
        var environment = AgentCliRuntimeEnvironmentScope.CurrentEnvironment?
            .Where(pair => pair.Value is not null)
            .ToDictionary(pair => pair.Key, pair => pair.Value!, StringComparer.Ordinal);

        return new ClaudeCodeOptions
        {
            ExecutablePath = ResolveExecutablePath(),
            WorkingDirectory = NormalizeOptional(request.WorkingDirectory) ?? NormalizeOptional(_config.WorkingDirectory),
            Model = ResolveModel(request),
            SessionId = bindingKey is not null && _sessionBindings.TryGetValue(bindingKey, out var sessionId) ? sessionId : null,
            PermissionMode = ToCliPermissionMode(request.PermissionMode) ?? NormalizeOptional(_config.PermissionMode),
            AllowedTools = allowedTools,
            DisallowedTools = _config.DisallowedTools ?? [],
            AppendSystemPrompt = NormalizeOptional(request.SystemMessage),
            EnvironmentVariables = environment ?? new Dictionary<string, string>(),
            UserInputHandler = request.UserInputHandler is { } handler ? (question, token) => AskAsync(handler, question, token) : null,
            Steering = steering,
        };
    }

    /// <summary>
    /// Copies each question, header, multi-select flag and option into the request-side types. A
    /// null or rejected response becomes an empty answer dictionary, not an error.
    /// </summary>
    private static async Task<ClaudeUserInputResponse> AskAsync(
        Func<AIUserQuestionRequest, CancellationToken, Task<AIUserQuestionResponse?>> handler,
        ClaudeUserInputRequest question,
        CancellationToken cancellationToken)
    {
        var response = await handler(
            new AIUserQuestionRequest(
                question.ToolUseId,
                question.Questions
                    .Select(item => new AIUserQuestion(
                        item.Question,
                        item.Header,
                        item.MultiSelect,
                        item.Options.Select(option => new AIUserQuestionOption(option.Label, option.Description)).ToList()))
                    .ToList()),
            cancellationToken);

        return new ClaudeUserInputResponse(response is null || response.Rejected
            ? new Dictionary<string, IReadOnlyList<string>>()
            : response.Answers);
    }

    /// <summary>
    /// Null usage returns null, so the caller keeps the chunk's usage. Fields are read by Claude's
    /// snake_case keys, and a missing key gives 0.
    /// </summary>
    private static TokenUsage? ReadUsage(ResultMessage result)
    {
        if (result.Usage is null)
        {
            return null;
        }

        return new TokenUsage
        {
            PromptTokens = ReadInt(result.Usage, "input_tokens"),
            CachedPromptTokens = ReadInt(result.Usage, "cache_read_input_tokens"),
            CompletionTokens = ReadInt(result.Usage, "output_tokens"),
        };
    }

    private static int ReadInt(IReadOnlyDictionary<string, object> usage, string key)
        => usage.TryGetValue(key, out var value) && int.TryParse(value?.ToString(), out var parsed) ? parsed : 0;

    /// <summary>
    /// Both spellings of each enum member map to the same CLI value, and FullAccess maps to
    /// bypassPermissions. Any other mode returns null, so the configured mode applies.
    /// </summary>
    private static string? ToCliPermissionMode(PermissionMode mode) => mode switch
    {
        PermissionMode.AcceptEdits or PermissionMode.acceptEdits => "acceptEdits",
        PermissionMode.Plan or PermissionMode.plan => "plan",
        PermissionMode.BypassPermissions or PermissionMode.bypassPermissions or PermissionMode.FullAccess => "bypassPermissions",
        _ => null,
    };

    /// <summary>
    /// Unlike the ACP providers, there is no platform path lookup; the fallback is the bare
    /// "claude" name.
    /// </summary>
    private string ResolveExecutablePath()
        => NormalizeOptional(_config.ExecutablePath) ?? DefaultExecutable;

    private string? ResolveModel(AIRequest request)
        => NormalizeOptional(request.Model) ?? NormalizeOptional(_config.Model);

    /// <summary>
    /// Differs from the ACP version: the system message travels as AppendSystemPrompt instead of a
    /// prompt block, and the prompt is appended untrimmed.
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

        builder.Append(request.Prompt);
        return builder.ToString();
    }

    private static string? NormalizeOptional(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
