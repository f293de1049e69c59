/*
 * Saves, deletes and indexes Markdown prompt files under a project root, keeping the prompt index
 * file (index.yaml) in step with the files. Each public operation first validates its input and
 * resolves the root outside any lock. It then runs a synchronous action under a per-root semaphore
 * held in a static map shared by every instance, so changes to one project run one at a time.
 * Inside the lock, the action checks an expected hash against the current file or index content,
 * writes the change, and returns a fresh listing from the library service.
 */
namespace CalsaBex.Application.Services;

using System.Collections.Concurrent;
using System.Text;
using System.Text.RegularExpressions;
using CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Saves, deletes and indexes the prompt files in a project's prompt folder, one change per project at a time.
/// </summary>
public sealed class ProjectPromptManagementService : IProjectPromptManagementService
{
    /// <summary>
    /// Checked in ValidatePromptFileName before the extension and character checks.
    /// </summary>
    private const int MaxFileNameLength = 120;

    /// <summary>
    /// Applies to the trimmed id, which must also match CollectionIdPattern.
    /// </summary>
    private const int MaxCollectionIdLength = 64;

    private const int MaxCollectionTitleLength = 120;

    private const int MaxCollectionDescriptionLength = 500;

    /// <summary>
    /// Static, so every instance shares one gate per root; the case-insensitive comparer makes
    /// "C:\Proj" and "c:\proj" share a gate.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> ProjectGates =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Accepts lowercase alphanumeric runs joined by single hyphens, e.g. "code-review"; rejects
    /// "Code-Review", "-x", "a--b" and "a-".
    /// </summary>
    private static readonly Regex CollectionIdPattern = new(
        "^[a-z0-9]+(?:-[a-z0-9]+)*$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// No byte order mark, so the written bytes are exactly the composed text, and the hash stored
    /// in the index matches what EnsureHashMatches later reads back.
    /// </summary>
    private static readonly UTF8Encoding Utf8WithoutBom = new(encoderShouldEmitUTF8Identifier: false);

    /// <summary>
    /// Used only to build the listing each operation returns after its change.
    /// </summary>
    private readonly IProjectPromptLibraryService _libraryService;

    /// <summary>
    /// Initialises a new instance of the <see cref="ProjectPromptManagementService" /> class.
    /// </summary>
    /// <param name="libraryService">The library service used to refresh listings after changes.</param>
    public ProjectPromptManagementService(IProjectPromptLibraryService libraryService)
    {
        _libraryService = libraryService;
    }

    /// <inheritdoc />
    public async Task<ProjectPromptLibraryDto> SavePromptAsync(
        string? projectRoot,
        string fileName,
        SaveProjectPromptRequestDto request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The name is validated before it is combined into any path.
        ValidatePromptFileName(fileName);

        // CRLF becomes LF so the composed document uses "\n" throughout; a lone "\r" is left as it
        // is.
        var frontMatter = (request.FrontMatter ?? string.Empty).Replace("\r\n", "\n", StringComparison.Ordinal);
        var body = (request.Body ?? string.Empty).Replace("\r\n", "\n", StringComparison.Ordinal);
        ValidateDocument(frontMatter, body);
        // The bytes are built once, so the file content and the index entry's size and hash come
        // from the same array.
        var bytes = Utf8WithoutBom.GetBytes(ComposeDocument(frontMatter, body));

        var expectedHash = NormalizeHash(request.ExpectedHash);
        var root = ProjectTextFilePaths.ResolveRoot(projectRoot);

        return await RunLockedAsync(
            root,
            cancellationToken,
            () =>
            {
                // The folder is created before the path inside it is resolved.
                EnsurePromptFolder(root);
                var filePath = ProjectTextFilePaths.ResolveInsideRoot(
                    root,
                    [.. ProjectPromptLibraryService.FolderSegments, fileName]);

                if (expectedHash is null)
                {
                    // In create mode, an existing file is a conflict, not an overwrite.
                    if (File.Exists(filePath))
                    {
                        throw new ProjectPromptConflictException($"The prompt '{fileName}' already exists.");
                    }
                }
                else
                {
                    if (!File.Exists(filePath))
                    {
                        throw new FileNotFoundException(
                            $"The prompt '{fileName}' does not exist in the project folder.",
                            fileName);
                    }

                    // In update mode, the file on disk must still hash to the caller's value, or
                    // the save is refused as a conflict.
                    EnsureHashMatches(filePath, expectedHash, fileName);
                }

                ProjectPromptIndexFile.WriteAtomically(filePath, bytes);
                // The index records the timestamp the file system reports after the write, not the
                // current clock.
                UpsertIndexEntry(root, fileName, bytes, new FileInfo(filePath).LastWriteTimeUtc);
                return _libraryService.Read(root);
            });
    }

    /// <inheritdoc />
    public async Task<ProjectPromptLibraryDto> DeletePromptAsync(
        string? projectRoot,
        string fileName,
        string expectedHash,
        CancellationToken cancellationToken = default)
    {
        ValidatePromptFileName(fileName);
        // A null, empty or whitespace hash is rejected here, so a delete always needs the version
        // the caller loaded.
        var required = NormalizeHash(expectedHash)
            ?? throw new ArgumentException("The expected hash is required to delete a prompt.");
        var root = ProjectTextFilePaths.ResolveRoot(projectRoot);

        return await RunLockedAsync(
            root,
            cancellationToken,
            () =>
            {
                // Looks up the folder without creating it; a missing folder is reported the same
                // way as a missing file.
                var folder = ProjectPromptLibraryService.ResolveExistingFolder(root);
                var filePath = folder is null ? null : Path.Combine(folder, fileName);
                // The root-bound entry lookup must return a FileInfo; null or any other entry type
                // counts as not found.
                if (filePath is null || !File.Exists(filePath) || ProjectTextFilePaths.ResolveEntry(filePath, root) is not FileInfo)
                {
                    throw new FileNotFoundException(
                        $"The prompt '{fileName}' does not exist in the project folder.",
                        fileName);
                }

                EnsureHashMatches(filePath, required, fileName);
                // The file is deleted before the index is updated, so a failure in
                // RemoveIndexEntry leaves the file already gone.
                File.Delete(filePath);
                RemoveIndexEntry(root, fileName);
                return _libraryService.Read(root);
            });
    }

    /// <inheritdoc />
    public async Task<ProjectPromptLibraryDto> SaveCollectionsAsync(
        string? projectRoot,
        ReplaceProjectPromptCollectionsRequestDto request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Collection shape is checked outside the lock; whether the member files exist is checked
        // inside it.
        var requested = ValidateCollections(request.Collections);
        // A missing hash is compared as an empty string against the index hash read under the
        // lock.
        var expected = NormalizeHash(request.ExpectedIndexHash) ?? string.Empty;
        var root = ProjectTextFilePaths.ResolveRoot(projectRoot);

        return await RunLockedAsync(
            root,
            cancellationToken,
            () =>
            {
                var folder = EnsurePromptFolder(root);
                var current = ProjectPromptLibraryService.ReadIndex(root);
                if (!string.Equals(current.Hash, expected, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ProjectPromptConflictException(
                        "The prompt index changed on disk since it was loaded.");
                }

                // Maps each name to itself case-insensitively so members are stored with the
                // on-disk spelling, e.g. "Review.MD" is saved as "review.md" when that is the
                // listed file.
                var knownNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var candidate in ProjectPromptLibraryService.ListCandidates(root, folder))
                {
                    knownNames[candidate.FileName] = candidate.FileName;
                }

                // All unknown names are gathered, each listed once, so one error reports every
                // missing file.
                var unknownMembers = requested
                    .SelectMany(collection => collection.Prompts)
                    .Where(member => !knownNames.ContainsKey(member))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
                if (unknownMembers.Count > 0)
                {
                    throw new ArgumentException(
                        $"These files are not in the prompt folder: {string.Join(", ", unknownMembers)}.");
                }

                // Keeps the existing prompt entries when the index read succeeded; otherwise a new
                // index object gets the collections.
                var index = current.State == "ok" ? current.Index : new ProjectPromptIndexFile();
                index.Collections = requested.Select(collection => new ProjectPromptIndexCollection
                    {
                        Id = collection.Id,
                        Title = collection.Title,
                        Description = collection.Description,
                        Prompts = collection.Prompts.Select(member => knownNames[member]).ToList(),
                    })
                    .ToList();
                index.UpdatedAt = DateTimeOffset.UtcNow.ToString("O");
                ProjectPromptIndexFile.Write(ResolveIndexPath(root), index);
                return _libraryService.Read(root);
            });
    }

    /// <inheritdoc />
    public async Task<ProjectPromptLibraryDto> SyncAsync(
        string? projectRoot,
        CancellationToken cancellationToken = default)
    {
        var root = ProjectTextFilePaths.ResolveRoot(projectRoot);

        return await RunLockedAsync(
            root,
            cancellationToken,
            () =>
            {
                // Sync skips any hash check and rebuilds the index from the files on disk.
                var folder = EnsurePromptFolder(root);
                var candidates = ProjectPromptLibraryService.ListCandidates(root, folder);
                // Holds every listed file, including ones whose read fails below, so collection
                // members for those files survive the rebuild.
                var diskNames = new HashSet<string>(
                    candidates.Select(candidate => candidate.FileName),
                    StringComparer.OrdinalIgnoreCase);

                var disk = new Dictionary<string, ProjectPromptIndexEntry>(StringComparer.OrdinalIgnoreCase);
                foreach (var candidate in candidates)
                {
                    // Files that throw IO or access errors while being read get no entry in the
                    // rebuilt index.
                    if (TryReadEntry(candidate, out var entry))
                    {
                        disk[candidate.FileName] = entry;
                    }
                }

                var current = ProjectPromptLibraryService.ReadIndex(root);
                // Collections survive only from an index that read as "ok"; otherwise the rebuild
                // starts with none.
                var collections = current.State == "ok"
                    ? current.Index.Collections
                    : [];
                var rebuilt = new ProjectPromptIndexFile
                {
                    UpdatedAt = DateTimeOffset.UtcNow.ToString("O"),
                    Collections = collections.Select(collection => new ProjectPromptIndexCollection
                        {
                            Id = collection.Id,
                            Title = collection.Title,
                            Description = collection.Description,
                            Prompts = collection.Prompts.Where(diskNames.Contains).Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
                        })
                        .ToList(),
                    Prompts = disk,
                };
                ProjectPromptIndexFile.Write(ResolveIndexPath(root), rebuilt);
                return _libraryService.Read(root);
            });
    }

    /// <summary>
    /// Validates a client-supplied file name before it becomes part of a bound path.
    /// </summary>
    internal static void ValidatePromptFileName(string? fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentException("The prompt file name is required.");
        }

        if (fileName.Length > MaxFileNameLength)
        {
            throw new ArgumentException($"The prompt file name must be at most {MaxFileNameLength} characters.");
        }

        if (!ProjectPromptLibraryService.IsMarkdownFileName(fileName))
        {
            throw new ArgumentException("The prompt file name must end with .md.");
        }

        // Rejects hidden-style names such as ".secret.md".
        if (fileName[0] == '.')
        {
            throw new ArgumentException("The prompt file name must not start with a dot.");
        }

        // Keeps the index file name from being used as a prompt name.
        if (string.Equals(fileName, "index.yaml", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException(
                "The name index.yaml is reserved for the prompt index.");
        }

        // Runes check surrogate pairs as one character, so letters from any script pass; spaces,
        // '/' and '\' fail, e.g. "my prompt.md" and "a/b.md" are rejected.
        foreach (var rune in fileName.EnumerateRunes())
        {
            var allowed = Rune.IsLetterOrDigit(rune)
                || rune.Value is '-' or '_' or '.';
            if (!allowed)
            {
                throw new ArgumentException(
                    "The prompt file name may contain only letters, digits, '-', '_' and '.'.");
            }
        }
    }

    private static void ValidateDocument(string frontMatter, string body)
    {
        // The composed document uses '---' lines as the frontmatter delimiters, so such a line
        // inside the frontmatter is rejected.
        foreach (var line in frontMatter.Split('\n'))
        {
            if (line.TrimEnd() == "---")
            {
                throw new ArgumentException("The frontmatter must not contain a '---' line.");
            }
        }

        var parsed = ProjectPromptLibraryService.ParseFrontMatter(frontMatter);
        if (parsed.Error is not null)
        {
            throw new ArgumentException(parsed.Error);
        }

        // With no frontmatter the body is written as-is, so a first line of '---' would make the
        // saved file start like a frontmatter block.
        if (frontMatter.Trim().Length == 0
            && body.Split('\n')[0].TrimEnd() == "---")
        {
            throw new ArgumentException("A body that starts with a '---' line needs frontmatter.");
        }
    }

    /// <summary>
    /// Example: frontmatter "title: X\n\n" and body "Hi" give "---\ntitle: X\n---\nHi";
    /// whitespace-only frontmatter gives just the body. Only trailing newlines are trimmed, so
    /// leading spaces stay.
    /// </summary>
    private static string ComposeDocument(string frontMatter, string body)
    {
        return frontMatter.Trim().Length == 0
            ? body
            : string.Concat(
                "---",
                "\n",
                frontMatter.TrimEnd('\n'),
                "\n",
                "---",
                "\n",
                body);
    }

    private static List<ValidatedCollection> ValidateCollections(List<ProjectPromptCollectionDto>? collections)
    {
        var validated = new List<ValidatedCollection>();
        // Ordinal comparison is enough because the pattern already forces ids to lowercase.
        var seenIds = new HashSet<string>(StringComparer.Ordinal);
        // A null collection list is treated as empty, so it clears all collections.
        foreach (var collection in collections ?? [])
        {
            var id = collection.Id?.Trim() ?? string.Empty;
            if (id.Length == 0 || id.Length > MaxCollectionIdLength || !CollectionIdPattern.IsMatch(id))
            {
                throw new ArgumentException(
                    $"The collection id '{id}' must be kebab-case, with at most {MaxCollectionIdLength} characters.");
            }

            if (!seenIds.Add(id))
            {
                throw new ArgumentException($"The collection id '{id}' is used more than once.");
            }

            var title = collection.Title?.Trim() ?? string.Empty;
            if (title.Length == 0 || title.Length > MaxCollectionTitleLength)
            {
                throw new ArgumentException(
                    $"The collection '{id}' needs a title of at most {MaxCollectionTitleLength} characters.");
            }

            var description = collection.Description?.Trim();
            // A null description passes; an empty trimmed description becomes null when the record
            // is built.
            if (description?.Length > MaxCollectionDescriptionLength)
            {
                throw new ArgumentException(
                    $"The collection '{id}' description must be at most {MaxCollectionDescriptionLength} characters.");
            }

            var members = new List<string>();
            // Duplicates are found ignoring case, so "a.md" and "A.md" in one collection are
            // rejected. The names are not checked against the file-name rules here.
            var seenMembers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var member in collection.Prompts ?? [])
            {
                var name = member?.Trim() ?? string.Empty;
                if (name.Length == 0)
                {
                    throw new ArgumentException($"The collection '{id}' contains an empty file name.");
                }

                if (!seenMembers.Add(name))
                {
                    throw new ArgumentException(
                        $"The file '{name}' appears twice in the collection '{id}'.");
                }

                members.Add(name);
            }

            validated.Add(new ValidatedCollection(id, title, string.IsNullOrEmpty(description) ? null : description, members));
        }

        return validated;
    }

