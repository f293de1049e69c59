using System;
using System.IO;
using System.Linq;

namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// Centralized resolver for partitioned runtime paths.
/// </summary>
public static class RuntimePathResolver
{
    /// <summary>
    /// Log root directory name under the configured base path.
    /// </summary>
    public const string LogsDirectoryName = "logs";

    /// <summary>
    /// Preferred Data Root directory name under the configured base path.
    /// </summary>
    public const string DataDirectoryName = "data";

    /// <summary>
    /// Public-safe default relative Data Root path used for startup state.
    /// </summary>
    public const string DefaultRelativeDataRootPath = "./data";

    /// <summary>
    /// Saves directory name inside the Data Root partition.
    /// </summary>
    public const string SavesDirectoryName = "saves";

    /// <summary>
    /// Default single active save partition.
    /// </summary>
    public const string DefaultSaveId = "save0";

    /// <summary>
    /// Active-save marker filename.
    /// </summary>
    public const string ActiveMarkerFileName = "active.json";

    /// <summary>
    /// Attempts to validate the optional server base path.
    /// </summary>
    public static bool TryValidateConfiguredBasePath(string? configuredBasePath, out string? errorMessage)
    {
        // An unset base path is valid; resolvers then use their fallbacks.
        if (string.IsNullOrWhiteSpace(configuredBasePath))
        {
            errorMessage = null;
            return true;
        }

        // Validation trims the value, so a rooted path with surrounding spaces is accepted. The
        // resolvers below trim it again before use.
        var normalizedConfiguredBasePath = configuredBasePath.Trim();
        // Only rooted paths pass. A relative value such as "srv/home" fails, because resolving it
        // against the working directory would make it depend on the launch location.
        if (Path.IsPathRooted(normalizedConfiguredBasePath))
        {
            errorMessage = null;
            return true;
        }

        errorMessage = $"ServerData:Home must be an absolute path when configured. Received {normalizedConfiguredBasePath}.";
        return false;
    }

    /// <summary>
    /// Resolves the dedicated logs root.
    /// </summary>
    public static string ResolveLogsRoot(string? configuredBasePath, string logsFallbackBasePath)
    {
        // Throws InvalidOperationException for a non-rooted base path before any path is built.
        ValidateConfiguredBasePathOrThrow(configuredBasePath);

        if (!string.IsNullOrWhiteSpace(configuredBasePath))
        {
            return Path.Combine(Path.GetFullPath(configuredBasePath.Trim()), LogsDirectoryName);
        }

        // Without a base path, logs go under the caller's fallback. For example, "/opt/app" gives
        // "/opt/app/logs".
        return Path.Combine(Path.GetFullPath(logsFallbackBasePath), LogsDirectoryName);
    }

    /// <summary>
    /// Resolves the dedicated Data Root.
    /// </summary>
    public static string ResolveDataRoot(
        string? configuredBasePath,
        string? configuredDataRootPath,
        string? currentDirectory = null)
    {
        // Validation runs even when an explicit data-root path makes the base path irrelevant, so
        // a bad base path still throws.
        ValidateConfiguredBasePathOrThrow(configuredBasePath);
        var resolvedCurrentDirectory = ResolveCurrentDirectory(currentDirectory);

        // Explicit non-default paths may be absolute/environment-rooted or
        // relative to the current working directory.
        if (!MatchesDefaultPath(configuredDataRootPath, DefaultRelativeDataRootPath))
        {
            // The non-default branch rules out blank input, because MatchesDefaultPath returns
            // true for blank values. That makes the null-forgiving operator hold.
            return ResolvePathFromCurrentDirectory(configuredDataRootPath!, resolvedCurrentDirectory);
        }

        // Optional base-path override only applies to the default data root.
        if (!string.IsNullOrWhiteSpace(configuredBasePath))
        {
            // For example, base "/srv/pcode" gives "/srv/pcode/data", regardless of the working
            // directory.
            return Path.Combine(Path.GetFullPath(configuredBasePath.Trim()), DataDirectoryName);
        }

        // This covers the default case, where a blank value or a spelling such as "data/" resolves
        // "./data" against the working directory.
        return Path.TrimEndingDirectorySeparator(ResolvePathFromCurrentDirectory(
            string.IsNullOrWhiteSpace(configuredDataRootPath)
                ? DefaultRelativeDataRootPath
                : configuredDataRootPath.Trim(),
            resolvedCurrentDirectory));
    }

    /// <summary>
    /// Resolves the runtime-state root that contains the configured Data Root tree.
    /// </summary>
    public static string ResolveRuntimeRootFromDataRoot(string dataRootPath)
    {
        // Null or whitespace throws ArgumentException instead of resolving to the working
        // directory.
        ArgumentException.ThrowIfNullOrWhiteSpace(dataRootPath);

        var fullDataRootPath = Path.GetFullPath(dataRootPath);
        // For example, "/srv/pcode/data" yields "/srv/pcode". The data root and the saves folder
        // are siblings under this parent.
        var runtimeRoot = Path.GetDirectoryName(fullDataRootPath);
        if (!string.IsNullOrWhiteSpace(runtimeRoot))
        {
            return runtimeRoot;
        }

        // A filesystem root has no parent, so the data root itself serves as the runtime root.
        return fullDataRootPath;
    }

