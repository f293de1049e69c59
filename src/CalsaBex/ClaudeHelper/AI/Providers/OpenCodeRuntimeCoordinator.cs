/*
 * Resolves OpenCode settings into standalone-server options and asks the server client to acquire,
 * warm up or invalidate a runtime. Each lifecycle result is recorded as a status snapshot in the
 * status store. ResolveConfiguration picks the working directory and base URL. When no usable base
 * URL is set, it also merges skill directories into the OPENCODE_CONFIG_CONTENT JSON carried in
 * the options' environment. PersistSnapshotAsync first rewrites missing-executable failures into a
 * clearer message, then reads the stored snapshot so LastSucceededAt carries over when a result is
 * not Ready. Lifecycle exceptions during acquisition are persisted the same way and rethrown as
 * InvalidOperationException.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using TallaTia.Libs.Providers.OpenCode;
using CalsaBex.ClaudeHelper.AI.BuiltInSkills;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

public class OpenCodeRuntimeCoordinator
{
    /// <summary>
    /// Environment variable whose JSON content is read, extended with skill paths and written back
    /// into the options' environment variables.
    /// </summary>
    private const string ConfigContentVariable = "OPENCODE_CONFIG_CONTENT";
    private readonly ILogger<OpenCodeRuntimeCoordinator> _logger;
    private readonly IOpenCodeRuntimeStatusStore _statusStore;
    private readonly IOpenCodeStandaloneServerClient _standaloneServerClient;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Optional; when null, the resolution falls back to BuiltInSkillLaunchMaterial.None, so no
    /// skill paths are collected and the config variable is left as supplied.
    /// </summary>
    private readonly IBuiltInSkillLaunchResolver? _builtInSkillLaunchResolver;

    /// <summary>
    /// Uses the system clock; the internal overload accepts any TimeProvider, which
    /// MarkSkippedAsync reads for its attempt time.
    /// </summary>
    public OpenCodeRuntimeCoordinator(
        ILogger<OpenCodeRuntimeCoordinator> logger,
        IOpenCodeRuntimeStatusStore statusStore,
        IOpenCodeStandaloneServerClient standaloneServerClient,
        IBuiltInSkillLaunchResolver? builtInSkillLaunchResolver = null)
        : this(logger, statusStore, standaloneServerClient, TimeProvider.System, builtInSkillLaunchResolver)
    {
    }

    internal OpenCodeRuntimeCoordinator(
        ILogger<OpenCodeRuntimeCoordinator> logger,
        IOpenCodeRuntimeStatusStore statusStore,
        IOpenCodeStandaloneServerClient standaloneServerClient,
        TimeProvider timeProvider,
        IBuiltInSkillLaunchResolver? builtInSkillLaunchResolver = null)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _statusStore = statusStore ?? throw new ArgumentNullException(nameof(statusStore));
        _standaloneServerClient = standaloneServerClient ?? throw new ArgumentNullException(nameof(standaloneServerClient));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        _builtInSkillLaunchResolver = builtInSkillLaunchResolver;
    }

    /// <summary>
    /// heroId only reaches the skill resolver; it does not affect the base URL, directory or
    /// timeouts in the resolved options.
    /// </summary>
    internal async Task<OpenCodeRuntimeContext> GetRuntimeAsync(
        OpenCodeSettings settings,
        string? workingDirectoryOverride = null,
        string? heroId = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(settings);

        var configuration = ResolveConfiguration(settings, workingDirectoryOverride, heroId);
        try
        {
            var runtime = await _standaloneServerClient.AcquireAsync(configuration, cancellationToken)
                .ConfigureAwait(false);
            // The returned snapshot is discarded; only the store update matters here.
            _ = await PersistSnapshotAsync(runtime.LifecycleResult, configuration.WorkingDirectory, cancellationToken)
                .ConfigureAwait(false);

            _logger.LogInformation(
                "Connected OpenCode runtime through libs standalone host. baseUrl={BaseUri} ownsRuntime={OwnsRuntime} profile={ExecutionProfile} stage={LifecycleStage} workingDirectory={WorkingDirectory}",
                runtime.BaseUri,
                runtime.OwnsRuntime,
                runtime.ExecutionProfile,
                FormatLifecycleStage(runtime.LifecycleResult.Stage),
                configuration.WorkingDirectory ?? "(none)");
            // Logged only when the server client reports it did not start the runtime.
            // ResolveConfiguration already skips skill injection whenever a valid base URL is set.
            if (!runtime.OwnsRuntime)
            {
                _logger.LogInformation(
                    "OpenCode runtime at {BaseUri} is attached and TallaTia did not start it. " +
                    "Built-in skills, including calrero, and the runtime context variables {VariableNames} are not provided to it. " +
                    "The calrero command in this runtime needs --base-url or the local CLI config file.",
                    runtime.BaseUri, string.Join(", ",
                    [
                        "CALRERO_API_BASE_URL",
                        "CALRERO_VERSION",
                        "CALRERO_DEPLOYMENT_TYPE",
                        "CALRERO_API_LANG",
                        "CALRERO_SESSION_ID",
                        "CALRERO_PROJECT_ID",
                        "CALRERO_PROJECT_NAME",
                        "CALRERO_PROJECT_PATH",
                        "CALRERO_WORKING_DIRECTORY",
                    ]));
            }

            return new OpenCodeRuntimeContext(
                runtime.RuntimeKey,
                configuration.WorkingDirectory,
                configuration,
                runtime);
        }
        catch (OpenCodeStandaloneServerLifecycleException ex)
        {
            // The failure result is translated first, so the stored LastError and the thrown
            // message both carry the clarified missing-executable text when it applies. If the
            // translated result has no message, the library exception's message is used.
            var translated = TranslateLifecycleResult(ex.Result, configuration.WorkingDirectory);
            _ = await PersistSnapshotAsync(translated, configuration.WorkingDirectory, cancellationToken)
                .ConfigureAwait(false);
            throw new InvalidOperationException(translated.ErrorMessage ?? ex.Message, ex);
        }
    }

    /// <summary>
    /// The lifecycle result is persisted and the resulting snapshot returned. No hero is passed, so
    /// the skill resolver is asked with a null heroId.
    /// </summary>
    public async Task<OpenCodeRuntimeStatusSnapshot> WarmupAsync(
        OpenCodeSettings settings,
        string? workingDirectoryOverride = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(settings);

        var configuration = ResolveConfiguration(settings, workingDirectoryOverride);
        var lifecycleResult = await _standaloneServerClient.WarmupAsync(configuration, cancellationToken)
            .ConfigureAwait(false);
        return await PersistSnapshotAsync(lifecycleResult, configuration.WorkingDirectory, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Writes a Skipped snapshot without contacting the server client. Only LastSucceededAt is
    /// carried over from the stored snapshot, and a null reason gets the default text below.
    /// </summary>
    public async Task<OpenCodeRuntimeStatusSnapshot> MarkSkippedAsync(
        OpenCodeSettings settings,
        string? reason = null,
        string? workingDirectoryOverride = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(settings);

        var configuration = ResolveConfiguration(settings, workingDirectoryOverride);
        var current = await _statusStore.GetSnapshotAsync(cancellationToken).ConfigureAwait(false);
        var attemptedAt = _timeProvider.GetUtcNow();

        var snapshot = new OpenCodeRuntimeStatusSnapshot
        {
            Status = OpenCodeRuntimeStatusKind.Skipped,
            LifecycleStage = FormatLifecycleStage(OpenCodeLifecycleStage.Skipped),
            LastAttemptedAt = attemptedAt,
            LastSucceededAt = current.LastSucceededAt,
            BaseUri = configuration.BaseUrl,
            ExecutionProfile = ResolveExecutionProfile(configuration),
            OwnsRuntime = string.IsNullOrWhiteSpace(configuration.BaseUrl),
            WorkingDirectory = configuration.WorkingDirectory,
            LastError = reason ?? "OpenCode runtime startup was skipped because AI:OpenCode:Enabled is false.",
        };

        await _statusStore.SetSnapshotAsync(snapshot, cancellationToken).ConfigureAwait(false);
        return snapshot;
    }

    public Task<OpenCodeRuntimeStatusSnapshot> GetLatestSnapshotAsync(CancellationToken cancellationToken = default)
    {
        return _statusStore.GetSnapshotAsync(cancellationToken);
    }

    /// <summary>
    /// Resolves options from settings. The internal overload instead reuses the options and
    /// directory held by an acquired runtime context.
    /// </summary>
    public async Task InvalidateAsync(
        OpenCodeSettings settings,
        string? workingDirectoryOverride = null,
        string? reason = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(settings);

        var configuration = ResolveConfiguration(settings, workingDirectoryOverride);
        var lifecycleResult = await _standaloneServerClient.InvalidateAsync(configuration, reason, cancellationToken)
            .ConfigureAwait(false);
        _ = await PersistSnapshotAsync(lifecycleResult, configuration.WorkingDirectory, cancellationToken)
            .ConfigureAwait(false);
    }

    internal async Task InvalidateAsync(
        OpenCodeRuntimeContext runtime,
        string? reason = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(runtime);

        var lifecycleResult = await _standaloneServerClient.InvalidateAsync(runtime.Options, reason, cancellationToken)
            .ConfigureAwait(false);
        _ = await PersistSnapshotAsync(lifecycleResult, runtime.Directory, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Translation runs before the snapshot is built, so the stored LastError holds the clarified
    /// message. The previous snapshot is read only to keep LastSucceededAt.
    /// </summary>
    private async Task<OpenCodeRuntimeStatusSnapshot> PersistSnapshotAsync(
        OpenCodeStandaloneServerLifecycleResult result,
        string? workingDirectory,
        CancellationToken cancellationToken)
    {
        result = TranslateLifecycleResult(result, workingDirectory);
        var current = await _statusStore.GetSnapshotAsync(cancellationToken).ConfigureAwait(false);
        var snapshot = TranslateSnapshot(result, workingDirectory, current);
        await _statusStore.SetSnapshotAsync(snapshot, cancellationToken).ConfigureAwait(false);
        return snapshot;
    }

    private OpenCodeRuntimeStatusSnapshot TranslateSnapshot(
        OpenCodeStandaloneServerLifecycleResult result,
        string? workingDirectory,
        OpenCodeRuntimeStatusSnapshot previous)
    {
        ArgumentNullException.ThrowIfNull(result);
        ArgumentNullException.ThrowIfNull(previous);

        return new OpenCodeRuntimeStatusSnapshot
        {
            Status = result.Status switch
            {
                OpenCodeStandaloneServerStatus.Initializing => OpenCodeRuntimeStatusKind.Initializing,
                OpenCodeStandaloneServerStatus.Ready => OpenCodeRuntimeStatusKind.Ready,
                OpenCodeStandaloneServerStatus.Unhealthy => OpenCodeRuntimeStatusKind.Unhealthy,
                _ => OpenCodeRuntimeStatusKind.Skipped,
            },
            LifecycleStage = FormatLifecycleStage(result.Stage),
            LastAttemptedAt = result.AttemptedAt,
            LastSucceededAt = result.Status == OpenCodeStandaloneServerStatus.Ready
                ? result.LastSucceededAt ?? result.AttemptedAt
                : previous.LastSucceededAt,
            BaseUri = result.BaseUri,
            ExecutionProfile = result.ExecutionProfile,
            OwnsRuntime = result.OwnsRuntime,
            WorkingDirectory = result.WorkingDirectory ?? workingDirectory,
            LastError = result.ErrorMessage,
        };
    }

    /// <summary>
    /// Returns the same instance unless it is a missing-executable failure whose message changes.
    /// In that case it copies every field, replacing ErrorMessage and filling WorkingDirectory from
    /// the fallback.
    /// </summary>
    private static OpenCodeStandaloneServerLifecycleResult TranslateLifecycleResult(
        OpenCodeStandaloneServerLifecycleResult result,
        string? workingDirectory)
    {
        ArgumentNullException.ThrowIfNull(result);
        if (!IsMissingExecutableFailure(result))
        {
            return result;
        }

        var resolvedWorkingDirectory = result.WorkingDirectory ?? workingDirectory;
        var translatedMessage = BuildMissingExecutableMessage(result.ErrorMessage, resolvedWorkingDirectory);
        if (string.Equals(result.ErrorMessage, translatedMessage, StringComparison.Ordinal))
        {
            return result;
        }

        return new OpenCodeStandaloneServerLifecycleResult
        {
            Status = result.Status,
            Stage = result.Stage,
            RuntimeKey = result.RuntimeKey,
            BaseUri = result.BaseUri,
            Version = result.Version,
            ExecutionProfile = result.ExecutionProfile,
            OwnsRuntime = result.OwnsRuntime,
            WorkingDirectory = resolvedWorkingDirectory,
            AttemptedAt = result.AttemptedAt,
            LastSucceededAt = result.LastSucceededAt,
            ErrorMessage = translatedMessage,
            DiagnosticOutput = result.DiagnosticOutput,
        };
    }

    /// <summary>
    /// Matches only failures at the OwnedRuntime stage with the "live" profile. The message must
    /// mention "executable" together with "not found" or "missing", all case-insensitive.
    /// "Executable not found" matches, while "file not found" does not.
    /// </summary>
    private static bool IsMissingExecutableFailure(OpenCodeStandaloneServerLifecycleResult result)
    {
        if (result.Stage != OpenCodeLifecycleStage.OwnedRuntime)
        {
            return false;
        }

        if (!string.Equals(result.ExecutionProfile, "live", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var message = result.ErrorMessage;
        return !string.IsNullOrWhiteSpace(message)
            && message.Contains("executable", StringComparison.OrdinalIgnoreCase)
            && (message.Contains("not found", StringComparison.OrdinalIgnoreCase)
                || message.Contains("missing", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A blank directory shows as (none). The trimmed original message is appended as RootCause
    /// only when it has text.
    /// </summary>
    private static string BuildMissingExecutableMessage(string? originalMessage, string? workingDirectory)
    {
        var workingDirectoryLabel = string.IsNullOrWhiteSpace(workingDirectory)
            ? "(none)"
            : workingDirectory.Trim();
        if (string.IsNullOrWhiteSpace(originalMessage))
        {
            return $"OpenCodeCli runtime is unavailable because the OpenCode executable is missing or was not found. WorkingDirectory='{workingDirectoryLabel}'.";
        }

        return $"OpenCodeCli runtime is unavailable because the OpenCode executable is missing or was not found. WorkingDirectory='{workingDirectoryLabel}'. RootCause: {originalMessage.Trim()}";
    }

    /// <summary>
    /// A blank override falls back to settings.WorkingDirectory. Environment variables are copied
    /// into a new ordinal dictionary, so skill injection never modifies
    /// settings.EnvironmentVariables.
    /// </summary>
    internal OpenCodeStandaloneServerOptions ResolveConfiguration(
        OpenCodeSettings settings,
        string? workingDirectoryOverride,
        string? heroId = null)
    {
        var workingDirectory = ResolveWorkingDirectory(
            string.IsNullOrWhiteSpace(workingDirectoryOverride) ? settings.WorkingDirectory : workingDirectoryOverride);
        // A relative or unparsable base URI becomes null. That leaves BaseUrl unset and lets skill
        // injection run, as for a locally started runtime.
        var baseUri = ResolveBaseUri(settings.BaseUri);
        var environmentVariables = settings.EnvironmentVariables is null
            ? new Dictionary<string, string>(StringComparer.Ordinal)
            : settings.EnvironmentVariables.ToDictionary(
                pair => pair.Key,
                pair => pair.Value,
                StringComparer.Ordinal);
        ApplyBuiltInSkillsEnvironment(environmentVariables, attachedRuntime: baseUri is not null, heroId);

        return new OpenCodeStandaloneServerOptions
        {
            ExecutablePath = settings.ExecutablePath,
            BaseUrl = baseUri?.ToString(),
            ServerPassword = settings.ServerPassword,
            WorkingDirectory = workingDirectory,
            Workspace = settings.Workspace,
            StartupTimeout = TimeSpan.FromSeconds(settings.StartupTimeoutSeconds),
            RequestTimeout = TimeSpan.FromSeconds(settings.RequestTimeoutSeconds),
            EnvironmentVariables = environmentVariables,
            RunEnvironmentVariables = AgentRunEnvironment.FromContext(AgentRunContextScope.Current, _logger),
            ExtraArguments = [],
        };
    }

    /// <summary>
    /// Collects the built-in skill root and any user skill directories. Each one is added to
    /// skills.paths in the config JSON unless an ordinal-equal entry already exists.
    /// </summary>
    private void ApplyBuiltInSkillsEnvironment(
        IDictionary<string, string> environmentVariables,
        bool attachedRuntime,
        string? heroId)
    {
        if (attachedRuntime)
        {
            return;
        }

        var material = _builtInSkillLaunchResolver?.Resolve(
            AIProviderType.OpenCodeCli,
            heroId) ?? BuiltInSkillLaunchMaterial.None;
        var skillPaths = new List<string>();
        if (material.HasBuiltInSkills && material.RootDirectory is not null)
        {
            skillPaths.Add(material.RootDirectory);
        }

        if (material.HasUserSkills && material.UserSkills is { } userSkills)
        {
            skillPaths.AddRange(userSkills.SkillDirectories);
        }

        if (skillPaths.Count == 0)
        {
            return;
        }

        // A value already in the options' variables takes precedence over the process environment.
        // The merged JSON is only written into the options dictionary, so the process environment
        // is unchanged.
        var existingConfigContent = environmentVariables.TryGetValue(
            ConfigContentVariable,
            out var providedConfigContent)
            ? providedConfigContent
            : Environment.GetEnvironmentVariable(ConfigContentVariable);
        try
        {
            // With empty content and one skill root ROOT, the result is
            // {"skills":{"paths":["ROOT"]}}. Other keys in existing content are kept.
            var root = string.IsNullOrWhiteSpace(existingConfigContent)
                ? new JsonObject()
                : JsonNode.Parse(existingConfigContent) as JsonObject
                    ?? throw new JsonException(
                        $"{ConfigContentVariable} must be a JSON object.");
            var skills = root["skills"] switch
            {
                null => new JsonObject(),
                JsonObject value => value,
                _ => throw new JsonException(
                    $"{ConfigContentVariable} 'skills' must be a JSON object."),
            };
            var paths = skills["paths"] switch
            {
                null => new JsonArray(),
                JsonArray value => value,
                _ => throw new JsonException(
                    $"{ConfigContentVariable} 'skills.paths' must be a JSON array."),
            };
            foreach (var skillPath in skillPaths)
            {
                // GetValue<string> throws InvalidOperationException for non-string entries, which
                // the catch below handles like malformed JSON. A null entry compares as null and
                // never matches.
                if (!paths.Any(path => string.Equals(
                    path?.GetValue<string>(),
                    skillPath,
                    StringComparison.Ordinal)))
                {
                    paths.Add(skillPath);
                }
            }

            skills["paths"] = paths;
            root["skills"] = skills;
            environmentVariables[ConfigContentVariable] = root.ToJsonString();
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException)
        {
            _logger.LogWarning(
                ex,
                "Built-in skills could not be added to agent CLI 'OpenCodeCli' because the user's {Variable} could not be extended. The run starts without built-in skills. Cause: {Cause}",
                ConfigContentVariable,
                ex.Message);
        }
    }

    private static string ResolveExecutionProfile(OpenCodeStandaloneServerOptions options)
    {
        if (!string.IsNullOrWhiteSpace(options.BaseUrl))
        {
            return "attach";
        }

        return "live";
    }

    /// <summary>
    /// Falls back to the raw string when Path.GetFullPath throws, so resolution itself never fails
    /// on a bad path.
    /// </summary>
    private static string? ResolveWorkingDirectory(string? workingDirectory)
    {
        if (string.IsNullOrWhiteSpace(workingDirectory))
        {
            return null;
        }

        try
        {
            return Path.GetFullPath(workingDirectory);
        }
        catch
        {
            return workingDirectory;
        }
    }

    private static Uri? ResolveBaseUri(string? baseUri)
    {
        return Uri.TryCreate(baseUri, UriKind.Absolute, out var uri)
            ? uri
            : null;
    }

    /// <summary>
    /// Stages map to snake_case labels used in snapshots and logs; any unlisted value becomes
    /// "none".
    /// </summary>
    private static string FormatLifecycleStage(OpenCodeLifecycleStage stage)
    {
        return stage switch
        {
            OpenCodeLifecycleStage.Attach => "attach",
            OpenCodeLifecycleStage.OwnedRuntime => "owned_runtime",
            OpenCodeLifecycleStage.HealthProbe => "health_probe",
            OpenCodeLifecycleStage.Invalidated => "invalidated",
            OpenCodeLifecycleStage.Ready => "ready",
            OpenCodeLifecycleStage.Skipped => "skipped",
            _ => "none",
        };
    }
}
