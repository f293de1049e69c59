using Markdig;
using Markdig.Extensions.TaskLists;
using Markdig.Syntax;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;
using System.IO;
using System.Text.RegularExpressions;
using TallaTia.Libs.Core;

namespace CalsaBex.DomainServices;

[AutoConstructor]
public partial class OpenSpecFileService : IOpenSpecFileService
{
    private readonly IOpenSpecService _openSpecService;
    private readonly ILogger<OpenSpecFileService> _logger;

    private static readonly MarkdownPipeline TaskListPipeline = new MarkdownPipelineBuilder()
        .UseTaskLists()
        .Build();

    /// <summary>
    /// Deletion is best effort: each file failure is logged and skipped, and the directory is
    /// removed last so every file gets its own attempt first.
    /// </summary>
    public async Task DeleteProposalFilesAsync(string projectPath, string proposalName)
    {
        if (string.IsNullOrEmpty(proposalName))
        {
            return;
        }

        try
        {
            // Archived files live outside this directory, so they are gathered separately and
            // deleted one by one.
            var basePath = PathHelper.NormalizePathSeparators($"changes/{proposalName}");
            var allFiles = await _openSpecService.GetFilesInDirectoryAsync(projectPath, basePath);
            var archivedFiles = await _openSpecService.GetArchivedFilesAsync(projectPath, proposalName);
            allFiles.AddRange(archivedFiles);

            foreach (var relativeFilePath in allFiles)
            {
                try
                {
                    await _openSpecService.DeleteFileAsync(projectPath, relativeFilePath);
                }
                catch (Exception fileEx)
                {
                    _logger.LogWarning(
                        fileEx,
                        "Failed to delete OpenSpec file {FilePath} for proposal {ProposalName} in project {ProjectPath}",
                        relativeFilePath, proposalName, projectPath);
                }
            }

            try
            {
                await _openSpecService.DeleteDirectoryAsync(projectPath, basePath);
            }
            catch (Exception dirEx)
            {
                _logger.LogWarning(
                    dirEx,
                    "Failed to delete OpenSpec directory {DirectoryPath} for proposal {ProposalName} in project {ProjectPath}",
                    basePath, proposalName, projectPath);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to delete OpenSpec files for proposal {ProposalName} in project {ProjectPath}",
                proposalName, projectPath);
        }
    }

