/*
 * Lists OpenSpec change folders for a project. It finds the project directory from an ID, else an
 * explicit path, else the first stored project. Subdirectories of openspec/changes are returned as
 * active changes, and those under openspec/changes/archive as archived ones when requested. Each
 * folder becomes a DTO with its creation time and a capped count of its files. Bad IDs, unknown
 * projects, having no projects at all, or a missing changes directory raise BusinessException,
 * while file-count failures are only logged.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;

namespace CalsaBex.Web.Services;

/// <summary>
///     OpenSpec 变更应用服务实现
/// </summary>
public sealed class OpenSpecChangesAppService : IOpenSpecChangesAppService
{
    private readonly IProjectRepository _projectRepository;
    private readonly ILogger<OpenSpecChangesAppService> _logger;

    public OpenSpecChangesAppService(IProjectRepository projectRepository, ILogger<OpenSpecChangesAppService> logger)
    {
        _projectRepository = projectRepository;
        _logger = logger;
    }

    public async Task<OpenSpecChangesListResponseDto> ListAsync(string? projectId, string? projectPath, bool includeArchived)
    {
        // 解析项目路径
        if (!string.IsNullOrWhiteSpace(projectId))
        {
            // A non-blank projectId takes priority, and any projectPath passed in is overwritten
            // by the stored project's path.
            if (!Guid.TryParse(projectId, out var projectGuid))
            {
                throw new BusinessException("PCode.Project.InvalidRequest", $"Invalid project ID format: {projectId}",
                    null, null, Microsoft.Extensions.Logging.LogLevel.Warning);
            }

            var project = await _projectRepository.FindAsync(ProjectId.New(projectGuid))
                          ?? throw new BusinessException("PCode.Project.InvalidRequest", $"Project with ID {projectId} not found", null, null,
                              Microsoft.Extensions.Logging.LogLevel.Warning);
            projectPath = project.Path;
        }
        else if (string.IsNullOrWhiteSpace(projectPath))
        {
            // With neither ID nor path given, the first project in the repository's returned order
            // is used.
            var projects = await _projectRepository.GetListAsync();
            if (!projects.Any())
            {
                throw new BusinessException("PCode.Project.InvalidRequest", "No projects found and no project ID/path provided");
            }

            projectPath = projects.First().Path;
        }

        var normalizedPath = PathHelper.NormalizePathSeparators(projectPath);
        // The changes folder is always the fixed subpath openspec/changes under the normalized
        // project path.
        var changesPath = Path.Combine(normalizedPath, "openspec", "changes");

        if (!Directory.Exists(changesPath))
        {
            throw new BusinessException("PCode.OpenSpec.ChangesDirectoryNotFound", $"OpenSpec changes directory not found at {changesPath}");
        }

        var response = new OpenSpecChangesListResponseDto();

        // 收集活跃的变更文件夹
        var activeFolders = Directory.GetDirectories(changesPath)
            .Select(Path.GetFileName)
            .OfType<string>()
            .Where(name => !string.IsNullOrEmpty(name) && name != "archive")
            .Select(name => CreateFolder(Path.Combine(changesPath, name), name, false));
        // The LINQ query is lazy, so CreateFolder and its file counting run here during AddRange.
        // The folder named "archive" is excluded from the active list because its children are
        // listed separately below.
        response.Folders.AddRange(activeFolders);

        // 收集归档的变更文件夹
        if (includeArchived)
        {
            var archivePath = Path.Combine(changesPath, "archive");
            // A missing archive folder is not an error; the response then simply holds only active
            // changes.
            if (Directory.Exists(archivePath))
            {
                var archivedFolders = Directory.GetDirectories(archivePath)
                    .Select(Path.GetFileName)
                    .OfType<string>()
                    .Where(name => !string.IsNullOrEmpty(name))
                    .Select(name => CreateFolder(Path.Combine(archivePath, name), name, true));
                // After both groups are added, the whole list is reordered newest first by
                // creation time, with a missing CreatedAt sorting last as DateTime.MinValue.
                response.Folders.AddRange(archivedFolders);
            }
        }

        // 按创建时间降序排序
        response.Folders = response.Folders.OrderByDescending(f => f.CreatedAt ?? DateTime.MinValue).ToList();

        return response;
    }

    private OpenSpecChangeFolderDto CreateFolder(string folderPath, string name, bool isArchived)
    {
        return new OpenSpecChangeFolderDto
        {
            Name = name,
            CreatedAt = Directory.GetCreationTime(folderPath),
            IsArchived = isArchived,
            FileCount = GetFolderFileCount(folderPath)
        };
    }

    private int? GetFolderFileCount(string folderPath)
    {
        try
        {
            if (!Directory.Exists(folderPath))
            {
                return null;
            }
            // Directory.GetFiles without a search option counts only files directly in the folder,
            // not in its subfolders.
            var count = Directory.GetFiles(folderPath).Length;
            // The count is capped for display, so a folder with 150 files reports 99.
            return count > 99 ? 99 : count;
        }
        catch (Exception ex)
        {
            // Errors while counting, such as missing permissions, leave FileCount null instead of
            // failing the whole listing.
            _logger.LogWarning(ex, "Failed to count files in {FolderPath}", folderPath);
            return null;
        }
    }
}
