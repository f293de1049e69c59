/*
 * Catalogs the save folders under the saves root and moves the active marker between them.
 * GetSaveCatalogAsync and ActivateSaveAsync both resolve the layout from configuration and call
 * LegacySaveMigrationStartupTask.Run to get the migration result. They then build entries through
 * ListSaves and ToEntry. Activation deletes every existing marker before writing the new one, and
 * reports that a restart is needed.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using CalsaBex.Application.SaveMigration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// Lists the save folders under the saves root and moves the active marker to another save. The
/// paths of the running host were fixed at start, so a switch takes effect after a restart.
/// </summary>
[AutoConstructor]
public partial class SaveManagementAppService : ApplicationService, ISaveManagementAppService
{
    /// <summary>
    /// Save folders are named like the default save, "save" and a number; other folders under the
    /// saves root are listed as blocked.
    /// </summary>
    private static readonly Regex SaveIdRegex = new("^save[0-9]+$", RegexOptions.Compiled);

    /// <summary>
    /// Values of the entry's State: Blocked for a folder name that is not a save id, Ready when
    /// both config and data folders exist, and Uninitialized otherwise.
    /// </summary>
    private const string StateReady = "Ready";
    private const string StateUninitialized = "Uninitialized";
    private const string StateBlocked = "Blocked";
    /// <summary>
    /// Values of MigrationStatus; only the active save can be Migrated.
    /// </summary>
    private const string MigrationMigrated = "Migrated";
    private const string MigrationNone = "None";

    private readonly IConfiguration _configuration;
    private readonly ILogger<SaveManagementAppService> _logger;

    /// <summary>
    /// The cancellation token is accepted but not checked here.
    /// </summary>
    public Task<SaveCatalogDto> GetSaveCatalogAsync(CancellationToken cancellationToken = default)
    {
        var layout = SaveLayoutResolver.Resolve(_configuration);
        // The migration result only feeds the per-entry migration fields.
        var migration = LegacySaveMigrationStartupTask.Run(_configuration, _logger);
        var saves = ListSaves(layout, migration);
        // Null when the active save's folder is not listed, for example when the saves root does
        // not exist yet.
        var active = saves.FirstOrDefault(save => save.IsActive);

        return Task.FromResult(new SaveCatalogDto
        {
            ActiveSaveId = layout.ActiveSaveId,
            ActiveSaveRootPath = layout.ActiveSaveRootPath,
            ActiveSaveConfigRootPath = layout.ActiveSaveConfigRootPath,
            ActiveSaveDataRootPath = layout.ActiveSaveDataRootPath,
            SavesRootPath = layout.SavesRootPath,
            SystemDataRootPath = layout.SystemDataRootPath,
            ActiveSaveMigrationStatus = active?.MigrationStatus ?? MigrationNone,
            Saves = saves
        });
    }

    public Task<ActivateSaveResultDto> ActivateSaveAsync(
        ActivateSaveRequestDto input,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);

        var layout = SaveLayoutResolver.Resolve(_configuration);
        // A null id becomes empty, which matches no listed save and ends in the "not found" error.
        var saveId = input.SaveId?.Trim() ?? string.Empty;
        // Matched case-sensitively, so "Save1" does not select "save1".
        var target = ListSaves(layout, LegacySaveMigrationStartupTask.Run(_configuration, _logger))
            .FirstOrDefault(save => string.Equals(save.SaveId, saveId, StringComparison.Ordinal));
        if (target is null)
        {
            throw new UserFriendlyException($"Save '{saveId}' was not found.");
        }

        // Blocked folders can be listed but never activated.
        if (target.State == StateBlocked)
        {
            throw new UserFriendlyException($"Save '{saveId}' cannot be activated: {target.BlockedReason}");
        }

        // Activating the save that is already active writes nothing and reports Changed false.
        var changed = !target.IsActive;
        // Captured once, so the marker file and the returned ActivatedAtUtc carry the same time.
        var activatedAtUtc = DateTime.UtcNow;
        if (changed)
        {
            // The resolver takes the first marked save in name order, so every other marker goes
            // before the target gets one.
            foreach (var directory in Directory.GetDirectories(layout.SavesRootPath))
            {
                var markerPath = Path.Combine(directory, RuntimePathResolver.ActiveMarkerFileName);
                if (File.Exists(markerPath))
                {
                    File.Delete(markerPath);
                }
            }

            // Writes the same JSON shape that SaveLayoutResolver.EnsureInitialized writes for the
            // default save.
            File.WriteAllText(
                Path.Combine(target.SaveRootPath, RuntimePathResolver.ActiveMarkerFileName),
                JsonSerializer.Serialize(new { saveId = target.SaveId, activatedAtUtc }));
            // The previous id comes from the layout resolved before the switch.
            _logger.LogInformation(
                "Active save switched from {PreviousSaveId} to {SaveId}",
                layout.ActiveSaveId,
                target.SaveId);
        }

        // Refresh and restart flags both follow Changed, and ActivatedAtUtc is null when nothing
        // changed.
        return Task.FromResult(new ActivateSaveResultDto
        {
            PreviousActiveSaveId = layout.ActiveSaveId,
            ActiveSaveId = target.SaveId,
            Changed = changed,
            RefreshRequired = changed,
            RestartRequired = changed,
            // A save without its folders starts empty; the folders are created at the next start.
            ReinitializeRecommended = changed && target.State == StateUninitialized,
            Message = changed
                ? $"Save '{target.SaveId}' is now active. Restart to load it."
                : $"Save '{target.SaveId}' is already active.",
            ActivatedAtUtc = changed ? activatedAtUtc : null
        });
    }

    /// <summary>
    /// A missing saves root yields an empty list instead of an exception.
    /// </summary>
    private static List<SaveCatalogEntryDto> ListSaves(SaveLayout layout, LegacySaveMigrationResult migration)
    {
        if (!Directory.Exists(layout.SavesRootPath))
        {
            return [];
        }

        // Sorted by name ignoring case, in plain string order, so "save10" lists before "save2".
        return Directory.GetDirectories(layout.SavesRootPath)
            .Select(directory => ToEntry(layout, migration, directory))
            .OrderBy(entry => entry.SaveId, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Inspects one save folder and reports its state from which subfolders exist, whether it is
    /// active, and its migration status.
    /// </summary>
    private static SaveCatalogEntryDto ToEntry(SaveLayout layout, LegacySaveMigrationResult migration, string directory)
    {
        // The folder name itself is the save id.
        var saveId = Path.GetFileName(directory);
        var configRootPath = Path.Combine(directory, "config");
        var dataRootPath = Path.Combine(directory, RuntimePathResolver.DataDirectoryName);
        // Only existence is checked; the folder contents are not inspected.
        var configReady = Directory.Exists(configRootPath);
        var dataReady = Directory.Exists(dataRootPath);
        // Compared case-sensitively with the id the layout resolved.
        var isActive = string.Equals(saveId, layout.ActiveSaveId, StringComparison.Ordinal);
        // Only the active save receives folders from the legacy data root.
        var migrated = isActive && migration.MovedPaths.Count > 0;
        // "save0" and "save12" are supported; "Save1" and "save-a" are blocked.
        var supported = SaveIdRegex.IsMatch(saveId);

        return new SaveCatalogEntryDto
        {
            SaveId = saveId,
            SaveRootPath = directory,
            ConfigRootPath = configRootPath,
            DataRootPath = dataRootPath,
            IsActive = isActive,
            State = !supported ? StateBlocked : configReady && dataReady ? StateReady : StateUninitialized,
            BlockedReason = supported ? null : "Folder name is not a save id (save0, save1, ...).",
            HasMigrationMetadata = migrated,
            MigrationStatus = migrated ? MigrationMigrated : MigrationNone,
            ConfigDirectoryReady = configReady,
            DataDirectoryReady = dataReady
        };
    }
}
