/*
 * Lists built-in skills by scanning the subfolders of a root folder, which is resolved from
 * options and the host content root, and adds optional version and source data from a JSON lock
 * file kept in that root. The constructor only resolves the path. The folder and the lock file are
 * read on the first GetSkills call, and the result is cached for the lifetime of the instance. A
 * missing root gives an empty list with a warning. A missing or unreadable lock file gives entries
 * without metadata instead of an exception.
 */
using System.Text.Json;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Options;

namespace CalsaBex.Application.Services;

/// <summary>
/// Enumerates built-in skills shipped with the Tallatia runtime.
/// </summary>
public sealed class BuiltInSkillCatalog : IBuiltInSkillCatalog
{
    internal const string SkillDocumentFileName = "SKILL.md";
    internal const string LockFileName = "built-in-skills.lock.json";

    private readonly ILogger<BuiltInSkillCatalog> _logger;
    private readonly BuiltInSkillsMode _mode;
    /// <summary>
    /// Lazy defers all disk access until the first GetSkills call. In its default thread-safe mode,
    /// LoadSkills runs once even with concurrent callers, and an exception it throws is cached and
    /// rethrown on later calls.
    /// </summary>
    private readonly Lazy<IReadOnlyList<BuiltInSkillCatalogItem>> _skills;

    /// <summary>
    /// Initializes a new instance of the <see cref="BuiltInSkillCatalog" /> class.
    /// </summary>
    public BuiltInSkillCatalog(
        IOptions<BuiltInSkillsOptions> options,
        IHostEnvironment hostEnvironment,
        ILogger<BuiltInSkillCatalog> logger)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(hostEnvironment);

