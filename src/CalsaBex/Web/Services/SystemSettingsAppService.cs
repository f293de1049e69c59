/*
 * Provides system settings to the UI: the container data directory and mount settings, plus
 * localized tips and promotions. For tips and promotions, a blank locale defaults to "zh-CN" and
 * any other locale is trimmed. Any failure from the underlying service is logged and turned into
 * an empty response for that locale, so callers receive a result rather than an exception.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Web.Services;

/// <summary>
/// Application service for system configuration settings.
/// </summary>
public sealed class SystemSettingsAppService : ISystemSettingsAppService
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<SystemSettingsAppService> _logger;
    private readonly Microsoft.Extensions.Options.IOptions<Application.Options.ContainerOptions> _containerOptions;
    private readonly ITipsAppService _tipsAppService;
    private readonly IPromoteRelayService _promoteRelayService;

    /// <summary>
    /// Initializes a new instance of the SystemSettingsAppService.
    /// </summary>
    /// <param name="configuration">Application configuration.</param>
    /// <param name="logger">Logger instance.</param>
    /// <param name="containerOptions">Container configuration options.</param>
    /// <param name="tipsAppService">Tips application service.</param>
    /// <param name="promoteRelayService">Promotion relay service.</param>
    public SystemSettingsAppService(
        IConfiguration configuration,
        ILogger<SystemSettingsAppService> logger,
        Microsoft.Extensions.Options.IOptions<Application.Options.ContainerOptions> containerOptions,
        ITipsAppService tipsAppService,
        IPromoteRelayService promoteRelayService)
    {
        _configuration = configuration;
        _logger = logger;
        _containerOptions = containerOptions;
        _tipsAppService = tipsAppService;
        _promoteRelayService = promoteRelayService;
    }

    /// <summary>
    /// Gets the container configuration for container deployment information.
    /// </summary>
    /// <returns>Container settings data transfer object.</returns>
    public ContainerSettingsDto GetContainerSettings()
    {
        // A missing DataDir setting falls back to "./data"; relative values are resolved against
        // the process's current directory, while rooted values are returned as configured without
        // normalization.
        var dataDir = _configuration["DataDir"] ?? "./data";
        var fullPath = Path.IsPathRooted(dataDir)
            ? dataDir
            : Path.GetFullPath(dataDir, Directory.GetCurrentDirectory());

        var dto = new ContainerSettingsDto
        {
            DataDir = fullPath,
            MountPath = _containerOptions.Value.MountPath,
            FirstRunCheckEnabled = _containerOptions.Value.FirstRunCheckEnabled
        };

        // Every call logs the resolved values at information level.
        _logger.LogInformation(
            "Container settings retrieved: DataDir={DataDir}, MountPath={MountPath}, FirstRunCheckEnabled={FirstRunCheckEnabled}",
            dto.DataDir,
            dto.MountPath,
            dto.FirstRunCheckEnabled);

        return dto;
    }

    /// <summary>
    /// Gets the localized tips for the specified locale.
    /// </summary>
    /// <param name="locale">The locale code.</param>
    /// <returns>Tips response data transfer object.</returns>
    public async Task<TipsResponseDto> GetTipsAsync(string locale)
    {
        var effectiveLocale = string.IsNullOrWhiteSpace(locale) ? "zh-CN" : locale.Trim();

        try
        {
            return await _tipsAppService.GetTipsAsync(effectiveLocale);
        }
        catch (Exception ex)
        {
            // The catch covers every exception type, so the caller receives an empty tip list
            // instead of an error.
            _logger.LogError(ex, "Error retrieving tips for locale {Locale}", effectiveLocale);

            return new TipsResponseDto
            {
                Locale = effectiveLocale,
                Tips = new List<TipEntryDto>()
            };
        }
    }

    public async Task<PromotesResponseDto> GetPromotesAsync(
        string locale,
        CancellationToken cancellationToken = default)
    {
        var effectiveLocale = string.IsNullOrWhiteSpace(locale) ? "zh-CN" : locale.Trim();

        try
        {
            // The token is passed to the relay service, but cancellation lands in the catch below
            // like any other exception and yields an empty promotion list rather than a thrown
            // cancellation.
            return await _promoteRelayService.GetPromotesAsync(
                effectiveLocale,
                cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Error retrieving promotions for locale {Locale}",
                effectiveLocale);

            // The empty response keeps the effective locale, so the caller still sees which locale
            // was served.
            return new PromotesResponseDto
            {
                Locale = effectiveLocale,
                Items = []
            };
        }
    }
}
