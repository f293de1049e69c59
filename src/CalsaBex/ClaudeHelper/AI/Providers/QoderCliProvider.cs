/*
 * Adapts a command-line agent provider to the app's AI provider contract. It turns each request
 * into one prompt plus process options, runs the CLI, and maps its JSON messages to streaming
 * chunks. ExecuteAsync, StreamAsync and SendMessageAsync all run through StreamCoreAsync, which
 * pushes a runtime environment scope, merges any embedded command prompt, and emits content
 * deltas, then either one error chunk or a final metadata chunk. A static map shared by every
 * instance links a key built from cession, working directory, executable and model to the CLI
 * session id seen in output. A later request with the same key resumes that session and omits
 * history from its prompt.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using TallaTia.Libs.Core.Discovery;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Core.Transport;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.QoderCli;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// QoderCLI AI provider implementation.
/// </summary>
public sealed class QoderCliProvider : IAIProvider, IVersionedAIProvider, IAsyncDisposable
{
    private readonly ILogger<QoderCliProvider> _logger;
    private readonly ProviderConfiguration _config;
    private readonly ICliProvider<QoderCliOptions> _provider;
    private readonly QoderCliPlatformConfiguration _platformConfiguration;
    private readonly IRuntimeEnvironmentResolver? _runtimeEnvironmentResolver;
    private readonly AgentCliLocator _agentCliLocator;
    /// <summary>
    /// Static, so bindings outlive any single provider instance and are seen by all of them. Keys
    /// compare ordinally. This class only adds or overwrites entries, after each stream ends.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> SessionBindings = new(StringComparer.Ordinal);

    public QoderCliProvider(
        ILogger<QoderCliProvider> logger,
        IOptions<ProviderConfiguration> config,
        IOptions<PlatformConfigurationOptions> platformOptions,
        ICliProvider<QoderCliOptions> provider,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _config = config?.Value ?? throw new ArgumentNullException(nameof(config));
        _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        _runtimeEnvironmentResolver = runtimeEnvironmentResolver;
        _agentCliLocator = agentCliLocator ?? AgentCliLocator.Default;
        // Falls back to a default platform configuration when none is registered. Validate runs
        // here, so its checks happen once at construction, before any request is served.
        _platformConfiguration = platformOptions?.Value?.QoderCli ?? new QoderCliPlatformConfiguration();
        _platformConfiguration.Validate();

        Capabilities = new ProviderCapabilities
        {
            SupportsStreaming = true,
            SupportsTools = false,
            SupportsSystemMessages = true,
            SupportsArtifacts = false
        };
    }

    public string Name => AIProviderType.QoderCli.ToStringValue();
    public bool SupportsStreaming => true;
    public ProviderCapabilities Capabilities { get; }

    /// <summary>
    /// Drains the whole stream and concatenates only content-delta chunks that carry text. An error
    /// chunk sets the finish reason to Unknown, but the text gathered before it is still returned,
    /// and the error message itself is not copied into the response.
    /// </summary>
    public async Task<AIResponse> ExecuteAsync(AIRequest request, CancellationToken cancellationToken = default)
    {
        var responseBuilder = new StringBuilder();
        var finishReason = FinishReason.Stop;

        await foreach (var chunk in StreamCoreAsync(request, null, cancellationToken))
        {
            if (chunk.Type == StreamingChunkType.ContentDelta && ResponseTextFidelity.HasText(chunk.Content))
            {
                responseBuilder.Append(chunk.Content);
            }

            if (chunk.Type == StreamingChunkType.Error)
            {
                finishReason = FinishReason.Unknown;
            }
        }

        // Usage is an empty TokenUsage because the stream never reports token counts.
        return new AIResponse
        {
            Content = AIResultContentSanitizer.SanitizeResultContent(responseBuilder.ToString()),
            FinishReason = finishReason,
            Provider = Name,
            Model = ResolveModel(request),
            CompletedAt = DateTimeOffset.UtcNow,
            Usage = new TokenUsage()
        };
    }

    public async IAsyncEnumerable<AIStreamingChunk> StreamAsync(
        AIRequest request,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var chunk in StreamCoreAsync(request, null, cancellationToken))
        {
            yield return chunk;
        }
    }

    /// <summary>
    /// The embedded command prompt is placed ahead of the request's own command prompt; see
    /// ApplyEmbeddedCommandPrompt.
    /// </summary>
    public async IAsyncEnumerable<AIStreamingChunk> SendMessageAsync(
        AIRequest request,
        string? embeddedCommandPrompt = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var chunk in StreamCoreAsync(request, embeddedCommandPrompt, cancellationToken))
        {
            yield return chunk;
        }
    }

    public async Task<ProviderTestResult> PingAsync(CancellationToken cancellationToken = default)
    {
        // The stopwatch starts before the environment scope is pushed, so ResponseTimeMs includes
        // scope setup as well as the ping itself.
        var stopwatch = Stopwatch.StartNew();
        await using var runtimeEnvironmentScope = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(_runtimeEnvironmentResolver, cancellationToken);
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
            _logger.LogError(ex, "QoderCLI ping failed.");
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

    public async Task<string?> GetVersionAsync(CancellationToken cancellationToken = default)
    {
        // Discovery runs under the same scope as requests, and the configured executable path is
        // passed as the explicit path, so the reported version comes from the same binary a
        // request would run.
        await using var runtimeEnvironmentScope = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(_runtimeEnvironmentResolver, cancellationToken);
        var explicitPath = ResolveExecutablePath();
        var result = await _agentCliLocator.DiscoverAsync(
            AIProviderType.QoderCli,
            explicitPath,
            AgentCliRuntimeEnvironmentScope.CurrentEnvironment,
            cancellationToken);
        return result.Version;
    }

    public ValueTask DisposeAsync() => _provider.DisposeAsync();

    private async IAsyncEnumerable<AIStreamingChunk> StreamCoreAsync(
        AIRequest request,
        string? embeddedCommandPrompt,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        // The scope is held for the whole enumeration and is disposed when the consumer finishes
        // or abandons the stream.
        await using var runtimeEnvironmentScope = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(_runtimeEnvironmentResolver, cancellationToken);
        var effectiveRequest = ApplyEmbeddedCommandPrompt(request, embeddedCommandPrompt);
        var options = BuildOptions(effectiveRequest);
        // History is included only when no stored session id was found. A resumed CLI session
        // already holds the earlier turns, so sending them again would duplicate them.
        var prompt = BuildPrompt(effectiveRequest, includeHistory: string.IsNullOrWhiteSpace(options.SessionId));
        // Built from the same resolved values that BuildOptions used, so the key logged here
        // matches the one used for lookup and binding.
        var bindingKey = BuildBindingKey(effectiveRequest.CessionId, options.WorkingDirectory, options.ExecutablePath, options.Model);
        var debugContext = ProviderDebugMetadataBuilder.Create(
            Name,
            options.SessionId,
            bindingKey,
            effectiveRequest.CessionId?.Value,
            options.ExecutablePath,
            options.WorkingDirectory,
            options.Model,
            options.StartupTimeout?.ToString("c"),
            ProviderDebugMetadataBuilder.SerializeKeyValuePairs(options.EnvironmentVariables),
            ProviderDebugMetadataBuilder.SerializeValues(options.ExtraArguments));
        string? providerSessionId = null;
        string? accumulatedAssistantText = null;
        var hasFailure = false;
        var hasVisibleOutput = false;

        // The options expression is evaluated once, when the call starts. Session ids observed
        // later only update debug metadata and the binding stored after the loop.
        await foreach (var message in _provider.ExecuteAsync(
                           options with { SessionId = providerSessionId ?? options.SessionId },
                           prompt,
                           cancellationToken))
        {
            // Any message whose content carries a string session_id updates the id, so the last
            // one seen is the one bound.
            if (QoderCliProvider.TryGetSessionId(message.Content, out var observedSessionId))
            {
                providerSessionId = observedSessionId;
                debugContext = debugContext.WithObservedSession(observedSessionId);
            }

            // Lifecycle messages are absorbed into the debug context and never reach the consumer.
            if (ProviderDebugMetadataBuilder.TryCaptureLifecycle(message, debugContext, out var updatedContext))
            {
                debugContext = updatedContext;
                continue;
            }

            // The first failure message produces a single complete error chunk and ends reading.
            // Execution then continues after the loop, so the session is still bound.
            if (NormalizedAcpCliAdapter.TryGetFailureMessage(message.Content, out var error))
            {
                hasFailure = true;
                yield return debugContext.Apply(new AIStreamingChunk
                {
                    Content = string.Empty,
                    Type = StreamingChunkType.Error,
                    ErrorMessage = error,
                    IsComplete = true,
                    ProviderSessionId = providerSessionId
                });
                break;
            }

            // Only assistant messages with a non-blank text field are considered. The adapter
            // compares the text with what has been accumulated so far, and a chunk is emitted only
            // when it yields a delta.
            if (string.Equals(message.Type, "assistant", StringComparison.OrdinalIgnoreCase) &&
                QoderCliProvider.TryGetText(message.Content, out var assistantText) &&
                NormalizedAcpCliAdapter.TryCreateIncrementalAssistantDelta(
                    assistantText,
                    ref accumulatedAssistantText,
                    out var delta))
            {
                hasVisibleOutput = true;
                yield return debugContext.Apply(new AIStreamingChunk
                {
                    Content = delta,
                    Type = StreamingChunkType.ContentDelta,
                    IsComplete = false
                });
                continue;
            }

            // Stops reading at the completion marker, even if the CLI sends further messages.
            if (string.Equals(message.Type, "terminal.completed", StringComparison.OrdinalIgnoreCase))
            {
                break;
            }
        }

        // Binding runs on both the success and failure paths, so a session id seen before an error
        // is resumed by the next request with the same key.
        BindSession(effectiveRequest, options, providerSessionId);

        if (hasFailure)
        {
            yield break;
        }

        // A run with no assistant text is reported as an error rather than as an empty success.
        if (!hasVisibleOutput)
        {
            yield return debugContext.Apply(new AIStreamingChunk
            {
                Content = string.Empty,
                Type = StreamingChunkType.Error,
                ErrorMessage = "QoderCli completed without returning any assistant output.",
                IsComplete = true,
                ProviderSessionId = providerSessionId
            });
            yield break;
        }

        // A successful stream always ends with this complete metadata chunk, which carries the
        // provider session id.
        yield return debugContext.Apply(new AIStreamingChunk
        {
            Content = string.Empty,
            Type = StreamingChunkType.Metadata,
            IsComplete = true,
            Usage = new TokenUsage(),
            ProviderSessionId = providerSessionId
        });
    }

    /// <summary>
    /// The stored session id is looked up only when a binding key exists, meaning the request has a
    /// non-blank cession.
    /// </summary>
    private QoderCliOptions BuildOptions(AIRequest request)
    {
        var executablePath = ResolveExecutablePath();
        var workingDirectory = ResolveWorkingDirectory(request);
        var model = ResolveModel(request);
        var bindingKey = BuildBindingKey(request.CessionId, workingDirectory, executablePath, model);

        return new QoderCliOptions
        {
            ExecutablePath = executablePath,
            WorkingDirectory = workingDirectory,
            Model = model,
            SessionId = bindingKey is not null && SessionBindings.TryGetValue(bindingKey, out var existing) ? existing : null,
            StartupTimeout = ResolveStartupTimeout(),
            EnvironmentVariables = ResolveEnvironmentVariables(),
            ExtraArguments = ResolveExtraArguments()
        };
    }

    private void BindSession(AIRequest request, QoderCliOptions options, string? sessionId)
    {
        // Requests without a cession, and runs that never reported a session id, leave the map
        // unchanged.
        if (request.CessionId is null || string.IsNullOrWhiteSpace(sessionId))
        {
            return;
        }

        var bindingKey = BuildBindingKey(request.CessionId, options.WorkingDirectory, options.ExecutablePath, options.Model);
        if (bindingKey is null)
        {
            return;
        }

        // Overwrites any earlier id for the same key, so the most recent session wins.
        SessionBindings[bindingKey] = sessionId;
    }

    private string? ResolveExecutablePath()
    {
        // A non-blank configured path wins and is trimmed. The platform path is returned as is.
        if (!string.IsNullOrWhiteSpace(_config.ExecutablePath))
        {
            return _config.ExecutablePath.Trim();
        }

        return _platformConfiguration.ExecutablePath;
    }

    private string? ResolveWorkingDirectory(AIRequest request)
    {
        // The request value wins over configuration. The chosen value is trimmed, and a blank
        // result becomes null.
        var workingDirectory = string.IsNullOrWhiteSpace(request.WorkingDirectory)
            ? _config.WorkingDirectory
            : request.WorkingDirectory;

        return string.IsNullOrWhiteSpace(workingDirectory) ? null : workingDirectory.Trim();
    }

    private string? ResolveModel(AIRequest request)
    {
        // Example: a request model of "  " with a configured model of " m1 " falls through to the
        // configuration and returns "m1".
        var model = string.IsNullOrWhiteSpace(request.Model) ? _config.Model : request.Model;
        return string.IsNullOrWhiteSpace(model) ? null : model.Trim();
    }

    private TimeSpan ResolveStartupTimeout()
    {
        // The setting must parse as a non-negative integer. For example, "1500" gives 1.5 seconds,
        // while "-1" or "abc" falls back to the platform default.
        if (_config.Settings.TryGetValue("startupTimeoutMs", out var startupTimeout) &&
            int.TryParse(startupTimeout, out var milliseconds) &&
            milliseconds >= 0)
        {
            return TimeSpan.FromMilliseconds(milliseconds);
        }

        return _platformConfiguration.GetStartupTimeout();
    }

    private IReadOnlyDictionary<string, string> ResolveEnvironmentVariables()
    {
        // When the platform supplies no variables, an empty case-insensitive dictionary is used
        // instead.
        return _platformConfiguration.GetEnvironmentVariables()
            ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    private IReadOnlyList<string> ResolveExtraArguments()
    {
        // The presence of the settings key decides the source, not its value. A key present with a
        // blank value therefore yields no arguments, even if the platform defines some.
        var rawArguments = _config.Settings.TryGetValue("arguments", out var arguments)
            ? arguments
            : _platformConfiguration.Arguments;
        return ParseArguments(rawArguments);
    }

    /// <summary>
    /// Splits on whitespace. Single or double quotes group characters and are themselves dropped,
    /// and there is no escape handling. Example: --flag "a b" 'c' gives ["--flag", "a b", "c"]; x"y
    /// z" gives ["xy z"]; and a lone "" produces no token because nothing was appended.
    /// </summary>
    private static IReadOnlyList<string> ParseArguments(string? rawArguments)
    {
        if (string.IsNullOrWhiteSpace(rawArguments))
        {
            return [];
        }

        var tokens = new List<string>();
        var builder = new StringBuilder();
        char? quote = null;

        foreach (var character in rawArguments)
        {
            // Inside quotes, whitespace and the other quote character are kept literally; only the
            // matching quote closes the group.
            if (quote is not null)
            {
                if (character == quote)
                {
                    quote = null;
                }
                else
                {
                    builder.Append(character);
                }

                continue;
            }

            if (character is '"' or '\'')
            {
                quote = character;
                continue;
            }

            if (char.IsWhiteSpace(character))
            {
                if (builder.Length > 0)
                {
                    tokens.Add(builder.ToString());
                    builder.Clear();
                }

                continue;
            }

            builder.Append(character);
        }

        // Flushes the last token, including text left open by an unterminated quote.
        if (builder.Length > 0)
        {
            tokens.Add(builder.ToString());
        }

        return tokens;
    }

    private static AIRequest ApplyEmbeddedCommandPrompt(AIRequest request, string? embeddedCommandPrompt)
    {
        if (string.IsNullOrWhiteSpace(embeddedCommandPrompt))
        {
            return request;
        }

        // Example: embedded "E" with request command prompt "R" gives "E", two newlines, then "R".
        // With a blank request command prompt, the result is just "E".
        var mergedCommandPrompt = string.IsNullOrWhiteSpace(request.CommandPrompt)
            ? embeddedCommandPrompt
            : embeddedCommandPrompt + Environment.NewLine + Environment.NewLine + request.CommandPrompt;

        return request with
        {
            CommandPrompt = mergedCommandPrompt
        };
    }

    /// <summary>
    /// Builds the prompt in a fixed order: command prompt, a [System] block, optional history as
    /// [Role] blocks, then the trimmed request prompt last. Blank sections and blank-content
    /// messages are skipped.
    /// </summary>
    private static string BuildPrompt(AIRequest request, bool includeHistory)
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

        if (includeHistory)
        {
            foreach (var message in request.Messages)
            {
                if (string.IsNullOrWhiteSpace(message.Content))
                {
                    continue;
                }

                builder.Append('[').Append(message.Role).AppendLine("]");
                builder.AppendLine(message.Content.Trim());
                builder.AppendLine();
            }
        }

        builder.Append(request.Prompt.Trim());
        return builder.ToString();
    }

    private static bool TryGetSessionId(JsonElement content, out string? sessionId)
    {
        // Succeeds only for an object content with a non-blank string session_id. Any other shape
        // leaves sessionId null.
        sessionId = null;
        if (content.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        if (!content.TryGetProperty("session_id", out var value) || value.ValueKind != JsonValueKind.String)
        {
            return false;
        }

        sessionId = value.GetString();
        return !string.IsNullOrWhiteSpace(sessionId);
    }

    private static bool TryGetText(JsonElement content, out string? text)
    {
        text = null;
        // Non-object content, a missing text field, or a non-string text value all fail. A present
        // string still fails if ResponseTextFidelity finds no text in it.
        if (content.ValueKind != JsonValueKind.Object || !content.TryGetProperty("text", out var value) || value.ValueKind != JsonValueKind.String)
        {
            return false;
        }

        text = value.GetString();
        return ResponseTextFidelity.HasText(text);
    }

    /// <summary>
    /// The key combines the trimmed cession value with the working directory, executable path and
    /// model. A null or blank cession yields null, which turns off both session lookup and binding
    /// for that request.
    /// </summary>
    private static string? BuildBindingKey(CessionId? cessionId, string? workingDirectory, string? executablePath, string? model)
    {
        var baseKey = cessionId?.Value;
        // A control character joins the four parts, which are unlikely to contain it, so different
        // splits such as ("a", "b") and ("ab", "") cannot produce the same key. Missing parts
        // become empty strings.
        return string.IsNullOrWhiteSpace(baseKey)
            ? null
            : string.Join('\u001F', baseKey.Trim(), workingDirectory ?? string.Empty, executablePath ?? string.Empty, model ?? string.Empty);
    }
}
