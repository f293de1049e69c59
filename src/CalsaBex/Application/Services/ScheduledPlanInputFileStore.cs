using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// Materializes each plan's INPUT as Markdown in the <c>scheduledplans</c> system vault, in a
/// folder per plan:
///
/// <code>
/// scheduledplans/
///   {planId}/
///     series.md                 — what the plan sends every time it fires
///     occurrence-20260709T093000Z.md — the one-off message for a single occurrence, present
///                                      only while one carries a modified-occurrence override
/// </code>
///
/// Grouped per plan so a plan's whole input is browsable together, and so an occurrence file
/// is never mistaken for the series one. The folder is named by plan ID, so a rename never
/// moves a file.
///
/// The plan row is the source of truth. Each file is rewritten from that row whenever the
/// plan is synced, removed with it, and reconciled as a whole — so a stale or missing file
/// heals, and a hand edit to a file is overwritten the next time the plan is synced.
///
/// A sync failure is logged but never thrown: a disk or vault problem must not turn a saved,
/// working plan into an API error.
/// </summary>
public sealed class ScheduledPlanInputFileStore : IScheduledPlanInputFiles
{
    /// <summary>
    /// Only letters, digits and hyphens are allowed, so a plan id can never hold a separator or a
    /// dot segment when used as a folder name.
    /// </summary>
    private static readonly Regex PlanIdPattern = new("^[A-Za-z0-9-]+$", RegexOptions.CultureInvariant);
    /// <summary>
    /// Exactly the shape OccurrenceFileName produces, for example "occurrence-20260709T093000Z.md";
    /// only names of this shape, or series.md, are treated as owned.
    /// </summary>
    private static readonly Regex OccurrenceFileNamePattern = new(@"^occurrence-\d{8}T\d{6}Z\.md$", RegexOptions.CultureInvariant);

    /// <summary>File name of a plan's series message inside its folder.</summary>
    public const string SeriesFileName = "series.md";

    private const string OccurrenceFilePrefix = "occurrence-";
    private const string MarkdownExtension = ".md";

    /// <summary>Matches <see cref="OccurrenceFileNamePattern"/>: a UTC timestamp down to the second.</summary>
    private const string OccurrenceTimestampFormat = "yyyyMMdd'T'HHmmss'Z'";

