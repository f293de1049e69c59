using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// Exports every project and session into one document and imports such a document: a project
/// whose path is already known is reused, a session whose id is already stored is skipped, and
/// imported sessions take the next free code of their project.
/// </summary>
[AutoConstructor]
public partial class DataManagementService : ApplicationService, IDataManagementService
{
    private const string CurrentVersion = "1.0";

    private readonly IProjectRepository _projectRepository;
    private readonly ISessionRepository _sessionRepository;
    private readonly ILogger<DataManagementService> _logger;

    public async Task<ExportDataDto> GenerateExportDataAsync(CancellationToken cancellationToken = default)
    {
        var projects = await _projectRepository.GetListAsync();
        var sessions = await _sessionRepository.GetListAsync();
        return new ExportDataDto
        {
            Version = CurrentVersion,
            ExportedAt = DateTime.UtcNow,
            Projects = projects.Select(project => new ExportProjectDto
            {
                Id = project.Id.Value,
                Name = project.Name,
                Path = project.Path,
                Description = project.Description
            }).ToList(),
            Sessions = sessions.Select(session => new ExportSessionDto
            {
                Id = session.Id.Value,
                ProjectId = session.ProjectId.Value,
                Code = session.Code.Value,
                Title = session.Title,
                Description = session.Description,
                Type = session.Type.ToString(),
                Status = session.Status.ToString(),
                ProposalName = session.ProposalName,
                ChiefComplaint = session.ChiefComplaint,
                CreationTime = session.CreationTime
            }).ToList()
        };
    }

    public async Task<ValidationResultDto> ValidateImportDataAsync(ExportDataDto data, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(data);

        var result = new ValidationResultDto();
        if (!string.Equals(data.Version?.Split('.')[0], CurrentVersion.Split('.')[0], StringComparison.Ordinal))
        {
            result.Errors.Add($"Unsupported export version '{data.Version}'; expected {CurrentVersion}.");
        }

        var projectIds = new HashSet<Guid>();
        foreach (var project in data.Projects)
        {
            if (CheckProject(project) is { } error)
            {
                result.Errors.Add(error);
            }
            else if (!projectIds.Add(project.Id))
            {
                result.Errors.Add($"Project {project.Id} appears more than once.");
            }
            else if (await _projectRepository.ExistsWithNormalizedPathAsync(NormalizePath(project.Path)))
            {
                result.Warnings.Add($"Project '{project.Name}' already exists at {project.Path} and will be reused.");
            }
        }

        var storedSessionIds = await GetStoredSessionIdsAsync();
        var sessionIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var session in data.Sessions)
        {
            if (CheckSession(session, projectIds) is { } error)
            {
                result.Errors.Add(error);
            }
            else if (!sessionIds.Add(session.Id))
            {
                result.Errors.Add($"Session {session.Id} appears more than once.");
            }
            else if (storedSessionIds.Contains(session.Id))
            {
                result.Warnings.Add($"Session {session.Id} already exists and will be skipped.");
            }
        }

        result.IsValid = result.Errors.Count == 0;
        return result;
    }

    /// <summary>
    /// Items that fail their checks are left out and listed in Errors; the rest is written, so the
    /// import can succeed in part.
    /// </summary>
    public async Task<ImportResultDto> ApplyImportDataAsync(
        ExportDataDto data,
        ImportOptionsDto options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(data);

        var result = new ImportResultDto();
        var projectIds = new Dictionary<Guid, ProjectId>();
        foreach (var item in data.Projects)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (CheckProject(item) is { } error)
            {
                result.Errors.Add(error);
                continue;
            }

            if (projectIds.ContainsKey(item.Id))
            {
                continue;
            }

            var existing = await _projectRepository.GetByNormalizedPathAsync(NormalizePath(item.Path));
            if (existing is not null)
            {
                projectIds[item.Id] = existing.Id;
                result.ProjectsSkipped++;
                continue;
            }

            var project = new Project(ProjectId.New(), item.Name, item.Path, item.Description);
            await _projectRepository.InsertAsync(project, cancellationToken: cancellationToken);
            projectIds[item.Id] = project.Id;
            result.ProjectsCreated++;
        }

        var storedSessionIds = await GetStoredSessionIdsAsync();
        foreach (var item in data.Sessions)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (CheckSession(item, projectIds.Keys.ToHashSet()) is { } error)
            {
                result.Errors.Add(error);
                continue;
            }

            if (!storedSessionIds.Add(item.Id))
            {
                result.SessionsSkipped++;
                continue;
            }

            var projectId = projectIds[item.ProjectId];
            var maxCode = await _sessionRepository.GetMaxCodeByProjectIdAsync(projectId);
            var session = new Session(
                SessionId.From(item.Id),
                projectId,
                maxCode is { } code ? SessionCode.Next(code) : SessionCode.From(1),
                item.Title,
                Enum.Parse<SessionType>(item.Type, ignoreCase: true),
                item.Description,
                item.ChiefComplaint)
            {
                ProposalName = item.ProposalName
            };
            session.SetStatus(Enum.Parse<SessionStatus>(item.Status, ignoreCase: true));
            await _sessionRepository.InsertDirectAsync(session, cancellationToken);
            result.SessionsCreated++;
        }

        result.Success = result.Errors.Count == 0;
        _logger.LogInformation(
            "Import wrote {ProjectsCreated} projects and {SessionsCreated} sessions; {ErrorCount} items were rejected",
            result.ProjectsCreated,
            result.SessionsCreated,
            result.Errors.Count);
        return result;
    }

    private static string? CheckProject(ExportProjectDto project)
    {
        if (project.Id == Guid.Empty)
        {
            return $"Project '{project.Name}' has no id.";
        }

        return string.IsNullOrWhiteSpace(project.Name) || string.IsNullOrWhiteSpace(project.Path)
            ? $"Project {project.Id} needs a name and a path."
            : null;
    }

    private static string? CheckSession(ExportSessionDto session, IReadOnlySet<Guid> projectIds)
    {
        if (!Guid.TryParse(session.Id, out _))
        {
            return $"Session '{session.Id}' has no valid id.";
        }

        if (!projectIds.Contains(session.ProjectId))
        {
            return $"Session {session.Id} names project {session.ProjectId}, which the file does not hold.";
        }

        if (!Enum.TryParse<SessionType>(session.Type, ignoreCase: true, out var type) || !Enum.IsDefined(type))
        {
            return $"Session {session.Id} has an unknown type '{session.Type}'.";
        }

        return Enum.TryParse<SessionStatus>(session.Status, ignoreCase: true, out var status) && Enum.IsDefined(status)
            ? null
            : $"Session {session.Id} has an unknown status '{session.Status}'.";
    }

    private async Task<HashSet<string>> GetStoredSessionIdsAsync() =>
        (await _sessionRepository.GetListAsync())
        .Select(session => session.Id.Value)
        .ToHashSet(StringComparer.OrdinalIgnoreCase);

    private static string NormalizePath(string path) => Path.GetFullPath(path).ToUpperInvariant();
}
