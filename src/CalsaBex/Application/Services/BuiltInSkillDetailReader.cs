using System.Text;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads the detail snapshot of a shipped built-in skill on the request they are
/// served: the SKILL.md front matter and body plus the bundle's regular-file
/// inventory. Holds no document content—everything is derived per request, so an
/// update to the shipped catalog is reflected immediately with nothing to keep
/// consistent.
/// </summary>
public sealed class BuiltInSkillDetailReader : ITransientDependency
{
    /// <summary>
    /// Only the delimiter-fenced block at the start of the document is treated as
    /// front matter. The block is read (and parsed) only when its bytes fit within
    /// this limit;
    /// anything larger degrades to "no front matter", which gives the block denial-
    /// of-service protection without a separate byte cut.
    /// </summary>
    internal const int FrontMatterLimitBytes = 32 * 1024;

    /// <summary>
    /// The Markdown body returned to clients is cut at this many bytes so one odd
    /// document cannot flood the response.
    /// </summary>
    internal const int BodyLimitBytes = 64 * 1024;

    /// <summary>
    /// The file inventory returned to clients is cut at this many entries;
    /// FileCount and TotalSizeBytes still cover the whole inventory.
    /// </summary>
    internal const int FileListLimit = 500;

    private const int Utf8BomLength = 3;

    /// <summary>
    /// The prefix read from disk: enough to settle the front matter block within its
    /// limit and the body within its own.
    /// </summary>
    private const int ReadLimitBytes = FrontMatterLimitBytes + BodyLimitBytes + Utf8BomLength;

    private const string FrontMatterDelimiter = "---";
    private const string NameKey = "name";
    private const string DescriptionKey = "description";
    private const string GitHubSourceType = "github";
    private const string GitHubBaseUrl = "https://github.com/";

    /// <summary>
    /// Shown to the user when the document or its bundle cannot be read; the
    /// underlying exception goes to the log only.
    /// </summary>
    private const string UnreadableDocumentMessage = "The skill document could not be read. Try again.";

    private static readonly string[] LicenseFilePrefixes = ["LICENSE", "LICENCE", "NOTICE", "COPYING"];

    private readonly ILogger<BuiltInSkillDetailReader> _logger;

