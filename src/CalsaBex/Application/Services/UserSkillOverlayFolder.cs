/*
 * Builds a plugin folder under the personal data vault that links to each user skill's own folder,
 * and reuses it when the same skills and layout are asked for again. Prepare derives a folder name
 * from a hash of the skills and layout. If that folder exists, Prepare refreshes its timestamp and
 * returns it. Otherwise it builds a unique staging folder with a manifest and one link per skill,
 * then moves it into place. Every call ends by pruning old overlay and staging folders under the
 * same root.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application.Services;

/// <summary>
/// Builds, once per set of skills and layout, a plugin folder holding only one agent CLI's user skills.
/// </summary>
public sealed class UserSkillOverlayFolder(
    ISystemManagedVaultService systemManagedVaultService,
    ILogger<UserSkillOverlayFolder> logger)
    : IUserSkillOverlayFolder
{
    /// <summary>
    /// Staging folders older than this are treated as left over from runs that did not finish, and
    /// Prune deletes them.
    /// </summary>
    private static readonly TimeSpan StaleStagingAge = TimeSpan.FromHours(1);
    /// <summary>
    /// Finished overlay folders not reused within this span are deleted by Prune; reuse resets the
    /// clock by touching the folder's timestamp.
    /// </summary>
    private static readonly TimeSpan RetainedFolderAge = TimeSpan.FromDays(7);

    internal const string PluginName = "calrero-user";
    internal const string ManifestFileName = "plugin.json";
    internal const string ClaudeManifestDirectoryName = ".claude-plugin";
    internal const string SkillsDirectoryName = "skills";

    private const string DirectoryName = "user-skills-launch";
    private const string LayoutVersion = "user-skill-overlay-v1";
    private const string StagingSuffix = ".tmp";
    /// <summary>
    /// Count of hex characters kept from the 64-character SHA-256 digest in a folder key.
    /// </summary>
    private const int KeyLength = 32;

    /// <inheritdoc />
    public UserSkillOverlayResult Prepare(IReadOnlyList<LaunchSkill> skills, UserSkillOverlayLayout layout, string cliName)
    {
        ArgumentNullException.ThrowIfNull(skills);
        ArgumentException.ThrowIfNullOrEmpty(cliName);
        if (skills.Count == 0)
        {
            throw new ArgumentException("At least one user skill is required.", nameof(skills));
        }

        var root = Path.Combine(systemManagedVaultService.GetPersonalDataVaultPhysicalPath(), DirectoryName);
        var requestedKey = BuildKey(skills, layout);
        var targetPath = Path.Combine(root, requestedKey);
        if (Directory.Exists(targetPath))
        {
            // Refreshing the write time keeps a reused folder from reaching RetainedFolderAge
            // while it is still in use.
            Directory.SetLastWriteTimeUtc(targetPath, DateTime.UtcNow);
            Prune(root, requestedKey);
            return new UserSkillOverlayResult(targetPath, skills);
        }

        Directory.CreateDirectory(root);
        // A GUID in the name keeps concurrent builds of the same key apart, e.g.
        // "claudeplugin-<key>.<guid>.tmp"; the ".tmp" ending marks it for the shorter staging age
        // in Prune.
        var stagingPath = Path.Combine(root, $"{requestedKey}.{Guid.NewGuid():N}{StagingSuffix}");
        try
        {
            Directory.CreateDirectory(stagingPath);
            WriteManifest(stagingPath, layout);
            var stagingSkillsPath = Path.Combine(stagingPath, SkillsDirectoryName);
            Directory.CreateDirectory(stagingSkillsPath);

            var linkedSkills = new List<LaunchSkill>();
            foreach (var skill in skills)
            {
                if (!Directory.Exists(skill.Path))
                {
                    LogLeftOut(cliName, skill.Slug, "its skill folder no longer exists");
                    continue;
                }

                try
                {
                    CreateDirectoryLink(Path.Combine(stagingSkillsPath, skill.Slug), Path.GetFullPath(skill.Path));
                    linkedSkills.Add(skill);
                }
                catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
                    or InvalidOperationException or System.ComponentModel.Win32Exception)
                {
                    LogLeftOut(cliName, skill.Slug, exception.Message);
                }
            }

            if (linkedSkills.Count == 0)
            {
                throw new InvalidOperationException("No user skill for agent CLI '" + cliName + "' could be linked into its plugin folder.");
            }

            // When some skills were dropped, the key is rebuilt from the linked ones, so the
            // folder name matches what the folder actually holds. A full set keeps the key
            // computed up front.
            var key = linkedSkills.Count == skills.Count ? requestedKey : BuildKey(linkedSkills, layout);
            var finalPath = Path.Combine(root, key);
            try
            {
                if (!Directory.Exists(finalPath))
                {
                    Directory.Move(stagingPath, finalPath);
                }
            }
            catch (IOException) when (Directory.Exists(finalPath))
            {
            }

            Prune(root, key);
            return new UserSkillOverlayResult(finalPath, linkedSkills);
        }
        finally
        {
            // Runs on every exit, so the staging copy is cleared when the move was skipped,
            // failed, or no skill could be linked.
            LaunchFolderSafeDelete.DeleteTree(stagingPath);
        }
    }

    private void LogLeftOut(string cliName, string slug, string cause)
    {
        logger.LogWarning("User skill '{Skill}' is left out of agent CLI '{CliName}' for this run: its link in the plugin folder cannot be written. Cause: {Cause}", slug, cliName, cause);
    }

    private static void WriteManifest(string stagingPath, UserSkillOverlayLayout layout)
    {
        var options = new JsonSerializerOptions { WriteIndented = true };
        // The ClaudePlugin layout puts the manifest in a .claude-plugin subfolder and adds a
        // source of "./". Other layouts write a bare plugin.json with only the name.
        if (layout == UserSkillOverlayLayout.ClaudePlugin)
        {
            var directory = Path.Combine(stagingPath, ClaudeManifestDirectoryName);
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, ManifestFileName), JsonSerializer.Serialize(new { name = PluginName, source = "./" }, options));
            return;
        }

        File.WriteAllText(Path.Combine(stagingPath, ManifestFileName), JsonSerializer.Serialize(new { name = PluginName }, options));
    }

    private static string BuildKey(IReadOnlyList<LaunchSkill> skills, UserSkillOverlayLayout layout)
    {
        var builder = new StringBuilder(LayoutVersion).Append('|').Append(layout).Append('\n');
        // Sorting by slug with ordinal comparison makes the key independent of input order. A
        // change to any slug, full path or fingerprint gives a different hash.
        foreach (var skill in skills.OrderBy(skill => skill.Slug, StringComparer.Ordinal))
        {
            builder.Append(skill.Slug).Append('|').Append(Path.GetFullPath(skill.Path)).Append('|').Append(skill.Fingerprint).Append('\n');
        }

        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString()))).ToLowerInvariant();
        // For the ClaudePlugin layout this gives "claudeplugin-" followed by the first 32
        // lowercase hex digits.
        return layout.ToString().ToLowerInvariant() + "-" + hash[..KeyLength];
    }

    private void Prune(string root, string currentKey)
    {
        if (!Directory.Exists(root))
        {
            return;
        }

        foreach (var directory in Directory.EnumerateDirectories(root))
        {
            var name = Path.GetFileName(directory);
            // The folder being returned is never pruned, whatever its age.
            if (string.Equals(name, currentKey, StringComparison.Ordinal))
            {
                continue;
            }

            var age = DateTime.UtcNow - Directory.GetLastWriteTimeUtc(directory);
            var maxAge = name.EndsWith(StagingSuffix, StringComparison.Ordinal) ? StaleStagingAge : RetainedFolderAge;
            if (age < maxAge)
            {
                continue;
            }

            try
            {
                LaunchFolderSafeDelete.DeleteTree(directory);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                logger.LogDebug(exception, "Could not remove an outdated user skill plugin folder at '{Path}'.", directory);
            }
        }
    }

    private static void CreateDirectoryLink(string linkPath, string targetPath)
    {
        if (!OperatingSystem.IsWindows())
        {
            // Outside Windows a directory symbolic link is created directly.
            File.CreateSymbolicLink(linkPath, targetPath);
            return;
        }

        // On Windows a directory junction is made through cmd's mklink /J. The /d switch skips
        // cmd's AutoRun commands.
        using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("cmd.exe", $"/d /c mklink /J \"{linkPath}\" \"{targetPath}\"")
        {
            UseShellExecute = false,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            CreateNoWindow = true
        }) ?? throw new InvalidOperationException("cmd.exe could not be started to create a junction.");
        // Standard error is read to the end before waiting, so its text is available for the
        // exception when mklink reports a failure.
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
            throw new IOException($"Creating the junction failed with exit code {process.ExitCode}: {error.Trim()}");
        }
    }
}
