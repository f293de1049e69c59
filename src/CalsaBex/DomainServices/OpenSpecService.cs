/*
 * Gives read, list and delete access to files under a project's "openspec" folder. The general
 * methods resolve a caller's relative path once against that folder and reject any result outside
 * it. The change methods validate the change name, then walk the "changes" folder one segment at a
 * time through ResolveWithinRoot, following symbolic links at each step and requiring every step
 * to stay under the changes root. ReadChangeSummaryAsync combines ListMarkdownFiles and
 * ReadChangeFileAsync, then hands proposal.md content to OpenSpecChangeMarkdownParser for a title
 * and summary. Read and list errors are logged and become null or empty lists, while delete errors
 * are logged and rethrown.
 */
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace CalsaBex.DomainServices;

/// <summary>
/// Service for working with OpenSpec directory structure
/// </summary>
public class OpenSpecService : DomainService, IOpenSpecService, ITransientDependency
{
    private const string OPENSPEC_FOLDER = "openspec";
    private const string CHANGES_FOLDER = "changes";
    private const string SPECS_FOLDER = "specs";
    /// <summary>
    /// 512 * 1024 = 524,288 bytes; ReadChangeFileAsync returns null for any change file longer than
    /// this.
    /// </summary>
    public const int MaxChangeFileBytes = 512 * 1024;
    /// <summary>
    /// A directory is queued only while its relative path has fewer than this many slashes, so
    /// subdirectories up to six levels below a change directory are scanned.
    /// </summary>
    private const int MaxChangeFileDepth = 6;

    /// <summary>
    /// Returns null in three cases: a path that resolves outside the openspec folder, a missing
    /// file, or a read error.
    /// </summary>
    public async Task<string?> ReadFileContentAsync(string projectPath, string relativePath)
    {
        var fullPath = ResolveWithinOpenSpecFolder(projectPath, relativePath);
        if (fullPath == null)
        {
            Logger.LogWarning("Rejected OpenSpec file request: {RelativePath}", relativePath);
            return null;
        }

        // File.Exists is also false when the path names a directory, so directories fall into the
        // not-found branch.
        if (!File.Exists(fullPath))
        {
            Logger.LogWarning("File not found: {FilePath}", fullPath);
            return null;
        }

        try
        {
            return await File.ReadAllTextAsync(fullPath);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error reading file: {FilePath}", fullPath);
            return null;
        }
    }

    /// <summary>
    /// Lists every .md file under the resolved directory, recursively, as paths relative to the
    /// openspec folder with separators passed through PathHelper.NormalizePathSeparators. A
    /// rejected or missing directory yields an empty list, not an error.
    /// </summary>
    public Task<List<string>> GetFilesInDirectoryAsync(string projectPath, string relativePath)
    {
        var directoryPath = ResolveWithinOpenSpecFolder(projectPath, relativePath);
        if (directoryPath == null || !Directory.Exists(directoryPath))
        {
            return Task.FromResult(new List<string>());
        }

        try
        {
            var files = Directory.GetFiles(directoryPath, "*.md", SearchOption.AllDirectories)
                .Select(p => PathHelper.NormalizePathSeparators(Path.GetRelativePath(
                    Path.Combine(projectPath, OPENSPEC_FOLDER), p)))
                .OrderBy(f => f)
                .ToList();

            return Task.FromResult(files);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error getting files in directory {Path}", directoryPath);
            return Task.FromResult(new List<string>());
        }
    }

