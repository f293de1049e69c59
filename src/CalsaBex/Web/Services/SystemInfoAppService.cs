/*
 * Builds the system information snapshot sent to clients. It combines deployment capabilities,
 * configuration values, version info, document-subject themes filtered by DLC access, and a Turbo
 * Engine purchase state. GetSystemInfoAsync first overrides the host-launch flag on the deployment
 * info. It then queries DLC access once per distinct DLC id required by enabled themes, and reuses
 * those results to decide which themes are selectable and whether extended themes are unlocked.
 * Theme ids and keys are trimmed and compared case-insensitively throughout. The Turbo Engine
 * state comes from a separate, time-limited lookup that degrades to "unknown" instead of failing
 * the call.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.Web.Dlc;
using CalsaBex.Web.Startup;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Web.Services;

/// <summary>
///     本地系统信息应用服务实现。
/// </summary>
public sealed class SystemInfoAppService : ISystemInfoAppService
{
    /// <summary>
    /// Applies only to the Turbo Engine lookup in ResolveTurboEnginePurchaseStateAsync, not to the
    /// theme DLC lookups.
    /// </summary>
    private static readonly TimeSpan TurboEngineStateLookupTimeout = TimeSpan.FromSeconds(5);

    private readonly IConfiguration _configuration;
    private readonly ILogger<SystemInfoAppService> _logger;
    private readonly IOptions<DocumentSubjectThemesConfiguration> _documentSubjectThemesOptions;
    private readonly IEnvironmentInfoAppService _environmentInfoAppService;
    private readonly IDlcFeatureAccessService _dlcFeatureAccessService;
    private readonly IVersionInfoAppService _versionInfoAppService;

    public SystemInfoAppService(
        IConfiguration configuration,
        ILogger<SystemInfoAppService> logger,
        IOptions<DocumentSubjectThemesConfiguration> documentSubjectThemesOptions,
        IEnvironmentInfoAppService environmentInfoAppService,
        IDlcFeatureAccessService dlcFeatureAccessService,
        IVersionInfoAppService versionInfoAppService)
    {
        _configuration = configuration;
        _logger = logger;
        _documentSubjectThemesOptions = documentSubjectThemesOptions;
        _environmentInfoAppService = environmentInfoAppService;
        _dlcFeatureAccessService = dlcFeatureAccessService;
        _versionInfoAppService = versionInfoAppService;
    }

    public async Task<SystemInfoDto> GetSystemInfoAsync(bool canLaunchHostPaths = true, CancellationToken cancellationToken = default)
    {
        var deploymentInfo = WithHostLaunchCapability(
            await _environmentInfoAppService.GetDeploymentInfoAsync(),
            canLaunchHostPaths);
        var documentSubjectThemes = GetDocumentSubjectThemes();
        // Ids from enabled themes are trimmed, blank ones are dropped and duplicates are merged
        // ignoring case, so "Dlc-A" and " dlc-a " cause one lookup. The remaining lookups run
        // concurrently through Task.WhenAll.
        var dlcAccessStates = await Task.WhenAll(documentSubjectThemes.Themes
            .Where(theme => theme.Enabled)
            .Select(theme => theme.RequiredDlcId?.Trim())
            .Where(requiredDlcId => !string.IsNullOrWhiteSpace(requiredDlcId))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray()
            .Select(requiredDlcId => _dlcFeatureAccessService.GetAccessStateAsync(requiredDlcId!)));
        // Sorted alphabetically by DlcId ignoring case, so the output order does not depend on
        // theme configuration order.
        var dlcInstallationStates = dlcAccessStates
            .Select(snapshot => snapshot.ToInstallationStateDto())
            .OrderBy(state => state.DlcId, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Themes with equal SortOrder are ordered by Id so the list is deterministic.
        var selectableThemes = documentSubjectThemes.Themes
            .Where(theme => theme.Enabled)
            .Where(theme => IsThemeSelectable(theme, dlcAccessStates))
            .OrderBy(theme => theme.SortOrder)
            .ThenBy(theme => theme.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
        var baselineThemeId = documentSubjectThemes.DefaultThemeId.Trim();
        // True when any enabled non-baseline theme is selectable, so a non-baseline theme with no
        // RequiredDlcId also makes this true on its own.
        var extendedThemesUnlocked = documentSubjectThemes.Themes
            .Where(theme => theme.Enabled)
            .Where(theme => !string.Equals(theme.Id.Trim(), baselineThemeId, StringComparison.OrdinalIgnoreCase))
            .Any(theme => IsThemeSelectable(theme, dlcAccessStates));
        // Takes the first non-blank DLC id among enabled non-baseline themes in configuration
        // order, or null when none requires one.
        var requiredThemeDlcId = documentSubjectThemes.Themes
            .Where(theme => theme.Enabled)
            .Where(theme => !string.Equals(theme.Id.Trim(), baselineThemeId, StringComparison.OrdinalIgnoreCase))
            .Select(theme => theme.RequiredDlcId?.Trim())
            .FirstOrDefault(requiredDlcId => !string.IsNullOrWhiteSpace(requiredDlcId));
        var serverVersion = (await _versionInfoAppService.GetVersionInfoAsync()).ProductVersion;

        // Theme DTOs get trimmed ids and keys, and their preview slot keys are trimmed, stripped
        // of blanks and deduplicated ignoring case. The Turbo Engine guidance is awaited last,
        // inside the initializer.
        return new SystemInfoDto
        {
            IsContainer = EnvironmentDetector.IsContainerEnvironment(),
            DiscordLink = GetDiscordLink(),
            ServerVersion = serverVersion,
            DeploymentInfo = deploymentInfo,
            DefaultExecutorType = GetDefaultExecutorType(),
            DefaultDocumentSubjectThemeId = baselineThemeId,
            DocumentSubjectThemes = selectableThemes
                .Select(theme => new DocumentSubjectThemeDto
                {
                    Id = theme.Id.Trim(),
                    DisplayNameKey = theme.DisplayNameKey.Trim(),
                    DescriptionKey = theme.DescriptionKey.Trim(),
                    SortOrder = theme.SortOrder,
                    PreviewSlotKeys = theme.PreviewSlotKeys
                        .Select(slot => slot.Trim())
                        .Where(slot => !string.IsNullOrWhiteSpace(slot))
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList()
                })
                .ToList(),
            DocumentSubjectThemeAccess = new DocumentSubjectThemeAccessDto
            {
                BaselineThemeId = baselineThemeId,
                ExtendedThemesUnlocked = extendedThemesUnlocked,
                RequiredDlcId = requiredThemeDlcId
            },
            DlcInstallationStates = dlcInstallationStates,
            TurboEnginePurchaseGuidance = await GetTurboEnginePurchaseGuidanceAsync(cancellationToken)
        };
    }

    /// <summary>
    /// Returns a new DTO with CanLaunchHostPaths taken from the caller. The other capability fields
    /// are copied, and the source object is not modified.
    /// </summary>
    private static DeploymentInfoDto WithHostLaunchCapability(DeploymentInfoDto source, bool canLaunchHostPaths)
    {
        // Without capabilities there is nowhere to put the flag, so the source is returned as is
        // and canLaunchHostPaths is ignored.
        if (source.Capabilities == null)
        {
            return source;
        }

        var capabilities = source.Capabilities;
        return new DeploymentInfoDto
        {
            DeploymentType = source.DeploymentType,
            IsContainer = source.IsContainer,
            Capabilities = new EnvironmentCapabilitiesDto
            {
                Platform = capabilities.Platform,
                ContainerMountPath = capabilities.ContainerMountPath,
                ContainerFirstRunEnabled = capabilities.ContainerFirstRunEnabled,
                HasWriteAccessToProjectRoot = capabilities.HasWriteAccessToProjectRoot,
                HasGitInstalled = capabilities.HasGitInstalled,
                HasVsCodeInstalled = capabilities.HasVsCodeInstalled,
                CanLaunchHostPaths = canLaunchHostPaths
            }
        };
    }

    private string? GetDiscordLink()
    {
        var discordLink = _configuration["Community:DiscordLink"];
        // A missing or whitespace-only setting becomes null; any other value is trimmed.
        return string.IsNullOrWhiteSpace(discordLink) ? null : discordLink.Trim();
    }

    private AIProviderType? GetDefaultExecutorType()
    {
        var executorType = _configuration["AI:Service:DefaultExecutorType"]?.Trim();
        if (string.IsNullOrWhiteSpace(executorType))
        {
            return null;
        }

        // The parse ignores case, and Enum.TryParse also accepts numeric text, so a value such as
        // "2" is converted even if no member has that value.
        if (Enum.TryParse<AIProviderType>(executorType, ignoreCase: true, out var parsedExecutorType))
        {
            return parsedExecutorType;
        }

        // An unrecognized value is logged and treated like an unset one rather than failing the
        // request.
        _logger.LogInformation(
            "System info is configured with unsupported AI:Service:DefaultExecutorType value {ConfiguredValue}",
            executorType);
        return null;
    }

    private DocumentSubjectThemesConfiguration GetDocumentSubjectThemes()
    {
        return _documentSubjectThemesOptions.Value;
    }

    private static bool IsThemeSelectable(
        DocumentSubjectThemeConfiguration theme,
        IReadOnlyCollection<DlcAccessStateSnapshot> dlcAccessStates)
    {
        // A theme with no DLC requirement is always selectable.
        var requiredDlcId = theme.RequiredDlcId?.Trim();
        if (string.IsNullOrWhiteSpace(requiredDlcId))
        {
            return true;
        }

        // Otherwise the theme needs a looked-up state whose DlcId matches ignoring case and which
        // is active; an installed but inactive DLC does not count.
        return dlcAccessStates.Any(
            state => string.Equals(state.DlcId, requiredDlcId, StringComparison.OrdinalIgnoreCase)
                     && state.IsActive);
    }

    private async Task<TurboEnginePurchaseGuidanceDto> GetTurboEnginePurchaseGuidanceAsync(CancellationToken cancellationToken)
    {
        return new TurboEnginePurchaseGuidanceDto
        {
            PurchaseState = await ResolveTurboEnginePurchaseStateAsync(cancellationToken),
            StoreUrl = "https://store.steampowered.com/app/STEAM_APP_ID/Turbo_Engine/"
        };
    }

    private async Task<string> ResolveTurboEnginePurchaseStateAsync(CancellationToken cancellationToken)
    {
        DlcAccessStateSnapshot snapshot;
        try
        {
            // WaitAsync stops waiting after five seconds with a TimeoutException, which the catch
            // below turns into "unknown".
            snapshot = await _dlcFeatureAccessService
                .GetAccessStateAsync("pcode.turbo-engine", cancellationToken)
                .WaitAsync(TurboEngineStateLookupTimeout, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // The filter lets a cancellation requested through the caller's token propagate.
            // Timeouts, other failures, and cancellations not caused by that token are logged and
            // reported as "unknown".
            _logger.LogWarning(ex, "Turbo Engine purchase state lookup failed; reporting unknown");
            return "unknown";
        }

        return MapTurboEnginePurchaseState(snapshot);
    }

    /// <summary>
    /// Maps a DLC snapshot to one of three strings: "purchased", "not-purchased" or "unknown".
    /// </summary>
    private static string MapTurboEnginePurchaseState(DlcAccessStateSnapshot snapshot)
    {
        // An active host, or one that is both installed and verified, counts as purchased.
        if (snapshot.HostIsActive || (snapshot.HostIsInstalled && snapshot.HostIsVerified))
        {
            return "purchased";
        }

        // Installed but unverified is ambiguous, so it is not reported as purchased or as not
        // purchased.
        if (snapshot.HostIsInstalled)
        {
            return "unknown";
        }

        // Not-purchased is reported only when nothing matched and no failure was recorded. For
        // example, HostIsInstalled false with HostFailureReason set yields "unknown".
        if (snapshot.MatchedDlcId == null && snapshot.HostFailureReason == null)
        {
            return "not-purchased";
        }

        return "unknown";
    }
}
