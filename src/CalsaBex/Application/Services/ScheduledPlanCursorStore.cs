/*
 * Keeps a JSON index of per-plan cursors (state, next run time, last quota-reset trigger and
 * pending trigger), keyed by plan id, in the frontend config directory. Every public operation
 * takes one gate, loads the whole file into a dictionary, edits it and writes it back through a
 * temporary file, so calls on this instance never interleave. ReconcileAsync recomputes cursors
 * from plan schedules and copies them onto the plans. The other operations record values the
 * caller has already set. A fingerprint of each plan's schedule and exceptions decides whether a
 * stored cursor still matches the current schedule.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Models;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

/// <summary>
/// Narrows the next-run indexing slice to its cursor. Plan configuration lives
/// with <see cref="ScheduledPlanStore"/>; this singleton records only the derived
/// state required to index a runnable plan without hydrating the whole corpus.
/// </summary>
public sealed record ScheduledPlanCursor(string PlanId, string Fingerprint, string State, DateTimeOffset? NextRunAt,
    DateTimeOffset? LastTriggeredResetAtUtc = null, PendingQuotaTrigger? Pending = null);

public sealed class ScheduledPlanCursorStore(
    ISystemManagedVaultService systemManagedVaultService,
    ILogger<ScheduledPlanCursorStore> logger) : IScheduledPlanCursorStore, ISingletonDependency
{
    public const string FileName = "scheduled-plan-cursors.json";
    public const string CurrentSchemaVersion = "1.0";
    private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false);
    /// <summary>
    /// Serializes every load-modify-write cycle within this singleton so that two callers never
    /// overwrite each other's edits.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Recomputes cursors that are missing or have a stale fingerprint, refreshes some overdue
    /// ones, copies each cursor onto its plan and drops cursors for unknown plans unless
    /// keepPlanIds lists them.
    /// </summary>
    public async Task ReconcileAsync(IReadOnlyList<ScheduledPlan> plans, DateTimeOffset now, bool skipMissed = false,
        IReadOnlySet<string>? keepPlanIds = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plans);
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var cursors = await LoadAsync(cancellationToken);
            var changed = false;
            foreach (var plan in plans)
            {
                var fingerprint = ComputeFingerprint(plan);
                // A recomputed cursor starts with no LastTriggeredResetAtUtc or Pending, so a
                // schedule edit discards quota-trigger history.
                if (!cursors.TryGetValue(plan.Id, out var cursor) || cursor.Fingerprint != fingerprint)
                {
                    cursor = Compute(plan, fingerprint, now);
                    cursors[plan.Id] = cursor;
                    changed = true;
                }
                else if (cursor.NextRunAt is { } nextRunAt && nextRunAt <= now && cursor.State == "scheduled" &&
                    (skipMissed || !plan.Enabled || IsIntervalWindowPassed(plan, now)))
                {
                    // An overdue cursor is recomputed when missed runs are skipped, the plan
                    // is disabled, or its interval window has passed, so it does not
                    // silently run later.
                    cursor = Compute(plan, fingerprint, now);
                    cursors[plan.Id] = cursor;
                    changed = true;
                }

                // Plans are changed in place. For example, a cursor due at 09:00 that is checked
                // at 10:00, for an enabled plan with skipMissed false and no passed interval
                // window, is kept, and the plan still carries the 09:00 run.
                plan.State = cursor.State;
                plan.NextRunAt = cursor.NextRunAt;
                plan.LastTriggeredResetAtUtc = cursor.LastTriggeredResetAtUtc;
                plan.PendingQuotaTrigger = cursor.Pending;
            }

            // Ordinal comparison matches the dictionary's key comparer, so ids that differ only in
            // case are distinct plans.
            var known = plans.Select(plan => plan.Id).ToHashSet(StringComparer.Ordinal);
            // The keys are copied with ToList first, because removing entries while enumerating
            // the dictionary's keys would throw.
            foreach (var orphan in cursors.Keys.Where(id =>
                !known.Contains(id) && keepPlanIds?.Contains(id) != true).ToList())
            {
                cursors.Remove(orphan);
                changed = true;
            }

            // Skipping the write when nothing changed avoids rewriting the file on every
            // reconcile.
            if (changed) await WriteAsync(cursors, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Stores each plan's State and NextRunAt as given and writes even when nothing differs. An
    /// empty input returns before the gate is taken.
    /// </summary>
    public async Task SaveAsync(IEnumerable<ScheduledPlan> plans, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plans);
        var updates = plans.ToList();
        if (updates.Count == 0) return;
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var cursors = await LoadAsync(cancellationToken);
            foreach (var plan in updates)
            {
                var fingerprint = ComputeFingerprint(plan);
                // previous is true only when the stored cursor has the same fingerprint, so a
                // schedule edit drops LastTriggeredResetAtUtc.
                var previous = cursors.TryGetValue(plan.Id, out var existing) && existing.Fingerprint == fingerprint;
                var lastResetAt = previous ? existing!.LastTriggeredResetAtUtc : null;
                // A pending trigger survives only for an enabled quotaReset plan that still
                // requires manual confirmation. In every other case it is cleared.
                var pending = previous && plan.Enabled && RequiresManualConfirmation(plan) ? existing!.Pending : null;
                cursors[plan.Id] = new ScheduledPlanCursor(plan.Id, fingerprint, plan.State, plan.NextRunAt, lastResetAt, pending);
            }
            await WriteAsync(cursors, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task MarkQuotaTriggeredAsync(IEnumerable<ScheduledPlan> plans, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plans);
        var updates = plans.ToList();
        if (updates.Count == 0) return;
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var cursors = await LoadAsync(cancellationToken);
            foreach (var plan in updates)
            {
                // For an existing cursor, a null reset time on the plan keeps the stored one,
                // while Pending is always replaced, so a plan with no pending trigger clears it. A
                // plan without a cursor gets one only if it carries either value.
                if (cursors.TryGetValue(plan.Id, out var cursor))
                    cursors[plan.Id] = cursor with
                    {
                        LastTriggeredResetAtUtc = plan.LastTriggeredResetAtUtc ?? cursor.LastTriggeredResetAtUtc,
                        Pending = plan.PendingQuotaTrigger
                    };
                else if (plan.LastTriggeredResetAtUtc.HasValue || plan.PendingQuotaTrigger is not null)
                    cursors[plan.Id] = new ScheduledPlanCursor(plan.Id, ComputeFingerprint(plan),
                        plan.State, plan.NextRunAt, plan.LastTriggeredResetAtUtc, plan.PendingQuotaTrigger);
            }
            // The file is rewritten even when no cursor changed.
            await WriteAsync(cursors, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task RemoveAsync(string planId, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(planId);
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var cursors = await LoadAsync(cancellationToken);
            // Writes only if the id was present.
            if (cursors.Remove(planId))
                await WriteAsync(cursors, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task ClearPendingAsync(string planId, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(planId);
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var cursors = await LoadAsync(cancellationToken);
            // Writes only when there was a pending trigger to clear.
            if (cursors.TryGetValue(planId, out var cursor) && cursor.Pending is not null)
            {
                cursors[planId] = cursor with { Pending = null };
                await WriteAsync(cursors, cancellationToken);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Returns 64 uppercase hex characters from SHA-256. Equal schedules and exceptions give equal
    /// strings, which ReconcileAsync and SaveAsync compare directly.
    /// </summary>
    public string ComputeFingerprint(ScheduledPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);
        // Only the schedule and its exceptions are fingerprinted. Manual-confirmation
        // preferences are stripped so that toggling them does not look like a schedule edit.
        var scheduleForFingerprint = ScheduleForFingerprint(plan.Schedule);
        var envelope = new { Schedule = scheduleForFingerprint, plan.Exceptions };
        var payload = JsonSerializer.Serialize(envelope, ScheduledPlanJson.Options);
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(payload)));
    }

    /// <summary>
    /// Needs both the quotaReset mode and an explicit true. A null QuotaReset or a null flag counts
    /// as false.
    /// </summary>
    private static bool RequiresManualConfirmation(ScheduledPlan plan) =>
        plan.Schedule.Mode == "quotaReset" &&
        plan.Schedule.QuotaReset?.RequireManualConfirmation == true;

    private static object ScheduleForFingerprint(PlanSchedule schedule)
    {
        // When neither confirmation setting is set, the schedule object is serialized as it
        // stands.
        if (schedule.QuotaReset?.RequireManualConfirmation is null &&
            schedule.QuotaReset?.SkipConfirmationDuringUnattendedHours is null) return schedule;
        // Removal goes by JSON property name, so it works only while ScheduledPlanJson.Options
        // emits quotaReset and the two flags under exactly these names.
        var node = JsonSerializer.SerializeToNode(schedule, ScheduledPlanJson.Options);
        var quotaReset = node?["quotaReset"]?.AsObject();
        quotaReset?.Remove("requireManualConfirmation");
        quotaReset?.Remove("skipConfirmationDuringUnattendedHours");
        return node!;
    }

    private static bool IsIntervalWindowPassed(ScheduledPlan plan, DateTimeOffset now)
    {
        var repeat = plan.Schedule.Repeat;
        // Rule matching ignores case. A WindowEnd equal to now does not count as passed.
        return string.Equals(repeat?.Rule, "interval", StringComparison.OrdinalIgnoreCase)
            && repeat!.WindowEnd is { } windowEnd
            && windowEnd < now;
    }

    private ScheduledPlanCursor Compute(ScheduledPlan plan, string fingerprint, DateTimeOffset now)
    {
        // A quota-reset plan is bound to the quota tracker's reset edges rather
        // than to a calendar, so its next run is not derivable from the schedule.
        if (plan.Schedule.Mode == "quotaReset")
            return new ScheduledPlanCursor(plan.Id, fingerprint, "scheduled", null);
        try
        {
            // A null result means the resolver found no further occurrence, which marks the cursor
            // "completed".
            var next = ScheduledPlanOccurrenceResolver.GetNext(plan, now);
            return new ScheduledPlanCursor(plan.Id, fingerprint,
                next is null ? "completed" : "scheduled", next);
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or FormatException)
        {
            // Only argument, invalid-operation and format errors are caught here. Any other
            // resolver exception propagates out of the calling method, and the gate is released in
            // its finally.
            logger.LogWarning(ex, "Scheduled plan {PlanId} has an unusable schedule and has no next run.", plan.Id);
            return new ScheduledPlanCursor(plan.Id, fingerprint, "scheduled", null);
        }
    }

    private async Task<Dictionary<string, ScheduledPlanCursor>> LoadAsync(CancellationToken cancellationToken)
    {
        var path = await GetFilePathAsync(cancellationToken);
        // A missing file yields an empty dictionary, as if no cursors were stored.
        if (!File.Exists(path)) return new(StringComparer.Ordinal);
        try
        {
            var content = await File.ReadAllTextAsync(path, Encoding.UTF8, cancellationToken);
            var document = JsonSerializer.Deserialize<ScheduledPlanCursorDocument>(content, ScheduledPlanJson.Options);
            // Duplicate entries for one PlanId collapse to the one that appears last in the file.
            return (document?.Cursors ?? [])
                .GroupBy(cursor => cursor.PlanId, StringComparer.Ordinal)
                .ToDictionary(group => group.Key, group => group.Last(), StringComparer.Ordinal);
        }
        catch (Exception ex) when (ex is JsonException or IOException or InvalidOperationException)
        {
            // The cursor index is derived state; a damaged index is rebuilt from plans.
            logger.LogWarning(ex, "Scheduled plan cursors at '{Path}' could not be read and are recomputed.", path);
            return new(StringComparer.Ordinal);
        }
    }

    private async Task WriteAsync(Dictionary<string, ScheduledPlanCursor> cursors, CancellationToken cancellationToken)
    {
        var path = await GetFilePathAsync(cancellationToken);
        // Creates the directory if it is absent and leaves an existing one unchanged.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var document = new ScheduledPlanCursorDocument
        {
            SchemaVersion = CurrentSchemaVersion,
            Cursors = cursors.Values.OrderBy(cursor => cursor.PlanId, StringComparer.Ordinal).ToList()
        };
        var content = JsonSerializer.Serialize(document, ScheduledPlanJson.Options);
        // Each write gets a unique temporary name, so a partial write never lands in the real
        // file.
        var temporaryPath = $"{path}.{Guid.NewGuid():N}.tmp";
        try
        {
            await File.WriteAllTextAsync(temporaryPath, content + Environment.NewLine, Utf8NoBom, cancellationToken);
            // The target is replaced only after the whole content has been written to the
            // temporary file.
            File.Move(temporaryPath, path, overwrite: true);
        }
        finally
        {
            // If writing or moving fails, the leftover temporary file is deleted. After a
            // successful move the temporary file no longer exists.
            if (File.Exists(temporaryPath)) File.Delete(temporaryPath);
        }
    }

    private async Task<string> GetFilePathAsync(CancellationToken cancellationToken)
    {
        // Called on every load and write, so the directory is ensured each time.
        var managedPath = await systemManagedVaultService.EnsureFrontendConfigDirectoryAsync(cancellationToken);
        return Path.Combine(managedPath.DirectoryPath, FileName);
    }

    private sealed class ScheduledPlanCursorDocument
    {
        /// <summary>
        /// A document missing these properties keeps these defaults. SchemaVersion is written but
        /// not checked on load.
        /// </summary>
        public string SchemaVersion { get; set; } = ScheduledPlanCursorStore.CurrentSchemaVersion;
        public List<ScheduledPlanCursor> Cursors { get; set; } = [];
    }
}
