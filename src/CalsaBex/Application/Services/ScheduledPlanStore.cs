using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using CalsaBex.DomainServices;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

/// <summary>
///     Registered plan store. A plan's own definition file — under its project, or under
///     the per-user scope — is the only authoritative copy of it. Every read comes from
///     those files and every save/delete writes them back.
/// </summary>
public sealed class ScheduledPlanStore : IScheduledPlanStore, ISingletonDependency
{
    private readonly IProjectRepository _projectRepository;
    private readonly IProjectScheduledPlanDefinitionStore _definitions;
    private readonly IScheduledPlanCursorStore _cursors;
    private readonly IScheduledPlanInputFiles _inputFiles;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<ScheduledPlanStore> _logger;
    private readonly IUnattendedHoursProvider? _unattendedHours;

    /// <summary>
    ///     Serializes store operations within this process.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly Dictionary<Guid, ProjectSnapshot> _snapshots = [];

    public ScheduledPlanStore(
        IProjectRepository projectRepository,
        IProjectScheduledPlanDefinitionStore definitions,
        IScheduledPlanCursorStore cursors,
        IScheduledPlanInputFiles inputFiles,
        TimeProvider timeProvider,
        ILogger<ScheduledPlanStore> logger,
        IUnattendedHoursProvider? unattendedHours = null)
    {
        _projectRepository = projectRepository;
        _definitions = definitions;
        _cursors = cursors;
        _inputFiles = inputFiles;
        _timeProvider = timeProvider;
        _logger = logger;
        _unattendedHours = unattendedHours;
    }

