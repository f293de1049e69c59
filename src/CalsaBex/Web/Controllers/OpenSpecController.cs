/*
 * Lists a project's OpenSpec change folders. It first resolves a project path, then reads the
 * subdirectories of <path>/openspec/changes, and, if asked, those of its archive subfolder as
 * well. Each folder becomes a DTO with its name, creation time, archived flag and a file count
 * from GetFolderFileCount, and the combined list is sorted newest first. A malformed or unknown
 * project ID returns 400, as does an empty repository when no ID or path is given. A missing
 * changes directory returns 404, and any other failure returns 500.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Web.Services;
using System.IO;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[AutoConstructor]
[ApiController]
[Route("api/openspec")]
public partial class OpenSpecController : AbpControllerBase
{
    private readonly IOpenSpecService _openSpecService;
    private readonly IOpenSpecFileService _openSpecFileService;
    private readonly IProposalNameValidationService _proposalNameValidationService;
    private readonly ILogger<OpenSpecController> _logger;
    /// <summary>
    /// Used to turn a projectId into a path, or to pick a fallback project when neither an ID nor a
    /// path is given.
    /// </summary>
    private readonly IProjectRepository _projectRepository;

    /// <summary>
    /// 获取项目的 OpenSpec 变更文件夹列表
    /// </summary>
    /// <param name="projectId">项目ID</param>
    /// <param name="projectPath">项目路径 - 传统方式</param>
    /// <param name="includeArchived">是否包含已归档的变更文件夹</param>
    /// <returns>OpenSpec 变更文件夹列表</returns>
    [HttpGet("changes")]
    [ProducesResponseType(typeof(OpenSpecChangesListResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<OpenSpecChangesListResponseDto>> GetOpenSpecChanges(
        [FromQuery] string? projectId = null,
        [FromQuery] string? projectPath = null,
        [FromQuery] bool includeArchived = false)
    {
        // The path is resolved in this order: a non-blank projectId wins even if a projectPath is
        // also supplied, then the projectPath, then the first stored project.
        try
        {
            // 支持projectId参数，优先处理projectId转projectPath
            if (!string.IsNullOrWhiteSpace(projectId))
            {
                // 如果提供了projectId，转换为projectPath
                if (!Guid.TryParse(projectId, out var projectGuid))
                {
                    // A value such as "abc" fails Guid parsing and is rejected before any
                    // repository lookup.
                    return BadRequest(new ErrorDto { Error = $"Invalid project ID format: {projectId}" });
                }

                var projectIdValue = ProjectId.New(projectGuid);
                var project = await _projectRepository.FindAsync(projectIdValue);
                if (project == null)
                {
                    // An unknown ID returns 400, not 404. In this action, 404 is reserved for a
                    // missing changes directory.
                    return BadRequest(new ErrorDto { Error = $"Project with ID {projectId} not found" });
                }

                // This overwrites any projectPath the caller also sent.
                projectPath = project.Path;

                _logger.LogInformation("[OpenSpecController] Using projectId {ProjectId} resolved to path: {Path}", projectId, projectPath);
            }
            else if (string.IsNullOrWhiteSpace(projectPath))
            {
                // 如果都没有提供，尝试获取第一个项目
                var projects = await _projectRepository.GetListAsync();
                if (projects.Any())
                {
                    // No ordering is applied here, so "first" is whatever order GetListAsync
                    // returns.
                    projectPath = projects.First().Path;
                    _logger.LogInformation("[OpenSpecController] No projectId/projectPath provided, using first project path: {Path}", projectPath);
                }
                else
                {
                    return BadRequest(new ErrorDto { Error = "No projects found and no project ID/path provided" });
                }
            }

            // 使用统一的路径标准化确保一致性
            var normalizedPath = PathHelper.NormalizePathSeparators(projectPath);
            // For example, a projectPath of "/repo/app" gives "/repo/app/openspec/changes".
            var changesPath = Path.Combine(normalizedPath, "openspec", "changes");

            if (!Directory.Exists(changesPath))
            {
                return NotFound(new ErrorDto { Error = $"OpenSpec changes directory not found at {changesPath}" });
            }

            var response = new OpenSpecChangesListResponseDto();

            // 获取顶级子文件夹（非归档）
            var topLevelFolders = Directory.GetDirectories(changesPath)
                .Select(Path.GetFileName)
                .OfType<string>()
                .Where(name => !string.IsNullOrEmpty(name) && name != "archive")
                .Select(name =>
                {
                    var folderPath = Path.Combine(changesPath, name);
                    var fileCount = GetFolderFileCount(folderPath);
                    return new OpenSpecChangeFolderDto
                    {
                        Name = name,
                        CreatedAt = Directory.GetCreationTime(folderPath),
                        IsArchived = false,
                        FileCount = fileCount
                    };
                });

            // The query is lazy, so AddRange is the point where the directories are actually read
            // and counted. The folder named "archive" is left out of this list, and its children
            // appear only when includeArchived is set.
            response.Folders.AddRange(topLevelFolders);

            // 如果要求包含归档的文件夹
            if (includeArchived)
            {
                // If the archive subfolder is missing, it is silently skipped rather than treated
                // as an error.
                var archivePath = Path.Combine(changesPath, "archive");
                if (Directory.Exists(archivePath))
                {
                    var archivedFolders = Directory.GetDirectories(archivePath)
                        .Select(Path.GetFileName)
                        .OfType<string>()
                        .Where(name => !string.IsNullOrEmpty(name))
                        .Select(name =>
                        {
                            var folderPath = Path.Combine(archivePath, name);
                            var fileCount = GetFolderFileCount(folderPath);
                            return new OpenSpecChangeFolderDto
                            {
                                Name = name,
                                CreatedAt = Directory.GetCreationTime(folderPath),
                                IsArchived = true,
                                FileCount = fileCount
                            };
                        });

                    // Archived entries are added to the same list as the active ones, and
                    // IsArchived is the only field that tells them apart.
                    response.Folders.AddRange(archivedFolders);
                }
            }

            // 按创建时间倒序排序，确保最新创建的文件夹在最上面
            response.Folders = response.Folders
                .OrderByDescending(f => f.CreatedAt ?? DateTime.MinValue)
                .ToList();

            // Folders is now sorted newest first. A null CreatedAt would count as
            // DateTime.MinValue and sort last, though both listing branches always set it.
            return Ok(response);
        }
        catch (Exception exception)
        {
            // projectPath holds the resolved path if resolution finished, and the caller's
            // original value otherwise.
            _logger.LogError(exception, "Error getting OpenSpec changes for project path {ProjectPath}", projectPath);
            return StatusCode(500, new ErrorDto { Error = "Failed to retrieve OpenSpec changes" });
        }
    }

    /// <summary>
    /// 获取文件夹中的文件数量，最大显示99
    /// </summary>
    /// <param name="folderPath">文件夹路径</param>
    /// <returns>文件数量，如果文件夹不存在或访问失败则返回null</returns>
    private int? GetFolderFileCount(string folderPath)
    {
        try
        {
            // A missing folder gives null rather than zero, so the client can tell "unknown" apart
            // from "empty".
            if (!Directory.Exists(folderPath))
            {
                return null;
            }

            // Only files directly in the folder are counted, not subdirectories or nested files.
            // For example, 150 files are reported as 99.
            var files = Directory.GetFiles(folderPath);
            var fileCount = files.Length;
            // 最大显示99个文件
            return fileCount > 99 ? 99 : fileCount;
        }
        catch (Exception exception)
        {
            // An access failure yields null, so one unreadable folder does not fail the whole
            // listing.
            _logger.LogWarning(exception, "Unable to access folder for file counting: {FolderPath}", folderPath);
            return null;
        }
    }
}
