/*
 * Runs prompts through a Kiro command-line agent and turns its message stream into the app's
 * streaming chunks and responses. ExecuteAsync, StreamAsync and SendMessageAsync all go through
 * StreamCoreAsync. It builds the CLI options and a flat text prompt, reads the underlying
 * provider's messages, and emits content deltas followed by one closing error or metadata chunk.
 * Session ids seen in that output are stored in _sessionBindings under the request's cession id,
 * and BuildOptions reads them back on the next request with the same cession. Each public call
 * runs inside an AgentCliRuntimeEnvironmentScope, and the scope is disposed when the call or
 * enumeration ends.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using TallaTia.Libs.Core.Discovery;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Core.Transport;
using TallaTia.Libs.Providers.Kiro;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using ICliProvider = TallaTia.Libs.Providers.ICliProvider<TallaTia.Libs.Providers.Kiro.KiroOptions>;

namespace CalsaBex.ClaudeHelper.AI.Providers;

public sealed class KiroCliProvider : IAIProvider, IVersionedAIProvider
{
    /// <summary>
    /// A configured startupTimeoutMs equal to this value gives way to the platform timeout when the
    /// platform timeout is larger. See ResolveStartupTimeout.
    /// </summary>
    private const int LegacyDefaultStartupTimeoutMs = 5000;

    private readonly ILogger<KiroCliProvider> _logger;
    private readonly ProviderConfiguration _config;
    private readonly ICliProvider _provider;
    private readonly KiroCliPlatformConfiguration _platformConfiguration;
    private readonly IRuntimeEnvironmentResolver? _runtimeEnvironmentResolver;
    private readonly AgentCliLocator _agentCliLocator;
    /// <summary>
    /// Maps a binding key from BuildBindingKey to the last session id seen for it. Overlapping
    /// streams can read and write it at the same time, which is why it is concurrent. Keys compare
    /// ordinally, so cession ids that differ only in case get separate bindings.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _sessionBindings = new(StringComparer.Ordinal);

    public KiroCliProvider(
        ILogger<KiroCliProvider> logger,
        IOptions<ProviderConfiguration> config,
        IOptions<PlatformConfigurationOptions> platformOptions,
        ICliProvider provider,
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        AgentCliLocator? agentCliLocator = null)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _config = config?.Value ?? throw new ArgumentNullException(nameof(config));
        _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        _runtimeEnvironmentResolver = runtimeEnvironmentResolver;
        _agentCliLocator = agentCliLocator ?? AgentCliLocator.Default;
        // Missing platform options fall back to a default KiroCliPlatformConfiguration. Validate
        // runs right away, so invalid platform settings fail at construction instead of on the
        // first request.
        _platformConfiguration = platformOptions?.Value?.KiroCli ?? new KiroCliPlatformConfiguration();
        _platformConfiguration.Validate();

        Capabilities = new ProviderCapabilities
        {
            SupportsStreaming = true,
            SupportsTools = false,
            SupportsSystemMessages = true,
            SupportsArtifacts = false,
        };
    }

    public string Name => AIProviderType.KiroCli.ToStringValue();

    public bool SupportsStreaming => true;

    public ProviderCapabilities Capabilities { get; }

    /// <summary>
    /// Reads the whole stream and joins only the content deltas. An error chunk does not throw: it
    /// sets FinishReason.Unknown, and any text already collected is still returned. The error
    /// message itself is dropped. Usage is always an empty TokenUsage.
    /// </summary>
    public async Task<AIResponse> ExecuteAsync(
        AIRequest request,
        CancellationToken cancellationToken = default)
    {
        var responseBuilder = new StringBuilder();
        var finishReason = FinishReason.Stop;

        await foreach (var chunk in StreamCoreAsync(request, embeddedCommandPrompt: null, cancellationToken))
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

        return new AIResponse
        {
            Content = AIResultContentSanitizer.SanitizeResultContent(responseBuilder.ToString()),
            FinishReason = finishReason,
            Provider = Name,
            Model = ResolveModel(request),
            CompletedAt = DateTimeOffset.UtcNow,
            Usage = new TokenUsage(),
        };
    }

    public IAsyncEnumerable<AIStreamingChunk> StreamAsync(
        AIRequest request,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        => StreamCoreAsync(request, embeddedCommandPrompt: null, cancellationToken);

    public IAsyncEnumerable<AIStreamingChunk> SendMessageAsync(
        AIRequest request,
        string? embeddedCommandPrompt = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        => StreamCoreAsync(request, embeddedCommandPrompt, cancellationToken);

    public async Task<ProviderTestResult> PingAsync(CancellationToken cancellationToken = default)
    {
        var stopwatch = Stopwatch.StartNew();
        // The scope is disposed when the method returns, so the pushed environment covers both the
        // successful ping and the catch path.
        await using var _ = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(_runtimeEnvironmentResolver, cancellationToken);
        try
        {
            var pingResult = await _provider.PingAsync(cancellationToken);
            stopwatch.Stop();

            return new ProviderTestResult
            {
                ProviderName = Name,
                Success = pingResult.Success,
                ResponseTimeMs = stopwatch.ElapsedMilliseconds,
                ErrorMessage = pingResult.ErrorMessage,
                Timestamp = DateTimeOffset.UtcNow,
            };
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            _logger.LogError(ex, "Kiro ping failed.");

            return new ProviderTestResult
            {
                ProviderName = Name,
                Success = false,
                ResponseTimeMs = stopwatch.ElapsedMilliseconds,
                ErrorMessage = ex.Message,
                Timestamp = DateTimeOffset.UtcNow,
            };
        }
    }

    public async Task<string?> GetVersionAsync(CancellationToken cancellationToken = default)
    {
        await using var _ = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(_runtimeEnvironmentResolver, cancellationToken);
        // Discovery uses the same executable path rule as streaming and the environment pushed by
        // the scope above, so the version reported matches the binary that requests would run.
        var discovery = await _agentCliLocator.DiscoverAsync(
            AIProviderType.KiroCli,
            ResolveExecutablePath(),
            AgentCliRuntimeEnvironmentScope.CurrentEnvironment,
            cancellationToken);

        return discovery.Version;
    }

    public ValueTask DisposeAsync()
        => _provider.DisposeAsync();

    private async IAsyncEnumerable<AIStreamingChunk> StreamCoreAsync(
        AIRequest request,
        string? embeddedCommandPrompt,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Because this is an iterator, the scope stays pushed for as long as the caller keeps
        // enumerating, not only while options are being built.
        await using var runtimeEnvironmentScope = await AgentCliRuntimeEnvironmentScope.PushIfNeededAsync(_runtimeEnvironmentResolver, cancellationToken);
        var effectiveRequest = ApplyEmbeddedCommandPrompt(request, embeddedCommandPrompt);
        var options = BuildOptions(effectiveRequest);
        var prompt = BuildPrompt(effectiveRequest);
        // Computed again only for debug metadata. It gives the same key BuildOptions used to look
        // up the cached session.
        var bindingKey = BuildBindingKey(
            effectiveRequest.CessionId,
            options.WorkingDirectory,
            options.ExecutablePath,
            options.Model);
        var metadataContext = ProviderDebugMetadataBuilder.Create(
            Name,
            options.SessionId,
            bindingKey,
            effectiveRequest.CessionId?.Value,
            options.ExecutablePath,
            options.WorkingDirectory,
            options.Model,
            options.StartupTimeout?.ToString("c"),
            options.AuthenticationMethod,
            options.BootstrapMethod,
            ProviderDebugMetadataBuilder.SerializeKeyValuePairs(options.EnvironmentVariables),
            ProviderDebugMetadataBuilder.SerializeValues(options.ExtraArguments),
            ProviderDebugMetadataBuilder.SerializeKeyValuePairs(options.AuthenticationInfo),
            ProviderDebugMetadataBuilder.SerializeKeyValuePairs(options.BootstrapParameters));
        string? observedSessionId = null;
        string? lastAssistantText = null;
        var emittedFailure = false;
        var emittedAssistantDelta = false;

        // SessionId at this point is the value BuildOptions took from _sessionBindings, or null
        // when this cession has no binding yet.
        await foreach (var message in _provider.ExecuteAsync(
            options with { SessionId = observedSessionId ?? options.SessionId },
            prompt,
            cancellationToken))
        {
            // Checked before any other handling, so lifecycle and failure messages can also carry
            // a session id. When several messages carry one, the last one is kept.
            if (TryGetSessionId(message.Content, out var observedSession))
            {
                observedSessionId = observedSession;
                metadataContext = metadataContext.WithObservedSession(observedSession);
            }

            // Lifecycle messages only enrich the metadata context and are never sent to the
            // caller.
            if (ProviderDebugMetadataBuilder.TryCaptureLifecycle(message, metadataContext, out var lifecycleContext))
            {
                metadataContext = lifecycleContext;
                continue;
            }

            // The first failure yields a single completed error chunk and stops reading.
            // emittedFailure then suppresses the closing chunks after the loop.
            if (NormalizedAcpCliAdapter.TryGetFailureMessage(message.Content, out var failureMessage))
            {
                emittedFailure = true;
                yield return metadataContext.Apply(new AIStreamingChunk
                {
                    Content = string.Empty,
                    Type = StreamingChunkType.Error,
                    ErrorMessage = failureMessage,
                    IsComplete = true,
                    ProviderSessionId = observedSessionId,
                });
                break;
            }

            // The adapter receives and updates the previous assistant text by reference and
            // reports whether there is new output. Assistant messages with no delta fall through
            // to the completion check, and all other message types are ignored.
            if (string.Equals(message.Type, "assistant", StringComparison.OrdinalIgnoreCase)
                && TryGetText(message.Content, out var text)
                && NormalizedAcpCliAdapter.TryCreateIncrementalAssistantDelta(text, ref lastAssistantText, out var delta))
            {
                emittedAssistantDelta = true;
                yield return metadataContext.Apply(new AIStreamingChunk
                {
                    Content = delta,
                    Type = StreamingChunkType.ContentDelta,
                    IsComplete = false,
                });
                continue;
            }

            if (string.Equals(message.Type, "terminal.completed", StringComparison.OrdinalIgnoreCase))
            {
                break;
            }
        }

        // The session is bound even after a failure or an empty result, as long as a session id
        // was seen and the request has a cession id.
        BindSession(effectiveRequest, options, observedSessionId);

        if (emittedFailure)
        {
            yield break;
        }

        // A run that ended without any assistant delta is reported as an error rather than as a
        // successful empty answer.
        if (!emittedAssistantDelta)
        {
            yield return metadataContext.Apply(new AIStreamingChunk
            {
                Content = string.Empty,
                Type = StreamingChunkType.Error,
                ErrorMessage = "kiro-cli completed without returning any assistant output.",
                IsComplete = true,
                ProviderSessionId = observedSessionId,
            });
            yield break;
        }

        // The success terminator carries IsComplete, an empty usage and the observed session id
        // for the caller.
        yield return metadataContext.Apply(new AIStreamingChunk
        {
            Content = string.Empty,
            Type = StreamingChunkType.Metadata,
            IsComplete = true,
            Usage = new TokenUsage(),
            ProviderSessionId = observedSessionId,
        });
    }

    /// <summary>
    /// Each option prefers provider Settings, then platform configuration. Blank values count as
    /// absent for the auth and bootstrap fields. For example, Settings authMethod "  " with
    /// platform AuthenticationMethod "token" yields "token".
    /// </summary>
    private KiroOptions BuildOptions(AIRequest request)
    {
        var workingDirectory = ResolveWorkingDirectory(request);
        var executablePath = ResolveExecutablePath();
        var model = ResolveModel(request);
        var bindingKey = BuildBindingKey(request.CessionId, workingDirectory, executablePath, model);
        // A null binding key, meaning no usable cession id, skips the cache and starts without a
        // session id.
        var sessionId = bindingKey is not null && _sessionBindings.TryGetValue(bindingKey, out var cachedSessionId)
            ? cachedSessionId
            : null;
        return new KiroOptions
        {
            ExecutablePath = executablePath,
            WorkingDirectory = workingDirectory,
            Model = model,
            SessionId = sessionId,
            StartupTimeout = ResolveStartupTimeout(),
            EnvironmentVariables = ResolveEnvironmentVariables(),
            ExtraArguments = ResolveExtraArguments(),
            AuthenticationMethod = ResolveOptionalSetting("authMethod", "AuthMethod")
                ?? NormalizeOptional(_platformConfiguration.AuthenticationMethod),
            AuthenticationToken = ResolveOptionalSetting("authToken", "AuthToken")
                ?? NormalizeOptional(_platformConfiguration.AuthenticationToken),
            BootstrapMethod = ResolveOptionalSetting("bootstrapMethod", "BootstrapMethod")
                ?? NormalizeOptional(_platformConfiguration.BootstrapMethod),
        };
    }

    /// <summary>
    /// Needs both a cession id and a non-blank session id. An existing binding is overwritten, so
    /// the most recent session for a cession wins.
    /// </summary>
    private void BindSession(AIRequest request, KiroOptions options, string? sessionId)
    {
        if (!request.CessionId.HasValue || string.IsNullOrWhiteSpace(sessionId))
        {
            return;
        }

        var bindingKey = BuildBindingKey(
            request.CessionId,
            options.WorkingDirectory,
            options.ExecutablePath,
            options.Model);

        if (bindingKey is null)
        {
            return;
        }

        _sessionBindings[bindingKey] = sessionId;
    }

    private string ResolveExecutablePath()
    {
        // A configured path is trimmed. The platform path is used exactly as stored.
        return !string.IsNullOrWhiteSpace(_config.ExecutablePath)
            ? _config.ExecutablePath.Trim()
            : _platformConfiguration.ExecutablePath;
    }

    /// <summary>
    /// The request value wins over configuration, and blank becomes null. For example, request "  "
    /// with config " /repo " gives "/repo".
    /// </summary>
    private string? ResolveWorkingDirectory(AIRequest request)
    {
        var workingDirectory = !string.IsNullOrWhiteSpace(request.WorkingDirectory)
            ? request.WorkingDirectory
            : _config.WorkingDirectory;

        return string.IsNullOrWhiteSpace(workingDirectory)
            ? null
            : workingDirectory.Trim();
    }

    private string? ResolveModel(AIRequest request)
    {
        var model = !string.IsNullOrWhiteSpace(request.Model)
            ? request.Model
            : _config.Model;

        return string.IsNullOrWhiteSpace(model)
            ? null
            : model.Trim();
    }

    /// <summary>
    /// Examples: setting "5000" with platform 30000 ms gives the platform timeout; "5000" with
    /// platform 3000 gives 5000 ms; "0" gives zero; "abc", "-1" or no setting gives the platform
    /// timeout.
    /// </summary>
    private TimeSpan ResolveStartupTimeout()
    {
        var rawValue = ResolveSettingValue("startupTimeoutMs", "StartupTimeoutMs");

        if (!string.IsNullOrWhiteSpace(rawValue)
            && int.TryParse(rawValue, out var configuredTimeout)
            && configuredTimeout >= 0)
        {
            return configuredTimeout == LegacyDefaultStartupTimeoutMs
                && _platformConfiguration.StartupTimeoutMs > LegacyDefaultStartupTimeoutMs
                ? _platformConfiguration.GetStartupTimeout()
                : TimeSpan.FromMilliseconds(configuredTimeout);
        }

        return _platformConfiguration.GetStartupTimeout();
    }

    /// <summary>
    /// When the platform has no variables, an empty case-insensitive dictionary is returned, so
    /// callers never get null.
    /// </summary>
    private IReadOnlyDictionary<string, string> ResolveEnvironmentVariables()
        => _platformConfiguration.GetEnvironmentVariables()
            ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A configured arguments string replaces the platform arguments entirely; the two are not
    /// merged. A present but empty setting is not null, so it also overrides them and yields no
    /// arguments.
    /// </summary>
    private IReadOnlyList<string> ResolveExtraArguments()
        => ParseArguments(ResolveSettingValue("arguments", "Arguments") ?? _platformConfiguration.Arguments);

    private string? ResolveOptionalSetting(params string[] keys)
        => NormalizeOptional(ResolveSettingValue(keys));

    /// <summary>
    /// First tries each key exactly, in the order given, using the Settings dictionary's own
    /// comparer. Then it scans for a case-insensitive match, taking the first pair in enumeration
    /// order. Values are returned untrimmed and may be blank.
    /// </summary>
    private string? ResolveSettingValue(params string[] keys)
    {
        foreach (var key in keys)
        {
            if (_config.Settings.TryGetValue(key, out var value))
            {
                return value;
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
    /// Splits on whitespace. Single or double quotes group text, and the quotes themselves are
    /// removed. There is no escape handling. For example, --a "b c" 'd' gives [--a, b c, d], and
    /// x"y z" gives [xy z]. An unclosed quote keeps the rest of the string as one argument.
    /// </summary>
    private static IReadOnlyList<string> ParseArguments(string? rawArguments)
    {
        if (string.IsNullOrWhiteSpace(rawArguments))
        {
            return Array.Empty<string>();
        }

        var arguments = new List<string>();
        var current = new StringBuilder();
        char? quote = null;

        foreach (var character in rawArguments)
        {
            // Inside quotes only the matching quote character ends the group, so 'a"b' gives a"b.
            if (quote.HasValue)
            {
                if (character == quote.Value)
                {
                    quote = null;
                    continue;
                }

                current.Append(character);
                continue;
            }

            // A quote in the middle of a token starts quoting without splitting the token.
            if (character is '"' or '\'')
            {
                quote = character;
                continue;
            }

            if (char.IsWhiteSpace(character))
            {
                // Runs of whitespace produce no empty arguments, and a lone "" produces nothing
                // because current stays empty.
                if (current.Length > 0)
                {
                    arguments.Add(current.ToString());
                    current.Clear();
                }

                continue;
            }

            current.Append(character);
        }

        if (current.Length > 0)
        {
            arguments.Add(current.ToString());
        }

        return arguments;
    }

    /// <summary>
    /// The embedded prompt goes before any existing command prompt, separated by a blank line. A
    /// blank embedded prompt returns the original request instance unchanged.
    /// </summary>
    private static AIRequest ApplyEmbeddedCommandPrompt(
        AIRequest request,
        string? embeddedCommandPrompt)
    {
        if (string.IsNullOrWhiteSpace(embeddedCommandPrompt))
        {
            return request;
        }

        var combinedPrompt = string.IsNullOrWhiteSpace(request.CommandPrompt)
            ? embeddedCommandPrompt
            : $"{embeddedCommandPrompt}{Environment.NewLine}{Environment.NewLine}{request.CommandPrompt}";

        return request with
        {
            CommandPrompt = combinedPrompt,
        };
    }

    /// <summary>
    /// Flattens the request into one text block in this order: the command prompt, a [System]
    /// section, one [Role] section per non-blank message, then the trimmed user prompt with no
    /// trailing newline. Each section ends with a blank line.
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

            builder.Append('[').Append(message.Role).AppendLine("]");
            builder.AppendLine(message.Content.Trim());
            builder.AppendLine();
        }

        builder.Append(request.Prompt.Trim());
        return builder.ToString();
    }

    /// <summary>
    /// Only a non-blank string session_id property counts. Non-object content and other value kinds
    /// return false.
    /// </summary>
    private static bool TryGetSessionId(JsonElement content, out string? sessionId)
    {
        sessionId = null;

        if (content.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        if (!content.TryGetProperty("session_id", out var sessionElement) || sessionElement.ValueKind != JsonValueKind.String)
        {
            return false;
        }

        sessionId = sessionElement.GetString();
        return !string.IsNullOrWhiteSpace(sessionId);
    }

    /// <summary>
    /// Reads a string text property and returns true only when ResponseTextFidelity accepts it as
    /// text.
    /// </summary>
    private static bool TryGetText(JsonElement content, out string? text)
    {
        text = null;

        if (content.ValueKind != JsonValueKind.Object
            || !content.TryGetProperty("text", out var textElement)
            || textElement.ValueKind != JsonValueKind.String)
        {
            return false;
        }

        text = textElement.GetString();
        return ResponseTextFidelity.HasText(text);
    }

    private static string? NormalizeOptional(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// The key is the trimmed cession id alone. A null or blank id gives null, which turns off both
    /// session lookup and binding. The directory, path and model arguments do not change the key.
    /// </summary>
    private static string? BuildBindingKey(
        CessionId? cessionId,
        string? workingDirectory,
        string? executablePath,
        string? model)
    {
        return NormalizeOptional(cessionId?.Value);
    }
}
