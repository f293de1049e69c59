/*
 * Keeps a list of user-added skill folders and rebuilds their view from disk on every read. Only
 * the store's records, excluded folders and per-skill enabled flags persist between calls.
 * BuildSnapshot does the scan for all bases in stored order and gives each skill a status; slug
 * conflicts are settled against built-in skills and earlier bases. ListAsync and RescanAsync map
 * that snapshot to DTOs, and GetLaunchSnapshot and GetReadySkills give the launch path its view.
 * Add and excluded-folder changes write through the store and answer with a fresh rescan. The
 * store's unreadable exception becomes a user message instead of escaping.
 */
using System.Security.Cryptography;
using System.Text;
using CalsaBex.Application.Contracts.Dto;
using Microsoft.Extensions.Logging;
using TallaTia.Libs.Skills.Discovery;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace CalsaBex.Application.Services;

/// <summary>
/// Manages the user-added skill bases (folders of skills outside the built-in catalog): adds, rescans and removes
/// them, keeps their excluded folders and per-skill enablement in <see cref="IUserSkillBaseStore"/>, and tells the
/// launch path which of their skills are ready to hand to an agent CLI.
/// </summary>
public sealed class UserSkillBaseService : IUserSkillBaseService
{
    /// <summary>
    /// These codes go into ProblemCodes and are turned into text by ProblemMessage; any other code
    /// is shown as the code itself.
    /// </summary>
    internal const string ProblemNotLoadable = "skill-not-loadable";
    internal const string ProblemBuiltInConflict = "built-in-conflict";
    internal const string ProblemDuplicateSlug = "duplicate-slug";
    /// <summary>
    /// Any non-null StatusReason on a scanned base makes it unavailable, and its skills are then
    /// left out of GetReadySkills.
    /// </summary>
    internal const string ReasonFolderMissing = "folder-missing";
    internal const string ReasonFolderUnreadable = "folder-unreadable";

    private const string MessageBaseNotFound = "The skills base was not found.";
    private const string MessageUnreadable = "The skill base settings file cannot be read, so nothing was changed.";

    /// <summary>
    /// Unknown front matter keys are ignored, so only name and description matter to the reader.
    /// </summary>
    private static readonly IDeserializer FrontMatterReader = new DeserializerBuilder().IgnoreUnmatchedProperties().Build();

    private readonly IUserSkillBaseStore _store;
    private readonly ISkillBaseScanner _scanner;
    private readonly IBuiltInSkillCatalog _builtInSkillCatalog;
    private readonly ILogger<UserSkillBaseService> _logger;

    public UserSkillBaseService(
        IUserSkillBaseStore store,
        ISkillBaseScanner scanner,
        IBuiltInSkillCatalog builtInSkillCatalog,
        ILogger<UserSkillBaseService> logger)
    {
        _store = store;
        _scanner = scanner;
        _builtInSkillCatalog = builtInSkillCatalog;
        _logger = logger;
    }

