/*
 * Finds skill folders under a base folder. It runs the wrapped scanner on the base itself, then
 * walks the subfolders breadth-first looking for folders that directly contain a SKILL.md file.
 * When a folder below the base has such a child, the wrapped scanner runs on that folder to
 * produce its skill entries, and the walk never descends into a skill folder. Limits on depth,
 * folders visited, skills returned and issues reported set a truncated flag instead of failing.
 * Folders that cannot be listed are reported as issues with root-relative paths. Results are
 * ordered by relative path, then by slug.
 */
using TallaTia.Libs.Skills.Discovery;

namespace CalsaBex.Application.Services;

/// <summary>
/// Decorator over the TallaTia folder scanner: delegates the immediate-folder scan, then recursively
/// scans unmatched candidate folders to collect nested <c>SKILL.md</c> skill folders.
/// </summary>
public sealed class RecursiveSkillFolderScanner : ISkillFolderScanner, ISkillBaseScanner
{
    /// <summary>
    /// Immediate-folder scanner, called once for the base and once for each deeper folder that has
    /// skill children.
    /// </summary>
    private readonly ISkillFolderScanner _inner;

    /// <summary>
    /// Depth counts folder levels below the base. MaxFolders counts dequeued folders, including the
    /// root. MaxSkills and MaxScanIssues cap the final sorted lists.
    /// </summary>
    internal const int MaxDepth = 6;
    internal const int MaxFolders = 2000;
    internal const int MaxSkills = 200;
    internal const int MaxScanIssues = 50;

    /// <summary>
    /// Matched without regard to case through ExcludedNames. A folder with one of these names still
    /// counts as a skill if it holds SKILL.md, but it is never enqueued for further walking.
    /// </summary>
    internal static readonly IReadOnlyList<string> ExcludedFolderNames =
    [
        "node_modules",
        "bower_components",
        "__pycache__",
        "venv",
        "site-packages",
        "dist",
        "build",
        "target",
        "bin",
        "obj",
        "coverage"
    ];