    /// <summary>
    /// Hashes the whole file and compares case-insensitively with the caller's value.
    /// </summary>
    private static void EnsureHashMatches(string path, string expectedHash, string fileName)
    {
        var actual = ProjectPromptIndexFile.ComputeHash(File.ReadAllBytes(path));
        if (!string.Equals(actual, expectedHash, StringComparison.OrdinalIgnoreCase))
        {
            throw new ProjectPromptConflictException(
                $"The prompt '{fileName}' changed on disk since it was loaded.");
        }
    }

    /// <summary>
    /// Whitespace-only counts as no hash; other values are trimmed.
    /// </summary>
    private static string? NormalizeHash(string? hash)
    {
        return string.IsNullOrWhiteSpace(hash) ? null : hash.Trim();
    }

    private static string EnsurePromptFolder(string root)
    {
        var folder = ProjectTextFilePaths.ResolveInsideRoot(root, ProjectPromptLibraryService.FolderSegments);
        // Does nothing when the folder already exists.
        Directory.CreateDirectory(folder);
        return folder;
    }

    private static string ResolveIndexPath(string root)
    {
        return ProjectTextFilePaths.ResolveInsideRoot(
            root,
            [.. ProjectPromptLibraryService.FolderSegments, "index.yaml"]);
    }

