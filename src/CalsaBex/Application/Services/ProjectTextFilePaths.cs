/*
 * Validates and resolves project-relative paths so that text file reads and folder listings stay
 * inside a project folder. A relative path is first split into checked segments, and then the
 * project root is resolved with its own link followed. The segments are then walked from that
 * root, following each symbolic link and rejecting any that leads outside it.
 * ResolveSelectableFile chains these steps for one file, while ResolveEntry lets listings skip
 * broken or escaping links instead of throwing.
 */
namespace CalsaBex.Application.Services;

using System;
using System.Collections.Generic;
using System.IO;

internal static class ProjectTextFilePaths
{
    /// <summary>
    /// Matched against Path.GetExtension, which keeps the leading dot, so "notes.MD" matches and a
    /// name without an extension does not.
    /// </summary>
    private static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".md", ".markdown", ".mdx", ".txt", ".text"
    };

    /// <summary>
    /// Compared against single segments ignoring case, so a file with one of these names is
    /// excluded too, not only a folder.
    /// </summary>
    private static readonly HashSet<string> HiddenDirectoryNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ".git", "node_modules", "bin", "obj", "dist", "build", "target", ".venv", "venv", "__pycache__", "vendor"
    };

    public static string ResolveRoot(string projectRoot)
    {
        var root = Path.GetFullPath(projectRoot);
        if (!Directory.Exists(root))
        {
            throw new DirectoryNotFoundException($"The project folder '{projectRoot}' does not exist.");
        }

        // Resolving the root's own link lets later IsInside checks compare against the same real
        // location that link targets resolve to.
        return ResolveLink(root) ?? root;
    }

    public static bool IsAllowedExtension(string fileName)
    {
        return AllowedExtensions.Contains(Path.GetExtension(fileName));
    }

    public static bool IsHiddenDirectoryName(string name)
    {
        return HiddenDirectoryNames.Contains(name);
    }

    /// <summary>
    /// Null or blank input gives an empty list, meaning the root itself. Mixed separators are
    /// accepted and empty and "." segments dropped, so "docs\./notes//a.md" becomes docs, notes,
    /// a.md.
    /// </summary>
    public static IReadOnlyList<string> SplitRelativePath(string? relativePath)
    {
        var normalized = relativePath?.Trim() ?? string.Empty;
        if (normalized.Length == 0)
        {
            return Array.Empty<string>();
        }

        // The drive-letter test also catches forms like "C:notes", which Path.IsPathRooted does
        // not treat as rooted on every platform.
        if (normalized.StartsWith("/", StringComparison.Ordinal)
            || normalized.StartsWith("\\", StringComparison.Ordinal)
            || Path.IsPathRooted(normalized)
            || normalized.Length >= 2 && normalized[1] == ':' && char.IsLetter(normalized[0]))
        {
            throw new ArgumentException("The path must be relative to the project folder.");
        }

        var segments = new List<string>();
        foreach (var segment in normalized.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (segment == ".")
            {
                continue;
            }

            if (segment == "..")
            {
                throw new ArgumentException("The path must not contain '..' segments.");
            }

            if (segment.Contains('\0', StringComparison.Ordinal))
            {
                throw new ArgumentException("The path contains an invalid character.");
            }

            if (IsHiddenDirectoryName(segment))
            {
                throw new ArgumentException($"The folder '{segment}' is not browsable.");
            }

            segments.Add(segment);
        }

        return segments;
    }

    /// <summary>
    /// Following a link before appending the next segment checks every level; segments that are not
    /// links are kept as combined, even when they do not exist.
    /// </summary>
    public static string ResolveInsideRoot(string root, IReadOnlyList<string> segments)
    {
        var currentPath = root;
        foreach (var segment in segments)
        {
            currentPath = Path.Combine(currentPath, segment);
            var resolved = ResolveLink(currentPath);
            if (resolved is null)
            {
                continue;
            }

            if (!IsInside(root, resolved))
            {
                throw new ArgumentException("The path leads outside the project folder.");
            }

            currentPath = resolved;
        }

        return currentPath;
    }

    /// <summary>
    /// The extension is checked before the disk is touched; for input "docs\a.md"
    /// normalizedRelativePath becomes "docs/a.md".
    /// </summary>
    public static string ResolveSelectableFile(string projectRoot, string? relativePath, out string normalizedRelativePath)
    {
        var segments = SplitRelativePath(relativePath);
        if (segments.Count == 0)
        {
            throw new ArgumentException("The path must name a file.");
        }

        var fileName = segments[^1];
        if (!IsAllowedExtension(fileName))
        {
            throw new ArgumentException($"'{fileName}' is not a supported text file type.");
        }

        var root = ResolveRoot(projectRoot);
        var filePath = ResolveInsideRoot(root, segments);
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"The file '{string.Join('/', segments)}' does not exist in the project folder.");
        }

        normalizedRelativePath = string.Join('/', segments);
        return filePath;
    }

    /// <summary>
    /// Unlike ResolveLink, returns null instead of throwing for a missing entry, a broken link or a
    /// target outside root.
    /// </summary>
    public static FileSystemInfo? ResolveEntry(string path, string root)
    {
        var info = CreateInfo(path);
        if (!info.Exists)
        {
            return null;
        }

        if (info.LinkTarget is null)
        {
            return info;
        }

        var target = info.ResolveLinkTarget(returnFinalTarget: true);
        return target is not null && target.Exists && IsInside(root, target.FullName)
            ? target
            : null;
    }

    /// <summary>
    /// With root "/p", "/p/docs/a.md" gives "docs/a.md" (inside), "/q" gives "../q" (outside), and
    /// a name like "..x" stays inside. A path on another Windows drive comes back rooted and counts
    /// as outside.
    /// </summary>
    public static bool IsInside(string root, string path)
    {
        var relativePath = Path.GetRelativePath(root, path);
        return relativePath == "."
               || relativePath != ".."
               && !relativePath.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
               && !Path.IsPathRooted(relativePath);
    }

    private static FileSystemInfo CreateInfo(string path)
    {
        return Directory.Exists(path)
            ? new DirectoryInfo(path)
            : new FileInfo(path);
    }

    /// <summary>
    /// Returns null for a non-link so callers keep the path unchanged; a link whose final target is
    /// missing throws.
    /// </summary>
    private static string? ResolveLink(string path)
    {
        var info = CreateInfo(path);
        if (info.LinkTarget is null)
        {
            return null;
        }

        var target = info.ResolveLinkTarget(returnFinalTarget: true)
                     ?? throw new FileNotFoundException($"The link '{Path.GetFileName(path)}' points to a missing target.");

        if (!target.Exists)
        {
            throw new FileNotFoundException($"The link '{Path.GetFileName(path)}' points to a missing target.");
        }

        return target.FullName;
    }
}