    private static readonly HashSet<string> ExcludedNames =
        new(ExcludedFolderNames, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// IgnoreInaccessible is false, so permission errors throw and reach the catch blocks, which
    /// return null or false. No attributes are skipped here; dot-named folders are filtered
    /// separately during the walk.
    /// </summary>
    private static readonly EnumerationOptions StrictEnumeration = new()
    {
        IgnoreInaccessible = false,
        RecurseSubdirectories = false,
        ReturnSpecialDirectories = false,
        AttributesToSkip = FileAttributes.None
    };

    private const string SkillFileName = "SKILL.md";

    public RecursiveSkillFolderScanner(ISkillFolderScanner inner)
    {
        _inner = inner;
    }

    /// <inheritdoc />
    public SkillFolderScanResult Scan(string folderPath, CancellationToken cancellationToken = default)
        => Scan(folderPath, Array.Empty<string>(), cancellationToken);

    /// <summary>
    /// Scans <paramref name="baseFolder"/> and all nested subdirectories for <c>SKILL.md</c> skill folders.
    /// Skips folders under any path contained in <paramref name="excludedFolders"/> (immediate-child and
    /// nested skip), dot/link/system-excluded segments, traversal-exhausted subtrees, and unreadable paths.
    /// </summary>
    public SkillFolderScanResult Scan(
        string baseFolder,
        IReadOnlyCollection<string> excludedFolders,
        CancellationToken cancellationToken = default)
        => ScanWithIssues(baseFolder, excludedFolders, cancellationToken).Result;

    /// <summary>
    /// <see cref="Scan(string,IReadOnlyCollection{string},CancellationToken)"/> plus a bounded, persisted-path-only list of
    /// issues: folders that could not be safely enumerated. Exhausted/excluded/non-recursed subtrees do not count.
    /// </summary>
    public SkillBaseScanOutcome ScanWithIssues(
        string baseFolder,
        IReadOnlyCollection<string> excludedFolders,
        CancellationToken cancellationToken = default)
    {
        // Arguments and cancellation are checked before any file system access.
        ArgumentException.ThrowIfNullOrWhiteSpace(baseFolder);
        ArgumentNullException.ThrowIfNull(excludedFolders);
        cancellationToken.ThrowIfCancellationRequested();

        // If the immediate scan fails, its result is returned unchanged with no issues and no
        // recursion.
        var immediate = _inner.Scan(baseFolder, cancellationToken);
        if (!immediate.Succeeded)
        {
            return new SkillBaseScanOutcome(immediate, Array.Empty<SkillBaseScanIssue>());
        }

        // The full root path anchors both how exclusions are resolved and the relative keys used
        // for sorting and issues.
        var rootFullPath = Path.GetFullPath(baseFolder);
        var excluded = ResolveExcludedFolders(rootFullPath, excludedFolders);

        // Skills from the immediate scan are filtered by the exclusions just like nested ones.
        var accepted = new List<DiscoveredSkill>(
            immediate.Skills.Where(skill => !IsExcluded(skill.Path, excluded)));
        var truncated = immediate.Truncated;

        // Breadth-first queue of (folder, depth) pairs, starting with the root at depth 0.
        var queue = new Queue<(string Folder, int Depth)>();
        queue.Enqueue((rootFullPath, 0));
        var visited = 0;
        var issues = new List<SkillBaseScanIssue>();

        while (queue.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var (folder, depth) = queue.Dequeue();
            // The counter is incremented before the check, so the 2001st dequeue sets truncated
            // and ends the walk. Anything still queued is dropped.
            if (++visited > MaxFolders)
            {
                truncated = true;
                break;
            }

            var children = ListChildFolders(folder);
            // Null means the folder could not be enumerated. It gets an issue entry, and its
            // subtree is not walked.
            if (children is null)
            {
                // Frontier folder that cannot be enumerated: safe partial results, visible issue.
                issues.Add(UnreadableIssue(rootFullPath, folder));
                continue;
            }

            var childSkill = false;
            foreach (var child in children)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var name = Path.GetFileName(child);
                // Dot-named folders, links and explicitly excluded paths are skipped silently and
                // do not mark the result truncated.
                if (name.StartsWith('.') || IsLink(child) || IsExcluded(child, excluded))
                {
                    continue;
                }

                // Children of a depth-6 folder would sit at depth 7, so they are skipped and mark
                // the result truncated. Depth-6 folders are still listed, but none of their
                // children are checked or walked.
                if (depth + 1 > MaxDepth)
                {
                    truncated = true;
                    continue;
                }
                // A skill folder is recorded but not enqueued, so nothing inside it is walked.
                if (HasSkillFile(child))
                {
                    childSkill = true;
                }
                else if (!ExcludedNames.Contains(name))
                {
                    queue.Enqueue((child, depth + 1));
                }
            }

            // The root is left out because the immediate scan already covered its children. The
            // nested scan runs once per parent folder, however many skill children it has.
            if (childSkill && depth > 0)
            {
                var nested = ScanSkillParent(folder, cancellationToken);
                if (nested is null)
                {
                    issues.Add(UnreadableIssue(rootFullPath, folder));
                    continue;
                }

                // Truncation reported by a nested scan carries into the overall result.
                truncated |= nested.Truncated;
                accepted.AddRange(nested.Skills.Where(skill => !IsExcluded(skill.Path, excluded)));
            }
        }

        // Sorting by the '/'-separated relative path and then by slug, using ordinal comparison,
        // keeps the order independent of enumeration order and platform separator.
        var skills = accepted
            .OrderBy(skill => RelativeKey(rootFullPath, skill.Path), StringComparer.Ordinal)
            .ThenBy(skill => skill.Slug, StringComparer.Ordinal)
            .ToList();
        // The cap is applied after sorting, so the first 200 skills in that order are the ones
        // kept.
        if (skills.Count > MaxSkills)
        {
            truncated = true;
            skills = skills.Take(MaxSkills).ToList();
        }

        // Issues are sorted by relative path. More than 50 are cut to the first 50, and the result
        // is marked truncated.
        var distinctIssues = issues
            .OrderBy(issue => issue.Path, StringComparer.Ordinal)
            .ToList();
        if (distinctIssues.Count > MaxScanIssues)
        {
            truncated = true;
            distinctIssues = distinctIssues.Take(MaxScanIssues).ToList();
        }

        return new SkillBaseScanOutcome(
            new SkillFolderScanResult(skills, truncated: truncated),
            distinctIssues);
    }