    private static void UpsertIndexEntry(string root, string fileName, byte[] bytes, DateTime lastWriteUtc)
    {
        var current = ProjectPromptLibraryService.ReadIndex(root);
        // An invalid index file is left untouched. The prompt file has already been written, so
        // only the index update is skipped.
        if (current.IsInvalid)
        {
            return;
        }

        // Any state other than "ok" or invalid starts a new index holding just this entry.
        var index = current.State == "ok" ? current.Index : new ProjectPromptIndexFile();
        // The entry's title, description and version come from the same bytes that were written.
        var parts = ProjectPromptLibraryService.ParseParts(ProjectPromptLibraryService.DecodeText(bytes));
        var entry = CreateEntry(fileName, parts, bytes, lastWriteUtc);
        index.Prompts[fileName] = entry;
        index.UpdatedAt = DateTimeOffset.UtcNow.ToString("O");
        ProjectPromptIndexFile.Write(ResolveIndexPath(root), index);
    }

    private static void RemoveIndexEntry(string root, string fileName)
    {
        var current = ProjectPromptLibraryService.ReadIndex(root);
        // Only an index that read as "ok" is edited; otherwise the file deletion stands and the
        // index is left alone.
        if (current.State != "ok")
        {
            return;
        }

        var index = current.Index;
        index.Prompts.Remove(fileName);
        foreach (var collection in index.Collections)
        {
            // Removes the name from every collection ignoring case, matching how other steps
            // compare names.
            collection.Prompts.RemoveAll(member => string.Equals(member, fileName, StringComparison.OrdinalIgnoreCase));
        }

        index.UpdatedAt = DateTimeOffset.UtcNow.ToString("O");
        ProjectPromptIndexFile.Write(ResolveIndexPath(root), index);
    }

