using System.IO;

namespace CalsaBex.DomainServices;

/// <summary>
/// Path normalization utilities for cross-platform path handling.
/// </summary>
public static class PathHelper
{
    /// <summary>
    /// Normalizes path separators to forward slashes for consistent logging.
    /// </summary>
    /// <param name="path">The path to normalize.</param>
    /// <returns>Path with forward slashes.</returns>
    public static string NormalizePathSeparators(string path)
    {
        // Null and empty are returned as they are, so callers may pass null through unchanged.
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }

        return path.Replace('\\', '/');
    }

    /// <summary>
    /// Normalizes path separators to the OS-native separator format.
    /// </summary>
    /// <param name="path">The path to normalize.</param>
    /// <returns>Path with OS-native separators.</returns>
    public static string NormalizePathSeparatorsForOS(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }

        // Only forward slashes are converted; backslashes are left as they are, so on Unix a
        // backslash stays part of the name.
        return path.Replace('/', Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Normalizes a repository-relative path for file system operations.
    /// </summary>
    /// <param name="basePath">The base path of the repository.</param>
    /// <param name="relativePath">The repository-relative path (may use forward slashes).</param>
    /// <returns>Combined path with OS-native separators.</returns>
    public static string NormalizeForFileSystem(string basePath, string relativePath)
    {
        var normalizedRelativePath = NormalizePathSeparatorsForOS(relativePath);
        // When relativePath is rooted, Path.Combine drops basePath and returns relativePath alone.
        return Path.Combine(basePath, normalizedRelativePath);
    }

    /// <summary>
    /// Validates that a path is within a repository and prevents directory traversal.
    /// </summary>
    /// <param name="repositoryPath">The base repository path.</param>
    /// <param name="filePath">The file path to validate.</param>
    /// <returns>True if the path is valid and within the repository.</returns>
    public static bool IsPathWithinRepository(string repositoryPath, string filePath)
    {
        // GetFullPath folds away ".." parts, so "../x" resolves outside the repository and fails
        // the prefix test below.
        var fullPath = Path.GetFullPath(Path.Combine(repositoryPath, filePath));
        var basePath = Path.GetFullPath(repositoryPath);
        // The trailing separator stops a sibling such as "/repo-other" from matching the base
        // "/repo".
        if (!Path.EndsInDirectorySeparator(basePath))
        {
            basePath += Path.DirectorySeparatorChar;
        }
        // A separator is added to fullPath so the repository root itself passes. The compare
        // ignores case on every platform.
        return (fullPath + Path.DirectorySeparatorChar).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }
}