    /// <summary>
    /// Collects .md files from every archive directory whose name ends with "-" plus the proposal
    /// name; for "add-login", a directory named "x-add-login" matches. The archive path is built
    /// directly rather than resolved, and results keep enumeration order without sorting.
    /// </summary>
    public Task<List<string>> GetArchivedFilesAsync(string projectPath, string proposalName)
    {
        var archivePath = Path.Combine(projectPath, OPENSPEC_FOLDER, CHANGES_FOLDER, "archive");
        var result = new List<string>();

        if (!Directory.Exists(archivePath))
        {
            return Task.FromResult(result);
        }

        try
        {
            // Find directories that end with -{proposalName}
            var dateDirs = Directory.GetDirectories(archivePath)
                .Select(Path.GetFileName)
                .Where(dirName => dirName != null && dirName.EndsWith($"-{proposalName}"))
                .ToList();

            foreach (var dateDir in dateDirs)
            {
                var dateDirPath = Path.Combine(archivePath, dateDir!);
                if (Directory.Exists(dateDirPath))
                {
                    var files = Directory.GetFiles(dateDirPath, "*.md", SearchOption.AllDirectories)
                        .Select(p => PathHelper.NormalizePathSeparators(Path.GetRelativePath(
                            Path.Combine(projectPath, OPENSPEC_FOLDER), p)))
                        .ToList();
                    result.AddRange(files);
                }
            }

            return Task.FromResult(result);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error getting archived files for proposal {ProposalName}", proposalName);
            // Files added before the exception are still in the list, so a partial result can be
            // returned.
            return Task.FromResult(result);
        }
    }

