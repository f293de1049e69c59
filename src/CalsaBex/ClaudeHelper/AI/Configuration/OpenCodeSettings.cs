using Microsoft.Extensions.Options;

namespace CalsaBex.ClaudeHelper.AI.Configuration;

/// <summary>
/// OpenCode runtime configuration.
/// </summary>
public class OpenCodeSettings
{
    public const string SectionName = "AI:OpenCode";

    /// <summary>
    /// 7200 seconds (2 hours) equals the default LongRunningExecutionSeconds; raising it above the
    /// policy value fails validation.
    /// </summary>
    public const int DefaultRequestTimeoutSeconds = 7200;
    public const int DefaultStartupTimeoutSeconds = 120;
    public const int DefaultModelCatalogRefreshTimeoutSeconds = 15;

    /// <summary>
    /// Gets or sets whether the OpenCode runtime is enabled.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Gets or sets the base URI for the local or remote OpenCode server.
    /// </summary>
    public string? BaseUri { get; set; }

    /// <summary>
    /// Gets or sets the OpenCode CLI executable path used to launch a local server when BaseUri is not configured.
    /// </summary>
    public string? ExecutablePath { get; set; } = "opencode";

    /// <summary>
    /// Gets or sets the optional server authentication password.
    /// </summary>
    public string? ServerPassword { get; set; }

    /// <summary>
    /// Gets or sets the maximum wall-clock seconds for one OpenCode task before it is cancelled.
    /// </summary>
    public int RequestTimeoutSeconds { get; set; } = DefaultRequestTimeoutSeconds;

    /// <summary>
    /// Gets or sets the maximum wall-clock seconds to wait for a local OpenCode server startup.
    /// </summary>
    public int StartupTimeoutSeconds { get; set; } = DefaultStartupTimeoutSeconds;

    /// <summary>
    /// Gets or sets the maximum wall-clock seconds to wait for the model catalog.
    /// </summary>
    public int ModelCatalogRefreshTimeoutSeconds { get; set; } = DefaultModelCatalogRefreshTimeoutSeconds;

    /// <summary>
    /// Gets or sets the default provider addressed by PCode OpenCode selectors.
    /// </summary>
    public string DefaultModelProvider { get; set; } = "anthropic";

    /// <summary>
    /// Gets or sets an optional default native model name.
    /// </summary>
    public string? Model { get; set; }

    /// <summary>
    /// Gets or sets the default workspace directory.
    /// </summary>
    public string? WorkingDirectory { get; set; }

    /// <summary>
    /// Gets or sets an optional OpenCode experimental workspace identifier.
    /// </summary>
    public string? Workspace { get; set; }

    /// <summary>
    /// Gets or sets the SQLite connection string used to persist PCode session/thread to OpenCode session bindings.
    /// </summary>
    public string? SessionThreadBindingDatabaseConnectionString { get; set; }

    /// <summary>
    /// PCode currently binds the conventional single-user hero scope. This database is runtime-rebuildable.
    /// </summary>
    public const string DefaultSessionThreadBindingDatabaseFileName = "opencode-session-bindings-v2.db";

    /// <summary>
    /// This is a relative path, so the file is resolved against the process working directory.
    /// </summary>
    public const string DefaultSessionThreadBindingDatabaseConnectionString =
        $"Data Source=./data/{DefaultSessionThreadBindingDatabaseFileName}";

    /// <summary>
    /// Gets or sets the title prefix used when PCode creates OpenCode sessions.
    /// </summary>
    public string SessionTitlePrefix { get; set; } = "PCode OpenCode";

    /// <summary>
    /// Gets or sets an optional LogLevel argument for local OpenCode server startup.
    /// </summary>
    public string? LogLevel { get; set; }

    /// <summary>
    /// Gets or sets extra environment variables forwarded to locally launched OpenCode server processes.
    /// </summary>
    public Dictionary<string, string>? EnvironmentVariables { get; set; }

    /// <summary>
    /// Current PCode OpenCode support is live-process backed.
    /// </summary>
    public string ExecutionMode { get; set; } = "live";
}

/// <summary>
/// Validates <see cref="OpenCodeSettings"/>.
/// </summary>
public class OpenCodeSettingsValidator : IValidateOptions<OpenCodeSettings>
{
    private readonly OrleansTimeoutPolicy _timeoutPolicy;

    /// <summary>
    /// If no policy is registered, the validator checks against the policy defaults (a 7200 s
    /// ceiling).
    /// </summary>
    public OpenCodeSettingsValidator(IOptions<OrleansTimeoutPolicy>? timeoutPolicy = null)
    {
        _timeoutPolicy = timeoutPolicy?.Value ?? new OrleansTimeoutPolicy();
    }

    /// <summary>
    /// The checks run in order and stop at the first failure, so only one error is reported at a
    /// time.
    /// </summary>
    public ValidateOptionsResult Validate(string? name, OpenCodeSettings options)
    {
        if (options == null)
        {
            return ValidateOptionsResult.Fail("OpenCode settings are required.");
        }

        // A local server is launched only when no BaseUri is set, so an executable path is needed
        // only in that case.
        if (string.IsNullOrWhiteSpace(options.BaseUri) &&
            string.IsNullOrWhiteSpace(options.ExecutablePath))
        {
            return ValidateOptionsResult.Fail("AI:OpenCode:ExecutablePath must not be empty when AI:OpenCode:BaseUri is not configured.");
        }

        if (options.RequestTimeoutSeconds <= 0)
        {
            return ValidateOptionsResult.Fail("AI:OpenCode:RequestTimeoutSeconds must be greater than 0.");
        }

        // A task must not outlive the long-running grain ceiling that it runs under.
        if (options.RequestTimeoutSeconds > _timeoutPolicy.LongRunningExecutionSeconds)
        {
            return ValidateOptionsResult.Fail(
                $"AI:OpenCode:RequestTimeoutSeconds must not exceed {_timeoutPolicy.LongRunningExecutionSeconds} seconds.");
        }

        if (options.StartupTimeoutSeconds <= 0)
        {
            return ValidateOptionsResult.Fail("AI:OpenCode:StartupTimeoutSeconds must be greater than 0.");
        }

        // This check is done in milliseconds against the ceiling, for example 120 s * 1000 =
        // 120000 <= 7200000. The multiplication is unchecked and can overflow for very large
        // values.
        if (options.StartupTimeoutSeconds * 1000 > _timeoutPolicy.GetLongRunningExecutionCeilingMs())
        {
            return ValidateOptionsResult.Fail(
                $"AI:OpenCode:StartupTimeoutSeconds must not exceed {_timeoutPolicy.LongRunningExecutionSeconds} seconds.");
        }

        if (options.ModelCatalogRefreshTimeoutSeconds <= 0)
        {
            return ValidateOptionsResult.Fail("AI:OpenCode:ModelCatalogRefreshTimeoutSeconds must be greater than 0.");
        }

        if (!string.IsNullOrWhiteSpace(options.BaseUri) &&
            !Uri.TryCreate(options.BaseUri, UriKind.Absolute, out _))
        {
            return ValidateOptionsResult.Fail("AI:OpenCode:BaseUri must be a valid absolute URI.");
        }

        // "live" is the only execution mode accepted; the check is case-insensitive.
        if (!string.Equals(options.ExecutionMode, "live", StringComparison.OrdinalIgnoreCase))
        {
            return ValidateOptionsResult.Fail("AI:OpenCode:ExecutionMode must be 'live'.");
        }

        return ValidateOptionsResult.Success;
    }
}
