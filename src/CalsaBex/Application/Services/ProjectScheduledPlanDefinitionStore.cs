/*
 * Keeps a project's scheduled plans as YAML files in one folder under the project root and maps
 * each file to a plan id and a scope. Create, replace and delete take a per-project semaphore,
 * write through a temporary file that is moved into place, take the plan's timestamps from the
 * file's last-write time, and then record a folder signature. Reading does not take the semaphore.
 * Instead of throwing, it reports stem clashes, bad file names, unreadable files and invalid plans
 * as problems, and returns them with the valid plans and the current signature. The signature
 * hashes each file's name, size and write time. A caller can compare GetSignatureAsync against
 * GetRecordedSignature to tell whether the folder changed since this store last wrote to it.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads and writes project-scoped scheduled plans that live as YAML files
/// under <c>&lt;projectRoot&gt;/.tallatia/plans/</c>.
///
/// <para>A plan's id is the project's N-format guid followed by the file name stem
/// (<c>{guidN}-{stem}</c>); the file's suffix — <c>.yaml</c> for team, <c>.user.yaml</c> for
/// personal — decides the plan's scope.</para>
/// </summary>
public sealed class ProjectScheduledPlanDefinitionStore : IProjectScheduledPlanDefinitionStore, ISingletonDependency
{
    /// <summary>
    /// Every personal file name also ends with this suffix, so personal must always be tested
    /// first.
    /// </summary>
    public const string TeamSuffix = ".yaml";
    public const string PersonalSuffix = ".user.yaml";
    public static readonly string[] FolderSegments = { ".tallatia", "plans" };

    /// <summary>
    /// Caps only stems derived from plan names; TryParsePlanId does not enforce it, so a hand-named
    /// file can carry a longer stem.
    /// </summary>
    private const int MaxStemLength = 48;
    /// <summary>
    /// Contains letters outside 0-9A-F, so it can never equal a computed hex hash.
    /// </summary>
    private const string UnreadableSignature = "unreadable";

    private static readonly TimeSpan ParseRetryDelay = TimeSpan.FromMilliseconds(250);
    /// <summary>
    /// Written plan files carry no byte-order mark.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false);

    /// <summary>
    /// Allows ASCII letters, digits and hyphens only, so no dot or path separator can reach
    /// Path.Combine; uppercase passes here even though StemFromName never produces it.
    /// </summary>
    private static readonly Regex StemPattern = new(
        "^[A-Za-z0-9-]+$", RegexOptions.CultureInvariant);

    /// <summary>
    /// One single-count semaphore per project, never removed, so writes to the same project in this
    /// singleton run one at a time.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, SemaphoreSlim> _gates = new();
    /// <summary>
    /// Last known signature per project, set after each write and by RecordSignature.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, string> _recordedSignatures = new();

    private ScheduledPlanValidator validator;
    private ILogger<ProjectScheduledPlanDefinitionStore> logger;

    public ProjectScheduledPlanDefinitionStore(
        ScheduledPlanValidator validator,
        ILogger<ProjectScheduledPlanDefinitionStore> logger)
    {
        this.validator = validator;
        this.logger = logger;
    }

    /// <summary>
    /// Absolute folder for a project's plan files, built from the project's declared root.
    /// A blank root is a caller error rather than a fall-back to the process working directory.
    /// </summary>
    public static string GetPlansFolderPath(string projectRoot)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(projectRoot);

        // For example, "/repo" becomes "/repo/.tallatia/plans" on Unix.
        return Path.Combine(projectRoot, Path.Combine(FolderSegments));
    }

    /// <summary>Public plan id for a project file: the project's N-format guid and its stem.</summary>
    public static string PlanIdFor(Guid projectId, string stem) => $"{projectId:N}-{stem}";

    /// <summary>
    /// Splits a public plan id back into its project guid and its name stem. The stem must match
    /// the file-safe pattern, which also keeps a parsed stem safe to join into a path.
    /// </summary>
    public static bool TryParsePlanId(string planId, out Guid projectId, out string stem)
    {
        projectId = Guid.Empty;
        stem = string.Empty;

        // The id needs 32 guid characters, a hyphen at index 32 and at least one stem character,
        // so the length must exceed 33; "…(32 hex)-nightly" yields stem "nightly".
        if (string.IsNullOrEmpty(planId) || planId.Length <= 32 + 1 || planId[32] != '-')
        {
            return false;
        }

        // The "N" format accepts exactly 32 hex digits with no hyphens or braces.
        if (!Guid.TryParseExact(planId.AsSpan(0, 32), "N", out projectId))
        {
            return false;
        }

        stem = planId[33..];

        return StemPattern.IsMatch(stem);
    }

    public Task<ProjectScheduledPlanDefinitionRead> ReadAsync(
        Guid projectId,
        string projectRoot,
        CancellationToken cancellationToken = default)
    {
        // Runs without the project gate; a missing folder gives an empty, successful read.
        return ReadFolderAsync(projectId, GetPlansFolderPath(projectRoot), cancellationToken);
    }

    public async Task<ScheduledPlan> CreateAsync(
        Guid projectId,
        string projectRoot,
        ScheduledPlan plan,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        // Rejects a bad scope before any lock is taken or any file is touched.
        ValidateScope(plan.Scope);

        var gate = GetGate(projectId);
        // If cancellation fires while waiting, the exception is thrown before the try, so a gate
        // that was never acquired is not released.
        await gate.WaitAsync(cancellationToken);

        try
        {
            var folder = GetPlansFolderPath(projectRoot);
            Directory.CreateDirectory(folder);

            // The stem is chosen and written under the same gate, so two creates in one project on
            // this instance cannot claim the same stem.
            var stem = AllocateStem(folder, plan.Name);

            // These assignments overwrite any id, project or path the caller supplied.
            plan.ProjectId = projectId;
            plan.Id = PlanIdFor(projectId, stem);
            plan.DefinitionFilePath = Path.Combine(folder, FileNameFor(stem, plan.Scope));

            await WriteAtomicallyAsync(
                plan.DefinitionFilePath,
                ScheduledPlanYamlMapper.Serialize(plan),
                cancellationToken);

            // Timestamps come from the file system after the write, so they match what a later
            // read reports.
            StampFromFile(plan);
            // Recording the new signature keeps this store's own write from looking like an
            // outside change.
            RecordCurrentSignature(projectId, folder);

            return plan;
        }
        finally
        {
            gate.Release();
        }
    }

    public async Task<ScheduledPlan?> ReplaceAsync(
        Guid projectId,
        string projectRoot,
        ScheduledPlan plan,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ValidateScope(plan.Scope);

        // An id that fails to parse or belongs to another project is treated as not found.
        if (!TryParsePlanId(plan.Id, out var ownerId, out var stem) || ownerId != projectId)
        {
            return null;
        }

        var gate = GetGate(projectId);
        await gate.WaitAsync(cancellationToken);

        try
        {
            var folder = GetPlansFolderPath(projectRoot);
            // The path depends on plan.Scope. A replace that switches scope looks for the other
            // suffix's file, so it returns null when only the old-scope file exists.
            var path = Path.Combine(folder, FileNameFor(stem, plan.Scope));

            if (!File.Exists(path))
            {
                return null;
            }

            plan.ProjectId = projectId;
            plan.DefinitionFilePath = path;

            await WriteAtomicallyAsync(
                path,
                ScheduledPlanYamlMapper.Serialize(plan),
                cancellationToken);

            StampFromFile(plan);
            RecordCurrentSignature(projectId, folder);

            return plan;
        }
        finally
        {
            gate.Release();
        }
    }

    public async Task<bool> DeleteAsync(
        Guid projectId,
        string projectRoot,
        string planId,
        CancellationToken cancellationToken = default)
    {
        if (!TryParsePlanId(planId, out var ownerId, out var stem) || ownerId != projectId)
        {
            return false;
        }

        var gate = GetGate(projectId);
        await gate.WaitAsync(cancellationToken);

        try
        {
            var folder = GetPlansFolderPath(projectRoot);
            // Both suffixes are checked because the id does not carry the scope.
            var teamPath = Path.Combine(folder, stem + TeamSuffix);
            var personalPath = Path.Combine(folder, stem + PersonalSuffix);

            var teamExists = File.Exists(teamPath);
            var personalExists = File.Exists(personalPath);

            // Neither file, or a duplicate stem in both scopes, is not a single plan to delete.
            if (teamExists == personalExists)
            {
                return false;
            }

            // Exactly one of the two files exists at this point.
            File.Delete(teamExists ? teamPath : personalPath);

            // Refreshed after the delete as well, so removing a file is also recognized as this
            // store's own change.
            RecordCurrentSignature(projectId, folder);

            return true;
        }
        finally
        {
            gate.Release();
        }
    }

    public Task<string> GetSignatureAsync(
        string projectRoot,
        CancellationToken cancellationToken = default)
    {
        var folder = GetPlansFolderPath(projectRoot);

        // A missing folder, an empty folder and a folder without YAML files all yield the same
        // signature.
        if (!Directory.Exists(folder))
        {
            return Task.FromResult(EmptySignature);
        }

        try
        {
            return Task.FromResult(ComputeSignature(ListCandidates(folder)));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Unlike ReadFolderAsync, this path returns the marker without logging.
            return Task.FromResult(UnreadableSignature);
        }
    }

    /// <summary>
    /// Recomputed on each access; it is the hash of an empty string.
    /// </summary>
    public string EmptySignature => ComputeSignature(Array.Empty<DefinitionCandidate>());

    /// <summary>
    /// Null when nothing has been recorded for the project.
    /// </summary>
    public string? GetRecordedSignature(Guid projectId) =>
        this._recordedSignatures.TryGetValue(projectId, out var signature) ? signature : null;

    public void RecordSignature(Guid projectId, string signature)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(signature);
        // Overwrites any earlier value for the project.
        _recordedSignatures[projectId] = signature;
    }

    private async Task<ProjectScheduledPlanDefinitionRead> ReadFolderAsync(
        Guid projectId,
        string folder,
        CancellationToken cancellationToken)
    {
        if (!Directory.Exists(folder))
        {
            // A missing folder counts as readable with no plans, not as an error.
            return new ProjectScheduledPlanDefinitionRead(
                true,
                ComputeSignature(Array.Empty<DefinitionCandidate>()),
                Array.Empty<ScheduledPlan>(),
                Array.Empty<ScheduledPlanDefinitionProblem>());
        }

        IReadOnlyList<DefinitionCandidate> candidates;

        try
        {
            candidates = ListCandidates(folder);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            logger.LogWarning(ex, "Scheduled plans folder '{Folder}' cannot be read.", folder);

            // The first argument false marks the read as failed, together with a single
            // folder-level problem.
            return new ProjectScheduledPlanDefinitionRead(
                false,
                UnreadableSignature,
                Array.Empty<ScheduledPlan>(),
                new ScheduledPlanDefinitionProblem[]
                {
                    new(folder, "The plans folder cannot be read: " + ex.Message),
                });
        }

        // Taken from the listing before any file is parsed, so an edit made during the read makes
        // the next signature differ.
        var signature = ComputeSignature(candidates);
        var problems = new List<ScheduledPlanDefinitionProblem>();
        var plans = new List<ScheduledPlan>();

        // A personal/team duplicate stem cannot be told apart, so neither file is read until
        // one of them renames.
        var conflictGroups = candidates
            .GroupBy(candidate => candidate.Stem, StringComparer.OrdinalIgnoreCase)
            .Where(group => group.Count() > 1)
            .ToList();

        var conflicted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var group in conflictGroups)
        {
            conflicted.Add(group.Key);

            // Ordinal order puts "'nightly.user.yaml' and 'nightly.yaml'" in that order, because
            // 'u' sorts before 'y'.
            var fileNames = string.Join(
                " and ",
                group.OrderBy(candidate => candidate.FileName, StringComparer.Ordinal)
                    .Select(candidate => "'" + candidate.FileName + "'"));

            problems.Add(new ScheduledPlanDefinitionProblem(
                group.First().FilePath,
                $"Files {fileNames} share the stem '{group.Key}'. Neither is read as a plan; rename one of them."));
        }

        // Ordering by file name keeps the order of plans and problems stable from one read to the
        // next.
        var readable = candidates
            .Where(candidate => !conflicted.Contains(candidate.Stem))
            .OrderBy(candidate => candidate.FileName, StringComparer.Ordinal);

        foreach (var candidate in readable)
        {
            // For example, "my plan.yaml" or "a.b.yaml" gives a stem with a space or a dot, and
            // the file is rejected.
            if (!StemPattern.IsMatch(candidate.Stem))
            {
                problems.Add(new ScheduledPlanDefinitionProblem(
                    candidate.FilePath,
                    "The file name may use only letters, digits and hyphens before its suffix. "
                    + $"The file is not read as a plan."));
                continue;
            }

            var (definition, error, missing) = await ReadDefinitionAsync(candidate.FilePath, cancellationToken);

            // A file that vanished between listing and reading is skipped without a problem.
            if (missing)
            {
                continue;
            }

            if (error is not null)
            {
                problems.Add(new ScheduledPlanDefinitionProblem(candidate.FilePath, error));
                continue;
            }

            var plan = await ToValidatedPlanAsync(
                projectId,
                candidate,
                definition!,
                problems,
                cancellationToken);

            if (plan is not null)
            {
                plans.Add(plan);
            }
        }

        return new ProjectScheduledPlanDefinitionRead(true, signature, plans, problems);
    }

    /// <summary>
    /// Validates one candidate. A file whose payload names another project is foreign content
    /// and not read as a plan.
    /// </summary>
    private async Task<ScheduledPlan?> ToValidatedPlanAsync(
        Guid projectId,
        DefinitionCandidate candidate,
        ScheduledPlanDefinition definition,
        List<ScheduledPlanDefinitionProblem> problems,
        CancellationToken cancellationToken)
    {
        var payload = definition.Payload;

        // Only object payloads are checked for project identity; any other kind passes through
        // unchanged.
        if (payload.ValueKind == JsonValueKind.Object)
        {
            if (!payload.TryGetProperty("projectId", out var declared)
                || declared.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
            {
                // The project folder is authoritative for identity.
                payload = WithProjectId(payload, projectId);
            }
            else if (declared.ValueKind != JsonValueKind.String
                     || !Guid.TryParse(declared.GetString(), out var declaredId)
                     || declaredId != projectId)
            {
                problems.Add(new ScheduledPlanDefinitionProblem(
                    candidate.FilePath,
                    "The plan inputs name another project than the one whose plans folder holds this file. "
                    + "The file is not read as a plan."));
                return null;
            }
        }

        // The file's own last-write time stands for both creation and update.
        var changedAt = File.GetLastWriteTimeUtc(candidate.FilePath);

        var plan = new ScheduledPlan
        {
            Id = PlanIdFor(projectId, candidate.Stem),
            Type = definition.Type,
            Name = definition.Name,
            Enabled = definition.Enabled,

            Icon = ScheduledPlanAppearance.IsIconShape(definition.Icon)
                ? ScheduledPlanAppearance.Normalize(definition.Icon)
                : null,
            Color = ScheduledPlanAppearance.IsColorShape(definition.Color)
                ? ScheduledPlanAppearance.Normalize(definition.Color)
                : null,

            CreatedAt = new DateTimeOffset(changedAt, TimeSpan.Zero),
            UpdatedAt = new DateTimeOffset(changedAt, TimeSpan.Zero),

            Schedule = definition.Schedule,
            AgentPool = definition.AgentPool,
            Preflight = definition.Preflight,
            Payload = payload,
            Exceptions = definition.Exceptions,

            Scope = candidate.Scope,
            ProjectId = projectId,
            DefinitionFilePath = candidate.FilePath,
        };

        // Any validation error drops the whole plan.
        var errors = await validator.ValidateAsync(plan, DateTimeOffset.MinValue, cancellationToken);

        if (errors.Count == 0)
        {
            return plan;
        }

        // For example, two errors become "Schedule: required; Name: too long".
        var summary = string.Join("; ", errors.Select(error => error.Field + ": " + error.Message));

        problems.Add(new ScheduledPlanDefinitionProblem(
            candidate.FilePath,
            "The plan is not valid and is not read. " + summary));

        return null;
    }

    private static JsonElement WithProjectId(JsonElement payload, Guid projectId)
    {
        // JsonElement is read-only, so the payload is round-tripped through a mutable JsonNode.
        var node = JsonNode.Parse(payload.GetRawText())!.AsObject();
        // The "D" format writes the hyphenated lowercase form.
        node["projectId"] = projectId.ToString("D");

        using var document = JsonDocument.Parse(node.ToJsonString());

        // Cloning lets the element outlive the disposed document.
        return document.RootElement.Clone();
    }

    /// <summary>
    /// Reads one definition file with a single bounded retry around a read or parse failure, so
    /// a hand edit caught mid-write can still be read on the second attempt.
    /// </summary>
    private async Task<(ScheduledPlanDefinition? definition, string? error, bool missing)> ReadDefinitionAsync(
        string path,
        CancellationToken cancellationToken)
    {
        string? error = null;

        // There are at most two attempts, and the delay runs only after the first failure.
        for (var attempt = 1; attempt <= 2; attempt++)
        {
            try
            {
                var text = await File.ReadAllTextAsync(path, Encoding.UTF8, cancellationToken);
                return (ScheduledPlanYamlMapper.Deserialize(text), null, false);
            }
            catch (FileNotFoundException)
            {
                // A missing file returns at once without a retry and is marked as missing rather
                // than as an error.
                return (null, null, true);
            }
            catch (Exception ex) when (ex is FormatException or IOException or UnauthorizedAccessException)
            {
                // A success on the second attempt discards this message; otherwise the second
                // failure's message is returned.
                error = "The file cannot be read as a plan: " + ex.Message;

                if (attempt == 1)
                {
                    await Task.Delay(ParseRetryDelay, cancellationToken);
                }
            }
        }

        return (null, error, false);
    }

    private static List<DefinitionCandidate> ListCandidates(string folder)
    {
        var candidates = new List<DefinitionCandidate>();

        // Only the top level is listed. EndsWith is ordinal and case-sensitive, so "plan.YAML" and
        // other suffixes are ignored.
        foreach (var path in Directory.EnumerateFiles(folder, "*", SearchOption.TopDirectoryOnly))
        {
            var name = Path.GetFileName(path);

            // The longer personal suffix is checked first: every personal file also ends with
            // ".yaml", so the order is what makes the scope decision.
            if (name.EndsWith(PersonalSuffix, StringComparison.Ordinal))
            {
                candidates.Add(new DefinitionCandidate(
                    name, path, "personal", name[..^PersonalSuffix.Length]));
            }
            else if (name.EndsWith(TeamSuffix, StringComparison.Ordinal))
            {
                candidates.Add(new DefinitionCandidate(
                    name, path, "team", name[..^TeamSuffix.Length]));
            }
        }

        return candidates;
    }

    /// <summary>
    /// SHA-256 over each candidate's file name, length and last-write ticks, ordered ordinally
    /// by file name.
    /// </summary>
    private static string ComputeSignature(IEnumerable<DefinitionCandidate> candidates)
    {
        var builder = new StringBuilder();

        // Sorting makes the hash independent of the order in which files are enumerated.
        foreach (var candidate in candidates.OrderBy(candidate => candidate.FileName, StringComparer.Ordinal))
        {
            var file = new FileInfo(candidate.FilePath);

            // Each file adds a line such as "nightly.yaml|512|<ticks>"; a file deleted after
            // listing contributes -1 for both values.
            builder.Append(candidate.FileName).Append('|')
                .Append(file.Exists ? file.Length : -1L).Append('|')
                .Append(file.Exists ? file.LastWriteTimeUtc.Ticks : -1L).Append('\n');
        }

        // The result is 64 uppercase hex characters.
        return Convert.ToHexString(
            System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString())));
    }

    private void RecordCurrentSignature(Guid projectId, string folder)
    {
        RecordSignature(
            projectId,
            ComputeSignature(Directory.Exists(folder) ? ListCandidates(folder) : new List<DefinitionCandidate>()));
    }

    /// <summary>
    /// Picks a stem no file in the folder uses, in team or personal scope: the name's
    /// lowercase latin-plus-hyphen form, suffixed with a number to keep it unique, else an
    /// 8-character random token.
    /// </summary>
    private static string AllocateStem(string folder, string name)
    {
        // Stems of both scopes are taken, compared without case, including stems that fail the
        // pattern.
        var taken = ListCandidates(folder).Select(candidate => candidate.Stem)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var transliterated = StemFromName(name);

        if (transliterated is null)
        {
            return UniqueToken(taken);
        }

        if (!taken.Contains(transliterated))
        {
            return transliterated;
        }

        // "Nightly Build" gives "nightly-build" if free, else "nightly-build-2" up to
        // "nightly-build-999"; the suffix can push a stem past 48 characters.
        for (var suffix = 2; suffix < 1000; suffix++)
        {
            var candidate = $"{transliterated}-{suffix}";

            if (!taken.Contains(candidate))
            {
                return candidate;
            }
        }

        // Used only after all 998 numbered forms are taken.
        return UniqueToken(taken);
    }

    private static string UniqueToken(HashSet<string> taken)
    {
        string token;

        do
        {
            // Eight lowercase hex characters, which always match StemPattern.
            token = Guid.NewGuid().ToString("N")[..8];
        }
        while (taken.Contains(token));

        return token;
    }

    /// <summary>
    /// Lowercase latin letters and digits with each non-alphanumeric run collapsed to one
    /// hyphen and no leading or trailing hyphen; null when nothing remains.
    /// </summary>
    internal static string? StemFromName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        // "Nightly Build #2" gives "nightly-build-2". Non-ASCII letters count as separators, so
        // "Café Run" gives "caf-run".
        var stem = Regex.Replace(name.ToLowerInvariant(), @"[^a-z0-9]+", "-").Trim('-');

        if (stem.Length > MaxStemLength)
        {
            // Trimming after the cut keeps a hyphen at position 48 from ending the stem.
            stem = stem[..MaxStemLength].TrimEnd('-');
        }

        // A name such as "!!!" becomes "-", then an empty string after trimming, and so null.
        return stem.Length == 0 ? null : stem;
    }

    private static string FileNameFor(string stem, string scope) =>
        scope == "personal" ? stem + PersonalSuffix : stem + TeamSuffix;

    /// <summary>
    /// Writes to a temporary file and moves it over the target, so a reader never observes
    /// a torn file.
    /// </summary>
    private static async Task WriteAtomicallyAsync(string path, string text, CancellationToken cancellationToken)
    {
        // The temporary file sits next to the target, so the move stays on one volume, and its
        // ".tmp" ending keeps ListCandidates from picking it up.
        var temporary = $"{path}.{Guid.NewGuid():N}.tmp";

        try
        {
            await File.WriteAllTextAsync(temporary, text, Utf8NoBom, cancellationToken);
            // Overwriting replaces the existing plan file in a single move.
            File.Move(temporary, path, overwrite: true);
        }
        finally
        {
            // This cleans up after a failed or cancelled write; after a successful move the
            // temporary file no longer exists.
            if (File.Exists(temporary))
            {
                File.Delete(temporary);
            }
        }
    }

    /// <summary>
    /// Under a race GetOrAdd may build an extra semaphore, but only one is stored and returned for
    /// each project.
    /// </summary>
    private SemaphoreSlim GetGate(Guid projectId) => _gates.GetOrAdd(projectId, _ => new SemaphoreSlim(1, 1));

    private static void StampFromFile(ScheduledPlan plan)
    {
        // CreatedAt and UpdatedAt are both the current write time, so the earlier creation time is
        // not kept.
        var version = new DateTimeOffset(File.GetLastWriteTimeUtc(plan.DefinitionFilePath), TimeSpan.Zero);
        plan.CreatedAt = version;
        plan.UpdatedAt = version;
    }

    private static void ValidateScope(string scope)
    {
        // The comparison is ordinal, so "Team" is rejected.
        if (scope != "team" && scope != "personal")
        {
            throw new ArgumentException("Scope must be 'team' or 'personal'.", nameof(scope));
        }
    }

    /// <summary>
    /// Stem is the file name without its suffix; Scope is "team" or "personal" as chosen by the
    /// suffix.
    /// </summary>
    private sealed record DefinitionCandidate(string FileName, string FilePath, string Scope, string Stem);
}