    /// <summary>
    /// Rejected or missing paths are logged and treated as done. A failed delete is logged and then
    /// rethrown to the caller.
    /// </summary>
    public Task DeleteFileAsync(string projectPath, string relativePath)
    {
        var fullPath = ResolveWithinOpenSpecFolder(projectPath, relativePath);
        if (fullPath == null)
        {
            Logger.LogWarning("Rejected OpenSpec file deletion: {RelativePath}", relativePath);
            return Task.CompletedTask;
        }

        if (!File.Exists(fullPath))
        {
            Logger.LogWarning("File not found for deletion: {FilePath}", fullPath);
            return Task.CompletedTask;
        }

        try
        {
            File.Delete(fullPath);
            Logger.LogInformation("Deleted OpenSpec file: {FilePath}", fullPath);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error deleting file: {FilePath}", fullPath);
            throw;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Deletes recursively. An empty relative path resolves to the openspec folder itself, which
    /// IsWithinDirectory accepts, so the whole folder would be removed.
    /// </summary>
    public Task DeleteDirectoryAsync(string projectPath, string relativePath)
    {
        var fullPath = ResolveWithinOpenSpecFolder(projectPath, relativePath);
        if (fullPath == null)
        {
            Logger.LogWarning("Rejected OpenSpec directory deletion: {RelativePath}", relativePath);
            return Task.CompletedTask;
        }

        if (!Directory.Exists(fullPath))
        {
            Logger.LogWarning("Directory not found for deletion: {DirectoryPath}", fullPath);
            return Task.CompletedTask;
        }

        try
        {
            Directory.Delete(fullPath, true);
            Logger.LogInformation("Deleted OpenSpec directory: {DirectoryPath}", fullPath);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error deleting directory: {DirectoryPath}", fullPath);
            throw;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns change names that pass the classifier and still resolve under the changes root after
    /// following links, sorted ordinally.
    /// </summary>
    public Task<List<string>> ListChangeDirectoriesAsync(string projectPath)
    {
        var changesRoot = GetChangesRoot(projectPath);
        if (!Directory.Exists(changesRoot))
        {
            return Task.FromResult(new List<string>());
        }

        try
        {
            var names = Directory.EnumerateDirectories(changesRoot)
                .Select(Path.GetFileName)
                .OfType<string>()
                .Where(OpenSpecChangeClassifier.IsValidChangeDirectoryName)
                .Where(name => ResolveWithinRoot(changesRoot, name) != null)
                .OrderBy(name => name, StringComparer.Ordinal)
                .ToList();
            return Task.FromResult(names);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error listing OpenSpec change directories in {ChangesRoot}", changesRoot);
            return Task.FromResult(new List<string>());
        }
    }

    public async Task<OpenSpecChangeSummary?> ReadChangeSummaryAsync(string projectPath, string changeName)
    {
        // The name is checked before it is used as a path segment.
        if (!OpenSpecChangeClassifier.IsValidChangeDirectoryName(changeName))
        {
            return null;
        }

        var changesRoot = GetChangesRoot(projectPath);
        var changeDir = ResolveWithinRoot(changesRoot, changeName);
        if (changeDir == null || !Directory.Exists(changeDir))
        {
            return null;
        }

        var files = ListMarkdownFiles(changesRoot, changeName);
        // Only a top-level file named exactly "proposal.md" counts, compared ordinally, so
        // "Proposal.md" or "specs/proposal.md" leave hasProposal false.
        var hasProposal = files.Contains("proposal.md", StringComparer.Ordinal);
        // Content can still be null if the proposal exceeds MaxChangeFileBytes or fails to read.
        // The parser then receives null alongside the change name.
        var proposalContent = hasProposal
            ? await ReadChangeFileAsync(projectPath, changeName, "proposal.md")
            : null;
        var (title, summary) = OpenSpecChangeMarkdownParser.Parse(changeName, proposalContent);
        return new OpenSpecChangeSummary(title, summary, hasProposal, files);
    }

    public async Task<string?> ReadChangeFileAsync(string projectPath, string changeName, string relativeFilePath)
    {
        if (!OpenSpecChangeClassifier.IsValidChangeDirectoryName(changeName) ||
            !IsSafeMarkdownRelativePath(relativeFilePath))
        {
            Logger.LogWarning(
                "Rejected OpenSpec change file request for {ChangeName}: {RelativePath}",
                changeName,
                relativeFilePath);
            return null;
        }

        var changesRoot = GetChangesRoot(projectPath);
        // For "add-login" and "specs/auth/spec.md" this gives ["add-login", "specs", "auth",
        // "spec.md"], each resolved and checked in turn.
        var segments = new[] { changeName }.Concat(relativeFilePath.Split('/')).ToArray();
        var fullPath = ResolveWithinRoot(changesRoot, segments);
        if (fullPath == null || !File.Exists(fullPath))
        {
            return null;
        }

        try
        {
            // FileInfo.Length is the size on disk in bytes, checked before anything is read.
            if (new FileInfo(fullPath).Length > MaxChangeFileBytes)
            {
                Logger.LogWarning(
                    "OpenSpec change file {FilePath} is larger than {MaxBytes} bytes",
                    fullPath,
                    MaxChangeFileBytes);
                return null;
            }

            return await File.ReadAllTextAsync(fullPath);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error reading OpenSpec change file {FilePath}", fullPath);
            return null;
        }
    }

    /// <summary>
    /// GetFullPath collapses ".." segments, so "../secret.md" lands beside the openspec folder and
    /// is rejected. A rooted relativePath makes Path.Combine return it unchanged, and it is then
    /// judged by containment alone. Links are not followed here, and invalid input that throws
    /// yields null.
    /// </summary>
    private static string? ResolveWithinOpenSpecFolder(string projectPath, string relativePath)
    {
        try
        {
            var root = Path.GetFullPath(Path.Combine(projectPath, OPENSPEC_FOLDER));
            var fullPath = Path.GetFullPath(Path.Combine(root, relativePath));
            return IsWithinDirectory(root, fullPath) ? fullPath : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string GetChangesRoot(string projectPath)
    {
        return Path.Combine(projectPath, OPENSPEC_FOLDER, CHANGES_FOLDER);
    }

    /// <summary>
    /// Accepts only forward-slash relative paths ending in .md (any case) with no backslash or
    /// colon. Every segment must be non-empty and must not start with '.', which rules out ".",
    /// "..", hidden names and "a//b". For example, "specs/../x.md" fails on its ".." segment.
    /// </summary>
    private static bool IsSafeMarkdownRelativePath(string relativeFilePath)
    {
        if (string.IsNullOrEmpty(relativeFilePath) ||
            relativeFilePath.Contains('\\') ||
            relativeFilePath.Contains(':') ||
            relativeFilePath.StartsWith('/') ||
            Path.IsPathRooted(relativeFilePath) ||
            !relativeFilePath.EndsWith(".md", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return relativeFilePath.Split('/').All(segment =>
            segment.Length > 0 &&
            !segment.StartsWith('.'));
    }

    /// <summary>
    /// Runs a depth-first walk with a stack of '/'-joined relative directories, starting from the
    /// change directory itself (the empty string). Hidden entries are skipped, and every entry is
    /// re-resolved through ResolveWithinRoot so links leading outside the changes root are dropped.
    /// A directory that cannot be listed is logged and skipped rather than ending the walk.
    /// </summary>
    private List<string> ListMarkdownFiles(string changesRoot, string changeName)
    {
        var results = new List<string>();
        var pending = new Stack<string>();
        pending.Push(string.Empty);

        while (pending.Count > 0)
        {
            var relativeDirectory = pending.Pop();
            var changeRoot = Path.Combine(changesRoot, changeName);
            var absoluteDirectory = Path.Combine(
                changeRoot,
                relativeDirectory.Replace('/', Path.DirectorySeparatorChar));

            IEnumerable<string> entries;
            try
            {
                entries = Directory.EnumerateFileSystemEntries(absoluteDirectory);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Cannot list OpenSpec change directory {Directory}", absoluteDirectory);
                continue;
            }

            foreach (var entryPath in entries)
            {
                var entryName = Path.GetFileName(entryPath);
                if (entryName.StartsWith('.'))
                {
                    continue;
                }

                var relativePath = relativeDirectory.Length == 0
                    ? entryName
                    : relativeDirectory + "/" + entryName;
                var entrySegments = new[] { changeName }.Concat(relativePath.Split('/')).ToArray();
                // Containment is checked against the changes root, not the single change
                // directory.
                var resolved = ResolveWithinRoot(changesRoot, entrySegments);
                if (resolved == null)
                {
                    continue;
                }

                if (Directory.Exists(resolved))
                {
                    // For "specs/auth" the depth is 1, so it is queued. A path with six slashes is
                    // not.
                    var depth = relativePath.Count(character => character == '/');
                    if (depth < MaxChangeFileDepth)
                    {
                        pending.Push(relativePath);
                    }
                    continue;
                }

                if (entryName.EndsWith(".md", StringComparison.OrdinalIgnoreCase) && File.Exists(resolved))
                {
                    results.Add(relativePath);
                }
            }
        }

        // Stack order depends on enumeration, so the final ordinal sort is what makes output
        // stable.
        results.Sort(StringComparer.Ordinal);
        return results;
    }

    /// <summary>
    /// Resolves the root through any link first, then appends one segment at a time and resolves
    /// that step. A null resolution or a step outside the root rejects the whole path. Checking
    /// each step means a link partway down cannot redirect later segments elsewhere. Exceptions
    /// become null.
    /// </summary>
    private static string? ResolveWithinRoot(string changesRoot, params string[] segments)
    {
        try
        {
            var normalizedRoot = ResolveOneStep(Path.GetFullPath(changesRoot));
            if (normalizedRoot == null)
            {
                return null;
            }

            var currentPath = normalizedRoot;
            foreach (var segment in segments)
            {
                var nextPath = ResolveOneStep(Path.Combine(currentPath, segment));
                if (nextPath == null || !IsWithinDirectory(normalizedRoot, nextPath))
                {
                    return null;
                }
                currentPath = nextPath;
            }

            return currentPath;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Only the last component of the path is examined, which is why callers go segment by segment.
    /// A non-link, including a path that does not exist, is returned unchanged. A link becomes the
    /// full name of its final target, or null when no target is returned.
    /// </summary>
    private static string? ResolveOneStep(string path)
    {
        FileSystemInfo info = Directory.Exists(path)
            ? new DirectoryInfo(path)
            : new FileInfo(path);
        if (info.LinkTarget == null)
        {
            return path;
        }
        return info.ResolveLinkTarget(returnFinalTarget: true)?.FullName;
    }

    /// <summary>
    /// The directory itself counts as inside. Otherwise the path must start with the directory plus
    /// a separator, so "/p/openspec-old" does not match "/p/openspec". Comparison ignores case only
    /// on Windows.
    /// </summary>
    private static bool IsWithinDirectory(string directory, string path)
    {
        var comparison = OperatingSystem.IsWindows()
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;
        var directoryWithSeparator = directory.TrimEnd(
            Path.DirectorySeparatorChar,
            Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return path.Equals(
                   directoryWithSeparator.TrimEnd(Path.DirectorySeparatorChar),
                   comparison) ||
               path.StartsWith(directoryWithSeparator, comparison);
    }
}