    /// <summary>
    /// Issues record only the root-relative, '/'-separated path and the reason "folder-unreadable".
    /// </summary>
    private static SkillBaseScanIssue UnreadableIssue(string rootFullPath, string folder)
        => new(RelativeKey(rootFullPath, folder), "folder-unreadable");

    /// <summary>
    /// Runs the synchronous scan on the thread pool. The token goes both to Task.Run and to the
    /// scan itself.
    /// </summary>
    public Task<SkillFolderScanResult> ScanAsync(string folderPath, CancellationToken cancellationToken = default)
        => Task.Run(() => Scan(folderPath, cancellationToken), cancellationToken);

    /// <summary>
    /// Nested traversal never recurses into a discovered skill folder: discover its direct skills
    /// with the immediate-only scanner (IsSkillDirectory check). A skill's own files are implementation detail.
    /// A skill folder whose immediate scan fails is an unreadable frontier folder (bounded visible issue).
    /// </summary>
    private SkillFolderScanResult? ScanSkillParent(string folder, CancellationToken cancellationToken)
    {
        try
        {
            // A scan that reports failure is returned as null, the same as an IO or access error,
            // and the caller records an issue for it.
            var result = _inner.Scan(folder, cancellationToken);
            return result.Succeeded ? result : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null; // surfaced as a persisted-path-only diagnostic issue
        }
    }

    /// <summary>
    /// Blank entries are dropped. Relative entries are resolved against the root, and rooted ones
    /// are kept as given by Combine. All are normalized and de-duplicated with ordinal comparison.
    /// </summary>
    private static IReadOnlyList<string> ResolveExcludedFolders(string rootFullPath, IReadOnlyCollection<string> excludedFolders)
        => excludedFolders
            .Where(entry => !string.IsNullOrWhiteSpace(entry))
            .Select(entry => Path.GetFullPath(Path.Combine(rootFullPath, entry)))
            .Distinct(StringComparer.Ordinal)
            .ToArray();

    /// <summary>
    /// A path counts as excluded when UserSkillBaseService.IsSameOrInside matches it against any
    /// resolved entry.
    /// </summary>
    private static bool IsExcluded(string path, IReadOnlyList<string> excluded)
    {
        foreach (var entry in excluded)
        {
            if (UserSkillBaseService.IsSameOrInside(path, entry))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Direct child folders sorted ordinally, or <c>null</c> when the folder cannot be safely enumerated
    /// (permission/IO failure).
    /// </summary>
    private static List<string>? ListChildFolders(string folder)
    {
        // The list is fully built inside the try, so a failure partway through yields null instead
        // of a partial list.
        var children = new List<string>();
        try
        {
            foreach (var child in Directory.EnumerateDirectories(folder, "*", StrictEnumeration))
            {
                children.Add(child);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }

        // Ordinal sorting makes the traversal order, and therefore which folders fit under
        // MaxFolders, the same from run to run.
        children.Sort(StringComparer.Ordinal);
        return children;
    }

    private static bool HasSkillFile(string folder)
    {
        try
        {
            // The name pattern may match without regard to case on some platforms, so the exact
            // name is checked again. File.Exists rejects a directory that happens to be named
            // SKILL.md.
            foreach (var entry in Directory.EnumerateFileSystemEntries(folder, SkillFileName, StrictEnumeration))
            {
                if (Path.GetFileName(entry) is not null && Path.GetFileName(entry) == SkillFileName
                    && File.Exists(entry))
                {
                    return true;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // An unreadable folder counts as having no skill file and creates no issue here.
            return false;
        }
        return false;
    }

    private static bool IsLink(string folder)
    {
        try
        {
            // Reparse points expose a non-null LinkTarget.
            var linkTarget = new DirectoryInfo(folder).LinkTarget;
            // A null LinkTarget means the folder is a regular directory and may be walked.
            return linkTarget is not null;
        }
        catch (IOException)
        {
            // Only IOException is caught. Any other exception from reading the link passes on to
            // the caller.
            return true; // treat a link that fails to resolve as a link: skip it safely
        }
    }

    /// <summary>
    /// Example: with root "/base", the skill path "/base/a/b" gives the key "a/b".
    /// </summary>
    private static string RelativeKey(string root, string skillPath)
        => Path.GetRelativePath(root, skillPath).Replace(Path.DirectorySeparatorChar, '/');
}
