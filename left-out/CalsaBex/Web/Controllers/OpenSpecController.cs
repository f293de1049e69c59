/*
 * Serves a read-only JSON endpoint that lists the change folders under a project's
 * openspec/changes directory. It picks the project in this order: by project ID through the
 * repository, then by an explicit path, then by the first stored project. Each subfolder becomes a
 * DTO with its name, creation time, an archived flag and a file count capped at 99. Archived
 * folders from the archive subfolder are added only on request. The combined list is sorted newest
 * first.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using CalsaBex.DomainServices;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers
{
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
        /// Used only to turn a project ID into a path, or to pick a default project when no ID or
        /// path is given.
        /// </summary>
        private readonly IProjectRepository _projectRepository;

        /// <summary>
        /// Gets OpenSpec change folders for a given project path
        /// </summary>
        /// <param name="projectId">Optional project ID (alternative to projectPath)</param>
        /// <param name="projectPath">Optional project path. If both are null, the first project's path is used.</param>
        /// <param name="includeArchived">Whether to include archived change folders</param>
        /// <returns>List of OpenSpec change folders</returns>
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
            // Any exception escaping the steps below is logged and returned as a generic 500, so
            // callers never see raw I/O errors. This includes failures while enumerating the
            // directories.
            try
            {
                // Step 1: Resolve projectId to projectPath if provided
                if (!string.IsNullOrWhiteSpace(projectId))
                {
                    // A non-blank projectId takes precedence, and any projectPath passed with it
                    // is overwritten. Text that is not a GUID is rejected with a 400 before the
                    // repository is queried.
                    if (!Guid.TryParse(projectId, out var projectGuid))
                    {
                        return BadRequest(new ErrorDto { Error = $"Invalid project ID format: {projectId}" });
                    }

                    var projectIdObj = ProjectId.New(projectGuid);
                    var project = await _projectRepository.FindAsync(projectIdObj);
                    if (project == null)
                    {
                        // An unknown ID yields 400 here. The 404 response is reserved for a
                        // project whose changes directory does not exist.
                        return BadRequest(new ErrorDto { Error = $"Project with ID {projectId} not found" });
                    }

                    projectPath = project.Path;
                    _logger.LogInformation("[OpenSpecController] Using projectId {ProjectId} resolved to path: {Path}", projectId, projectPath);
                }
                // Step 2: Default to first project if neither provided
                else if (string.IsNullOrWhiteSpace(projectPath))
                {
                    // Loads every project just to take one. Which project counts as first depends
                    // on the repository's default ordering, since no sort is applied.
                    var projects = await _projectRepository.GetListAsync();
                    if (projects.Any())
                    {
                        projectPath = projects.First().Path;
                        _logger.LogInformation("[OpenSpecController] No projectId/projectPath provided, using first project path: {Path}", projectPath);
                    }
                    else
                    {
                        return BadRequest(new ErrorDto { Error = "No projects found and no project ID/path provided" });
                    }
                }

                // Normalize path separators for cross-platform compatibility
                var normalizedProjectPath = PathHelper.NormalizePathSeparators(projectPath);
                
                // Construct the openspec/changes path
                var changesPath = Path.Combine(normalizedProjectPath, "openspec", "changes");

                // The check runs on the combined path. For a project at /repo, the folder checked
                // is /repo/openspec/changes.
                if (!Directory.Exists(changesPath))
                {
                    return NotFound(new ErrorDto { Error = $"OpenSpec changes directory not found at {changesPath}" });
                }

                var response = new OpenSpecChangesListResponseDto();

                // Get active change folders (excluding archive directory itself)
                var activeFolders = Directory.GetDirectories(changesPath)
                    .Select(Path.GetFileName)
                    .OfType<string>()
                    .Where(name => !string.IsNullOrEmpty(name) && name != "archive")
                    .Select(name => 
                    {
                        // This lambda runs lazily when AddRange enumerates the query. File
                        // counting and creation-time reads therefore happen there, still inside
                        // the try block.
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

                // Active folders are added first; the sort below then interleaves them with
                // archived ones by date.
                response.Folders.AddRange(activeFolders);

                // Get archived change folders if requested
                if (includeArchived)
                {
                    // Only direct children of archive are listed. A missing archive folder adds
                    // nothing rather than failing, even when includeArchived is true.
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

                        response.Folders.AddRange(archivedFolders);
                    }
                }

                // Sort by creation time (newest first)
                response.Folders = response.Folders
                    .OrderByDescending(f => f.CreatedAt ?? DateTime.MinValue)
                    .ToList();

                // Sorting uses CreatedAt with null treated as DateTime.MinValue, so any entry
                // without a time falls to the end of the list.
                return Ok(response);
            }
            catch (Exception ex)
            {
                // projectPath holds the resolved path if resolution had finished, otherwise the
                // caller's raw value or null.
                _logger.LogError(ex, "Error getting OpenSpec changes for project path {ProjectPath}", projectPath);
                return StatusCode(500, new ErrorDto { Error = "Failed to retrieve OpenSpec changes" });
            }
        }

        /// <summary>
        /// Gets the file count for a folder, capped at 99
        /// </summary>
        /// <param name="folderPath">The path to the folder</param>
        /// <returns>File count capped at 99, or null if folder doesn't exist or cannot be accessed</returns>
        private int? GetFolderFileCount(string folderPath)
        {
            try
            {
                // Covers a folder removed between enumeration and counting. The DTO then carries a
                // null count instead of an error.
                if (!Directory.Exists(folderPath))
                {
                    return null;
                }

                // GetFiles without a search option counts only files directly in the folder, not
                // subfolders or nested files. For example, 150 files yield 99 and 3 files yield 3.
                var files = Directory.GetFiles(folderPath);
                var fileCount = files.Length;
                
                // Cap at 99
                return fileCount > 99 ? 99 : fileCount;
            }
            catch (Exception ex)
            {
                // Log but don't fail the entire operation if we can't count files
                _logger.LogWarning(ex, "Unable to access folder for file counting: {FolderPath}", folderPath);
                // Returning null on an access failure keeps one unreadable folder from failing the
                // whole listing. The warning records which folder could not be counted.
                return null;
            }
        }
    }
}