    public async Task<IReadOnlyList<ScheduledPlan>> ListAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Every read reloads all registered projects, so a listing always reflects the
            // definition files as they are now and also reconciles cursors against the current
            // time.
            return (await LoadAllAsync(_timeProvider.GetUtcNow(), cancellationToken)).Plans;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<IReadOnlyList<ScheduledPlan>> ListAsync(
        Guid projectId,
        CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // The filter runs after a full load, so one project's listing still refreshes every
            // project's snapshot and cursors.
            return (await LoadAllAsync(_timeProvider.GetUtcNow(), cancellationToken))
                .Plans.Where(plan => plan.ProjectId == projectId).ToList();
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<ScheduledPlan?> FindAsync(string id, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Plan IDs compare ordinally: two IDs differing only in case are different plans.
            return (await LoadAllAsync(_timeProvider.GetUtcNow(), cancellationToken))
                .Plans.FirstOrDefault(plan => string.Equals(plan.Id, id, StringComparison.Ordinal));
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<ScheduledPlan> SaveAsync(
        ScheduledPlan plan,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var projectRoot = await RequireProjectRootAsync(plan.ProjectId, cancellationToken);

            // Update in place when the ID stamps the plan's own project; otherwise, or
            // when no file is there to replace, the plan is created.
            ScheduledPlan? saved = null;
            // TryParsePlanId decides ownership from the ID alone. An ID that stamps another
            // project, or does not parse, never replaces anything and falls through to creation
            // under plan.ProjectId.
            if (ProjectScheduledPlanDefinitionStore.TryParsePlanId(
                    plan.Id, out var stampedProject, out _) && stampedProject == plan.ProjectId)
            {
                saved = await _definitions.ReplaceAsync(plan.ProjectId, projectRoot, plan, cancellationToken);
            }

            // A null from ReplaceAsync means no file was there to replace, so a well-formed ID for
            // a deleted plan is recreated rather than rejected.
            saved ??= await _definitions.CreateAsync(plan.ProjectId, projectRoot, plan, cancellationToken);
            // The cursor is written before the input files are synced; if the sync throws, the
            // definition and cursor are already saved and the gate is still released by the
            // finally block.
            await _cursors.SaveAsync([saved], cancellationToken);
            await _inputFiles.SyncPlanAsync(saved, cancellationToken);
            return saved;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<ScheduledPlan?> ReplaceAsync(
        ScheduledPlan plan,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // The ID must already stamp the plan's own project; its file must exist
            // there. A caller that names a plan without its project, or names a project
            // whose file is not there, is asking about another project's plan and gets
            // nothing back.
            if (!ProjectScheduledPlanDefinitionStore.TryParsePlanId(
                    plan.Id, out var stampedProject, out _) || stampedProject != plan.ProjectId)
            {
                // This check runs before the project lookup, so a mismatched ID returns null even
                // when the project is not registered instead of throwing.
                return null;
            }

            var projectRoot = await RequireProjectRootAsync(plan.ProjectId, cancellationToken);
            var saved = await _definitions.ReplaceAsync(plan.ProjectId, projectRoot, plan, cancellationToken);
            if (saved is null)
            {
                return null;
            }

            await _cursors.SaveAsync([saved], cancellationToken);
            await _inputFiles.SyncPlanAsync(saved, cancellationToken);
            return saved;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<bool> DeleteAsync(string id, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            if (!ProjectScheduledPlanDefinitionStore.TryParsePlanId(
                    id, out var projectId, out _))
            {
                return false;
            }

            // The project comes only from the ID, so a removed or pathless project makes the
            // delete report false rather than throw.
            var projectRoot = await FindProjectRootAsync(projectId, cancellationToken);

            // The file at its home is authoritative: when no file stamps both the
            // requested ID and that project, the plan is not stored there — and no
            // project but the stamped one can hold it.
            if (projectRoot is null || !await _definitions.DeleteAsync(
                    projectId, projectRoot, id, cancellationToken))
            {
                return false;
            }

            // Cursor and input-file cleanup happen only after the definition file is gone; a false
            // from the definition store leaves them untouched.
            await _cursors.RemoveAsync(id, cancellationToken);
            await _inputFiles.RemovePlanAsync(id, cancellationToken);
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<IReadOnlyList<ClaimedRun>> ClaimDueAsync(
        DateTimeOffset now,
        CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var loaded = await LoadAllAsync(now, cancellationToken);
            var claimed = new List<ClaimedRun>();
            var changedPlans = new List<ScheduledPlan>();
            foreach (var plan in loaded.Plans)
            {
                // Only enabled plans in state "scheduled" whose next run is at or before now are
                // claimed; a run exactly at now is due.
                if (!plan.Enabled || plan.State != "scheduled" || plan.NextRunAt is not { } nextRunAt || nextRunAt > now)
                {
                    continue;
                }

                try
                {
                    // The occurrence is resolved for the stored nextRunAt, not for now, so a late
                    // pass still runs the occurrence that was scheduled, with its overrides.
                    var occurrence = ScheduledPlanOccurrenceResolver.OverrideAt(plan, nextRunAt);
                    var materialized = ScheduledPlanOccurrenceResolver.Materialize(plan, occurrence);
                    // Advancing uses now, not nextRunAt, so several missed occurrences collapse
                    // into this one claim instead of firing one after another.
                    AdvanceAfterClaim(plan, now);
                    claimed.Add(new ClaimedRun(materialized, nextRunAt, null));
                    changedPlans.Add(plan);
                }
                catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or FormatException)
                {
                    _logger.LogWarning(ex, "Scheduled plan {PlanId} has an unusable schedule and was not run.", plan.Id);
                }
            }

            // Cursors are saved once for the whole pass, only for plans that were claimed.
            await _cursors.SaveAsync(changedPlans, cancellationToken);
            return claimed;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<QuotaClaimResult> ClaimQuotaTriggeredAsync(
        TokenMonitorUsageSnapshotDto? snapshot,
        DateTimeOffset now,
        CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var loaded = await LoadAllAsync(now, cancellationToken);
            var claimed = new List<ClaimedRun>();
            var changedPlans = new List<ScheduledPlan>();
            // Collects projects whose pending-trigger state appeared or disappeared this pass so
            // the caller can refresh them; a project may be added several times.
            var clearedProjects = new HashSet<Guid>();

            // The unattended-hours window is read once per pass: a pass is short and a
            // plan's window does not change mid-pass in any way that matters.
            var unattended = _unattendedHours is null
                ? UnattendedHoursSettings.Off
                : await _unattendedHours.GetAsync(cancellationToken);
            var insideUnattended = UnattendedHoursEvaluator.IsInside(unattended, now);

            foreach (var plan in loaded.Plans)
            {
                // Only plans in "quotaReset" mode that carry quota settings take part; every other
                // plan is left untouched.
                if (plan.Schedule.Mode != "quotaReset"
                    || plan.Schedule.QuotaReset is not { } quotaReset)
                {
                    continue;
                }

                // Both values are captured before any change so the end of the loop can tell
                // whether this plan must be persisted.
                var lastTriggered = plan.LastTriggeredResetAtUtc;
                var pendingBefore = plan.PendingQuotaTrigger;

                // A window whose reset has passed cannot be confirmed any more: running a
                // one-click quota pass against a window that no longer exists is the exact
                // bug this guard exists for. The record dies with the window.
                if (pendingBefore is { } staleRecord
                    && (staleRecord.WindowResetAtUtc <= now || !plan.Enabled || !RequiresManualConfirmation(plan)))
                {
                    plan.PendingQuotaTrigger = null;
                    clearedProjects.Add(plan.ProjectId);
                }

                if (plan.Enabled)
                {
                    try
                    {
                        // Unattended hours override *manual confirmation*, nothing else: a
                        // plan that does not require confirmation fires exactly as usual.
                        var releaseUnattended = insideUnattended
                            && RequiresManualConfirmation(plan)
                            && quotaReset.SkipConfirmationDuringUnattendedHours == true;

                        // §9.4: one confirmation consumes one window. Unattended hours
                        // override manual confirmation (§9.6), so a record that was never
                        // confirmed is released exactly like a fresh trigger would be.
                        if (releaseUnattended && TryReleasePendingTrigger(plan, quotaReset, snapshot, now) is
                            { } releasedResetAt)
                        {
                            clearedProjects.Add(plan.ProjectId);
                            claimed.Add(new ClaimedRun(plan, releasedResetAt, "unattendedHours"));
                        }

                        // lastTriggered is the value from before this pass, so a window that was
                        // already claimed or held is not reported due again.
                        var decision = ScheduledPlanQuotaResetCondition.Evaluate(snapshot, quotaReset, now, lastTriggered);
                        if (decision.IsDue && decision.ResetAtUtc is { } resetAt)
                        {
                            // The window is marked as triggered whether it runs or is held, so it
                            // is never evaluated as due twice.
                            plan.LastTriggeredResetAtUtc = resetAt;
                            if (RequiresManualConfirmation(plan) && !releaseUnattended)
                            {
                                // Held, not run (§9.4). An existing record keeps the time
                                // the trigger was first seen and takes the newer window.
                                plan.PendingQuotaTrigger = plan.PendingQuotaTrigger is { } existing
                                    ? existing with { WindowResetAtUtc = resetAt }
                                    : new PendingQuotaTrigger(RaisedAtUtc: now, WindowResetAtUtc: resetAt);
                                // Only a newly created record changes the project's pending state;
                                // updating an existing record's window does not.
                                if (pendingBefore is null && plan.PendingQuotaTrigger is not null)
                                {
                                    clearedProjects.Add(plan.ProjectId);
                                }
                            }
                            else
                            {
                                // A run released by unattended hours is tagged "unattendedHours"
                                // so its origin is visible; an ordinary run carries null.
                                claimed.Add(new ClaimedRun(plan, resetAt,
                                    releaseUnattended ? "unattendedHours" : null));
                            }
                        }
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        // One hand-edited quota window must not blind the condition pass
                        // to every other plan: this plan simply does not run.
                        _logger.LogWarning(ex,
                            "Scheduled plan {PlanId} could not be evaluated against the quota condition and was not run.",
                            plan.Id);
                    }
                }

                if (plan.LastTriggeredResetAtUtc != lastTriggered
                    || !Equals(plan.PendingQuotaTrigger, pendingBefore))
                {
                    changedPlans.Add(plan);
                }
            }

            await _cursors.MarkQuotaTriggeredAsync(changedPlans, cancellationToken);
            return new QuotaClaimResult(claimed, clearedProjects);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    ///     Whether a quota-triggered run of this plan waits for a one-click confirmation
    ///     instead of firing.
    /// </summary>
    private static bool RequiresManualConfirmation(ScheduledPlan plan)
    {
        return plan.Schedule.QuotaReset is { RequireManualConfirmation: true };
    }

    /// <summary>
    ///     Consumes the plan's pending one-click trigger when its window is still the one
    ///     the record names (§9.4). Returns the window's reset time when something was
    ///     released, `null` otherwise.
    /// </summary>
    private static DateTimeOffset? TryReleasePendingTrigger(
        ScheduledPlan plan,
        PlanQuotaReset quotaReset,
        TokenMonitorUsageSnapshotDto? snapshot,
        DateTimeOffset now)
    {
        if (plan.PendingQuotaTrigger is null)
        {
            return null;
        }

        // A null lastTriggered is passed so the window the record names still counts as due, even
        // though it was already marked triggered when the record was made.
        var decision = ScheduledPlanQuotaResetCondition.Evaluate(snapshot, quotaReset, now, null);
        if (!decision.IsDue || decision.ResetAtUtc is not { } resetAt
            || !ScheduledPlanQuotaResetCondition.IsSameWindow(
                resetAt, plan.PendingQuotaTrigger.WindowResetAtUtc))
        {
            return null;
        }
        plan.PendingQuotaTrigger = null;
        return resetAt;
    }

    public async Task<ScheduledPlan?> TakePendingQuotaTriggerAsync(
        string id,
        DateTimeOffset now,
        CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var loaded = await LoadAllAsync(now, cancellationToken);
            var plan = loaded.Plans.FirstOrDefault(candidate => string.Equals(candidate.Id, id, StringComparison.Ordinal));
            var pending = plan?.PendingQuotaTrigger;
            if (pending is null)
            {
                return null;
            }

            // Consumed under the gate, against the same load: a second confirm of the same
            // record finds nothing here and reports no pending trigger (§9.4).
            await _cursors.ClearPendingAsync(id, cancellationToken);
            plan!.PendingQuotaTrigger = null;

            // The record is consumed even when the plan cannot run, so a stale or no-longer-needed
            // confirmation is still cleared and the caller gets null.
            return pending.WindowResetAtUtc <= now || !plan.Enabled || !RequiresManualConfirmation(plan)
                ? null
                : plan;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task ClearPendingQuotaTriggerAsync(
        string id,
        CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Cleared from the cursor record only: the pending trigger is runtime state
            // that never belongs in the definition file (§9.4).
            await _cursors.ClearPendingAsync(id, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<ScheduledPlanMutationResult?> MutateAsync(
        string id,
        Func<ScheduledPlan, IReadOnlyList<ScheduledPlanValidationError>> mutation,
        DateTimeOffset now,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(mutation);
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // The mutation runs on a cloned plan, so rejected edits with errors never touch the
            // cached snapshot or any file.
            var loaded = await LoadAllAsync(now, cancellationToken);
            var plan = loaded.Plans.FirstOrDefault(existing =>
                string.Equals(existing.Id, id, StringComparison.Ordinal));
            if (plan is null)
            {
                return null;
            }

            var errors = mutation(plan);
            if (errors.Count > 0)
            {
                return new ScheduledPlanMutationResult(null, errors);
            }

            // The next run is recomputed before writing so the stored state and NextRunAt match
            // the edited schedule.
            RecomputeNextRun(plan, now);
            var projectRoot = await RequireProjectRootAsync(plan.ProjectId, cancellationToken);
            var saved = await _definitions.ReplaceAsync(plan.ProjectId, projectRoot, plan, cancellationToken);
            if (saved is null)
            {
                return null;
            }

            await _cursors.SaveAsync([saved], cancellationToken);
            await _inputFiles.SyncPlanAsync(saved, cancellationToken);
            return new ScheduledPlanMutationResult(saved, []);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task ReconcileFilesAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var loaded = await LoadAllAsync(_timeProvider.GetUtcNow(), cancellationToken);
            // Problem files and unreadable projects are passed along so their input files are kept
            // instead of being removed as orphans.
            await _inputFiles.ReconcileAsync(
                loaded.Plans, loaded.KeepInputIds, loaded.UnreadableProjectIds, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    ///     Problems discovered in one project's scheduled plans folder.
    /// </summary>
    public async Task<IReadOnlyList<ScheduledPlanDefinitionProblem>> GetProblemsAsync(
        Guid projectId,
        CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var projectRoot = await FindProjectRootAsync(projectId, cancellationToken);
            if (projectRoot is null)
            {
                return [];
            }

            var snapshot = await ReadSnapshotAsync(projectId, projectRoot, cancellationToken);
            return snapshot.Problems;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    ///     Advances a claimed occurrence's definition. A one-off occurrence completes; a
    ///     recurring occurrence computes its next run after the claim time.
    /// </summary>
    internal static void AdvanceAfterClaim(ScheduledPlan plan, DateTimeOffset now)
    {
        if (plan.Schedule.Mode == "once")
        {
            plan.State = "completed";
            plan.NextRunAt = null;
        }
        else
        {
            var next = ScheduledPlanOccurrenceResolver.GetNext(plan, now);
            plan.State = next is null ? "completed" : "scheduled";
            plan.NextRunAt = next;
        }
    }

    /// <summary>
    ///     Recomputes the definition after a CRUD edit that changed its schedule,
    ///     exceptions, or enabled state. A run that is already due is kept due rather
    ///     than skipped.
    /// </summary>
    private static void RecomputeNextRun(ScheduledPlan plan, DateTimeOffset now)
    {
        // Taking one tick before an already-due run makes GetNext return that same run, so an edit
        // does not skip it; otherwise the search starts from now.
        var previousRun = plan.Enabled && plan.State == "scheduled" && plan.NextRunAt is { } current && current <= now
            ? current.AddTicks(-1)
            : now;

        var next = ScheduledPlanOccurrenceResolver.GetNext(plan, previousRun);
        plan.State = next is null ? "completed" : "scheduled";
        plan.NextRunAt = next;
    }

    /// <summary>
    ///     Loads every project's definitions from the files themselves. A project whose
    ///     folder cannot be read contributes no plan, but is named in the unreadable set
    ///     so its cursors and input files carry over.
    /// </summary>
    private async Task<LoadedPlans> LoadAllAsync(DateTimeOffset now, CancellationToken cancellationToken)
    {
        var registered = await _projectRepository.GetListAsync();
        var projects = registered
            .Where(project => !string.IsNullOrWhiteSpace(project.Path))
            .ToDictionary(
                project => project.Id.Value,
                project => Path.GetFullPath(project.Path));

        // Snapshots of projects that are no longer registered, or have no path, are dropped so the
        // cache does not grow without bound.
        foreach (var removed in _snapshots.Keys.Where(projectId => !projects.ContainsKey(projectId)).ToList())
        {
            _snapshots.Remove(removed);
        }

        var plans = new List<ScheduledPlan>();
        var keep = new HashSet<string>(StringComparer.Ordinal);
        var unreadable = new HashSet<Guid>();

        foreach (var (projectId, projectRoot) in projects)
        {
            var snapshot = await ReadSnapshotAsync(projectId, projectRoot, cancellationToken);
            if (!snapshot.Readable)
            {
                unreadable.Add(projectId);
                continue;
            }

            plans.AddRange(snapshot.Plans.Select(ClonePlan));
            foreach (var problem in snapshot.Problems)
            {
                // A plan file that fails to parse still keeps its ID in the keep set, so its input
                // files survive until the file is fixed.
                var planId = ProblemPlanId(projectId, problem.FilePath);
                if (planId is not null)
                {
                    keep.Add(planId);
                }
            }
        }

        // Cursors are reconciled against the cloned plans, which also fills their runtime state;
        // the cached snapshots stay free of it.
        await _cursors.ReconcileAsync(plans, now, false, null, cancellationToken);
        return new LoadedPlans(plans, keep, unreadable);
    }

    /// <summary>
    ///     One project's plans folder, re-read only when its signature changes. A folder
    ///     that cannot be read keeps the last readable copy.
    /// </summary>
    private async Task<ProjectSnapshot> ReadSnapshotAsync(
        Guid projectId,
        string projectRoot,
        CancellationToken cancellationToken)
    {
        var signature = await _definitions.GetSignatureAsync(projectRoot, cancellationToken);
        _snapshots.TryGetValue(projectId, out var cached);
        // A cached copy is reused only when it was readable and neither the root path nor the
        // folder signature has changed; an unreadable entry is always read again.
        if (cached is not null && cached.Readable && cached.RootPath == projectRoot && cached.Signature == signature)
        {
            return cached;
        }

        var read = await _definitions.ReadAsync(projectId, projectRoot, cancellationToken);
        var snapshot = read.FolderReadable
            ? new ProjectSnapshot(projectRoot, read.Signature, true, read.Plans, read.Problems)
            : new ProjectSnapshot(projectRoot, read.Signature, false, cached?.Plans ?? [], read.Problems);
        if (!read.FolderReadable)
        {
            _logger.LogWarning(
                "Scheduled plans folder of project {ProjectId} cannot be read; its plans are not listed or run.",
                projectId);
        }

        _snapshots[projectId] = snapshot;
        return snapshot;
    }

    private async Task<string> RequireProjectRootAsync(Guid projectId, CancellationToken cancellationToken)
        => await FindProjectRootAsync(projectId, cancellationToken)
           ?? throw new ArgumentException($"Project '{projectId}' is not registered.", nameof(projectId));

    private async Task<string?> FindProjectRootAsync(Guid projectId, CancellationToken cancellationToken)
    {
        var project = await _projectRepository.GetByIdDirectAsync(ProjectId.New(projectId), cancellationToken);
        // Paths are normalized the same way as in LoadAllAsync, so root comparisons against cached
        // snapshots match.
        return string.IsNullOrWhiteSpace(project?.Path) ? null : Path.GetFullPath(project.Path);
    }

    private static string? ProblemPlanId(Guid projectId, string filePath)
    {
        var fileName = Path.GetFileName(filePath);
        // ".user.yaml" is checked first because it also ends in ".yaml"; otherwise the ".user"
        // part would stay in the stem. For example, "a.user.yaml" gives "a", and "a.yaml" gives
        // "a".
        var stem = fileName.EndsWith(".user.yaml", StringComparison.Ordinal)
            ? fileName[..^".user.yaml".Length]
            : fileName.EndsWith(".yaml", StringComparison.Ordinal)
                ? fileName[..^".yaml".Length]
                : null;
        // A bare ".yaml" file name gives an empty stem and maps to no plan ID.
        return string.IsNullOrEmpty(stem) ? null : ProjectScheduledPlanDefinitionStore.PlanIdFor(projectId, stem);
    }

    /// <summary>
    ///     A caller's own copy of the plan: mutated runtime state (cursors, pending
    ///     triggers) must never reach back into the cached snapshot.
    /// </summary>
    private static ScheduledPlan ClonePlan(ScheduledPlan plan)
    {
        return new ScheduledPlan
        {
            Id = plan.Id,
            Type = plan.Type,
            Name = plan.Name,
            Enabled = plan.Enabled,
            Icon = plan.Icon,
            Color = plan.Color,
            CreatedAt = plan.CreatedAt,
            UpdatedAt = plan.UpdatedAt,
            Schedule = CopyJson(plan.Schedule),
            AgentPool = plan.AgentPool is null ? null : CopyJson(plan.AgentPool),
            Preflight = plan.Preflight is null ? null : CopyJson(plan.Preflight),
            Payload = plan.Payload,
            State = plan.State,
            NextRunAt = plan.NextRunAt,
            LastTriggeredResetAtUtc = plan.LastTriggeredResetAtUtc,
            PendingQuotaTrigger = plan.PendingQuotaTrigger,
            Exceptions = plan.Exceptions is null ? null : CopyJson(plan.Exceptions),
            Scope = plan.Scope,
            ProjectId = plan.ProjectId,
            DefinitionFilePath = plan.DefinitionFilePath,
        };
    }

    /// <summary>Round-trips a model value through its own serializer contract.</summary>
    private static T CopyJson<T>(T value)
        => JsonSerializer.Deserialize<T>(
               JsonSerializer.Serialize(value, ScheduledPlanJson.Options),
               ScheduledPlanJson.Options)!;

    /// <summary>One project's plans folder as last read.</summary>
    private sealed record ProjectSnapshot(
        string RootPath,
        string Signature,
        bool Readable,
        IReadOnlyList<ScheduledPlan> Plans,
        IReadOnlyList<ScheduledPlanDefinitionProblem> Problems);

    /// <summary>
    /// Everything one load pass produced: plans to act on, plan IDs whose input files must be kept,
    /// and projects that could not be read.
    /// </summary>
    private sealed record LoadedPlans(
        IReadOnlyList<ScheduledPlan> Plans,
        IReadOnlySet<string> KeepInputIds,
        IReadOnlySet<Guid> UnreadableProjectIds);
}
