/*
 * Translates community gallery service results into HTTP responses for four actions: reading the
 * published index, reading one task's detail, installing and upgrading. Each action awaits one
 * service call and copies the result into a response DTO through the private Map overloads. It
 * then returns 200 on success, or on failure the status from ToStatusCode with the same body. A
 * failure reason travels both as the status code and as the enum name in ErrorReason, which is
 * null for None. The index action merges a per-task installation-state dictionary into each entry,
 * and ids missing from it default to NotInstalled.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using static CalsaBex.Application.Services.CommunityGalleryFailureReason;
using static CalsaBex.Application.Services.CommunityGalleryInstallationState;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Exposes the CalreroTask community showcase: read the published index, read
/// a task's detail, install, and upgrade. Failed requests return the response
/// body with a status code mapped from the failure reason.
/// </summary>
[ApiController]
[Route("api/hagitask-community-gallery")]
[Produces("application/json")]
public sealed class CalreroTaskCommunityGalleryController : ControllerBase
{
    /// <summary>
    /// Gallery service that supplies every result this controller maps; each action awaits one call
    /// on it.
    /// </summary>
    private readonly ICalreroTaskCommunityGalleryService _galleryService;
    /// <summary>
    /// Used only for warnings when an index, install or upgrade request fails.
    /// </summary>
    private readonly ILogger<CalreroTaskCommunityGalleryController> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="CalreroTaskCommunityGalleryController"/> class.
    /// </summary>
    public CalreroTaskCommunityGalleryController(
        ICalreroTaskCommunityGalleryService galleryService,
        ILogger<CalreroTaskCommunityGalleryController> logger)
    {
        _galleryService = galleryService;
        _logger = logger;
    }

    /// <summary>
    /// Gets the community gallery index, joined with each task's installation
    /// state. {refresh=true} is passed on to the gallery service.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(CommunityGalleryIndexResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(CommunityGalleryIndexResponseDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(CommunityGalleryIndexResponseDto), StatusCodes.Status502BadGateway)]
    [ProducesResponseType(typeof(CommunityGalleryIndexResponseDto), StatusCodes.Status504GatewayTimeout)]
    public async Task<ActionResult<CommunityGalleryIndexResponseDto>> GetIndexAsync(
        [FromQuery] bool refresh,
        CancellationToken cancellationToken)
    {
        // refresh binds from the query string and is false when the parameter is absent, since it
        // is a non-nullable bool.
        var result = await _galleryService.GetIndexAsync(refresh, cancellationToken);

        // The body is built the same way for success and failure, so a failed request still
        // carries Stale, RetrievedAt, Diagnostics and any Index fields that exist. With a null
        // Index, SchemaVersion falls back to 0 and Tasks to an empty list.
        var response = new CommunityGalleryIndexResponseDto
        {
            Succeeded = result.Succeeded,
            SchemaVersion = result.Index?.SchemaVersion ?? 0,
            GeneratedAt = result.Index?.GeneratedAt,
            RetrievedAt = result.RetrievedAt,
            Stale = result.Stale,
            Publisher = result.Index?.Publisher,
            Source = result.Index?.Source,
            Tasks = result.Index == null
                ? []
                : result.Index.Tasks.Select(task => Map(task, result.InstallationStates)).ToList(),
            Error = result.Error,
            ErrorReason = ToReasonName(result.Reason),
            Diagnostics = result.Diagnostics.Select(Map).ToList(),
        };

        // Success is judged only by the Succeeded flag; Reason is not consulted on this branch.
        if (result.Succeeded)
        {
            return Ok(response);
        }

        // Only the Error text is logged; the reason reaches the client through the status code and
        // ErrorReason.
        _logger.LogWarning("Community gallery index request failed: {Error}", result.Error);
        // The failure body goes out with the mapped status, for example UpstreamTimeout yields 504
        // with Succeeded false.
        return StatusCode(ToStatusCode(result.Reason), response);
    }

    /// <summary>
    /// Gets one task's detail joined with its installation state.
    /// </summary>
    [HttpGet("{taskId}")]
    [ProducesResponseType(typeof(CommunityGalleryDetailResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(CommunityGalleryDetailResponseDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(CommunityGalleryDetailResponseDto), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(CommunityGalleryDetailResponseDto), StatusCodes.Status502BadGateway)]
    [ProducesResponseType(typeof(CommunityGalleryDetailResponseDto), StatusCodes.Status504GatewayTimeout)]
    public async Task<ActionResult<CommunityGalleryDetailResponseDto>> GetDetailAsync(
        string taskId,
        CancellationToken cancellationToken)
    {
        // taskId is the raw route segment and is handed to the service as received.
        var result = await _galleryService.GetDetailAsync(taskId, cancellationToken);

        // TaskId falls back to the requested id when Detail is null, so a failed lookup still
        // echoes which task was asked for. Installation is mapped from InstallationState
        // unconditionally, while Detail stays null when the service returned none.
        var response = new CommunityGalleryDetailResponseDto
        {
            Succeeded = result.Succeeded,
            TaskId = result.Detail?.TaskId ?? taskId,
            Detail = result.Detail == null ? null : Map(result.Detail),
            Installation = Map(result.InstallationState),
            Error = result.Error,
            ErrorReason = ToReasonName(result.Reason),
            Diagnostics = result.Diagnostics.Select(Map).ToList(),
        };

        // Same success and failure split as the other actions, written as one expression and
        // without a log entry.
        return result.Succeeded ? Ok(response) : StatusCode(ToStatusCode(result.Reason), response);
    }

    /// <summary>
    /// Installs a task from the community gallery.
    /// </summary>
    [HttpPost("{taskId}/install")]
    [ProducesResponseType(typeof(CommunityGalleryInstallResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(CommunityGalleryInstallResponseDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(CommunityGalleryInstallResponseDto), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(CommunityGalleryInstallResponseDto), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(CommunityGalleryInstallResponseDto), StatusCodes.Status502BadGateway)]
    [ProducesResponseType(typeof(CommunityGalleryInstallResponseDto), StatusCodes.Status504GatewayTimeout)]
    public async Task<ActionResult<CommunityGalleryInstallResponseDto>> InstallAsync(
        string taskId,
        CancellationToken cancellationToken)
    {
        // A POST with no body; the only input besides cancellation is the route id.
        var result = await _galleryService.InstallAsync(taskId, cancellationToken);

        // Installation holds the record returned by the service and stays null when none came
        // back, while InstallationState is always mapped. TaskId prefers the service's value over
        // the route value.
        var response = new CommunityGalleryInstallResponseDto
        {
            Succeeded = result.Succeeded,
            TaskId = result.TaskId ?? taskId,
            Installation = result.Installation == null ? null : Map(result.Installation),
            InstallationState = Map(result.InstallationState),
            Error = result.Error,
            ErrorReason = ToReasonName(result.Reason),
            Diagnostics = result.Diagnostics.Select(Map).ToList(),
        };

        if (result.Succeeded)
        {
            return Ok(response);
        }

        // Both the route id and the Error text go into the structured log, so a failed install can
        // be traced to its task.
        _logger.LogWarning(
            "Community gallery install of {TaskId} failed: {Error}",
            taskId,
            result.Error);
        return StatusCode(ToStatusCode(result.Reason), response);
    }

    /// <summary>
    /// Upgrades an installed task from the community gallery.
    /// </summary>
    [HttpPost("{taskId}/upgrade")]
    [ProducesResponseType(typeof(CommunityGalleryUpgradeResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(CommunityGalleryUpgradeResponseDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(CommunityGalleryUpgradeResponseDto), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(CommunityGalleryUpgradeResponseDto), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(CommunityGalleryUpgradeResponseDto), StatusCodes.Status502BadGateway)]
    [ProducesResponseType(typeof(CommunityGalleryUpgradeResponseDto), StatusCodes.Status504GatewayTimeout)]
    public async Task<ActionResult<CommunityGalleryUpgradeResponseDto>> UpgradeAsync(
        string taskId,
        CancellationToken cancellationToken)
    {
        // Mirrors InstallAsync step for step; only the service call, the response type and the log
        // message differ.
        var result = await _galleryService.UpgradeAsync(taskId, cancellationToken);

        var response = new CommunityGalleryUpgradeResponseDto
        {
            Succeeded = result.Succeeded,
            TaskId = result.TaskId ?? taskId,
            Installation = result.Installation == null ? null : Map(result.Installation),
            InstallationState = Map(result.InstallationState),
            Error = result.Error,
            ErrorReason = ToReasonName(result.Reason),
            Diagnostics = result.Diagnostics.Select(Map).ToList(),
        };

        if (result.Succeeded)
        {
            return Ok(response);
        }

        _logger.LogWarning(
            "Community gallery upgrade of {TaskId} failed: {Error}",
            taskId,
            result.Error);
        return StatusCode(ToStatusCode(result.Reason), response);
    }

    /// <summary>
    /// Maps a failure reason to an HTTP status. NotFound and Conflict are qualified because, inside
    /// a ControllerBase subclass, the inherited NotFound() and Conflict() methods would be found
    /// before the statically imported enum members. UpstreamUnavailable and IntegrityFailure both
    /// give 502 and UpstreamTimeout gives 504. Any other value, None included, falls to 400.
    /// </summary>
    internal static int ToStatusCode(CommunityGalleryFailureReason reason) =>
        reason switch
        {
            InvalidRequest => StatusCodes.Status400BadRequest,
            CommunityGalleryFailureReason.NotFound => StatusCodes.Status404NotFound,
            CommunityGalleryFailureReason.Conflict => StatusCodes.Status409Conflict,
            UpstreamUnavailable => StatusCodes.Status502BadGateway,
            IntegrityFailure => StatusCodes.Status502BadGateway,
            UpstreamTimeout => StatusCodes.Status504GatewayTimeout,
            _ => StatusCodes.Status400BadRequest,
        };

    /// <summary>
    /// Returns null for None, so successful responses carry no reason name. Otherwise it returns
    /// the enum member name, for example UpstreamTimeout becomes "UpstreamTimeout".
    /// </summary>
    private static string? ToReasonName(CommunityGalleryFailureReason reason) =>
        reason == None ? null : reason.ToString();

    /// <summary>
    /// Builds one index entry DTO. TryGetValue means a task id absent from the state dictionary
    /// shows as NotInstalled instead of throwing and failing the whole listing.
    /// </summary>
    private static CommunityGalleryTaskDto Map(
        CommunityGalleryTaskEntry entry,
        IReadOnlyDictionary<string, CommunityGalleryInstallationState> installationStates)
    {
        var installationState = installationStates.TryGetValue(entry.TaskId, out var state)
            ? state
            : NotInstalled;

        // Name, Summary and Tags are copied into new collections, so the DTO shares no dictionary
        // or list with the entry.
        return new CommunityGalleryTaskDto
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
            Integrity = new CommunityGalleryIntegrityDto
            {
                Algorithm = entry.Integrity.Algorithm,
                Sha256 = entry.Integrity.Sha256,
            },
            Icon = entry.Icon,
            Installation = Map(installationState),
        };
    }

    /// <summary>
    /// Copies the full detail into DTOs, including nested requirements, resources, package and
    /// documentation. Every dictionary and list gets a fresh copy.
    /// </summary>
    private static CommunityGalleryTaskDetailDto Map(CommunityGalleryTaskDetail detail)
    {
        // Localization is the only nested part checked for null here; Resources, Package,
        // Documentation and Compatibility are dereferenced directly.
        return new CommunityGalleryTaskDetailDto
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
                Args = requirement.Args.ToList(),
            }).ToList(),
            Resources = new CommunityGalleryResourcesDto
            {
                Manifest = detail.Resources.Manifest,
                Backend = detail.Resources.Backend,
                Frontend = detail.Resources.Frontend,
                Prompts = detail.Resources.Prompts,
                Locales = detail.Resources.Locales.ToList(),
                StorePage = detail.Resources.StorePage.ToList(),
            },
            Package = new CommunityGalleryPackageDto
            {
                MediaType = detail.Package.MediaType,
                Size = detail.Package.Size,
                Sha256 = detail.Package.Sha256,
                Algorithm = detail.Package.Algorithm,
            },
            Documentation = new CommunityGalleryDocumentationDto
            {
                StorePage = new Dictionary<string, string>(detail.Documentation.StorePage),
                External = detail.Documentation.External.Select(link => new CommunityGalleryDocumentationLinkDto
                {
                    Label = link.Label,
                    Url = link.Url,
                }).ToList(),
            },
            Localization = detail.Localization == null
                ? null
                : new CommunityGalleryLocalizationDto
                {
                    DefaultLocale = detail.Localization.DefaultLocale,
                    SupportedLocales = detail.Localization.SupportedLocales.ToList(),
                },
            Icon = detail.Icon,
        };
    }

    /// <summary>
    /// Shared by the index and detail mappings, so both expose compatibility in the same shape;
    /// each CLI requirement gets its own copied Args list.
    /// </summary>
    private static CommunityGalleryCompatibilityDto Map(CommunityGalleryCompatibility compatibility)
    {
        return new CommunityGalleryCompatibilityDto
        {
            Agent = compatibility.Agent,
            Skills = compatibility.Skills.ToList(),
            Cli = compatibility.Cli.Select(cli => new CommunityGalleryCliRequirementDto
            {
                Name = cli.Name,
                Command = cli.Command,
                Args = cli.Args.ToList(),
            }).ToList(),
        };
    }

    /// <summary>
    /// Used for index entries, detail, install and upgrade responses; it copies four fields and
    /// derives nothing.
    /// </summary>
    private static CommunityGalleryInstallationStateDto Map(CommunityGalleryInstallationState state)
    {
        return new CommunityGalleryInstallationStateDto
        {
            Installed = state.Installed,
            Enabled = state.Enabled,
            InstalledVersion = state.InstalledVersion,
            Icon = state.Icon,
        };
    }

    /// <summary>
    /// Converts the installation record returned by install or upgrade and copies its four risk
    /// flags into a nested DTO.
    /// </summary>
    private static CommunityPresetInstallationDto Map(CommunityPresetInstallationRecord record)
    {
        return new CommunityPresetInstallationDto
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
                DeclaresCliRequirements = record.Risks.DeclaresCliRequirements,
            },
            Icon = record.Icon,
        };
    }

    /// <summary>
    /// Every action maps diagnostics one for one by passing this overload as a method group to
    /// Select.
    /// </summary>
    private static PresetTaskPluginDiagnosticDto Map(PresetTaskPluginDiagnostic diagnostic)
    {
        return new PresetTaskPluginDiagnosticDto
        {
            Code = diagnostic.Code,
            Message = diagnostic.Message,
            Path = diagnostic.Path,
        };
    }
}