    private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false);

    /// <summary>
    /// One gate serializes sync, remove and reconcile across every plan, so a reconcile never
    /// sweeps a folder while a sync is writing into it.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly ISystemManagedVaultService _systemManagedVaultService;
    private readonly ILogger<ScheduledPlanInputFileStore> _logger;

    /// <summary>
    /// Initializes the store with the system-managed vault that owns its directory and the
    /// logger used for per-plan failures.
    /// </summary>
    public ScheduledPlanInputFileStore(
        ISystemManagedVaultService systemManagedVaultService,
        ILogger<ScheduledPlanInputFileStore> logger)
    {
        _systemManagedVaultService = systemManagedVaultService;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task SyncPlanAsync(ScheduledPlan plan, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);

        try
        {
            // Never build a directory from anything but a known-safe folder name.
            if (!IsPlanId(plan.Id))
            {
                _logger.LogWarning(
                    "Scheduled plan input files were not written: plan id '{PlanId}' is not usable as a folder name.",
                    plan.Id);
                return;
            }

            // The id check runs before taking the gate, so a bad id never waits on it.
            await _gate.WaitAsync(cancellationToken);
            try
            {
                var directory = await EnsurePlanDirectoryAsync(plan.Id, cancellationToken);
                await SyncPlanCoreAsync(plan, directory, cancellationToken);
            }
            finally
            {
                _gate.Release();
            }
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger.LogWarning(
                exception,
                "Scheduled plan {PlanId} input files could not be synced. The plan itself is saved.",
                plan.Id);
        }
    }

    /// <inheritdoc />
    public async Task RemovePlanAsync(string planId, CancellationToken cancellationToken = default)
    {
        try
        {
            if (!IsPlanId(planId))
            {
                return;
            }

            await _gate.WaitAsync(cancellationToken);
            try
            {
                var directory = GetPlanDirectoryPath(planId);
                // Resolving the path without the ensure call means removal never creates the vault
                // directory just to find nothing there.
                if (!Directory.Exists(directory))
                {
                    return;
                }

                DeleteOwnedFiles(directory, keep: []);
                RemoveDirectoryIfEmpty(directory);
            }
            finally
            {
                _gate.Release();
            }
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger.LogWarning(
                exception,
                "Scheduled plan {PlanId} input files could not be removed. The plan itself is deleted.",
                planId);
        }
    }

    /// <inheritdoc />
    public async Task ReconcileAsync(
        IReadOnlyList<ScheduledPlan> plans,
        IReadOnlySet<string>? keepPlanIds = null,
        IReadOnlySet<Guid>? unreadableProjectIds = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plans);

        try
        {
            await _gate.WaitAsync(cancellationToken);
            try
            {
                var vaultDirectory = (await _systemManagedVaultService.EnsureScheduledPlansDirectoryAsync(cancellationToken)).DirectoryPath;

                // Ids the caller still owns but did not pass as plans ride in too, so their
                // folders are not swept out as orphans.
                var storedIds = plans.Select(plan => plan.Id).Concat(keepPlanIds ?? Enumerable.Empty<string>())
                    .ToHashSet(StringComparer.Ordinal);

                // Orphans are removed before the plans are written, so folders just written for
                // stored plans cannot be swept out.
                RemoveOrphans(vaultDirectory, storedIds, unreadableProjectIds ?? new HashSet<Guid>());

                // Plans with unusable ids are skipped silently here; one plan that fails to sync
                // is logged and does not stop the rest.
                foreach (var plan in plans.Where(plan => IsPlanId(plan.Id)))
                {
                    try
                    {
                        await SyncPlanCoreAsync(plan, ResolvePlanPath(vaultDirectory, plan.Id), cancellationToken);
                    }
                    catch (Exception exception) when (exception is not OperationCanceledException)
                    {
                        _logger.LogWarning(
                            exception,
                            "Scheduled plan {PlanId} input files could not be reconciled.",
                            plan.Id);
                    }
                }
            }
            finally
            {
                _gate.Release();
            }
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger.LogWarning(
                exception,
                "Scheduled plan input files could not be reconciled with the stored plans.");
        }
    }

    /// <inheritdoc />
    public string? GetSeriesPath(string planId) => ExistingFilePath(planId, SeriesFileName);

    /// <inheritdoc />
    public string? GetOccurrencePath(string planId, DateTimeOffset originalAt) =>
        ExistingFilePath(planId, OccurrenceFileName(originalAt));

    private async Task SyncPlanCoreAsync(ScheduledPlan plan, string planDirectory, CancellationToken cancellationToken)
    {
        var expected = BuildExpectedFiles(plan);

        // The folder is recreated here in case it was deleted by hand after the vault directory
        // was ensured.
        Directory.CreateDirectory(planDirectory);
        foreach (var (name, content) in expected)
        {
            await WriteIfChangedAsync(Path.Combine(planDirectory, name), content, cancellationToken);
        }

        // Whatever this plan no longer has — an occurrence file once its one-off message is
        // cleared, say — is gone. Touches only this plan's own folder.
        DeleteOwnedFiles(planDirectory, keep: expected.Keys);
    }

    /// <summary>
    /// Everything a plan folder holds when the plan's inputs are written: the series Markdown
    /// under its name, plus each modified occurrence's Markdown in its occurrence file. Keys
    /// are file names, not paths.
    /// </summary>
    private static Dictionary<string, string> BuildExpectedFiles(ScheduledPlan plan)
    {
        var files = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [SeriesFileName] = ScheduledPlanInputRenderer.RenderSeries(plan),
        };

        // Only a modified exception whose override payload is a JSON object gets a file; a skipped
        // occurrence, or one with no object payload, gets none, so its old file is deleted as
        // unowned.
        foreach (var exception in plan.Exceptions ?? [])
        {
            if (exception.Kind == "modified" && exception.Override?.Payload is { ValueKind: JsonValueKind.Object })
            {
                // Two exceptions falling in the same UTC second share one name; the later one in
                // the list wins.
                files[OccurrenceFileName(exception.OriginalAt)] =
                    ScheduledPlanInputRenderer.RenderOccurrence(plan, exception);
            }
        }

        return files;
    }

    /// <summary>
    /// Removes the folders that back no stored plan: a plan deleted while a running PCode had
    /// no chance to clean up, or created and then removed between reconciles.
    /// </summary>
    private void RemoveOrphans(
        string vaultDirectory,
        IReadOnlySet<string> storedIds,
        IReadOnlySet<Guid> unreadableProjectIds)
    {
        if (!Directory.Exists(vaultDirectory))
        {
            return;
        }

        // A folder whose id starts with an unreadable project's id may still belong to a plan
        // of that project, so a reconcile cannot be sure it is an orphan and leaves it alone.
        var unreadableIdPrefixes = unreadableProjectIds
            .Select(projectId => $"{projectId:N}-")
            .ToList();

        foreach (var directory in Directory.EnumerateDirectories(vaultDirectory))
        {
            var name = Path.GetFileName(directory);
            // Names that are not plan ids are never touched, so the vault can hold other folders.
            if (!IsPlanId(name) ||
                storedIds.Contains(name) ||
                unreadableIdPrefixes.Any(prefix => name.StartsWith(prefix, StringComparison.Ordinal)))
            {
                continue;
            }

            // A folder holding no file the store wrote is not one it owns; it is left rather
            // than swept out.
            if (OwnedFiles(directory).Count == 0)
            {
                continue;
            }

            DeleteOwnedFiles(directory, keep: []);
            RemoveDirectoryIfEmpty(directory);
        }
    }

    private async Task<string> EnsurePlanDirectoryAsync(string planId, CancellationToken cancellationToken)
    {
        var directory = await _systemManagedVaultService.EnsureScheduledPlansDirectoryAsync(cancellationToken);
        return ResolvePlanPath(directory.DirectoryPath, planId);
    }

    private string GetPlanDirectoryPath(string planId)
    {
        return ResolvePlanPath(_systemManagedVaultService.GetScheduledPlansDirectoryPhysicalPath(), planId);
    }

    /// <summary>
    /// Resolves a file the caller may use right now, or null: never creates the directory, and
    /// treats a missing file as nothing to link to. Swallows path resolution failures for the
    /// same reason the file operations do — a caller degrades to "no file reference" rather
    /// than failing.
    /// </summary>
    private string? ExistingFilePath(string planId, string fileName)
    {
        try
        {
            if (!IsPlanId(planId))
            {
                return null;
            }

            var path = ResolvePlanPath(_systemManagedVaultService.GetScheduledPlansDirectoryPhysicalPath(), planId, fileName);
            return File.Exists(path) ? path : null;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger.LogWarning(
                exception,
                "Scheduled plan {PlanId} input file path could not be resolved.",
                planId);
            return null;
        }
    }

    /// <summary>
    /// Writes the file atomically, and does nothing when its bytes are already what the caller
    /// wants, so a reconcile that changes nothing leaves the files' modified times alone. The
    /// comparison is byte-for-byte.
    /// </summary>
    private static async Task WriteIfChangedAsync(string path, string content, CancellationToken cancellationToken)
    {
        var bytes = Utf8NoBom.GetBytes(content);
        if (File.Exists(path) &&
            (await File.ReadAllBytesAsync(path, cancellationToken)).AsSpan().SequenceEqual(bytes))
        {
            return;
        }

        // The temp file sits in the same folder so the move is a rename within one volume; the
        // random suffix keeps concurrent writers apart.
        var tempPath = $"{path}.{Guid.NewGuid():N}.tmp";
        try
        {
            await File.WriteAllBytesAsync(tempPath, bytes, cancellationToken);
            // Overwriting the target in one move means a reader sees either the old file or the
            // new one, never a partial write.
            File.Move(tempPath, path, overwrite: true);
        }
        finally
        {
            // A move that throws must not leave a stray temp file next to the plan file.
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
    }

    private static void DeleteOwnedFiles(string directory, IEnumerable<string> keep)
    {
        var keepSet = keep.ToHashSet(StringComparer.Ordinal);
        foreach (var file in OwnedFiles(directory))
        {
            if (!keepSet.Contains(Path.GetFileName(file)))
            {
                File.Delete(file);
            }
        }
    }

    private static List<string> OwnedFiles(string directory)
    {
        return Directory.EnumerateFiles(directory)
            .Where(file => IsOwnedFileName(Path.GetFileName(file)))
            .ToList();
    }

    private static void RemoveDirectoryIfEmpty(string directory)
    {
        // Only a folder left holding something the store did not write is preserved.
        if (Directory.Exists(directory) && !Directory.EnumerateFileSystemEntries(directory).Any())
        {
            // Deleting a non-empty directory would throw, so it is removed only after confirming
            // it is empty.
            Directory.Delete(directory);
        }
    }

    /// <summary>
    /// Whether a file in a plan folder is one this store wrote, and so one it may overwrite
    /// with the plan's own input or delete once that input goes. Anything else in the folder
    /// is never touched.
    /// </summary>
    private static bool IsOwnedFileName(string fileName) =>
        string.Equals(fileName, SeriesFileName, StringComparison.Ordinal) ||
        OccurrenceFileNamePattern.IsMatch(fileName);

    /// <summary>
    /// The file that holds the one-off message of the occurrence originally due at
    /// <paramref name="originalAt"/>. UTC to the second, and invariant culture, so the name
    /// does not change with the host's culture.
    /// </summary>
    private static string OccurrenceFileName(DateTimeOffset originalAt) =>
        $"{OccurrenceFilePrefix}{originalAt.ToUniversalTime().ToString(OccurrenceTimestampFormat, CultureInfo.InvariantCulture)}{MarkdownExtension}";

    /// <summary>
    /// The one place a plan folder or file path is built. The result is confined to the vault,
    /// so no caller can smuggle a traversal segment in.
    /// </summary>
    /// <param name="fileName">
    /// A file in the plan's folder, or null for the plan's folder itself.
    /// </param>
    private static string ResolvePlanPath(string vaultDirectory, string planId, string? fileName = null)
    {
        var vaultRoot = Path.GetFullPath(vaultDirectory);
        var candidate = Path.GetFullPath(
            fileName is null ? Path.Combine(vaultRoot, planId) : Path.Combine(vaultRoot, planId, fileName));
        // Appending the separator stops a sibling such as "scheduledplans2" passing the prefix
        // check; the folder itself, with no file name, still resolves one level below the root.
        if (!candidate.StartsWith(vaultRoot + Path.DirectorySeparatorChar, StringComparison.Ordinal))
        {
            throw new InvalidOperationException("A scheduled plan input path must stay inside the scheduledplans vault.");
        }

        return candidate;
    }

    private static bool IsPlanId(string? id) => !string.IsNullOrEmpty(id) && PlanIdPattern.IsMatch(id);
}
