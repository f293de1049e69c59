/*
 * Builds and reuses one plugin folder per distinct set of skills under the personal data vault.
 * Prepare names the folder from two hashes of the skill list, reuses a folder that already has
 * that name, or copies the skills into a uniquely named staging folder and moves it into place.
 * Either path ends in PruneOtherFolders, which clears old staging folders and outdated sibling
 * folders.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application.Services;

/// <summary>
/// Materializes the selected built-in skills as an omp plugin folder.
/// </summary>
public sealed class BuiltInSkillPreparedPluginFolder : IBuiltInSkillPreparedPluginFolder
{
    private static readonly TimeSpan StaleStagingAge = TimeSpan.FromHours(1);
    /// <summary>
    /// Prepare refreshes a reused folder's write time, so only folders unused this long are pruned,
    /// unless they share the current set key.
    /// </summary>
    private static readonly TimeSpan RetainedFolderAge = TimeSpan.FromDays(7);

    internal const string PluginName = "calrero";
    internal const string ManifestFileName = "plugin.json";
    internal const string SkillsDirectoryName = "skills";

    private const string PluginDirectoryName = "built-in-skills-omp-plugin";
    private const string LayoutVersion = "omp-plugin-v1";
    private const string StagingSuffix = ".tmp";
    private const char HiddenEntryPrefix = '.';
    /// <summary>
    /// Number of hex characters kept from the slug hash; this prefix plus a dash is shared by every
    /// folder built for the same slugs.
    /// </summary>
    private const int SetKeyLength = 16;

    private readonly ISystemManagedVaultService _systemManagedVaultService;
    private readonly ILogger<BuiltInSkillPreparedPluginFolder> _logger;
    private readonly IBuiltInSkillCatalog? _catalog;

    public BuiltInSkillPreparedPluginFolder(
        ISystemManagedVaultService systemManagedVaultService,
        ILogger<BuiltInSkillPreparedPluginFolder> logger,
        IBuiltInSkillCatalog? catalog = null)
    {
        _systemManagedVaultService = systemManagedVaultService;
        _logger = logger;
        _catalog = catalog;
    }

    public string Prepare(IReadOnlyList<LaunchSkill> skills)
    {
        ArgumentNullException.ThrowIfNull(skills);
        if (_catalog is not null)
        {
            LaunchSkill.RequireUnderCatalogRoot(skills, _catalog.RootPath);
        }

        var pluginRootPath = Path.Combine(_systemManagedVaultService.GetPersonalDataVaultPhysicalPath(), PluginDirectoryName);
        var folderName = BuildFolderName(skills);
        var finalPath = Path.Combine(pluginRootPath, folderName);
        // The name encodes the contents, so an existing folder is reused without copying; touching
        // its write time restarts its retention window.
        if (Directory.Exists(finalPath))
        {
            Directory.SetLastWriteTimeUtc(finalPath, DateTime.UtcNow);
            PruneOtherFolders(pluginRootPath, folderName);
            return finalPath;
        }

        Directory.CreateDirectory(pluginRootPath);
        // The GUID keeps parallel calls out of each other's staging folders, and the .tmp suffix
        // lets pruning recognise them.
        var stagingPath = Path.Combine(pluginRootPath, $"{folderName}.{Guid.NewGuid():N}{StagingSuffix}");
        try
        {
            Directory.CreateDirectory(Path.Combine(stagingPath, SkillsDirectoryName));
            File.WriteAllText(
                Path.Combine(stagingPath, ManifestFileName),
                JsonSerializer.Serialize(
                    new { name = PluginName },
                    new JsonSerializerOptions { WriteIndented = true }));

            foreach (var skill in skills)
            {
                // Each skill lands under skills/ named after its directory; two skills with the
                // same directory name make File.Copy throw, because overwrite is not requested.
                CopyDirectory(
                    skill.Path,
                    Path.Combine(stagingPath, SkillsDirectoryName, Path.GetFileName(skill.Path)));
            }

            try
            {
                // The move publishes the folder in one step; if it fails because finalPath now
                // exists, the other caller's identical folder is kept.
                Directory.Move(stagingPath, finalPath);
            }
            catch (IOException) when (Directory.Exists(finalPath))
            {
                // Another request committed the same key concurrently.
            }
        }
        finally
        {
            // The staging folder still exists only after a lost race or an exception, and it is
            // removed here in either case.
            DeleteDirectoryIfExists(stagingPath);
        }

        PruneOtherFolders(pluginRootPath, folderName);
        return finalPath;
    }

    private static string BuildFolderName(IReadOnlyList<LaunchSkill> skills)
    {
        var orderedSlugs = string.Join(
            '\n',
            skills.Select(skill => skill.Slug).Order(StringComparer.Ordinal));
        // Example name: 16 hex characters from the ordinally sorted slugs, a dash, then BuildKey's
        // 64-character hash, so the order of the arguments never changes the name.
        var setKey = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(orderedSlugs))).ToLowerInvariant()[..SetKeyLength];
        return $"{setKey}-{BuildKey(skills)}";
    }

    /// <summary>
    /// Any fingerprint change yields a new content hash under the same set key. Skills whose
    /// directory starts with a dot are left out of this hash, though their slugs still count in the
    /// set key and they are still copied.
    /// </summary>
    private static string BuildKey(IReadOnlyList<LaunchSkill> skills)
    {
        var builder = new StringBuilder(LayoutVersion).Append('\n');
        foreach (var skill in skills
                     .Where(skill => !Path.GetFileName(skill.Path).StartsWith(HiddenEntryPrefix))
                     .OrderBy(skill => skill.Slug, StringComparer.Ordinal))
        {
            builder.Append(skill.Slug).Append('|').Append(skill.Fingerprint).Append('\n');
        }

        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString()))).ToLowerInvariant();
    }

    private void PruneOtherFolders(string pluginRootPath, string currentKey)
    {
        // The first 17 characters are the set key and its dash. Folders that get pruned: staging
        // folders an hour old, finished folders sharing this set key at any age, and other folders
        // not written for seven days.
        var currentSetKey = currentKey[..(SetKeyLength + 1)];
        if (!Directory.Exists(pluginRootPath))
        {
            return;
        }

        foreach (var folderPath in Directory.EnumerateDirectories(pluginRootPath))
        {
            var folderName = Path.GetFileName(folderPath);
            if (string.Equals(folderName, currentKey, StringComparison.Ordinal))
            {
                continue;
            }

            // Staging names also start with the set key, so this check has to come first.
            if (folderName.EndsWith(StagingSuffix, StringComparison.Ordinal))
            {
                if (DateTime.UtcNow - Directory.GetLastWriteTimeUtc(folderPath) < StaleStagingAge)
                {
                    continue;
                }
            }
            else if (!folderName.StartsWith(currentSetKey, StringComparison.Ordinal) &&
                     DateTime.UtcNow - Directory.GetLastWriteTimeUtc(folderPath) < RetainedFolderAge)
            {
                continue;
            }

            try
            {
                Directory.Delete(folderPath, recursive: true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                _logger.LogWarning(ex, "Could not remove an outdated built-in skills omp plugin folder at '{Path}'.", folderPath);
            }
        }
    }

    private static void CopyDirectory(string sourceDirectory, string destinationDirectory)
    {
        Directory.CreateDirectory(destinationDirectory);
        foreach (var sourceFile in Directory.EnumerateFiles(sourceDirectory))
        {
            File.Copy(sourceFile, Path.Combine(destinationDirectory, Path.GetFileName(sourceFile)));
        }

        foreach (var sourceChild in Directory.EnumerateDirectories(sourceDirectory))
        {
            CopyDirectory(sourceChild, Path.Combine(destinationDirectory, Path.GetFileName(sourceChild)));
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