    public BuiltInSkillDetailReader(ILogger<BuiltInSkillDetailReader> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Builds one skill's detail snapshot. enabled carries the selection state the
    /// caller already resolved; this reader holds no selection state of its own.
    /// Throws UserFriendlyException for a document that cannot be read.
    /// </summary>
    public BuiltInSkillDetailDto Read(BuiltInSkillCatalogItem skill, bool enabled)
    {
        ArgumentNullException.ThrowIfNull(skill);

        try
        {
            var documentPath = Path.Combine(skill.Path, "SKILL.md");
            // The document is read once. The front matter split, the YAML parse and the body all
            // work from this one prefix and its real file length.
            var prefix = ReadPrefix(documentPath, out var fileLength, out var length);
            var split = SplitFrontMatter(prefix, length, fileLength);
            var frontMatter = ParseFrontMatter(skill.Slug, split.FrontMatterText);
            var body = ReadBody(prefix, length, fileLength, split.BodyOffset);

            // Enumeration errors are caught by the same handler as document errors, so an
            // unreadable bundle is reported like an unreadable document.
            var files = ListRegularFiles(skill.Path)
                .OrderBy(file => file.RelativePath, StringComparer.Ordinal)
                .ToList();

            return new BuiltInSkillDetailDto
            {
                Slug = skill.Slug,
                Name = frontMatter.Name,
                Description = frontMatter.Description,
                Version = skill.Version,
                Enabled = enabled,
                Metadata = frontMatter.Metadata,
                Source = new BuiltInSkillDetailSourceDto
                {
                    Type = skill.SourceType,
                    Repository = skill.Repository,
                    Ref = skill.Ref,
                    Path = skill.SourcePath,
                    Url = BuildGitHubSourceUrl(skill.SourceType, skill.Repository, skill.Ref, skill.SourcePath),
                },
                ContentHash = skill.ContentHash,
                Files = files
                    .Take(FileListLimit)
                    .Select(file => new BuiltInSkillFileEntryDto { Path = file.RelativePath, SizeBytes = file.SizeBytes })
                    .ToList(),
                FileCount = files.Count,
                TotalSizeBytes = files.Sum(file => file.SizeBytes),
                FilesTruncated = files.Count > FileListLimit,
                LicenseFiles = files
                    .Where(file => !file.RelativePath.Contains('/') && IsLicenseFileName(file.RelativePath))
                    .Select(file => file.RelativePath)
                    .ToList(),
                Body = body.Text,
                BodyTruncated = body.Truncated,
                BodySizeBytes = body.SizeBytes,
            };
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(exception, "Built-in skill '{Slug}' could not be read for its detail.", skill.Slug);

            // The inner exception is not attached, so the file-system error text and paths reach
            // only the log written just above, never the client.
            throw new UserFriendlyException(
                UnreadableDocumentMessage,
                code: null,
                details: null,
                innerException: null,
                logLevel: LogLevel.Warning);
        }
    }

    /// <summary>
    /// Builds the HTTP source page for a GitHub bundle, or null when the source type
    /// is not GitHub or the source identity cannot be represented as a safe GitHub URL.
    /// </summary>
    internal static string? BuildGitHubSourceUrl(
        string? sourceType,
        string? repository,
        string? gitRef,
        string? sourcePath)
    {
        if (!string.Equals(sourceType, GitHubSourceType, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var repositoryParts = repository?.Split('/');
        // The repository must be exactly owner/name. Null, a single segment, or extra slashes all
        // return null.
        if (repositoryParts is not { Length: 2 }
            || !IsSafeLinkSegment(repositoryParts[0])
            || !IsSafeLinkSegment(repositoryParts[1]))
        {
            return null;
        }

        // A ref or path may hold several slash-separated segments, but an empty segment from a
        // leading, trailing or doubled slash fails the check.
        if (string.IsNullOrEmpty(gitRef) || !gitRef.Split('/').All(IsSafeLinkSegment))
        {
            return null;
        }

        if (string.IsNullOrEmpty(sourcePath) || !sourcePath.Split('/').All(IsSafeLinkSegment))
        {
            return null;
        }

        return $"{GitHubBaseUrl}{EscapePath(repositoryParts[0])}/{EscapePath(repositoryParts[1])}/tree/{EscapePath(gitRef)}/{EscapePath(sourcePath)}";
    }

    private static bool IsSafeLinkSegment(string segment)
    {
        // Rejecting "." and ".." keeps a segment from moving the link to another level of the
        // repository tree. Only ASCII letters, digits, '-', '.' and '_' are accepted.
        return segment.Length > 0
            && segment != "."
            && segment != ".."
            && segment.All(character => char.IsAsciiLetterOrDigit(character)
                || character == '-'
                || character == '.'
                || character == '_');
    }

    private static string EscapePath(string value)
    {
        return string.Join("/", value.Split('/').Select(Uri.EscapeDataString));
    }

    private static bool IsLicenseFileName(string fileName) =>
        LicenseFilePrefixes.Any(prefix => fileName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Reads at most ReadLimitBytes from the front of the document. fileLength is
    /// the whole file's size, which normally exceeds length and lets callers report
    /// the size of a body that was not even read.
    /// </summary>
    private static byte[] ReadPrefix(string documentPath, out long fileLength, out int length)
    {
        using var stream = new FileStream(
            documentPath,
            FileMode.Open,
            FileAccess.Read,
            FileShare.ReadWrite | FileShare.Delete,
            4096,
            FileOptions.SequentialScan);

        fileLength = stream.Length;
        // The cast cannot overflow because the size is capped at ReadLimitBytes. An empty file
        // gives a zero-length buffer.
        var buffer = new byte[(int)Math.Min(fileLength, ReadLimitBytes)];
        length = 0;

        // Stream.Read may return fewer bytes than asked, so reading repeats until the buffer is
        // full or the stream ends. If the file shrank meanwhile, length ends below the buffer
        // size.
        while (length < buffer.Length)
        {
            var read = stream.Read(buffer, length, buffer.Length - length);
            if (read == 0)
            {
                break;
            }

            length += read;
        }

        return buffer;
    }

    private static DocumentSplit SplitFrontMatter(byte[] buffer, int length, long fileLength)
    {
        // A UTF-8 byte order mark is skipped so that a document starting with one can still open
        // with the delimiter line. The check needs at least three bytes read. When no front matter
        // is found, the body also starts after the mark.
        var bodyOffset = length >= Utf8BomLength
            && buffer[0] == 0xEF
            && buffer[1] == 0xBB
            && buffer[2] == 0xBF
            ? Utf8BomLength
            : 0;

        var openingEnd = FindLineEnd(buffer, length, bodyOffset);
        if (openingEnd < 0 || !IsDelimiterLine(buffer, bodyOffset, openingEnd))
        {
            return new DocumentSplit(null, bodyOffset);
        }

        var contentStart = openingEnd + 1;
        var position = contentStart;
        // The loop runs while position <= length so that a closing delimiter that is the file's
        // last line, with no trailing newline, is still tested.
        while (position <= length)
        {
            // The block's bytes are the limit: once this many have been seen with
            // the closing delimiter still out of reach the block is "no front
            // matter", and nothing beyond needs examining. This keeps a bad
            // document cheap without a separate byte cut that could divide a
            // multi-byte character and disturb the parse.
            if (position - contentStart > FrontMatterLimitBytes)
            {
                break;
            }

            var lineEnd = FindLineEnd(buffer, length, position);
            // A missing newline is only conclusive when the whole file is in the buffer. If the
            // prefix ended mid-line, the closing delimiter may lie beyond what was read, so the
            // block counts as absent rather than closed at the buffer's end.
            if (lineEnd < 0 && length < fileLength)
            {
                // A line running past the prefix: the block cannot close within
                // its limit.
                break;
            }

            var content = lineEnd < 0 ? length : lineEnd;
            if (IsDelimiterLine(buffer, position, content))
            {
                if (position - contentStart > FrontMatterLimitBytes)
                {
                    break;
                }

                // With no newline after the closing delimiter the body starts at length and is
                // empty.
                var bodyStart = lineEnd < 0 ? length : lineEnd + 1;
                // The text handed to the parser excludes both delimiter lines. It is decoded only
                // once the block is known to close within the limit.
                var frontMatterText = Encoding.UTF8.GetString(buffer, contentStart, position - contentStart);
                return new DocumentSplit(frontMatterText, bodyStart);
            }

            if (lineEnd < 0)
            {
                // The whole file was read and still holds no closing delimiter line.
                break;
            }

            position = lineEnd + 1;
        }

        return new DocumentSplit(null, bodyOffset);
    }

    private static int FindLineEnd(byte[] buffer, int length, int from)
    {
        if (from >= length)
        {
            return -1;
        }

        // Returns -1 both when from is at or past length and when no newline remains. Callers
        // treat either case as a line running to the end of the data read.
        return Array.IndexOf(buffer, (byte)'\n', from, length - from);
    }

    /// <summary>
    /// A delimiter line is exactly three hyphens once trailing spaces, tabs and a
    /// trailing carriage return are ignored. Leading spaces or tabs are not trimmed
    /// away: any leading whitespace makes the line something other than a delimiter.
    /// </summary>
    private static bool IsDelimiterLine(byte[] buffer, int from, int to)
    {
        var end = to;
        while (end > from)
        {
            var character = buffer[end - 1];
            if (character != (byte)'\r' && character != (byte)' ' && character != (byte)'\t')
            {
                break;
            }

            end--;
        }

        if (end - from != FrontMatterDelimiter.Length)
        {
            return false;
        }

        for (var index = 0; index < FrontMatterDelimiter.Length; index++)
        {
            if (buffer[from + index] != (byte)FrontMatterDelimiter[index])
            {
                return false;
            }
        }

        return true;
    }

    private FrontMatter ParseFrontMatter(string slug, string? frontMatterText)
    {
        if (frontMatterText is null)
        {
            _logger.LogDebug("Built-in skill '{Slug}' has no front matter block. Its detail uses the slug as the name and an empty description.", slug);
            return new FrontMatter(slug, string.Empty, []);
        }

        YamlMappingNode? root;
        try
        {
            var stream = new YamlStream();
            stream.Load(new StringReader(frontMatterText));
            // An empty or comment-only block has no YAML document. It falls back like a missing
            // block, but without a log entry.
            if (stream.Documents.Count == 0)
            {
                return new FrontMatter(slug, string.Empty, []);
            }

            // Only the first YAML document is used. A scalar or sequence root fails this cast and
            // leads to the fallback below.
            root = stream.Documents[0].RootNode as YamlMappingNode;
        }
        catch (Exception exception) when (exception is YamlException or InvalidOperationException)
        {
            _logger.LogDebug(
                exception,
                "Built-in skill '{Slug}' has front matter that cannot be parsed. Its detail uses the slug as the name and an empty description.",
                slug);
            return new FrontMatter(slug, string.Empty, []);
        }

        if (root is null)
        {
            _logger.LogDebug(
                "Built-in skill '{Slug}' has front matter that is not a mapping. Its detail uses the slug as the name and an empty description.",
                slug);
            return new FrontMatter(slug, string.Empty, []);
        }

        string? name = null;
        string? description = null;
        var metadata = new List<BuiltInSkillMetadataPairDto>();
        foreach (var (keyNode, valueNode) in root.Children)
        {
            // Keys that are not non-empty scalars, such as a mapping used as a key, are skipped
            // without error.
            if (keyNode is not YamlScalarNode { Value.Length: > 0 } keyScalar)
            {
                continue;
            }

            var key = keyScalar.Value!;
            // The reserved keys are matched case-sensitively. A "name" or "description" whose
            // value is not a scalar does not count as reserved and falls through to the metadata
            // table.
            if (key == NameKey && valueNode is YamlScalarNode nameScalar)
            {
                name = nameScalar.Value?.Trim();
                continue;
            }

            if (key == DescriptionKey && valueNode is YamlScalarNode descriptionScalar)
            {
                description = descriptionScalar.Value?.Trim();
                continue;
            }

            AddMetadata(metadata, key, valueNode);
        }

        // A name that is missing or only whitespace falls back to the slug, while a missing
        // description becomes empty. If a reserved key appears more than once, the last scalar
        // value seen wins.
        return new FrontMatter(string.IsNullOrWhiteSpace(name) ? slug : name!, description ?? string.Empty, metadata);
    }

    /// <summary>
    /// Adds a non-reserved front-matter key to the metadata table. Scalars become one
    /// row; a mapping becomes one dotted-key row per leaf; a sequence becomes one row
    /// whose value joins the trimmed non-empty scalar items with ', '. Non-scalar
    /// sequence items are skipped.
    /// </summary>
    private static void AddMetadata(
        List<BuiltInSkillMetadataPairDto> metadata,
        string key,
        YamlNode node)
    {
        if (node is YamlScalarNode scalar)
        {
            AddPair(metadata, key, scalar.Value);
            return;
        }

        if (node is YamlMappingNode mapping)
        {
            foreach (var (keyNode, valueNode) in mapping.Children)
            {
                if (keyNode is not YamlScalarNode { Value.Length: > 0 } childKey)
                {
                    continue;
                }

                // Nested mappings recurse, so author: { name: X } becomes the row "author.name".
                // Deeper levels add one dotted segment each.
                AddMetadata(metadata, key + "." + childKey.Value, valueNode);
            }

            return;
        }

        if (node is YamlSequenceNode sequence)
        {
            var values = sequence.Children
                .OfType<YamlScalarNode>()
                .Select(item => item.Value?.Trim())
                .Where(item => !string.IsNullOrEmpty(item));
            // A sequence with no usable scalar items joins to an empty string, which AddPair
            // drops, so no row is added.
            AddPair(metadata, key, string.Join(", ", values));
        }
    }

    private static void AddPair(List<BuiltInSkillMetadataPairDto> metadata, string key, string? value)
    {
        var trimmed = value?.Trim();
        // Values that are empty after trimming, including YAML null, never produce a row.
        if (!string.IsNullOrEmpty(trimmed))
        {
            metadata.Add(new BuiltInSkillMetadataPairDto { Key = key, Value = trimmed });
        }
    }

    private static BodyText ReadBody(byte[] buffer, int length, long fileLength, int bodyOffset)
    {
        // The truncation decision uses the file's real size, not the bytes read. For example, with
        // fileLength 100,000 and bodyOffset 500, 99,500 > 65,536, so the body is cut to
        // min(65,536, 98,307 - 500) = 65,536 bytes. SizeBytes still reports 99,500.
        var availableBodyBytes = fileLength - bodyOffset;
        var truncated = availableBodyBytes > BodyLimitBytes;
        var bodyLength = truncated
            ? Math.Min(BodyLimitBytes, length - bodyOffset)
            : length - bodyOffset;

        if (truncated)
        {
            // A byte cut mid-character must not break the UTF-8 decode.
            bodyLength = TrimIncompleteUtf8Tail(buffer, bodyOffset, bodyLength);
        }

        var text = Encoding.UTF8.GetString(buffer, bodyOffset, bodyLength);

        // Presentation only, never a measurement: SizeBytes keeps the original
        // byte length.
        return new BodyText(text.TrimStart('\r', '\n'), truncated, availableBodyBytes);
    }

    /// <summary>
    /// Drops a trailing partial UTF-8 sequence from count so a byte cut cannot turn
    /// into a decoded replacement character. Incomplete bytes at the cut read as
    /// continuation bytes, so walking back until the sequence start shows its
    /// expected width still not completed removes them.
    /// </summary>
    private static int TrimIncompleteUtf8Tail(byte[] buffer, int offset, int count)
    {
        var end = offset + count;
        // A UTF-8 sequence is at most four bytes, so only the last four positions need examining.
        // If every one of them is a continuation byte, count is returned unchanged.
        for (var position = end - 1; position >= offset && position >= end - 4; position--)
        {
            var candidate = buffer[position];
            if ((candidate & 0xC0) == 0x80)
            {
                continue;
            }

            // An invalid lead byte is given width 1, so it is kept and decoded as is rather than
            // trimmed.
            var sequenceLength = (candidate & 0x80) == 0x00
                ? 1
                : (candidate & 0xE0) == 0xC0
                    ? 2
                    : (candidate & 0xF0) == 0xE0
                        ? 3
                        : (candidate & 0xF8) == 0xF0
                            ? 4
                            : 1;

            // For example, if the cut leaves E2 82 at the end, the lead E2 wants 3 bytes but only
            // 2 are present, so both are dropped. A complete sequence ending exactly at the cut is
            // kept.
            return end - position >= sequenceLength ? count : position - offset;
        }

        return count;
    }

    /// <summary>
    /// Walks the tree rooted at directory. A regular file is listed; a symlink or a
    /// reparse point—including a directory one—is excluded, and its target is never
    /// read. Enumeration errors propagate to Read, which reports the document as
    /// unreadable.
    /// </summary>
    private List<RegularFile> ListRegularFiles(string skillRoot)
    {
        var files = new List<RegularFile>();
        CollectRegularFiles(new DirectoryInfo(skillRoot), string.Empty, files);
        return files;
    }

    private void CollectRegularFiles(
        DirectoryInfo directory,
        string relativePrefix,
        List<RegularFile> files)
    {
        foreach (var entry in directory.EnumerateFileSystemInfos())
        {
            // The check runs before the type switch, so a directory link is neither recursed into
            // nor listed as a file.
            if (IsLinkOrReparsePoint(entry))
            {
                // Never followed, never listed. Reading or resolving a link target
                // could reach outside the skill directory or loop forever.
                continue;
            }

            switch (entry)
            {
                case DirectoryInfo subdirectory:
                    // Relative paths always use '/' whatever the platform separator. The licence
                    // filter and the file ordering both rely on this.
                    CollectRegularFiles(subdirectory, relativePrefix + subdirectory.Name + "/", files);
                    break;
                case FileInfo file:
                    // The length comes from enumeration metadata. File contents are never opened
                    // here.
                    files.Add(new RegularFile(relativePrefix + file.Name, file.Length));
                    break;
            }
        }
    }

    /// <summary>
    /// Covers both signals the platform reports for a link: LinkTarget for symlinks
    /// and junctions, and the ReparsePoint attribute for other reparse points.
    /// </summary>
    private static bool IsLinkOrReparsePoint(FileSystemInfo entry)
    {
        // LinkTarget alone misses reparse points that are not links. The attribute alone would
        // depend on how each platform reports symlinks, so both are checked.
        return entry.LinkTarget is not null
            || (entry.Attributes & FileAttributes.ReparsePoint) != 0;
    }

    private sealed record DocumentSplit(string? FrontMatterText, int BodyOffset);

    private sealed record FrontMatter(
        string Name,
        string Description,
        List<BuiltInSkillMetadataPairDto> Metadata);

    private sealed record BodyText(string Text, bool Truncated, long SizeBytes);

    private sealed record RegularFile(string RelativePath, long SizeBytes);
}