    /// <summary>
    /// Resolves the active save data root from runtime-state root.
    /// Falls back to <c>save0</c> when no save carries an active marker.
    /// </summary>
    public static string ResolveActiveSaveDataRoot(
        string? configuredBasePath,
        string? configuredDataRootPath,
        string? currentDirectory = null)
    {
        // The saves tree sits next to the resolved data root, not inside it. For example, data
        // root "/srv/x/data" gives "/srv/x/saves/<id>/data".
        var runtimeRoot = ResolveRuntimeRootFromDataRoot(
            ResolveDataRoot(configuredBasePath, configuredDataRootPath, currentDirectory));

        var savesRoot = Path.Combine(runtimeRoot, SavesDirectoryName);
        var activeSaveId = ResolveActiveSaveId(savesRoot);
        // No directory is created here; the returned path may not exist yet.
        return Path.Combine(savesRoot, activeSaveId, DataDirectoryName);
    }

    /// <summary>
    /// Resolves relative runtime paths from the captured working directory.
    /// Explicitly absolute paths are treated as intentional system-rooted paths.
    /// </summary>
    public static string ResolvePathFromCurrentDirectory(string path, string? currentDirectory = null)
    {
        // A blank path throws, so an empty input never resolves silently to the working directory.
        ArgumentException.ThrowIfNullOrWhiteSpace(path);

        var resolvedCurrentDirectory = ResolveCurrentDirectory(currentDirectory);
        if (Path.IsPathRooted(path))
        {
            // Rooted paths ignore the working directory but are still normalized, so segments such
            // as ".." are collapsed.
            return Path.GetFullPath(path);
        }

        return Path.GetFullPath(path, resolvedCurrentDirectory);
    }

    /// <summary>
    /// Resolves program-owned files against the program install root. Relative inputs stay
    /// under the install root, absolute inputs remain explicit.
    /// </summary>
    public static string ResolveProgramPath(string path, string? programBasePath = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);

        // A blank base falls back to the application's base directory, not the working directory,
        // so program-owned files do not depend on the launch location.
        var resolvedProgramBasePath = string.IsNullOrWhiteSpace(programBasePath)
            ? AppContext.BaseDirectory
            : programBasePath;

        if (Path.IsPathRooted(path))
        {
            return Path.GetFullPath(path);
        }

        return Path.GetFullPath(path, resolvedProgramBasePath);
    }

    /// <summary>
    /// Checks whether a configured run-time path intentionally remains on the
    /// built-in public default. Any non-empty non-default path returns false.
    /// </summary>
    public static bool MatchesDefaultPath(string? configuredPath, params string[] defaultPaths)
    {
        // A blank value counts as "left on the default". Callers rely on this to apply base-path
        // overrides.
        if (string.IsNullOrWhiteSpace(configuredPath))
        {
            return true;
        }

        // Comparison ignores surrounding whitespace, slash direction, leading "./" and trailing
        // slashes, and it is case-insensitive. For example, ".\\Data\\" matches "./data".
        var normalizedConfiguredPath = NormalizePathForComparison(configuredPath);

        return defaultPaths.Any(defaultPath =>
            string.Equals(
                normalizedConfiguredPath,
                NormalizePathForComparison(defaultPath),
                StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Converts the Try-style result into an InvalidOperationException that carries the same
    /// message.
    /// </summary>
    private static void ValidateConfiguredBasePathOrThrow(string? configuredBasePath)
    {
        if (TryValidateConfiguredBasePath(configuredBasePath, out var errorMessage))
        {
            return;
        }

        throw new InvalidOperationException(errorMessage);
    }

    /// <summary>
    /// A supplied directory is used as given, without trimming or validation. Only a blank value
    /// reads the process working directory.
    /// </summary>
    private static string ResolveCurrentDirectory(string? currentDirectory)
    {
        if (!string.IsNullOrWhiteSpace(currentDirectory))
        {
            return currentDirectory;
        }

        return Directory.GetCurrentDirectory();
    }

    /// <summary>
    /// Strips every leading "./" repeatedly, so "././data" normalizes to "data". A lone "." stays
    /// ".", so it does not match "./data".
    /// </summary>
    private static string NormalizePathForComparison(string path)
    {
        var normalized = path.Trim().Replace('\\', '/');

        while (normalized.StartsWith("./", StringComparison.Ordinal))
        {
            normalized = normalized[2..];
        }

        return normalized.TrimEnd('/');
    }

    private static string ResolveActiveSaveId(string savesRootPath)
    {
        // When no saves folder exists, the result is save0, and nothing is created.
        if (!Directory.Exists(savesRootPath))
        {
            return DefaultSaveId;
        }

        // The directories are sorted case-insensitively by name, so when several saves carry a
        // marker, the first in name order wins. This makes the result deterministic.
        var saveDirectories = Directory.GetDirectories(savesRootPath, "*", SearchOption.TopDirectoryOnly)
            .OrderBy(path => Path.GetFileName(path), StringComparer.OrdinalIgnoreCase);

        foreach (var directory in saveDirectories)
        {
            var markerPath = Path.Combine(directory, ActiveMarkerFileName);
            // Only the marker file's presence matters; its contents are never read here.
            if (!File.Exists(markerPath))
            {
                continue;
            }

            var directoryName = Path.GetFileName(directory);
            if (string.IsNullOrWhiteSpace(directoryName))
            {
                continue;
            }

            return directoryName;
        }

        // If no directory holds a marker, the result falls back to save0 even when other save
        // folders exist.
        return DefaultSaveId;
    }
}
