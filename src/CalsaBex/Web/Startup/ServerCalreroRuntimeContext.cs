/*
 * Gathers three runtime facts (product version, deployment type and effective AI language) from
 * backend services and packs them into a CalreroRuntimeFacts record. Each fact comes from its own
 * helper that turns a failure into a logged warning and a null, so one broken source still leaves
 * the other facts filled in. OperationCanceledException is let through by every helper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Services;
using CalsaBex.ClaudeHelper.AI;

namespace CalsaBex.Web.Startup;

/// <summary>
/// Reads the backend-owned product version, deployment type, and effective language for the
/// shared Calrero runtime prompt. These are never supplied by a prompt-time request and never by
/// the browser, CLI, or MCP client.
/// </summary>
public sealed class ServerCalreroRuntimeContext : ICalreroRuntimeContext
{
    /// <summary>
    /// The only two language tags ReadLanguageAsync passes on; any other value is reported as null.
    /// </summary>
    private const string ZhCnLanguage = "zh-CN";
    private const string EnUsLanguage = "en-US";

    private readonly IVersionInfoAppService _versionInfoService;
    private readonly IEnvironmentInfoAppService _environmentInfoService;
    private readonly IFrontendConfigStore _frontendConfigStore;
    private readonly ILogger<ServerCalreroRuntimeContext> _logger;

    public ServerCalreroRuntimeContext(
        IVersionInfoAppService versionInfoService,
        IEnvironmentInfoAppService environmentInfoService,
        IFrontendConfigStore frontendConfigStore,
        ILogger<ServerCalreroRuntimeContext> logger)
    {
        _versionInfoService = versionInfoService;
        _environmentInfoService = environmentInfoService;
        _frontendConfigStore = frontendConfigStore;
        _logger = logger;
    }

    public async Task<CalreroRuntimeFacts> GetFactsAsync(CancellationToken cancellationToken = default)
    {
        // The reads run one after another in this order. Only the language lookup receives the
        // cancellation token; the version and deployment service calls are made without it.
        var productVersion = await ReadProductVersionAsync(cancellationToken);
        var deploymentType = await ReadDeploymentTypeAsync(cancellationToken);
        var language = await ReadLanguageAsync(cancellationToken);

        return new CalreroRuntimeFacts(productVersion, deploymentType, language);
    }

    private async Task<string?> ReadProductVersionAsync(CancellationToken cancellationToken)
    {
        try
        {
            var info = await _versionInfoService.GetVersionInfoAsync();
            // A blank or whitespace version is reported as null, the same as a failed read.
            return NormalizeOrNull(info.ProductVersion);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The exception filter above lets cancellation propagate to the caller; any other
            // failure is logged and degrades this fact to null.
            _logger.LogWarning(ex, "The product version could not be read for the agent CLI runtime context. Cause: {Cause}", ex.Message);
            return null;
        }
    }

    private async Task<string?> ReadDeploymentTypeAsync(CancellationToken cancellationToken)
    {
        try
        {
            var info = await _environmentInfoService.GetDeploymentInfoAsync();
            // Whatever string the environment service returns, such as the cached deployment type
            // name, is passed through unless blank.
            return NormalizeOrNull(info.DeploymentType);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "The deployment type could not be read for the agent CLI runtime context. Cause: {Cause}", ex.Message);
            return null;
        }
    }

    private async Task<string?> ReadLanguageAsync(CancellationToken cancellationToken)
    {
        try
        {
            var language = await _frontendConfigStore.GetEffectiveAiLanguageAsync(cancellationToken);
            // The match is exact and case-sensitive: "zh-CN" passes, while "zh-cn" or "fr-FR"
            // yields null.
            return language is ZhCnLanguage or EnUsLanguage ? language : null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "The effective AI language could not be read for the agent CLI runtime context. Cause: {Cause}", ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Shared by the version and deployment reads so empty or whitespace strings never reach the
    /// facts record.
    /// </summary>
    private static string? NormalizeOrNull(string? value) => string.IsNullOrWhiteSpace(value) ? null : value;
}
