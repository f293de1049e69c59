/*
 * Lists the supported text files and subfolders in one folder of a project. The requested path is
 * checked and resolved through ProjectTextFilePaths. Each child is then filtered by name, followed
 * through links and kept only when its target exists inside the root. Folders come first, then
 * files, each sorted by name ignoring case.
 */
namespace CalsaBex.Application.Services;

using CalsaBex.Application.Contracts.Dto;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public sealed class ProjectTextFileService : IProjectTextFileService
{
    public ProjectTextFileListDto List(string projectRoot, string? relativePath)
    {
        // Splitting first rejects malformed paths before the filesystem is touched.
        var segments = ProjectTextFilePaths.SplitRelativePath(relativePath);
        var root = ProjectTextFilePaths.ResolveRoot(projectRoot);
        var directoryPath = ProjectTextFilePaths.ResolveInsideRoot(root, segments);
        if (!Directory.Exists(directoryPath))
        {
            throw new DirectoryNotFoundException($"The folder '{relativePath}' does not exist in the project folder.");
        }

        var normalizedPath = string.Join('/', segments);
        var directories = new List<ProjectTextFileEntryDto>();
        var files = new List<ProjectTextFileEntryDto>();

        foreach (var childPath in Directory.EnumerateFileSystemEntries(directoryPath))
        {
            var childName = Path.GetFileName(childPath);
            // This filter uses the entry's own name, not its link target's, and removes files as
            // well as folders.
            if (ProjectTextFilePaths.IsHiddenDirectoryName(childName))
            {
                continue;
            }

            var target = ProjectTextFilePaths.ResolveEntry(childPath, root);
            if (target is null)
            {
                continue;
            }

            var childRelativePath = JoinRelativePath(normalizedPath, childName);
            // Folders are kept whatever their name; files need an allowed extension on the listed
            // name, so a link named "a.md" to another file type is still shown.
            if (target is DirectoryInfo)
            {
                directories.Add(CreateEntry(childName, childRelativePath, "directory", target));
            }
            else if (ProjectTextFilePaths.IsAllowedExtension(childName))
            {
                files.Add(CreateEntry(childName, childRelativePath, "file", target));
            }
        }

        var dto = new ProjectTextFileListDto { Path = normalizedPath };
        dto.Entries.AddRange(SortByName(directories));
        dto.Entries.AddRange(SortByName(files));
        return dto;
    }

    private static IEnumerable<ProjectTextFileEntryDto> SortByName(IEnumerable<ProjectTextFileEntryDto> entries)
    {
        return entries.OrderBy(entry => entry.Name, StringComparer.OrdinalIgnoreCase);
    }

    private static string JoinRelativePath(string parent, string name)
    {
        return parent.Length == 0 ? name : parent + "/" + name;
    }

    private static ProjectTextFileEntryDto CreateEntry(
        string name,
        string relativePath,
        string kind,
        FileSystemInfo target)
    {
        var entry = new ProjectTextFileEntryDto
        {
            Name = name,
            RelativePath = relativePath,
            Kind = kind
        };

        // Size and modification time come from the resolved target, so a link reports its target's
        // values, and folders leave both unset.
        if (target is FileInfo fileInfo)
        {
            entry.Size = fileInfo.Length;
            entry.ModifiedAt = new DateTimeOffset(fileInfo.LastWriteTimeUtc);
        }

        return entry;
    }
}