    /// <summary>
    /// True when <paramref name="path"/> is <paramref name="root"/> itself or lies below it, compared on full paths
    /// so ".." segments cannot step outside.
    /// </summary>
    public static bool IsSameOrInside(string path, string root)
    {
        // Both paths are made absolute first, so ".." segments are resolved before comparing. With
        // root "/s", "/s/a/../b" gives "b" and is inside, while "/s/../t" gives "../t" and "/sx"
        // gives "../sx", both outside. A rooted result means GetRelativePath found no common root,
        // as across drives.
        var fullRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root));
        var relative = Path.GetRelativePath(fullRoot, Path.GetFullPath(path));
        return relative == "."
            || (relative != ".."
                && !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
                && !Path.IsPathRooted(relative));
    }

    /// <summary>
    /// Every call loads the settings and scans all base folders from disk again; nothing is cached.
    /// </summary>
    public async Task<UserSkillBaseListResultDto> ListAsync(CancellationToken cancellationToken = default)
    {
        var settings = await _store.LoadAsync(cancellationToken);
        var snapshot = BuildSnapshot(settings, cancellationToken);
        return new UserSkillBaseListResultDto
        {
            Succeeded = true,
            Bases = snapshot.Select(entry => ToDto(entry)).ToList()
        };
    }

    public async Task<UserSkillBaseResultDto> AddAsync(
        AddUserSkillBaseRequestDto request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var rawPath = request.Path?.Trim();
        // Relative paths are refused, so nothing is resolved against the process working
        // directory.
        if (string.IsNullOrEmpty(rawPath) || !Path.IsPathFullyQualified(rawPath))
        {
            return BaseFailure("Choose a folder by its full path.");
        }

        // The stored path is absolute with no trailing separator, which keeps the overlap checks
        // and later prefix comparisons consistent.
        var fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(rawPath));
        if (!Directory.Exists(fullPath))
        {
            return BaseFailure("The folder does not exist.");
        }

        var settings = await _store.LoadAsync(cancellationToken);
        // Overlap is refused both ways, so no folder belongs to two bases. With a base at "/s",
        // adding "/s/team" or "/" is refused.
        if (settings.Bases.Any(existing => IsSameOrInside(fullPath, existing.Path) || IsSameOrInside(existing.Path, fullPath)))
        {
            return BaseFailure("This folder is already covered by another skills base.");
        }

        // Without a label, the last folder name is used; for "/home/u/skills" that is "skills".
        var label = string.IsNullOrWhiteSpace(request.Label) ? Path.GetFileName(fullPath) : request.Label.Trim();
        var record = new UserSkillBaseRecord(Guid.NewGuid().ToString("N"), fullPath, label, DateTimeOffset.UtcNow);
        try
        {
            await _store.AddBaseAsync(record, cancellationToken);
        }
        catch (UserSkillBaseStoreUnreadableException)
        {
            return BaseFailure(MessageUnreadable);
        }

        // The answer comes from a fresh load and scan, so it shows the skills found right after
        // adding.
        return await RescanAsync(record.Id, cancellationToken);
    }

    public async Task<UserSkillBaseResultDto> RescanAsync(string baseId, CancellationToken cancellationToken = default)
    {
        var settings = await _store.LoadAsync(cancellationToken);
        // All bases are scanned, not just this one, because a skill's conflict status depends on
        // the built-ins and on bases stored before it. Nothing is written here.
        var entry = BuildSnapshot(settings, cancellationToken)
            .FirstOrDefault(candidate => string.Equals(candidate.Record.Id, baseId, StringComparison.Ordinal));
        return entry is null
            ? BaseFailure(MessageBaseNotFound)
            : new UserSkillBaseResultDto { Succeeded = true, Base = ToDto(entry) };
    }

    public async Task<RemoveUserSkillBaseResultDto> RemoveAsync(string baseId, CancellationToken cancellationToken = default)
    {
        try
        {
            // A false from the store is reported as not found; no rescan follows a removal.
            var removed = await _store.RemoveBaseAsync(baseId, cancellationToken);
            return new RemoveUserSkillBaseResultDto
            {
                Succeeded = removed,
                UserMessage = removed ? null : MessageBaseNotFound,
                BaseId = baseId
            };
        }
        catch (UserSkillBaseStoreUnreadableException)
        {
            return new RemoveUserSkillBaseResultDto { Succeeded = false, UserMessage = MessageUnreadable, BaseId = baseId };
        }
    }

    public async Task<UserSkillBaseResultDto> SetExcludedFoldersAsync(
        SetUserSkillBaseExcludedFoldersRequestDto request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var settings = await _store.LoadAsync(cancellationToken);
        var record = settings.Bases.FirstOrDefault(candidate => string.Equals(candidate.Id, request.BaseId, StringComparison.Ordinal));
        if (record is null)
        {
            return BaseFailure(MessageBaseNotFound);
        }

        // Folders are kept relative to the base, with forward slashes; a folder outside the base is refused.
        var folders = new List<string>();
        // A null or all-blank list stores an empty list, which clears every exclusion.
        foreach (var folder in request.Folders ?? [])
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                continue;
            }

            // Each folder is resolved against the base; an absolute folder replaces the base in
            // Path.Combine and is then checked like any other.
            var full = Path.GetFullPath(Path.Combine(record.Path, folder.Trim()));
            // Both a folder outside the base and the base root itself are refused. With base "/s",
            // "../x" and "." are refused, while "a/b/" is kept.
            if (!IsSameOrInside(full, record.Path) || string.Equals(Path.TrimEndingDirectorySeparator(full), Path.TrimEndingDirectorySeparator(Path.GetFullPath(record.Path)), StringComparison.Ordinal))
            {
                return BaseFailure($"The folder '{folder.Trim()}' is not inside this skills base.");
            }

            // Stored with forward slashes and de-duplicated ordinally, so "a/b" given twice is
            // saved once.
            var relative = Path.GetRelativePath(record.Path, full).Replace(Path.DirectorySeparatorChar, '/');
            if (!folders.Contains(relative, StringComparer.Ordinal))
            {
                folders.Add(relative);
            }
        }

        try
        {
            // A false return means the store did not find the record, so it is reported as not
            // found.
            if (!await _store.SetExcludedFoldersAsync(record.Id, folders, cancellationToken))
            {
                return BaseFailure(MessageBaseNotFound);
            }
        }
        catch (UserSkillBaseStoreUnreadableException)
        {
            return BaseFailure(MessageUnreadable);
        }

        return await RescanAsync(record.Id, cancellationToken);
    }

    public async Task<SetUserSkillEnabledResultDto> SetEnabledAsync(
        SetUserSkillEnabledRequestDto request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var result = new SetUserSkillEnabledResultDto { BaseId = request.BaseId, SkillSlug = request.SkillSlug, Enabled = request.Enabled };
        var settings = await _store.LoadAsync(cancellationToken);
        // Only the base id is checked; the slug is not compared with the scanned skills, so a
        // state can be stored for a skill that is not there yet.
        if (settings.Bases.All(candidate => !string.Equals(candidate.Id, request.BaseId, StringComparison.Ordinal)))
        {
            result.UserMessage = MessageBaseNotFound;
            return result;
        }

        if (string.IsNullOrWhiteSpace(request.SkillSlug))
        {
            result.UserMessage = "A skill name is required.";
            return result;
        }

        try
        {
            await _store.SetGlobalStateAsync(request.BaseId, request.SkillSlug.Trim(), request.Enabled, cancellationToken);
            result.Succeeded = true;
        }
        catch (UserSkillBaseStoreUnreadableException)
        {
            result.UserMessage = MessageUnreadable;
        }

        return result;
    }

    public UserSkillLaunchSnapshot GetLaunchSnapshot(CancellationToken cancellationToken = default)
    {
        // Uses the store's synchronous Load. A base counts as available exactly when the scan gave
        // it no status reason.
        var snapshot = BuildSnapshot(_store.Load(), cancellationToken);
        return new UserSkillLaunchSnapshot(snapshot.Select(entry => new UserSkillLaunchBaseState(
            entry.Record.Id,
            entry.Record.Label,
            entry.Record.Path,
            entry.StatusReason is null,
            entry.StatusReason,
            entry.Skills.Select(skill => skill.State).ToList())).ToList());
    }

    /// <summary>
    /// A skill is ready to launch only when its base is available, it is enabled, and its status is
    /// Ready. Invalid and conflicting skills never pass.
    /// </summary>
    public IReadOnlyList<UserSkillLaunchSkillState> GetReadySkills(CancellationToken cancellationToken = default)
        => GetLaunchSnapshot(cancellationToken).Bases
            .Where(baseState => baseState.Available)
            .SelectMany(baseState => baseState.Skills)
            .Where(skill => skill.GlobalEnabled && skill.Status == UserSkillStatuses.Ready)
            .ToList();

    private List<ScannedBase> BuildSnapshot(UserSkillBaseSettings settings, CancellationToken cancellationToken)
    {
        // A slug already taken by a built-in skill or by an earlier base is a conflict, so each slug launches once.
        var takenSlugs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var builtIn in _builtInSkillCatalog.GetSkills())
        {
            takenSlugs.TryAdd(builtIn.Slug, "built-in:" + builtIn.Slug);
        }

        var result = new List<ScannedBase>();
        foreach (var record in settings.Bases)
        {
            // Cancellation is checked once per base, between scans.
            cancellationToken.ThrowIfCancellationRequested();
            if (!Directory.Exists(record.Path))
            {
                // A missing folder gives an unavailable base with no skills, no truncation and no
                // scan issues.
                result.Add(new ScannedBase(record, ReasonFolderMissing, [], false, []));
                continue;
            }

            var outcome = _scanner.ScanWithIssues(record.Path, record.ExcludedFolders ?? [], cancellationToken);
            if (!outcome.Result.Succeeded)
            {
                // Only FolderNotFound maps to folder-missing; every other scan failure counts as
                // unreadable.
                var reason = outcome.Result.Failure == SkillFolderScanFailure.FolderNotFound ? ReasonFolderMissing : ReasonFolderUnreadable;
                result.Add(new ScannedBase(record, reason, [], false, outcome.Issues));
                continue;
            }

            var skills = new List<ScannedSkill>();
            foreach (var skill in outcome.Result.Skills)
            {
                var problems = new List<string>();
                string? conflictsWith = null;
                var status = UserSkillStatuses.Ready;
                // Invalid and conflicting skills do not claim their slug, so stored base order and
                // then scan order decide the winner. If bases A and B both hold "deploy", A's is
                // Ready. B's is a conflict with "A-id/deploy" and duplicate-slug. A user "Review"
                // beside a built-in "review" gets built-in-conflict.
                if (!skill.IsLoadable)
                {
                    status = UserSkillStatuses.Invalid;
                    problems.Add(ProblemNotLoadable);
                }
                else if (takenSlugs.TryGetValue(skill.Slug, out var owner))
                {
                    status = UserSkillStatuses.Conflict;
                    conflictsWith = owner;
                    problems.Add(owner.StartsWith("built-in:", StringComparison.Ordinal) ? ProblemBuiltInConflict : ProblemDuplicateSlug);
                }
                else
                {
                    takenSlugs[skill.Slug] = record.Id + "/" + skill.Slug;
                }

                // A skill with no stored state is enabled; only a stored false disables it. The
                // key uses the slug exactly as scanned.
                var enabled = !settings.GlobalStates.TryGetValue(record.Id + "/" + skill.Slug, out var stored) || stored;
                // Front matter is read even for invalid or conflicting skills. Its name falls back
                // to the slug when missing.
                var (name, description) = ReadFrontMatter(skill.Path);
                skills.Add(new ScannedSkill(
                    new UserSkillLaunchSkillState(
                        record.Id,
                        record.Label,
                        skill.Slug,
                        skill.Path,
                        ComputeFingerprint(skill.Path),
                        enabled,
                        status,
                        conflictsWith,
                        problems),
                    name ?? skill.Slug,
                    description));
            }

            result.Add(new ScannedBase(record, null, skills, outcome.Result.Truncated, outcome.Issues));
        }

        return result;
    }

    /// <summary>
    /// FailedSkills counts every non-Ready status, conflicts included, so TotalSkills always equals
    /// ReadySkills plus FailedSkills.
    /// </summary>
    private static UserSkillBaseDto ToDto(ScannedBase entry) => new()
    {
        Id = entry.Record.Id,
        Label = entry.Record.Label,
        Path = entry.Record.Path,
        Status = entry.StatusReason is null ? UserSkillBaseStatuses.Available : UserSkillBaseStatuses.Unavailable,
        StatusReason = entry.StatusReason,
        StatusMessage = entry.StatusReason switch
        {
            ReasonFolderMissing => "The folder of this skills base no longer exists.",
            ReasonFolderUnreadable => "The folder of this skills base cannot be read.",
            _ => null
        },
        Skills = entry.Skills.Select(skill => new UserSkillDto
        {
            Id = skill.State.BaseId + "/" + skill.State.Slug,
            Slug = skill.State.Slug,
            Name = skill.Name,
            Description = skill.Description,
            Enabled = skill.State.GlobalEnabled,
            Status = skill.State.Status,
            ConflictsWith = skill.State.ConflictsWith,
            Path = skill.State.SkillPath,
            Problems = skill.State.ProblemCodes.Select(code => new UserSkillProblemDto { Code = code, Message = ProblemMessage(code) }).ToList()
        }).ToList(),
        SkillsTruncated = entry.Truncated,
        ExcludedFolders = (entry.Record.ExcludedFolders ?? []).ToList(),
        TotalSkills = entry.Skills.Count,
        ReadySkills = entry.Skills.Count(skill => skill.State.Status == UserSkillStatuses.Ready),
        FailedSkills = entry.Skills.Count(skill => skill.State.Status != UserSkillStatuses.Ready),
        ScanIssues = entry.Issues.Select(issue => new UserSkillBaseScanIssueDto { Path = issue.Path, Code = issue.Code }).ToList()
    };

    private static string ProblemMessage(string code) => code switch
    {
        ProblemNotLoadable => "SKILL.md has no front matter with a name and a description.",
        ProblemBuiltInConflict => "A built-in skill already uses this name.",
        ProblemDuplicateSlug => "Another skills base already holds a skill with this name.",
        _ => code
    };

    private static UserSkillBaseResultDto BaseFailure(string message) => new() { Succeeded = false, UserMessage = message };

    /// <summary>Name and description from the SKILL.md front matter, or nulls when it cannot be read.</summary>
    private (string? Name, string? Description) ReadFrontMatter(string skillPath)
    {
        try
        {
            var lines = File.ReadLines(Path.Combine(skillPath, SkillFolderScanner.SkillFileName)).Take(200).ToList();
            if (lines.Count == 0 || lines[0].Trim() != "---")
            {
                return (null, null);
            }

            var end = lines.FindIndex(1, line => line.Trim() == "---");
            if (end < 0)
            {
                return (null, null);
            }

            // An empty block deserializes to null, which gives nulls. Values are taken with
            // ToString, whatever YAML type they parsed to.
            var fields = FrontMatterReader.Deserialize<Dictionary<string, object?>>(string.Join('\n', lines.Skip(1).Take(end - 1)));
            return (fields?.GetValueOrDefault("name")?.ToString(), fields?.GetValueOrDefault("description")?.ToString());
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or YamlException)
        {
            // Unreadable front matter leaves the skill listed under its slug with no description;
            // the path is only logged at debug level.
            _logger.LogDebug(exception, "The front matter of the skill at '{Path}' could not be read.", skillPath);
            return (null, null);
        }
    }

    /// <summary>
    /// Hash over every file's relative path, size and last write time, so an edited skill gets a new fingerprint.
    /// </summary>
    private static string ComputeFingerprint(string skillPath)
    {
        // Files are sorted ordinally, so the same folder always hashes the same. A change in any
        // relative path, size or last write time changes the hash. An edit that keeps both size
        // and time does not. The result is 64 lowercase hex characters.
        var builder = new StringBuilder();
        try
        {
            foreach (var file in Directory.EnumerateFiles(skillPath, "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
            {
                var info = new FileInfo(file);
                builder.Append(Path.GetRelativePath(skillPath, file).Replace(Path.DirectorySeparatorChar, '/'))
                    .Append('|').Append(info.Length)
                    .Append('|').Append(info.LastWriteTimeUtc.Ticks)
                    .Append('\n');
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // On failure the entries gathered so far plus this marker are hashed, so an unreadable
            // skill still gets a fingerprint.
            builder.Append("unreadable:").Append(skillPath);
        }

        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString()))).ToLowerInvariant();
    }

    /// <summary>
    /// Pairs the launch state with the display name and description that only the DTO mapping uses.
    /// </summary>
    private sealed record ScannedSkill(UserSkillLaunchSkillState State, string Name, string? Description);

    /// <summary>
    /// A non-null StatusReason goes with an empty skill list; truncation and issues come from the
    /// scanner as given.
    /// </summary>
    private sealed record ScannedBase(
        UserSkillBaseRecord Record,
        string? StatusReason,
        IReadOnlyList<ScannedSkill> Skills,
        bool Truncated,
        IReadOnlyList<SkillBaseScanIssue> Issues);
}