    private static bool TryReadEntry(ProjectPromptFileCandidate candidate, out ProjectPromptIndexEntry entry)
    {
        try
        {
            var bytes = File.ReadAllBytes(candidate.FullPath);
            var parts = ProjectPromptLibraryService.ParseParts(ProjectPromptLibraryService.DecodeText(bytes));
            entry = CreateEntry(candidate.FileName, parts, bytes, new FileInfo(candidate.FullPath).LastWriteTimeUtc);
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            entry = new ProjectPromptIndexEntry();
            return false;
        }
    }

    private static ProjectPromptIndexEntry CreateEntry(
        string fileName,
        ProjectPromptParts parts,
        byte[] bytes,
        DateTime lastWriteUtc)
    {
        return new ProjectPromptIndexEntry
        {
            Title = parts.Title ?? Path.GetFileNameWithoutExtension(fileName),
            Description = parts.Description,
            Version = parts.Version,
            Size = bytes.Length,
            Sha256 = ProjectPromptIndexFile.ComputeHash(bytes),
            ModifiedAt = new DateTimeOffset(lastWriteUtc).ToString("O"),
        };
    }

    /// <summary>
    /// The action runs synchronously while the gate is held; the token only cancels the wait for
    /// the gate.
    /// </summary>
    private static async Task<T> RunLockedAsync<T>(
        string root,
        CancellationToken cancellationToken,
        Func<T> action)
    {
        var gate = ProjectGates.GetOrAdd(root, _ => new SemaphoreSlim(1, 1));
        // The wait sits outside the try, so a cancelled wait throws without releasing a gate it
        // never took.
        await gate.WaitAsync(cancellationToken);
        try
        {
            return action();
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// Holds the trimmed, checked values of one requested collection, with member names in request
    /// order.
    /// </summary>
    private sealed record ValidatedCollection(
        string Id,
        string Title,
        string? Description,
        List<string> Prompts);
}