    public async Task<OpenSpecFilesInfo?> GetOpenSpecFilesInfoAsync(string projectPath, string proposalName)
    {
        if (string.IsNullOrEmpty(proposalName))
        {
            return null;
        }

        try
        {
            var basePath = PathHelper.NormalizePathSeparators($"changes/{proposalName}");
            var filesInfo = new OpenSpecFilesInfo
            {
                BasePath = basePath
            };

            var allFiles = await _openSpecService.GetFilesInDirectoryAsync(projectPath, basePath);
            var archivedFiles = await _openSpecService.GetArchivedFilesAsync(projectPath, proposalName);
            allFiles.AddRange(archivedFiles);

            if (allFiles.Count == 0)
            {
                return filesInfo;
            }

            foreach (var relativeFilePath in allFiles)
            {
                var normalizedPath = PathHelper.NormalizePathSeparators(relativeFilePath);
                // Archive paths look like changes/archive/<date>-<name>/..., so the segment after
                // archive is dropped before classification.
                var isArchived = normalizedPath.Contains("changes/archive/");

                DateTime? archivedDate = null;
                if (isArchived)
                {
                    archivedDate = ExtractArchivedDate(normalizedPath);
                }

                string relativePathForClassification;
                if (isArchived)
                {
                    var archiveMatch = System.Text.RegularExpressions.Regex.Match(normalizedPath, @"changes/archive/[^/]+/(.*)");
                    relativePathForClassification = archiveMatch.Success ? archiveMatch.Groups[1].Value : normalizedPath;
                }
                else
                {
                    // Strips the proposal prefix so ClassifyFile sees paths relative to the
                    // proposal folder, such as "tasks.md" or "specs/x/spec.md".
                    relativePathForClassification = normalizedPath.Replace(basePath + "/", "");
                }

                var (fileType, isRequired, fileName) = ClassifyFile(relativePathForClassification);

                var content = await _openSpecService.ReadFileContentAsync(projectPath, normalizedPath);
                // A listed file whose content reads as null is still reported, marked as not
                // existing.
                var exists = content != null;

                filesInfo.Files.Add(new OpenSpecFileInfo
                {
                    FileName = fileName,
                    RelativePath = normalizedPath,
                    Exists = exists,
                    FileType = fileType,
                    IsRequired = isRequired,
                    IsArchived = isArchived,
                    ArchivedDate = archivedDate,
                    TaskProgress = fileType == "tasks" && content != null
                        ? ParseTaskProgress(content)
                        : null
                });
            }

            return filesInfo;
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to get OpenSpec files info for proposal {ProposalName} in project {ProjectPath}",
                proposalName, projectPath);
            return null;
        }
    }

    public async Task<OpenSpecTaskProgress?> GetProposalTasksProgressAsync(string projectPath, string proposalName)
    {
        if (string.IsNullOrEmpty(proposalName))
        {
            return null;
        }

        try
        {
            var activeTasksPath = PathHelper.NormalizePathSeparators($"changes/{proposalName}/tasks.md");
            var activeFiles = await _openSpecService.GetFilesInDirectoryAsync(projectPath, PathHelper.NormalizePathSeparators($"changes/{proposalName}"));
            // The active tasks file takes precedence over any archived copy.
            var tasksPath = activeFiles.Contains(activeTasksPath, StringComparer.Ordinal)
                ? activeTasksPath
                : FindArchivedTasksPath(await _openSpecService.GetArchivedFilesAsync(projectPath, proposalName));

            if (tasksPath is null)
            {
                return null;
            }

            var content = await _openSpecService.ReadFileContentAsync(projectPath, tasksPath);
            return content is null ? null : ParseTaskProgress(content);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to read task progress for proposal {ProposalName} in project {ProjectPath}",
                proposalName,
                projectPath);
            return null;
        }
    }

    public async Task<OpenSpecTaskProgress?> GetChangeTasksProgressAsync(string projectPath, string changeName)
    {
        try
        {
            var relativePath = PathHelper.NormalizePathSeparators($"changes/{changeName}/tasks.md");
            var content = await _openSpecService.ReadChangeFileAsync(projectPath, changeName, "tasks.md");
            return content is null ? null : GetTaskProgressSummary(relativePath, content);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to read task progress for change {ChangeName} in project {ProjectPath}",
                changeName,
                projectPath);
            return null;
        }
    }

    /// <summary>
    /// Only top-level tasks files in an archive folder count; with several archives the one that
    /// sorts last by ordinal order wins, which for date-prefixed folders is the most recent.
    /// </summary>
    private static string? FindArchivedTasksPath(IEnumerable<string> archivedFiles)
        => archivedFiles
            .Select(PathHelper.NormalizePathSeparators)
            .Where(path =>
                path.StartsWith("changes/archive/", StringComparison.Ordinal)
                && path.EndsWith("/tasks.md", StringComparison.Ordinal)
                && path.Split('/', StringSplitOptions.None).Length == 4)
            .OrderByDescending(path => path, StringComparer.Ordinal)
            .FirstOrDefault();

    /// <summary>
    /// Returns null for any path that is not a proposal-level tasks file, even if it contains
    /// checkboxes.
    /// </summary>
    public OpenSpecTaskProgress? GetTaskProgressSummary(string relativePath, string content)
    {
        return IsProposalTasksFile(relativePath)
            ? ParseTaskProgress(content)
            : null;
    }

    private static OpenSpecTaskProgress ParseTaskProgress(string content)
    {
        var document = Markdown.Parse(content, TaskListPipeline);
        var completed = 0;
        var total = 0;

        foreach (var listItem in EnumerateListItems(document))
        {
            // Only items whose first paragraph starts with a checkbox count; plain bullets add to
            // neither total.
            if (listItem.OfType<ParagraphBlock>().FirstOrDefault()?.Inline?.FirstChild is not TaskList task)
            {
                continue;
            }

            total++;
            if (task.Checked)
            {
                completed++;
            }
        }

        return new OpenSpecTaskProgress
        {
            Completed = completed,
            Total = total
        };
    }

    /// <summary>
    /// Recurses into list items and other containers, so nested sub-tasks and tasks inside quotes
    /// are counted too.
    /// </summary>
    private static IEnumerable<ListItemBlock> EnumerateListItems(ContainerBlock container)
    {
        foreach (var block in container)
        {
            if (block is ListItemBlock listItem)
            {
                yield return listItem;
                foreach (var nested in EnumerateListItems(listItem))
                {
                    yield return nested;
                }

                continue;
            }

            if (block is ContainerBlock nestedContainer)
            {
                foreach (var nested in EnumerateListItems(nestedContainer))
                {
                    yield return nested;
                }
            }
        }
    }

    private static bool IsProposalTasksFile(string relativePath)
    {
        var normalized = PathHelper.NormalizePathSeparators(relativePath);
        var segments = normalized.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length < 3 || !segments[^1].Equals("tasks.md", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Accepts changes/<name>/tasks.md or changes/archive/<folder>/tasks.md; deeper tasks files
        // are rejected.
        return segments.Length == 3 && segments[0] == "changes"
               || segments.Length == 4 && segments[0] == "changes" && segments[1] == "archive";
    }

    private static DateTime? ExtractArchivedDate(string relativeFilePath)
    {
        var match = System.Text.RegularExpressions.Regex.Match(
            relativeFilePath,
            @"changes/archive/(\d{4}-\d{2}-\d{2})-[^/]+");

        // Reads the date from the folder prefix; a missing or invalid prefix gives null.
        if (match.Success && DateTime.TryParse(match.Groups[1].Value, out var date))
        {
            return date;
        }

        return null;
    }

    /// <summary>
    /// Only proposal.md and tasks.md at the proposal root are required; spec files keep their
    /// subfolder in the name, such as "auth/spec.md".
    /// </summary>
    private static (string FileType, bool IsRequired, string FileName) ClassifyFile(string filePath)
    {
        var fileName = Path.GetFileName(filePath);
        var directory = PathHelper.NormalizePathSeparators(Path.GetDirectoryName(filePath) ?? "");

        if (string.IsNullOrEmpty(directory))
        {
            return fileName.ToLowerInvariant() switch
            {
                "proposal.md" => ("proposal", true, fileName),
                "design.md" => ("design", false, fileName),
                "tasks.md" => ("tasks", true, fileName),
                _ => ("other", false, fileName)
            };
        }
        else if (directory == "specs")
        {
            return ("spec", false, fileName);
        }
        else if (directory.StartsWith("specs/"))
        {
            var specName = directory.Replace("specs/", "");
            return ("spec", false, $"{specName}/{fileName}");
        }
        else
        {
            return ("other", false, $"{directory}/{fileName}");
        }
    }
}
