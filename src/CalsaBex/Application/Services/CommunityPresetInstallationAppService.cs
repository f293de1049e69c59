using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Maps the community preset installation to response DTOs: the local CalreroTask list, and install, enable and
/// uninstall results. An archive that is not Base64 text or a preset id that cannot be one are failed results.
/// </summary>
public sealed class CommunityPresetInstallationAppService : ICommunityPresetInstallationAppService
{
    private readonly ICommunityPresetInstallationService _installationService;

    public CommunityPresetInstallationAppService(ICommunityPresetInstallationService installationService)
    {
        _installationService = installationService;
    }

    public async Task<LocalCalreroTaskListResponseDto> ListAsync(CancellationToken cancellationToken)
    {
        var result = await _installationService.ListLocalCalreroTasksAsync(cancellationToken);
        return new LocalCalreroTaskListResponseDto
        {
            Items = result.Items.Select(item => new LocalCalreroTaskListItemDto
            {
                PresetId = item.PresetId,
                DisplayName = item.DisplayName,
                Version = item.Version,
                SourceKind = item.SourceKind,
                InstallationKind = item.InstallationKind,
                ManagementKind = item.Kind,
                Enabled = item.Enabled,
                IsRemovable = item.IsRemovable,
                Publisher = item.Publisher,
                RelativeDirectory = item.RelativeDirectory,
                SourceReference = item.SourceReference,
                ArchiveSha256 = item.ArchiveSha256,
                InstalledAtUtc = item.InstalledAtUtc,
                Risks = Map(item.Risks),
                SourceId = item.SourceId,
                Icon = item.Icon,
                Description = item.Description,
                IsSessionCreationOnly = item.IsSpecial
            }).ToList(),
            Diagnostics = result.Diagnostics.Select(Map).ToList()
        };
    }

    public async Task<CommunityPresetOperationResponseDto> InstallAsync(CommunityPresetInstallRequestDto request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        byte[] archive;
        try
        {
            archive = Convert.FromBase64String(request.ArchiveBase64 ?? string.Empty);
        }
        catch (FormatException)
        {
            return Map(CommunityPresetOperationResult.Failure(request.ExpectedPresetId, "The package archive is not Base64 text."));
        }

        return Map(await _installationService.InstallAsync(
            new CommunityPresetInstallRequest(
                archive,
                request.ExpectedPresetId,
                request.ExpectedVersion,
                request.ExpectedSha256,
                request.Publisher,
                request.SourceReference),
            cancellationToken));
    }

    public async Task<CommunityPresetOperationResponseDto> SetEnabledAsync(string presetId, CommunityPresetEnabledRequestDto request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        try
        {
            return Map(await _installationService.SetEnabledAsync(presetId, request.Enabled, cancellationToken));
        }
        catch (ArgumentException exception)
        {
            return Map(CommunityPresetOperationResult.Failure(presetId, exception.Message));
        }
    }

    public async Task<CommunityPresetOperationResponseDto> UninstallAsync(string presetId, CancellationToken cancellationToken)
    {
        try
        {
            return Map(await _installationService.UninstallAsync(presetId, cancellationToken));
        }
        catch (ArgumentException exception)
        {
            return Map(CommunityPresetOperationResult.Failure(presetId, exception.Message));
        }
    }

    public Task RefreshAsync(CancellationToken cancellationToken) => _installationService.RefreshAsync(cancellationToken);

    private static CommunityPresetOperationResponseDto Map(CommunityPresetOperationResult result) => new()
    {
        Succeeded = result.Succeeded,
        PresetId = result.PresetId,
        Error = result.Error,
        Diagnostics = result.Diagnostics.Select(Map).ToList(),
        Installation = result.Record is not { } record ? null : new CommunityPresetInstallationDto
        {
            PresetId = record.PresetId,
            Version = record.Version,
            Publisher = record.Publisher,
            Namespace = record.Namespace,
            ArchiveSha256 = record.ArchiveSha256,
            RelativeDirectory = record.RelativeDirectory,
            SourceReference = record.SourceReference,
            InstalledAtUtc = record.InstalledAtUtc,
            Enabled = record.Enabled,
            Risks = Map(record.Risks),
            SourceId = record.SourceId,
            Icon = record.Icon
        }
    };

    private static CommunityPresetRiskDto Map(CommunityPresetRiskMetadata risks) => new()
    {
        DeclaresCommands = risks.DeclaresCommands,
        DeclaresSkills = risks.DeclaresSkills,
        DeclaresHooks = risks.DeclaresHooks,
        DeclaresCliRequirements = risks.DeclaresCliRequirements
    };

    private static PresetTaskPluginDiagnosticDto Map(PresetTaskPluginDiagnostic diagnostic) => new()
    {
        Code = diagnostic.Code,
        Message = diagnostic.Message,
        Path = diagnostic.Path ?? string.Empty
    };
}
