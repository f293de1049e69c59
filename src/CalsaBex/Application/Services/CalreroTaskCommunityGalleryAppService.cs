using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Maps the community gallery service to response DTOs. Failed results keep their body (error, reason name,
/// diagnostics, and any index data) instead of throwing, so a listing served stale still carries its tasks.
/// </summary>
public sealed class CalreroTaskCommunityGalleryAppService : ICalreroTaskCommunityGalleryAppService
{
    private readonly ICalreroTaskCommunityGalleryService _galleryService;

    public CalreroTaskCommunityGalleryAppService(ICalreroTaskCommunityGalleryService galleryService)
    {
        _galleryService = galleryService;
    }

    public async Task<CommunityGalleryIndexResponseDto> GetIndexAsync(bool refresh, CancellationToken cancellationToken)
    {
        var result = await _galleryService.GetIndexAsync(refresh, cancellationToken);
        return new CommunityGalleryIndexResponseDto
        {
            Succeeded = result.Succeeded,
            SchemaVersion = result.Index?.SchemaVersion ?? 0,
            GeneratedAt = result.Index?.GeneratedAt,
            RetrievedAt = result.RetrievedAt,
            Stale = result.Stale,
            Publisher = result.Index?.Publisher,
            Source = result.Index?.Source,
            Tasks = result.Index?.Tasks.Select(task => Map(task, result.InstallationStates.GetValueOrDefault(task.TaskId) ?? CommunityGalleryInstallationState.NotInstalled)).ToList() ?? [],
            Error = result.Error,
            ErrorReason = ReasonName(result.Reason),
            Diagnostics = result.Diagnostics.Select(Map).ToList()
        };
    }

    public async Task<CommunityGalleryDetailResponseDto> GetDetailAsync(string taskId, CancellationToken cancellationToken)
    {
        var result = await _galleryService.GetDetailAsync(taskId, cancellationToken);
        return new CommunityGalleryDetailResponseDto
        {
            Succeeded = result.Succeeded,
            TaskId = result.Detail?.TaskId ?? taskId,
            Detail = result.Detail is null ? null : Map(result.Detail),
            Installation = Map(result.InstallationState),
            Error = result.Error,
            ErrorReason = ReasonName(result.Reason),
            Diagnostics = result.Diagnostics.Select(Map).ToList()
        };
    }

    public async Task<CommunityGalleryInstallResponseDto> InstallAsync(string taskId, CancellationToken cancellationToken)
    {
        var result = await _galleryService.InstallAsync(taskId, cancellationToken);
        return new CommunityGalleryInstallResponseDto
        {
            Succeeded = result.Succeeded,
            TaskId = result.TaskId ?? taskId,
            Installation = result.Installation is null ? null : Map(result.Installation),
            InstallationState = Map(result.InstallationState),
            Error = result.Error,
            ErrorReason = ReasonName(result.Reason),
            Diagnostics = result.Diagnostics.Select(Map).ToList()
        };
    }

    public async Task<CommunityGalleryUpgradeResponseDto> UpgradeAsync(string taskId, CancellationToken cancellationToken)
    {
        var result = await _galleryService.UpgradeAsync(taskId, cancellationToken);
        return new CommunityGalleryUpgradeResponseDto
        {
            Succeeded = result.Succeeded,
            TaskId = result.TaskId ?? taskId,
            Installation = result.Installation is null ? null : Map(result.Installation),
            InstallationState = Map(result.InstallationState),
            Error = result.Error,
            ErrorReason = ReasonName(result.Reason),
            Diagnostics = result.Diagnostics.Select(Map).ToList()
        };
    }

    /// <summary>None gives no reason; any other reason is sent as its member name.</summary>
    private static string? ReasonName(CommunityGalleryFailureReason reason)
        => reason == CommunityGalleryFailureReason.None ? null : reason.ToString();

    private static CommunityGalleryTaskDto Map(CommunityGalleryTaskEntry entry, CommunityGalleryInstallationState state) => new()
    {
        TaskId = entry.TaskId,
        Name = new Dictionary<string, string>(entry.Name),
        Summary = new Dictionary<string, string>(entry.Summary),
        Category = entry.Category,
        Tags = entry.Tags.ToList(),
        Publisher = entry.Publisher,
        Source = entry.Source,
        Version = entry.Version,
        PublishedAt = entry.PublishedAt,
        Compatibility = Map(entry.Compatibility),
        Integrity = new CommunityGalleryIntegrityDto { Algorithm = entry.Integrity.Algorithm, Sha256 = entry.Integrity.Sha256 },
        Installation = Map(state),
        Icon = entry.Icon
    };

    private static CommunityGalleryTaskDetailDto Map(CommunityGalleryTaskDetail detail) => new()
    {
        TaskId = detail.TaskId,
        Version = detail.Version,
        Publisher = detail.Publisher,
        Source = detail.Source,
        PublishedAt = detail.PublishedAt,
        Name = new Dictionary<string, string>(detail.Name),
        Summary = new Dictionary<string, string>(detail.Summary),
        Description = new Dictionary<string, string>(detail.Description),
        Category = detail.Category,
        Tags = detail.Tags.ToList(),
        Compatibility = Map(detail.Compatibility),
        Requirements = detail.Requirements.Select(requirement => new CommunityGalleryRequirementDto
        {
            Type = requirement.Type,
            Name = requirement.Name,
            Command = requirement.Command,
            Args = requirement.Args.ToList()
        }).ToList(),
        Resources = new CommunityGalleryResourcesDto
        {
            Manifest = detail.Resources.Manifest,
            Backend = detail.Resources.Backend,
            Frontend = detail.Resources.Frontend,
            Prompts = detail.Resources.Prompts,
            Locales = detail.Resources.Locales.ToList(),
            StorePage = detail.Resources.StorePage.ToList()
        },
        Package = new CommunityGalleryPackageDto
        {
            MediaType = detail.Package.MediaType,
            Size = detail.Package.Size,
            Sha256 = detail.Package.Sha256,
            Algorithm = detail.Package.Algorithm
        },
        Documentation = new CommunityGalleryDocumentationDto
        {
            StorePage = new Dictionary<string, string>(detail.Documentation.StorePage),
            External = detail.Documentation.External.Select(link => new CommunityGalleryDocumentationLinkDto { Label = link.Label, Url = link.Url }).ToList()
        },
        Localization = detail.Localization is null
            ? null
            : new CommunityGalleryLocalizationDto { DefaultLocale = detail.Localization.DefaultLocale, SupportedLocales = detail.Localization.SupportedLocales.ToList() },
        Icon = detail.Icon
    };

    private static CommunityGalleryCompatibilityDto Map(CommunityGalleryCompatibility compatibility) => new()
    {
        Agent = compatibility.Agent,
        Skills = compatibility.Skills.ToList(),
        Cli = compatibility.Cli.Select(cli => new CommunityGalleryCliRequirementDto { Name = cli.Name, Command = cli.Command, Args = cli.Args.ToList() }).ToList()
    };

    private static CommunityGalleryInstallationStateDto Map(CommunityGalleryInstallationState state) => new()
    {
        Installed = state.Installed,
        Enabled = state.Enabled,
        InstalledVersion = state.InstalledVersion,
        Icon = state.Icon
    };

    private static CommunityPresetInstallationDto Map(CommunityPresetInstallationRecord record) => new()
    {
        PresetId = record.PresetId,
        Namespace = record.Namespace,
        Version = record.Version,
        Publisher = record.Publisher,
        SourceReference = record.SourceReference,
        ArchiveSha256 = record.ArchiveSha256,
        InstalledAtUtc = record.InstalledAtUtc,
        RelativeDirectory = record.RelativeDirectory,
        Enabled = record.Enabled,
        Risks = new CommunityPresetRiskDto
        {
            DeclaresCommands = record.Risks.DeclaresCommands,
            DeclaresSkills = record.Risks.DeclaresSkills,
            DeclaresHooks = record.Risks.DeclaresHooks,
            DeclaresCliRequirements = record.Risks.DeclaresCliRequirements
        },
        SourceId = record.SourceId,
        Icon = record.Icon
    };

    private static PresetTaskPluginDiagnosticDto Map(PresetTaskPluginDiagnostic diagnostic) => new()
    {
        Code = diagnostic.Code,
        Message = diagnostic.Message,
        Path = diagnostic.Path ?? string.Empty
    };
}
