using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Web.Dlc;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads and updates the frontend config through the config store. The brand logo belongs to the
/// turbo-engine add-on: while it is inactive, an update keeps the stored logo and says so in the
/// update diagnostics.
/// </summary>
[AutoConstructor]
public partial class FrontendConfigAppService : ApplicationService, IFrontendConfigAppService
{
    private const string TurboEngineDlcId = "calsabex.turbo-engine";
    private const string BrandingLogoFeatureKey = "frontend-config.branding.logo";
    private const string BrandLogoUrlPrefix = "hagiimag://";

    private readonly IFrontendConfigStore _frontendConfigStore;
    private readonly IImagesDomainService _imagesDomainService;
    private readonly IDlcFeatureAccessService _dlcFeatureAccessService;
    private readonly ILogger<FrontendConfigAppService> _logger;

    public async Task<FrontendConfigResponseDto> GetAsync(CancellationToken cancellationToken = default)
    {
        return ToResponse(await _frontendConfigStore.GetAsync(cancellationToken), null);
    }

    public async Task<FrontendConfigResponseDto> UpdateAsync(
        UpdateFrontendConfigRequestDto input,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);

        var diagnostics = new FrontendConfigUpdateDiagnosticsDto();
        if (input.GeneralSettings is not null)
        {
            var current = await _frontendConfigStore.GetAsync(cancellationToken);
            var storedBranding = current.Snapshot?.GeneralSettings.Branding ?? new FrontendConfigBrandingDto();
            var requestedBranding = input.GeneralSettings.Branding ?? new FrontendConfigBrandingDto();
            if (!string.Equals(
                    Normalize(requestedBranding.GetEffectiveLogoImageUrl()),
                    Normalize(storedBranding.GetEffectiveLogoImageUrl()),
                    StringComparison.Ordinal) &&
                !await IsBrandingLogoAllowedAsync(cancellationToken))
            {
                input.GeneralSettings = FrontendConfigGeneralSettingsCopy.With(
                    input.GeneralSettings,
                    nameof(FrontendConfigGeneralSettingsDto.Branding),
                    WithLogo(requestedBranding, storedBranding.GetEffectiveLogoImageUrl()));
                diagnostics.BlockedFields.Add(new FrontendConfigBlockedFieldDiagnosticDto
                {
                    Path = "generalSettings.branding.logoImageUrl",
                    Reason = "DlcInactive",
                    DlcId = TurboEngineDlcId,
                    FeatureKey = BrandingLogoFeatureKey
                });
            }
        }

