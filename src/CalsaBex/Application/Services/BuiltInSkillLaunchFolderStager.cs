/*
 * Copies the enabled built-in skill folders, plus every dot-prefixed entry at the top of the
 * catalog root, into one folder under the personal data vault. The folder is named from hashes of
 * the skill set, so a later call with the same slugs and fingerprints reuses it. The copy is built
 * in a uniquely named staging folder and then moved to its final name, and the staging path is
 * deleted whether or not the move happens. After staging or reuse, outdated sibling folders are
 * pruned.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using CalsaBex.Dlc;

namespace CalsaBex.Application.Services;

/// <summary>
/// Stages system-enabled built-in skills into one physical launch folder that can
/// be reused by every subsequent provider adapter session.
/// </summary>
public sealed class BuiltInSkillLaunchFolderStager : IBuiltInSkillLaunchFolderStager
{
    /// <summary>
    /// Staging folders whose last write is at least this old are treated as abandoned and pruned.
    /// </summary>
    private static readonly TimeSpan StaleStagingAge = TimeSpan.FromHours(1);
    /// <summary>
    /// Other launch folders not written to within this age are pruned, unless they are the current
    /// folder.
    /// </summary>
    private static readonly TimeSpan RetainedFolderAge = TimeSpan.FromDays(7);
    private const string LaunchDirectoryName = "built-in-skills-launch";
    private const string StagingSuffix = ".tmp";
    private const char HiddenEntryPrefix = '.';
    /// <summary>
    /// Hex characters of the slug-only hash used as the name prefix, so 16 characters cover 8 hash
    /// bytes.
    /// </summary>
    private const int SetKeyLength = 16;

    private readonly ISystemManagedVaultService _systemManagedVaultService;
    private readonly ILogger<BuiltInSkillLaunchFolderStager> _logger;

    /// <summary>
    /// Initializes a built-in skill launch folder stager.
    /// </summary>
    public BuiltInSkillLaunchFolderStager(
        ISystemManagedVaultService systemManagedVaultService,
        ILogger<BuiltInSkillLaunchFolderStager> logger)
    {
        _systemManagedVaultService = systemManagedVaultService;
        _logger = logger;
    }

    /// <inheritdoc />
    public string Stage(
        IReadOnlyList<LaunchSkill> enabledSkills,
        string catalogRoot)
    {
        ArgumentNullException.ThrowIfNull(enabledSkills);
        ArgumentException.ThrowIfNullOrEmpty(catalogRoot);
        LaunchSkill.RequireUnderCatalogRoot(enabledSkills, catalogRoot);

        var launchRootPath = GetLaunchRootPath();
        var finalName = BuildFolderName(enabledSkills);
        var finalPath = Path.Combine(launchRootPath, finalName);
        if (Directory.Exists(finalPath))
        {
            // Refreshing the write time keeps a folder that is still in use from reaching
            // RetainedFolderAge.
            Directory.SetLastWriteTimeUtc(finalPath, DateTime.UtcNow);
            PruneOtherFolders(launchRootPath, finalName);
            return finalPath;
        }

        Directory.CreateDirectory(launchRootPath);
        var stagingPath = Path.Combine(
            launchRootPath,
            $"{finalName}.{Guid.NewGuid():N}{StagingSuffix}");
        try
        {
            Directory.CreateDirectory(stagingPath);
            foreach (var skill in enabledSkills)
            {
                CopyDirectory(skill.Path, Path.Combine(stagingPath, Path.GetFileName(skill.Path)));
            }

            // Only top-level catalog entries whose names start with '.' are copied. Folders are
            // copied recursively and files directly.
            foreach (var entry in Directory.EnumerateFileSystemEntries(catalogRoot))
            {
                var name = Path.GetFileName(entry);
                if (!name.StartsWith(HiddenEntryPrefix))
                {
                    continue;
                }

                if (Directory.Exists(entry))
                {
                    CopyDirectory(entry, Path.Combine(stagingPath, name));
                }
                else
                {
                    File.Copy(entry, Path.Combine(stagingPath, name));
                }
            }

            try
            {
                Directory.Move(stagingPath, finalPath);
            }
            catch (IOException) when (Directory.Exists(finalPath))
            {
                // Another process staged the same set first.
            }
        }
        finally
        {
            // After a successful move this path no longer exists, so this only clears partial
            // copies or a copy that lost the race.
            DeleteDirectoryIfExists(stagingPath);
        }

        PruneOtherFolders(launchRootPath, finalName);
        return finalPath;
    }

    private string GetLaunchRootPath()
    {
        var vaultPath = _systemManagedVaultService.GetPersonalDataVaultPhysicalPath();
        return Path.Combine(vaultPath, LaunchDirectoryName);
    }

    private static string BuildFolderName(IReadOnlyList<LaunchSkill> enabledSkills)
    {
        // The slugs are sorted ordinally and joined with newlines, so the input order doesn't
        // matter. Slugs "b", "a" give "a\nb".
        var setIdentity = string.Join(
            '\n',
            enabledSkills.Select(skill => skill.Slug).Order(StringComparer.Ordinal));
        var setKeyBytes = SHA256.HashData(Encoding.UTF8.GetBytes(setIdentity));
        var setPrefix = Convert.ToHexString(setKeyBytes).ToLowerInvariant()[..SetKeyLength];
        // The result is 16 hex characters, a dash, then 64 hex characters. Sets with the same
        // slugs share the prefix even when fingerprints differ.
        return $"{setPrefix}-{BuildKey(enabledSkills)}";
    }

    private static string BuildKey(IReadOnlyList<LaunchSkill> enabledSkills)
    {
        var fullIdentity = new StringBuilder();
        // Each line is "slug|fingerprint\n", so any change to a skill's fingerprint gives a new
        // full key and a new folder.
        foreach (var skill in enabledSkills.OrderBy(skill => skill.Slug, StringComparer.Ordinal))
        {
            fullIdentity
                .Append(skill.Slug)
                .Append('|')
                .Append(skill.Fingerprint)
                .Append('\n');
        }

        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fullIdentity.ToString())))
            .ToLowerInvariant();
    }

    private void PruneOtherFolders(string launchRoot, string currentKey)
    {
        // The prefix plus its dash is 17 characters and identifies folders built for the same slug
        // set.
        var currentSetPrefix = currentKey[..(SetKeyLength + 1)];
        if (!Directory.Exists(launchRoot))
        {
            return;
        }

        foreach (var directory in Directory.EnumerateDirectories(launchRoot))
        {
            var name = Path.GetFileName(directory);
            if (string.Equals(name, currentKey, StringComparison.Ordinal))
            {
                continue;
            }

            // Staging folders are removed only once stale. Other folders are removed if they
            // belong to the same slug set, which means older fingerprints, or if they are older
            // than RetainedFolderAge.
            if (name.EndsWith(StagingSuffix, StringComparison.Ordinal)
                ? DateTime.UtcNow - Directory.GetLastWriteTimeUtc(directory) >= StaleStagingAge
                : name.StartsWith(currentSetPrefix, StringComparison.Ordinal) ||
                  DateTime.UtcNow - Directory.GetLastWriteTimeUtc(directory) >= RetainedFolderAge)
            {
                try
                {
                    Directory.Delete(directory, recursive: true);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    _logger.LogWarning(
                        ex,
                        "Could not remove an outdated built-in skills launch folder at '{Path}'.",
                        directory);
                }
            }
        }
    }

    /// <summary>
    /// Recreates the tree recursively. File.Copy without overwrite throws if a destination file
    /// already exists.
    /// </summary>
    private static void CopyDirectory(string sourceDirectory, string destinationDirectory)
    {
        Directory.CreateDirectory(destinationDirectory);
        foreach (var file in Directory.EnumerateFiles(sourceDirectory))
        {
            File.Copy(file, Path.Combine(destinationDirectory, Path.GetFileName(file)));
        }

        foreach (var directory in Directory.EnumerateDirectories(sourceDirectory))
        {
            CopyDirectory(directory, Path.Combine(destinationDirectory, Path.GetFileName(directory)));
        }
    }

    private static void DeleteDirectoryIfExists(string path)
    {
        if (Directory.Exists(path))
        {
            Directory.Delete(path, recursive: true);
        }
    }
}