        _logger = logger;
        _mode = options.Value.Mode;
        // Options are read once here, so option changes after construction do not move the root.
        RootPath = ResolveRootPath(options.Value, hostEnvironment.ContentRootPath);
        _skills = new Lazy<IReadOnlyList<BuiltInSkillCatalogItem>>(LoadSkills);
    }

    /// <summary>
    /// Gets the resolved built-in skills root path.
    /// </summary>
    public string RootPath { get; }

    /// <summary>
    /// Returns the built-in skills shipped for the current mode.
    /// </summary>
    public IReadOnlyList<BuiltInSkillCatalogItem> GetSkills() => _skills.Value;

    /// <summary>
    /// Mode picks SourceRoot or PackagedRoot, and a blank value falls back to a relative default.
    /// For example, Packaged mode with a null PackagedRoot and content root /app resolves to
    /// /app/Resources/BuiltInSkills. GetFullPath also normalizes rooted paths, for example by
    /// collapsing ".." segments.
    /// </summary>
    internal static string ResolveRootPath(BuiltInSkillsOptions options, string contentRootPath)
    {
        var configuredRoot = options.Mode == BuiltInSkillsMode.Source
            ? options.SourceRoot
            : options.PackagedRoot;

        var rootPath = configuredRoot?.Trim();
        if (string.IsNullOrWhiteSpace(rootPath))
        {
            rootPath = "Resources/BuiltInSkills";
        }

        return Path.IsPathRooted(rootPath)
            ? Path.GetFullPath(rootPath)
            : Path.GetFullPath(Path.Combine(contentRootPath, rootPath));
    }

    private IReadOnlyList<BuiltInSkillCatalogItem> LoadSkills()
    {
        if (!Directory.Exists(RootPath))
        {
            _logger.LogWarning(
                "Built-in skills root '{RootPath}' does not exist. No built-in skills are available.",
                RootPath);

            LogCatalogSummary([]);
            return [];
        }

        var lockMetadata = ReadLockEntries(Path.Combine(RootPath, LockFileName));
        var items = new List<BuiltInSkillCatalogItem>();

        // Sorting by folder name, ignoring case, keeps the list order the same whatever order the
        // file system enumerates in.
        var skillDirectories = Directory.EnumerateDirectories(RootPath)
            .OrderBy(static directory => Path.GetFileName(directory), StringComparer.OrdinalIgnoreCase);

        foreach (var directory in skillDirectories)
        {
            var slug = Path.GetFileName(directory);
            // Folders whose names start with a dot, such as ".git", are never treated as skills.
            if (slug.StartsWith('.'))
            {
                continue;
            }

            var skillDocument = Path.Combine(directory, SkillDocumentFileName);
            // A folder counts as a skill only when SKILL.md sits directly inside it.
            if (!File.Exists(skillDocument))
            {
                continue;
            }

            // The lookup ignores case because of the dictionary comparer, so a lock slug "Foo"
            // matches folder "foo". A skill with no lock entry is still listed, with all metadata
            // null.
            if (!lockMetadata.TryGetValue(slug, out var entry))
            {
                _logger.LogInformation(
                    "Built-in skill '{Slug}' has no entry in '{LockFileName}'. Its version and source are unknown.",
                    slug,
                    LockFileName);

                items.Add(new BuiltInSkillCatalogItem(
                    Slug: slug,
                    Name: slug,
                    Path: directory,
                    Version: null,
                    SourceType: null,
                    Repository: null,
                    Ref: null,
                    SourcePath: null,
                    ContentHash: null));

                continue;
            }

            items.Add(new BuiltInSkillCatalogItem(
                Slug: slug,
                Name: slug,
                Path: directory,
                Version: entry.Version,
                SourceType: entry.Source?.Type,
                Repository: entry.Source?.Repository,
                Ref: entry.Source?.Ref,
                SourcePath: entry.Source?.Path,
                ContentHash: entry.ContentHash));
        }

        LogCatalogSummary(items);
        return items;
    }

    private void LogCatalogSummary(IReadOnlyList<BuiltInSkillCatalogItem> items)
    {
        _logger.LogInformation(
            "Built-in skills catalog loaded from '{RootPath}' in {Mode} mode: {SkillCount} skills [{Slugs}].",
            RootPath,
            _mode,
            items.Count,
            string.Join(", ", items.Select(item => item.Slug)));
    }

    private Dictionary<string, BuiltInSkillLockEntry> ReadLockEntries(string lockFilePath)
    {
        // Keys are compared ignoring case. When the lock file repeats a slug, the later entry
        // overwrites the earlier one.
        var entries = new Dictionary<string, BuiltInSkillLockEntry>(StringComparer.OrdinalIgnoreCase);
        if (!File.Exists(lockFilePath))
        {
            _logger.LogInformation(
                "Built-in skills lock file '{LockFilePath}' does not exist. Built-in skills are listed without version or source.",
                lockFilePath);

            return entries;
        }

        // Only JSON and IO errors fall back to an empty map. Other exceptions, such as
        // access-denied errors, propagate out of LoadSkills.
        try
        {
            var payload = JsonSerializer.Deserialize<BuiltInSkillLockPayload>(
                File.ReadAllText(lockFilePath),
                LockJsonOptions);

            // Deserialize returns null for a JSON literal null, and Skills can be null if the JSON
            // sets it so. Both cases are treated as an empty list.
            foreach (var entry in payload?.Skills ?? [])
            {
                if (string.IsNullOrWhiteSpace(entry.Slug))
                {
                    continue;
                }

                // Slugs are trimmed so that stray whitespace in the lock file still matches folder
                // names.
                entries[entry.Slug.Trim()] = entry;
            }
        }
        catch (Exception exception) when (exception is JsonException or IOException)
        {
            _logger.LogWarning(
                exception,
                "Built-in skills lock file '{LockFilePath}' could not be read. Built-in skills are listed without version or source.",
                lockFilePath);

            entries.Clear();
        }

        return entries;
    }

    private sealed class BuiltInSkillLockPayload
    {
        public List<BuiltInSkillLockEntry> Skills { get; set; } = [];
    }

    private sealed class BuiltInSkillLockEntry
    {
        public string? Slug { get; set; }
        public string? Version { get; set; }
        public BuiltInSkillLockSource? Source { get; set; }
        public string? ContentHash { get; set; }
    }

    private sealed class BuiltInSkillLockSource
    {
        public string? Type { get; set; }
        public string? Repository { get; set; }
        public string? Ref { get; set; }
        public string? Path { get; set; }
    }

    /// <summary>
    /// Case-insensitive matching lets camelCase JSON keys such as "contentHash" bind to these
    /// PascalCase properties.
    /// </summary>
    private static readonly JsonSerializerOptions LockJsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };
}
