/*
 * Wraps an inner environment resolver and returns its variables plus CALRERO_* entries. These come
 * from the local backend endpoint, the runtime facts and, when enabled, the ambient agent run
 * context. Each entry is added only when the inner result has no key of that name in any letter
 * case and the value is not blank, and every skipped entry is recorded with its reason. One
 * summary log line lists what was added and what was left out. When nothing is added, the inner
 * dictionary itself is returned; otherwise a new copy holding the additions is returned.
 */
using TallaTia.Libs.Core.Environment;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AI;

namespace CalsaBex.ClaudeHelper.Utils;

/// <summary>
/// Adds TallaTia service facts for one Agent CLI process. Existing caller or user
/// values are never overwritten, but the run context still provides any missing
/// CALRERO_* values that the user did not supply.
/// </summary>
public sealed class LocalBackendEnvironmentResolver : IRuntimeEnvironmentResolver
{
    public const string BaseUrlVariableName = "CALRERO_API_BASE_URL";
    public const string VersionVariableName = "CALRERO_VERSION";
    public const string DeploymentTypeVariableName = "CALRERO_DEPLOYMENT_TYPE";
    public const string LanguageVariableName = "CALRERO_API_LANG";
    public const string SessionIdVariableName = "CALRERO_SESSION_ID";
    public const string ProjectIdVariableName = "CALRERO_PROJECT_ID";
    public const string ProjectNameVariableName = "CALRERO_PROJECT_NAME";
    public const string ProjectPathVariableName = "CALRERO_PROJECT_PATH";
    public const string WorkingDirectoryVariableName = "CALRERO_WORKING_DIRECTORY";

    private readonly IRuntimeEnvironmentResolver _inner;
    /// <summary>
    /// The endpoint and runtime context may be null; their variables are then logged as unavailable
    /// instead of causing a failure.
    /// </summary>
    private readonly ILocalBackendEndpoint? _endpoint;
    private readonly ICalreroRuntimeContext? _runtimeContext;
    private readonly ILogger<LocalBackendEnvironmentResolver> _logger;
    /// <summary>
    /// When false, the five session and project variables are skipped entirely and not even
    /// reported as left out.
    /// </summary>
    private readonly bool _includeRunContext;

    public LocalBackendEnvironmentResolver(
        IRuntimeEnvironmentResolver inner,
        ILocalBackendEndpoint? endpoint,
        ICalreroRuntimeContext? runtimeContext,
        ILogger<LocalBackendEnvironmentResolver> logger,
        bool includeRunContext = true)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        _endpoint = endpoint;
        _runtimeContext = runtimeContext;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _includeRunContext = includeRunContext;
    }

    public async Task<IReadOnlyDictionary<string, string>> ResolveAsync(
        CancellationToken cancellationToken = default)
    {
        // The inner result is read before any additions and is not modified here.
        var environment = await _inner.ResolveAsync(cancellationToken);
        // Without a runtime context all three facts are null, so version, deployment type and
        // language each end up left out with their cause logged.
        var facts = _runtimeContext is null
            ? new CalreroRuntimeFacts(null, null, null)
            : await _runtimeContext.GetFactsAsync(cancellationToken);
        // Additions use exact-case keys while the presence check is case-insensitive, so a user's
        // "calrero_version" still blocks CALRERO_VERSION.
        var additions = new Dictionary<string, string>(StringComparer.Ordinal);
        var leftOut = new List<string>();

        AddIfMissing(
            environment,
            additions,
            leftOut,
            BaseUrlVariableName,
            _endpoint?.BaseUrl,
            "the server has not reported a bound address for the local backend");
        AddIfMissing(
            environment,
            additions,
            leftOut,
            VersionVariableName,
            facts.ProductVersion,
            "the server could not report its product version");
        AddIfMissing(
            environment,
            additions,
            leftOut,
            DeploymentTypeVariableName,
            facts.DeploymentType,
            "the server could not report its deployment type");
        AddIfMissing(
            environment,
            additions,
            leftOut,
            LanguageVariableName,
            facts.Language,
            "the server could not report the effective AI language");

        // The run context is read from the ambient scope at call time, so the same resolver gives
        // different values for different runs.
        var runContext = _includeRunContext ? AgentRunContextScope.Current : null;
        if (runContext is not null)
        {
            AddIfMissing(
                environment,
                additions,
                leftOut,
                SessionIdVariableName,
                runContext.SessionId,
                "the run has no TallaTia session ID");
            AddIfMissing(
                environment,
                additions,
                leftOut,
                ProjectIdVariableName,
                runContext.ProjectId,
                "the run's project ID is unavailable");
            AddIfMissing(
                environment,
                additions,
                leftOut,
                ProjectNameVariableName,
                runContext.ProjectName,
                "the run's project name is unavailable");
            AddIfMissing(
                environment,
                additions,
                leftOut,
                ProjectPathVariableName,
                runContext.ProjectPath,
                "the run's project path is unavailable");
            AddIfMissing(
                environment,
                additions,
                leftOut,
                WorkingDirectoryVariableName,
                runContext.WorkingDirectory,
                "the run's working directory is unavailable");
        }

        // Example: if the inner result already holds calrero_version and no endpoint is set, the
        // line reports CALRERO_API_BASE_URL (value unavailable), CALRERO_VERSION (user value kept)
        // as left out, in call order.
        _logger.LogInformation(
            "Agent CLI run runtime context: added {Added}; left out {LeftOut}; run context {RunContext}.",
            additions.Count == 0 ? "none" : string.Join(", ", additions.Keys),
            leftOut.Count == 0 ? "none" : string.Join(", ", leftOut),
            !_includeRunContext ? "not used" : runContext is null ? "absent" : "present");

        if (additions.Count == 0)
        {
            // The inner instance is returned as is, with whatever key comparer it has.
            return environment;
        }

        // Each addition passed the case-insensitive absence check, so the indexer below only
        // inserts new keys and never replaces an inner value.
        var combined = new Dictionary<string, string>(environment, StringComparer.Ordinal);
        foreach (var (key, value) in additions)
        {
            combined[key] = value;
        }

        return combined;
    }

    private void AddIfMissing(
        IReadOnlyDictionary<string, string> environment,
        Dictionary<string, string> additions,
        List<string> leftOut,
        string variableName,
        string? value,
        string cause)
    {
        // Only the key is checked, so a user variable that is present but blank still blocks the
        // addition.
        if (environment.Keys.Any(key => string.Equals(key, variableName, StringComparison.OrdinalIgnoreCase)))
        {
            leftOut.Add($"{variableName} (user value kept)");
            return;
        }

        // Empty or whitespace-only values are treated like null and are logged with the given
        // cause before being recorded as unavailable.
        if (string.IsNullOrWhiteSpace(value))
        {
            _logger.LogInformation(
                "Agent CLI run started without {VariableName}: {Cause}.",
                variableName,
                cause);
            leftOut.Add($"{variableName} (value unavailable)");
            return;
        }

        additions[variableName] = value;
    }
}
