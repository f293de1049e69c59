/*
 * Manages community preset packages on disk next to the catalog's other CalreroTasks, and builds
 * one merged management list from the catalog snapshot, the installation store and stored
 * enablement preferences. Install and update first extract the archive into a per-call staging
 * folder and validate it, then publish it. Uninstall, enable and disable move a preset's folder
 * between the active, disabled and staging locations. Every change to an installed preset runs
 * under a per-preset semaphore and follows the same order: move directories, save or remove the
 * store record, then refresh the catalog. If any step throws, the folders are moved back, the
 * previous record is restored and the catalog is refreshed again.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public sealed class CommunityPresetInstallationService : ICommunityPresetInstallationService
{
    /// <summary>
    /// Id of the synthetic "Create proposal" entry. UninstallAsync rejects it, and SetEnabledAsync
    /// accepts it even though it has no installation record.
    /// </summary>
    public const string CreateProposalPresetId = "create-proposal";

    private ICommunityPresetInstallationStore store;

    private ICommunityPresetArchiveValidator archiveValidator;

    private IPresetTaskCatalogProvider catalogProvider;

    private ILogger<CommunityPresetInstallationService> logger;

    /// <summary>
    /// Optional. It is read only in MapBuiltIn to turn a folder source id into its path; when it is
    /// null, the group id is shown instead.
    /// </summary>
    private ICalreroTaskSourceRegistry? sourceRegistry;

    /// <summary>
    /// One gate per preset id, compared case-insensitively so that differently cased ids share a
    /// gate. Entries are created on demand in WithPresetLockAsync.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _presetLocks;

    public CommunityPresetInstallationService(
        ICommunityPresetInstallationStore store,
        ICommunityPresetArchiveValidator archiveValidator,
        IPresetTaskCatalogProvider catalogProvider,
        ILogger<CommunityPresetInstallationService> logger,
        ICalreroTaskSourceRegistry? sourceRegistry = null)
    {
        this.store = store;
        this.archiveValidator = archiveValidator;
        this.catalogProvider = catalogProvider;
        this.logger = logger;
        this.sourceRegistry = sourceRegistry;
        _presetLocks = new ConcurrentDictionary<string, SemaphoreSlim>(StringComparer.OrdinalIgnoreCase);
    }

    public Task<IReadOnlyList<CommunityPresetInstallationRecord>> ListAsync(CancellationToken cancellationToken = default)
        => store.ListAsync(cancellationToken);

    /// <inheritdoc />
    public async Task<LocalCalreroTaskListResult> ListLocalCalreroTasksAsync(CancellationToken cancellationToken = default)
    {
        // The three reads are independent snapshots; nothing here locks, so the list reflects
        // whatever state each source had when it was read.
        var snapshot = await catalogProvider.GetSnapshotAsync(cancellationToken);
        var records = await store.ListAsync(cancellationToken);
        var enablementRecords = await store.ListEnablementAsync(cancellationToken);

        var diagnostics = new List<PresetTaskPluginDiagnostic>();
        var items = new List<LocalCalreroTaskListItem>();
        var reservedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // When the snapshot has no management items, each plain definition is wrapped with a flag
        // of true so that the rest of the method can treat both shapes alike.
        var managementItems = snapshot.ManagementItems ?? snapshot.Items
            .Select(definition => new PresetTaskCatalogManagementItem(definition, true))
            .ToList();
        // Lookup from normalized id to catalog item, used to enrich installed records. If several
        // items normalize to the same id, group.First() keeps the earliest one.
        var managementByPresetId = managementItems
            .GroupBy(
                item => CommunityPresetInstallationStore.NormalizePresetId(item.Definition.Id),
                StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

        // Built-ins are mapped first, in display-name order, so they claim their ids before any
        // community entry. When two built-ins share an id, the one with the alphabetically earlier
        // display name is kept.
        foreach (var item in managementItems
                     .Where(static item => !IsCommunity(item.Definition))
                     .OrderBy(static item => item.Definition.DisplayName, StringComparer.OrdinalIgnoreCase))
        {
            var mapped = MapBuiltIn(item, enablementRecords, sourceRegistry);
            // reservedIds is shared by all four passes; HashSet.Add returns false for an id
            // already taken, so the first claimant wins and later ones only produce a diagnostic.
            if (!reservedIds.Add(mapped.PresetId))
            {
                diagnostics.Add(new PresetTaskPluginDiagnostic(
                    "duplicate-hagitask-id",
                    $"CalreroTask management item '{mapped.PresetId}' was omitted because another item uses the same id.",
                    item.Definition.PluginRootPath));
                continue;
            }

            items.Add(mapped);
        }

        // Snapshot of the ids kept in the built-in pass. The later passes use it to tell a clash
        // with a built-in apart from a clash between community entries.
        var builtInIds = items.Select(static item => item.PresetId).ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var record in records)
        {
            // An installed record whose id matches a built-in is never listed. It is not offered
            // for removal, so uninstalling it cannot affect the built-in task.
            if (builtInIds.Contains(record.PresetId))
            {
                diagnostics.Add(new PresetTaskPluginDiagnostic(
                    "community-preset-id-conflict",
                    $"Community preset '{record.PresetId}' conflicts with a built-in CalreroTask and is not exposed as removable.",
                    record.RelativeDirectory));
                continue;
            }

            // managementItem stays null when the catalog does not currently hold this preset, for
            // example a disabled package. MapCommunity then falls back to record fields.
            managementByPresetId.TryGetValue(record.PresetId, out var managementItem);
            var mapped = MapCommunity(record, managementItem);
            if (!reservedIds.Add(mapped.PresetId))
            {
                diagnostics.Add(new PresetTaskPluginDiagnostic(
                    "duplicate-community-preset-id",
                    $"Community preset '{record.PresetId}' was omitted because another CalreroTask uses the same id.",
                    record.RelativeDirectory));
                continue;
            }

            items.Add(mapped);
        }

        // Third pass: community items in the catalog that have no installation record. Items whose
        // id matches a record or a built-in are skipped silently, because those ids were already
        // handled above.
        foreach (var item in managementItems.Where(static item => IsCommunity(item.Definition)))
        {
            var normalizedId = CommunityPresetInstallationStore.NormalizePresetId(item.Definition.Id);
            if (records.Any(record => string.Equals(record.PresetId, normalizedId, StringComparison.OrdinalIgnoreCase))
                || builtInIds.Contains(normalizedId))
            {
                continue;
            }

            // Such items are shown as not removable with an "unverified" publisher, because no
            // installation record backs them.
            var mapped = MapUnmanagedCommunity(item, enablementRecords);
            if (!reservedIds.Add(mapped.PresetId))
            {
                diagnostics.Add(new PresetTaskPluginDiagnostic(
                    "duplicate-community-preset-id",
                    $"Community CalreroTask '{mapped.PresetId}' was omitted because another item uses the same id.",
                    item.Definition.PluginRootPath));
            }
            else
            {
                items.Add(mapped);
            }
        }

        // The synthetic entry is reserved last, so a real CalreroTask that uses "create-proposal"
        // keeps the id and the synthetic entry is dropped with a diagnostic.
        var createProposalItem = LoadCreateProposalManagementItem(enablementRecords);
        if (reservedIds.Add(createProposalItem.PresetId))
        {
            items.Add(createProposalItem);
        }
        else
        {
            diagnostics.Add(new PresetTaskPluginDiagnostic(
                "create-proposal-id-conflict",
                $"The create proposal management item '{createProposalItem.PresetId}' was omitted because a real CalreroTask uses the same id.",
                null));
        }

        // The output is re-sorted as a whole by display name; diagnostics stay in the order they
        // were found.
        return new LocalCalreroTaskListResult(
            items.OrderBy(static item => item.DisplayName, StringComparer.OrdinalIgnoreCase).ToList(),
            diagnostics);
    }

    /// <inheritdoc />
    public Task<PresetTaskCatalogRefreshResult> RefreshAsync(CancellationToken cancellationToken = default)
        => catalogProvider.RefreshAsync(cancellationToken);

    public async Task<CommunityPresetOperationResult> InstallAsync(
        CommunityPresetInstallRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Unique staging folder per call ("N" gives 32 hex digits with no hyphens), so concurrent
        // installs never share extraction space.
        var operationPath = Path.Combine(store.Paths.StagingPath, Guid.NewGuid().ToString("N"));
        try
        {
            // Source metadata is checked before extraction, so a rejected reference never writes
            // anything to disk.
            var metadataError = ValidateMetadata(request.SourceReference);
            if (metadataError is not null) return CommunityPresetOperationResult.Failure(null, metadataError);
            var package = await archiveValidator.ExtractAndValidateAsync(request.Archive, operationPath, cancellationToken);
            // No preset id is known yet, so the failure carries null.
            if (!package.IsValid) return CommunityPresetOperationResult.Failure(null, package.Error);
            return await PublishValidatedAsync(
                package, request.ExpectedPresetId, request.ExpectedVersion, request.ExpectedSha256,
                request.Publisher, request.SourceReference, operationPath, false, null, cancellationToken);
        }
        finally
        {
            // Runs on success and failure alike and removes whatever is still left under this
            // call's staging folder.
            if (Directory.Exists(operationPath)) Directory.Delete(operationPath, true);
        }
    }

    public async Task<CommunityPresetOperationResult> UpdateAsync(
        CommunityPresetUpdateRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var operationPath = Path.Combine(store.Paths.StagingPath, Guid.NewGuid().ToString("N"));
        try
        {
            var metadataError = ValidateMetadata(request.SourceReference);
            // Unlike install, update failures report the requested preset id, because the caller
            // already named it.
            if (metadataError is not null) return CommunityPresetOperationResult.Failure(request.ExpectedPresetId, metadataError);
            var package = await archiveValidator.ExtractAndValidateAsync(request.Archive, operationPath, cancellationToken);
            if (!package.IsValid) return CommunityPresetOperationResult.Failure(request.ExpectedPresetId, package.Error);
            // allowExisting = true together with the caller's ExpectedCurrentVersion makes
            // publication fail if another change replaced the installed version in the meantime.
            return await PublishValidatedAsync(
                package, request.ExpectedPresetId, request.ExpectedVersion, request.ExpectedSha256,
                request.Publisher, request.SourceReference, operationPath, true,
                request.ExpectedCurrentVersion, cancellationToken);
        }
        finally
        {
            if (Directory.Exists(operationPath)) Directory.Delete(operationPath, true);
        }
    }

    public async Task<CommunityPresetOperationResult> UninstallAsync(
        string presetId,
        CancellationToken cancellationToken = default)
    {
        var normalizedId = CommunityPresetInstallationStore.NormalizePresetId(presetId);
        // Checked before taking the lock, so this request never waits on a gate.
        if (string.Equals(normalizedId, CreateProposalPresetId, StringComparison.OrdinalIgnoreCase))
            return CommunityPresetOperationResult.Failure(
                normalizedId,
                "The create proposal management item cannot be uninstalled.");
        return await WithPresetLockAsync(normalizedId, async () =>
        {
        var record = await store.FindAsync(normalizedId, cancellationToken);
        // Only presets with a store record can be uninstalled; built-in and unmanaged items fail
        // here.
        if (record is null) return CommunityPresetOperationResult.Failure(normalizedId, "Community preset is not installed.");
        // The record's Enabled flag decides which folder currently holds the package.
        var path = Path.Combine(record.Enabled ? store.Paths.ActivePath : store.Paths.DisabledPath, normalizedId);
        // Suffix ".uninstall" keeps this backup name distinct from the ".backup" folders used when
        // publishing.
        var backupPath = Path.Combine(store.Paths.StagingPath, $"{Guid.NewGuid():N}.uninstall");
        try
        {
            store.Paths.EnsureDirectories();
            // The package is moved aside rather than deleted so that the catch block can put it
            // back if removing the record or refreshing fails.
            if (Directory.Exists(path)) Directory.Move(path, backupPath);
            await store.RemoveAsync(normalizedId, cancellationToken);
            var refresh = await catalogProvider.RefreshAsync(cancellationToken);
            // A failed refresh is turned into an exception so that it goes through the same
            // rollback path as I/O errors.
            if (!refresh.Succeeded) throw new InvalidOperationException("Catalog refresh failed after uninstall.");
            // The backup is deleted only after the store and catalog both reflect the removal.
            if (Directory.Exists(backupPath)) Directory.Delete(backupPath, true);
            return new CommunityPresetOperationResult(true, normalizedId, null, null, Array.Empty<PresetTaskPluginDiagnostic>());
        }
        catch (Exception exception)
        {
            // The folder is restored only when nothing has reappeared at the original path,
            // because Directory.Move fails if its destination already exists.
            if (Directory.Exists(backupPath) && !Directory.Exists(path)) Directory.Move(backupPath, path);
            // Re-saving the captured record undoes RemoveAsync whether or not RemoveAsync actually
            // ran. The refresh result here is ignored.
            await store.SaveAsync(record, cancellationToken);
            await catalogProvider.RefreshAsync(cancellationToken);
            return CommunityPresetOperationResult.Failure(normalizedId, exception.Message);
        }
        }, cancellationToken);
    }

    private async Task<CommunityPresetOperationResult> PublishValidatedAsync(
        CommunityPresetArchiveValidationResult package,
        string? expectedPresetId,
        string? expectedVersion,
        string? expectedSha256,
        string? publisher,
        string? sourceReference,
        string operationPath,
        bool allowExisting,
        string? expectedCurrentVersion,
        CancellationToken cancellationToken)
    {
        // The hash check is skipped when no hash is expected. Otherwise it compares
        // case-insensitively with the expected value trimmed, so "ABC…" and " abc… " both match
        // "abc…".
        if (!string.IsNullOrWhiteSpace(expectedSha256)
            && !string.Equals(package.ArchiveSha256, expectedSha256.Trim(), StringComparison.OrdinalIgnoreCase))
            return CommunityPresetOperationResult.Failure(null, "Package SHA-256 does not match the expected hash.");
        // Re-validates the extracted directory against the catalog's own package rules, as a
        // community source.
        var validation = catalogProvider.ValidatePackageDirectory(package.PackageDirectory, "community", "community");
        if (!validation.IsValid)
            return CommunityPresetOperationResult.Failure(null, "Package validation failed.", validation.Diagnostics);
        // A valid result is taken to carry a definition.
        var definition = validation.Definition!;
        string presetId;
        try
        {
            // Normalization sits inside the try so that an ArgumentException for a bad id becomes
            // a failure result that reports the raw id.
            presetId = CommunityPresetInstallationStore.NormalizePresetId(definition.Id);
            // Both sides are normalized before the ordinal compare, so the caller's spelling of
            // the id only has to normalize to the same value.
            if (!string.IsNullOrWhiteSpace(expectedPresetId)
                && !string.Equals(presetId, CommunityPresetInstallationStore.NormalizePresetId(expectedPresetId), StringComparison.Ordinal))
                return CommunityPresetOperationResult.Failure(presetId, "Package id does not match the expected preset id.");
        }
        catch (ArgumentException exception)
        {
            return CommunityPresetOperationResult.Failure(definition.Id, exception.Message);
        }
        // Versions must match exactly, with no semantic comparison: "1.0" does not equal "1.0.0".
        if (!string.IsNullOrWhiteSpace(expectedVersion)
            && !string.Equals(definition.Version, expectedVersion.Trim(), StringComparison.Ordinal))
            return CommunityPresetOperationResult.Failure(presetId, "Package version does not match the expected version.");
        // Only a clash with a non-community catalog entry is fatal here. A community entry with
        // the same id may be this very preset being updated; that case is settled against the
        // store under the lock.
        var snapshot = await catalogProvider.GetSnapshotAsync(cancellationToken);
        var conflict = snapshot.FindById(presetId);
        if (conflict is not null && !string.Equals(conflict.SourceKind, "community", StringComparison.OrdinalIgnoreCase))
            return CommunityPresetOperationResult.Failure(presetId, $"Preset id conflicts with active {conflict.SourceKind} package at '{conflict.PluginRootPath}'.");
        return await WithPresetLockAsync(presetId, async () =>
        {
            var existing = await store.FindAsync(presetId, cancellationToken);
            // Install needs no existing record. Update needs a record whose Version equals
            // expectedCurrentVersion exactly; a null expected version matches only a record with a
            // null version.
            if (existing is not null && !allowExisting)
                return CommunityPresetOperationResult.Failure(presetId, $"Preset '{presetId}' conflicts with an existing community installation.");
            if (allowExisting && existing is null)
                return CommunityPresetOperationResult.Failure(presetId, $"Preset '{presetId}' is not installed.");
            if (allowExisting && !string.Equals(existing!.Version, expectedCurrentVersion, StringComparison.Ordinal))
                return CommunityPresetOperationResult.Failure(presetId, $"Preset '{presetId}' changed from version {expectedCurrentVersion} before it could be updated.");
            // An update keeps the preset where it is: a disabled preset stays in the disabled
            // folder, and new installs go to active.
            var destinationPath = Path.Combine(existing?.Enabled == false ? store.Paths.DisabledPath : store.Paths.ActivePath, presetId);
            // Same path as the destination; passed to RollbackDirectory as the place to restore
            // the previous contents.
            var existingPath = destinationPath;
            var backupPath = Path.Combine(store.Paths.StagingPath, $"{Guid.NewGuid():N}.backup");
            store.Paths.EnsureDirectories();
            // Previous contents are moved to staging first so the destination is empty for
            // Directory.Move, and so they can be restored later.
            if (Directory.Exists(existingPath)) Directory.Move(existingPath, backupPath);
            try
            {
                Directory.Move(package.PackageDirectory, destinationPath);
                // Publisher falls back to "unverified", a blank source reference becomes null,
                // RelativeDirectory mirrors the folder chosen above, and Enabled keeps the
                // previous state or starts true for a new install.
                var record = new CommunityPresetInstallationRecord(
                    presetId,
                    null,
                    definition.Version,
                    string.IsNullOrWhiteSpace(publisher) ? "unverified" : publisher.Trim(),
                    string.IsNullOrWhiteSpace(sourceReference) ? null : sourceReference.Trim(),
                    package.ArchiveSha256,
                    DateTimeOffset.UtcNow,
                    Path.Combine(existing?.Enabled == false ? "disabled" : "active", presetId),
                    existing?.Enabled ?? true,
                    BuildRisks(definition, destinationPath),
                    "community",
                    definition.Icon);
                await store.SaveAsync(record, cancellationToken);
                var refresh = await catalogProvider.RefreshAsync(cancellationToken);
                if (!refresh.Succeeded) throw new InvalidOperationException("Catalog refresh failed after package publication.");
                // The backup of the previous version is discarded only after the refresh has
                // succeeded.
                if (Directory.Exists(backupPath)) Directory.Delete(backupPath, true);
                return new CommunityPresetOperationResult(true, presetId, null, record, Array.Empty<PresetTaskPluginDiagnostic>());
            }
            catch (Exception exception)
            {
                // Rolls back the record as well as the folder: a new install loses its record, and
                // an update gets the old record back. The catalog is then refreshed to match.
                RollbackDirectory(destinationPath, backupPath, existingPath);
                if (existing is null) await store.RemoveAsync(presetId, cancellationToken);
                else await store.SaveAsync(existing, cancellationToken);
                await catalogProvider.RefreshAsync(cancellationToken);
                logger.LogError(exception, "Failed to install community preset {PresetId}.", presetId);
                return CommunityPresetOperationResult.Failure(presetId, exception.Message);
            }
        }, cancellationToken);
    }

    public async Task<CommunityPresetOperationResult> SetEnabledAsync(
        string presetId,
        bool enabled,
        CancellationToken cancellationToken = default)
    {
        var normalizedId = CommunityPresetInstallationStore.NormalizePresetId(presetId);
        return await WithPresetLockAsync(normalizedId, async () =>
        {
        var record = await store.FindAsync(normalizedId, cancellationToken);
        if (record is null)
        {
            // Built-in CalreroTasks have no installation record. Persist a
            // preference for any catalog item or the special create proposal entry.
            var snapshot = await catalogProvider.GetSnapshotAsync(cancellationToken);
            var isKnownSpecialItem = string.Equals(
                normalizedId,
                CommunityPresetInstallationService.CreateProposalPresetId,
                StringComparison.OrdinalIgnoreCase);
            var isKnownCatalogItem = snapshot.ManagementItems?.Any(item =>
                string.Equals(item.Definition.Id, normalizedId, StringComparison.OrdinalIgnoreCase)) == true;
            if (!isKnownCatalogItem && !isKnownSpecialItem)
                return CommunityPresetOperationResult.Failure(normalizedId, "Community preset is not installed.");
            await store.SetEnablementAsync(normalizedId, enabled, cancellationToken);
            return new CommunityPresetOperationResult(true, normalizedId, null, null, Array.Empty<PresetTaskPluginDiagnostic>());
        }

        // Already in the requested state: success with the unchanged record and no file system
        // work.
        if (record.Enabled == enabled)
            return new CommunityPresetOperationResult(true, normalizedId, null, record, Array.Empty<PresetTaskPluginDiagnostic>());

        var sourcePath = Path.Combine(record.Enabled ? store.Paths.ActivePath : store.Paths.DisabledPath, normalizedId);
        var destinationPath = Path.Combine(enabled ? store.Paths.ActivePath : store.Paths.DisabledPath, normalizedId);
        // The package is validated where it currently sits, before anything is moved, so a damaged
        // package is never switched.
        var validation = catalogProvider.ValidatePackageDirectory(sourcePath, "community", "community");
        if (!validation.IsValid)
            return CommunityPresetOperationResult.Failure(normalizedId, "Package validation failed.", validation.Diagnostics);
        try
        {
            // The target parent (active or disabled) may not exist yet, and Directory.Move
            // requires it.
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
            Directory.Move(sourcePath, destinationPath);
            // The record is updated with the new folder and flag together, so RelativeDirectory
            // always agrees with Enabled.
            var updated = record with
            {
                Enabled = enabled,
                RelativeDirectory = Path.Combine(enabled ? "active" : "disabled", normalizedId)
            };
            await store.SaveAsync(updated, cancellationToken);
            var refresh = await catalogProvider.RefreshAsync(cancellationToken);
            if (!refresh.Succeeded) throw new InvalidOperationException("Catalog refresh failed after changing package state.");
            return new CommunityPresetOperationResult(true, normalizedId, null, updated, Array.Empty<PresetTaskPluginDiagnostic>());
        }
        catch (Exception exception)
        {
            // Moves the package back only when it reached the destination and the source is still
            // free; the original record is then saved again.
            if (Directory.Exists(destinationPath) && !Directory.Exists(sourcePath))
                Directory.Move(destinationPath, sourcePath);
            await store.SaveAsync(record, cancellationToken);
            await catalogProvider.RefreshAsync(cancellationToken);
            return CommunityPresetOperationResult.Failure(normalizedId, exception.Message);
        }
        }, cancellationToken);
    }

    private static LocalCalreroTaskListItem MapBuiltIn(
        PresetTaskCatalogManagementItem item,
        IReadOnlyDictionary<string, bool> enablement,
        ICalreroTaskSourceRegistry? sourceRegistry)
    {
        var definition = item.Definition;
        // A group id that does not parse to a source id counts as "built-in"; any other parsed
        // source is shown as kind "folder".
        var sourceId = CalreroTaskSourceConstants.TryParseSourceIdFromGroupId(definition.GroupId, out var parsedSourceId)
            ? parsedSourceId
            : "built-in";
        var isBuiltInSource = string.Equals(sourceId, "built-in", StringComparison.Ordinal);
        var sourceKind = isBuiltInSource
            ? ToManagementSourceKind(definition)
            : "folder";
        // For folder sources the identity is the registry's path when it can be resolved.
        // Otherwise, and for all built-ins, it is the group id.
        var sourceIdentity = isBuiltInSource
            ? definition.GroupId
            : sourceRegistry?.Find(sourceId)?.Path
              ?? definition.GroupId;
        return new LocalCalreroTaskListItem(
            CommunityPresetInstallationStore.NormalizePresetId(definition.Id),
            definition.DisplayName,
            definition.Version,
            sourceKind,
            "built-in",
            enablement.TryGetValue(CommunityPresetInstallationStore.NormalizePresetId(definition.Id), out var enabled)
                ? enabled
                : IsBuiltInEnabledByDefault(definition.Id),
            false,
            "built-in",
            sourceIdentity,
            null,
            null,
            Path.Combine(definition.GroupId, Path.GetFileName(definition.PluginRootPath)),
            BuildRisks(definition, definition.PluginRootPath),
            Kind: "hagitask",
            IsSpecial: false,
            Description: definition.Description,
            SourceId: sourceId,
            Icon: definition.Icon);
    }

    private static LocalCalreroTaskListItem MapCommunity(
        CommunityPresetInstallationRecord record,
        PresetTaskCatalogManagementItem? catalogItem)
    {
        // The catalog item is optional: without it, the display name falls back to the preset id
        // and the icon to the one stored in the record.
        var definition = catalogItem?.Definition;
        return new LocalCalreroTaskListItem(
            record.PresetId,
            definition?.DisplayName ?? record.PresetId,
            record.Version,
            "community",
            "community",
            record.Enabled,
            true,
            record.Publisher,
            string.IsNullOrWhiteSpace(record.SourceReference) ? record.RelativeDirectory : record.SourceReference,
            record.ArchiveSha256,
            record.InstalledAtUtc,
            record.RelativeDirectory,
            record.Risks,
            Kind: "hagitask",
            IsSpecial: false,
            Description: definition?.Description,
            SourceId: record.SourceId ?? "community",
            Icon: definition?.Icon ?? record.Icon);
    }

    private static LocalCalreroTaskListItem MapUnmanagedCommunity(
        PresetTaskCatalogManagementItem item,
        IReadOnlyDictionary<string, bool> enablement)
    {
        var definition = item.Definition;
        return new LocalCalreroTaskListItem(
            CommunityPresetInstallationStore.NormalizePresetId(definition.Id),
            definition.DisplayName,
            definition.Version,
            "community",
            "community",
            enablement.TryGetValue(CommunityPresetInstallationStore.NormalizePresetId(definition.Id), out var enabled) ? enabled : item.Enabled,
            false,
            "unverified",
            null,
            null,
            null,
            Path.Combine(item.Enabled ? "active" : "disabled", definition.Id),
            BuildRisks(definition, definition.PluginRootPath),
            Kind: "hagitask",
            IsSpecial: false,
            Description: definition.Description,
            SourceId: "community",
            Icon: definition.Icon);
    }

    private static LocalCalreroTaskListItem LoadCreateProposalManagementItem(
        IReadOnlyDictionary<string, bool> enablement)
    {
        // This entry is synthetic, with no folder, version, manifest or risks, and it counts as
        // enabled unless a preference says otherwise.
        return new LocalCalreroTaskListItem(
            CommunityPresetInstallationService.CreateProposalPresetId,
            "Create proposal",
            string.Empty,
            "system",
            "special",
            enablement.TryGetValue(
                CommunityPresetInstallationService.CreateProposalPresetId,
                out var enabled) ? enabled : true,
            false,
            "system",
            null,
            null,
            null,
            string.Empty,
            new CommunityPresetRiskMetadata(false, false, false, false),
            Kind: "proposal",
            IsSpecial: true,
            Description: null,
            SourceId: "system",
            Icon: null);
    }

    private static bool IsCommunity(PresetTaskDefinition definition)
        => string.Equals(definition.SourceKind, "community", StringComparison.OrdinalIgnoreCase);

    private static bool IsBuiltInEnabledByDefault(string presetId)
        => string.Equals(presetId, "normal-session", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The packaged and workspace group ids map to their own kinds. Any other group reports the
    /// definition's SourceKind unchanged; "bundled" comes back normalized to lowercase.
    /// </summary>
    private static string ToManagementSourceKind(PresetTaskDefinition definition)
    {
        if (string.Equals(definition.GroupId, "hagitask-packaged", StringComparison.OrdinalIgnoreCase))
            return "packaged";
        if (string.Equals(definition.GroupId, "hagitask-workspace", StringComparison.OrdinalIgnoreCase))
            return "workspace";
        return string.Equals(definition.SourceKind, "bundled", StringComparison.OrdinalIgnoreCase)
            ? "bundled"
            : definition.SourceKind;
    }

    /// <summary>
    /// Returns an error message or null. Only absolute http or https URIs are rejected; blank
    /// values, relative strings and other schemes such as file pass.
    /// </summary>
    private static string? ValidateMetadata(string? sourceReference)
    {
        if (!string.IsNullOrWhiteSpace(sourceReference)
            && Uri.TryCreate(sourceReference.Trim(), UriKind.Absolute, out var uri)
            && (uri.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                || uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)))
            return "Remote HTTP and HTTPS source references are not supported.";
        return null;
    }

    private static CommunityPresetRiskMetadata BuildRisks(PresetTaskDefinition definition, string packageDirectory)
    {
        // Reads manifest.json directly, because the hooks flag comes from the raw manifest rather
        // than the parsed definition. A missing file throws to the caller.
        using var manifest = JsonDocument.Parse(File.ReadAllText(Path.Combine(packageDirectory, "manifest.json")));
        // Flags, in order: the command catalog has at least one command, a "skills" requirement is
        // present, the manifest has a "hooks" property, a "cli" requirement is present.
        return new CommunityPresetRiskMetadata(
            definition.CommandCatalog?.Commands.Count > 0,
            definition.Requirements.Any(item => string.Equals(item.Type, "skills", StringComparison.OrdinalIgnoreCase)),
            manifest.RootElement.TryGetProperty("hooks", out _),
            definition.Requirements.Any(item => string.Equals(item.Type, "cli", StringComparison.OrdinalIgnoreCase)));
    }

    private async Task<T> WithPresetLockAsync<T>(
        string presetId,
        Func<Task<T>> operation,
        CancellationToken cancellationToken)
    {
        // GetOrAdd can run the factory more than once under a race, but only one semaphore is
        // stored, so all callers for an id share it.
        var gate = _presetLocks.GetOrAdd(presetId, _ => new SemaphoreSlim(1, 1));
        // WaitAsync sits outside the try, so a cancelled wait never calls Release. The gate is not
        // reentrant: running another locked operation for the same id inside `operation` would
        // wait forever.
        await gate.WaitAsync(cancellationToken);
        try
        {
            return await operation();
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// The partially published folder is deleted first so that the destination is empty again
    /// before the backup is moved back; the reverse order would fail because Directory.Move needs a
    /// free target.
    /// </summary>
    private static void RollbackDirectory(string destinationPath, string backupPath, string restorePath)
    {
        if (Directory.Exists(destinationPath)) Directory.Delete(destinationPath, true);
        if (Directory.Exists(backupPath)) Directory.Move(backupPath, restorePath);
    }
}