        var result = await _frontendConfigStore.UpdateAsync(input, cancellationToken);
        var stored = result.Snapshot;
        AddNormalized(diagnostics, "uiLanguage", input.UiLanguage, stored?.UiLanguage);
        AddNormalized(diagnostics, "theme", input.Theme, stored?.Theme);
        AddNormalized(diagnostics, "mobileTheme", input.MobileTheme, stored?.MobileTheme);
        diagnostics.Status = diagnostics.BlockedFields.Count > 0 ? "PartiallyApplied" : "Applied";
        return ToResponse(result, diagnostics);
    }

    /// <summary>
    /// Stores a default notifications group, which the store fills with its default matrices,
    /// sounds and rules.
    /// </summary>
    public async Task<FrontendConfigResponseDto> ResetNotificationsAsync(CancellationToken cancellationToken = default)
    {
        var result = await _frontendConfigStore.UpdateAsync(
            new UpdateFrontendConfigRequestDto { Notifications = new FrontendConfigNotificationsDto() },
            cancellationToken);
        return ToResponse(result, null);
    }

    /// <summary>
    /// Keeps the upload among the current user's profile images and points the branding logo at
    /// it; the previous uploaded logo is deleted once the new one is stored.
    /// </summary>
    public async Task<FrontendConfigResponseDto> UploadBrandLogoAsync(
        Stream file,
        string fileName,
        string contentType,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(file);

        using var buffer = new MemoryStream();
        await file.CopyToAsync(buffer, cancellationToken);
        var (isValid, errorMessage) = _imagesDomainService.ValidateImage(fileName, contentType, buffer.Length);
        if (!isValid)
        {
            throw new UserFriendlyException(errorMessage);
        }

        buffer.Position = 0;
        var ownerId = _imagesDomainService.CreateProfileOwnerId(CurrentUser.Id);
        var upload = await _imagesDomainService.UploadImageAsync(buffer, ownerId, fileName, contentType, CurrentUser.Id);

        var current = await _frontendConfigStore.GetAsync(cancellationToken);
        var general = current.Snapshot?.GeneralSettings ?? new FrontendConfigGeneralSettingsDto();
        var branding = general.Branding ?? new FrontendConfigBrandingDto();
        var previousLogo = branding.GetEffectiveLogoImageUrl();
        var result = await _frontendConfigStore.UpdateAsync(
            new UpdateFrontendConfigRequestDto
            {
                GeneralSettings = FrontendConfigGeneralSettingsCopy.With(
                    general,
                    nameof(FrontendConfigGeneralSettingsDto.Branding),
                    WithLogo(branding, upload.CalreroImageUrl))
            },
            cancellationToken);

        await SafeDeleteBrandLogoAsync(previousLogo, upload.CalreroImageUrl, cancellationToken);
        return ToResponse(result, null);
    }

    /// <summary>
    /// A failed add-on check counts as inactive, so the logo stays as stored.
    /// </summary>
    private async Task<bool> IsBrandingLogoAllowedAsync(CancellationToken cancellationToken)
    {
        try
        {
            var guard = await _dlcFeatureAccessService.GuardFeatureAsync(
                TurboEngineDlcId,
                BrandingLogoFeatureKey,
                cancellationToken);
            return guard.IsAllowed;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Failed to read the turbo-engine access state");
            return false;
        }
    }

    /// <summary>
    /// Only an uploaded logo ("hagiimag://owner/image") is deleted, and never the one now in use;
    /// a failed delete leaves a stray file and is only logged.
    /// </summary>
    private async Task SafeDeleteBrandLogoAsync(string? previousLogo, string currentLogo, CancellationToken cancellationToken)
    {
        var reference = Normalize(previousLogo);
        if (reference is null ||
            string.Equals(reference, currentLogo, StringComparison.Ordinal) ||
            !reference.StartsWith(BrandLogoUrlPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var parts = reference[BrandLogoUrlPrefix.Length..].Split('/', 2);
        if (parts.Length != 2)
        {
            return;
        }

        try
        {
            await _imagesDomainService.DeleteManagedImageAsync(CurrentUser.Id, parts[0], parts[1], cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Failed to delete the previous brand logo {OwnerId}/{ImageId}", parts[0], parts[1]);
        }
    }

    private static FrontendConfigBrandingDto WithLogo(FrontendConfigBrandingDto branding, string? logoImageUrl) => new()
    {
        LogoImageUrl = logoImageUrl,
        ApplicationTitle = branding.ApplicationTitle,
        LinkUrl = branding.LinkUrl,
        BrowserTitle = branding.BrowserTitle
    };

    private static void AddNormalized(
        FrontendConfigUpdateDiagnosticsDto diagnostics,
        string path,
        string? requested,
        string? stored)
    {
        if (requested is null || string.Equals(requested, stored, StringComparison.Ordinal))
        {
            return;
        }

        diagnostics.NormalizedFields.Add(new FrontendConfigNormalizedFieldDiagnosticDto
        {
            Path = path,
            Reason = "Normalized",
            FromValue = requested,
            ToValue = stored
        });
    }

    private static string? Normalize(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static FrontendConfigResponseDto ToResponse(
        FrontendConfigStoreResult result,
        FrontendConfigUpdateDiagnosticsDto? diagnostics) => new()
    {
        SchemaVersion = result.SchemaVersion,
        Source = result.Source,
        Snapshot = result.Snapshot!,
        UpdateDiagnostics = diagnostics
    };
}
