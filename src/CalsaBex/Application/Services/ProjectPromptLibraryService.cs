using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Volo.Abp.DependencyInjection;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads the project-scoped prompt library from
/// <c>&lt;projectRoot&gt;/.tallatia/prompts/</c> for the read-only browser page.
/// </summary>
/// <remarks>
/// This service only reads the workspace. It never writes, repairs, or initializes prompt
/// files. A prompt file's metadata always lives in its own YAML frontmatter:
/// title, description, version, id, priority, and tags are owned by the file itself, while
/// <c>index.yaml</c> contributes only organization (scenario collections). Top-level markdown
/// files are listed even when <c>index.yaml</c> does not know about them, because the prompt
/// file is the source of truth under the canonical-first contract. Paths are resolved through
/// <see cref="ProjectTextFilePaths"/>, which is the shared guard that rejects anything outside
/// the resolved project root.
/// </remarks>
public sealed class ProjectPromptLibraryService : IProjectPromptLibraryService
{
    internal const string FolderPath = ".tallatia/prompts";
    internal const string IndexFileName = "index.yaml";
    internal const int MaxPrompts = 200;
    internal const int MaxBodyBytes = 256 * 1024;
    internal const string DelimiterLine = "---";

    internal static readonly string[] FolderSegments = [".tallatia", "prompts"];

    private const string TitleKey = "title";
    private const string NameKey = "name";
    private const string DescriptionKey = "description";
    private const string VersionKey = "version";

    /// <inheritdoc />
    public ProjectPromptLibraryDto Read(string projectRoot)
    {
        var resolvedRoot = ProjectTextFilePaths.ResolveRoot(projectRoot);
        var folder = ResolveExistingFolder(resolvedRoot);
        var index = ReadIndex(resolvedRoot);
        var candidates = folder == null
            ? new List<ProjectPromptFileCandidate>()
            : ListCandidates(resolvedRoot, folder);
        // Disk names match index entries and collection members case-insensitively, so "Intro.md"
        // on disk satisfies "intro.md" in the index.
        var diskNames = new HashSet<string>(candidates.Select(candidate => candidate.FileName), StringComparer.OrdinalIgnoreCase);
        // Only an index in state "ok" yields a snapshot. Any other state leaves every prompt
        // "unindexed" and skips collections and missing-file reporting.
        var snapshot = index.State == "ok" ? index.Index.Prompts : null;

        var result = new ProjectPromptLibraryDto
        {
            Folder = FolderPath,
            Exists = folder != null,
            Truncated = candidates.Count > MaxPrompts,
            IndexState = index.State,
            IndexError = index.Error,
            IndexHash = index.Hash
        };

        // The cap applies before reading, so files that fail to read still use up slots and the
        // result can hold fewer than MaxPrompts prompts.
        foreach (var candidate in candidates.Take(MaxPrompts))
        {
            var prompt = ReadPrompt(candidate, snapshot);
            if (prompt is not null)
            {
                result.Prompts.Add(prompt);
            }
        }

        // A usable index only contributes collections. A missing or invalid index is
        // advisory, so it must never drive repair or cleanup responses.
        if (snapshot is not null)
        {
            result.Collections = BuildCollections(index.Index.Collections, diskNames);
            // Missing names come from both snapshot keys and collection members, so a collection
            // that references a file the snapshot never listed still shows up here.
            result.MissingFromDisk = BuildMissingFromDisk(snapshot, index.Index.Collections, diskNames);
        }

        return result;
    }

    /// <summary>Resolves the prompt library folder when it exists as a directory inside the project root.</summary>
    internal static string? ResolveExistingFolder(string root)
    {
        try
        {
            var folder = ProjectTextFilePaths.ResolveInsideRoot(root, FolderSegments);
            return Directory.Exists(folder) ? folder : null;
        }
        catch (Exception ex) when (ex is ArgumentException or FileNotFoundException)
        {
            return null;
        }
    }

    /// <summary>Reads and classifies <c>index.yaml</c>; never throws for file content.</summary>
    internal static ProjectPromptIndexReadResult ReadIndex(string root)
    {
        try
        {
            var path = ProjectTextFilePaths.ResolveInsideRoot(root, [.. FolderSegments, IndexFileName]);
            return ProjectPromptIndexFile.Read(path);
        }
        catch (Exception ex) when (ex is ArgumentException or FileNotFoundException)
        {
            return ProjectPromptIndexReadResult.Invalid(string.Empty, ex.Message);
        }
    }

    /// <summary>Lists top-level markdown files, ordered deterministically.</summary>
    internal static List<ProjectPromptFileCandidate> ListCandidates(string root, string folder)
    {
        IEnumerable<string> files;
        try
        {
            files = Directory.EnumerateFiles(folder);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return [];
        }

        var candidates = new List<ProjectPromptFileCandidate>();
        foreach (var file in files)
        {
            var fileName = Path.GetFileName(file);
            if (!IsMarkdownFileName(fileName))
            {
                continue;
            }

            // Boundary check: a markdown entry that escapes the project root is skipped
            // rather than listed. Directories that end in .md are skipped the same way.
            if (ProjectTextFilePaths.ResolveEntry(file, root) is not FileInfo fileInfo)
            {
                continue;
            }

            candidates.Add(new ProjectPromptFileCandidate(fileName, fileInfo.FullName));
        }

        // Sorting case-insensitively groups names that differ only in case, and the ordinal
        // tiebreak fixes their order, so "A.md" and "a.md" always list in the same sequence.
        return candidates
            .OrderBy(candidate => candidate.FileName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(candidate => candidate.FileName, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>True when a file name is a markdown document under any letter case.</summary>
    internal static bool IsMarkdownFileName(string fileName)
    {
        // Path.GetExtension returns only the last extension, so "notes.md.bak" is rejected and
        // "x.tar.md" is accepted.
        return string.Equals(Path.GetExtension(fileName), ".md", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Decodes file content, removing a byte-order mark and normalizing CRLF.</summary>
    internal static string DecodeText(byte[] bytes)
    {
        var text = Encoding.UTF8.GetString(bytes);
        // Only a single leading U+FEFF is stripped. Without this, the first line would fail to
        // match the "---" delimiter.
        if (text.Length > 0 && text[0] == '\uFEFF')
        {
            text = text[1..];
        }

        // Bare "\r" line endings are left as they are. Only CRLF becomes LF, which the line split
        // and the TrimEnd checks rely on.
        return text.Replace("\r\n", "\n", StringComparison.Ordinal);
    }

    /// <summary>
    /// Parses a prompt file: an optional leading <c>---</c> frontmatter block followed by the
    /// markdown body. Files without a frontmatter block have no metadata.
    /// </summary>
    internal static ProjectPromptParts ParseParts(string text)
    {
        var lines = text.Split('\n');
        // The opening delimiter must be the very first line. A blank line or text before "---"
        // makes the whole file body with no metadata.
        if (lines.Length == 0 || lines[0].TrimEnd() != DelimiterLine)
        {
            return ProjectPromptParts.WithoutFrontMatter(text);
        }

        var closing = 1;
        while (closing < lines.Length && lines[closing].TrimEnd() != DelimiterLine)
        {
            closing++;
        }

        // An unclosed block keeps the full text as body and reports an error instead of treating
        // the rest of the file as YAML.
        if (closing == lines.Length)
        {
            return ProjectPromptParts.WithError(text, "The frontmatter block is not closed.");
        }

        // For "---\na: 1\n---\nbody" this takes lines 1..2, giving "a: 1", and the body becomes
        // "body".
        var rawFrontMatter = string.Join('\n', lines[1..closing]);
        var parsed = ParseFrontMatter(rawFrontMatter);
        if (parsed.Error is not null)
        {
            return ProjectPromptParts.WithError(text, parsed.Error);
        }

        var body = string.Join('\n', lines[(closing + 1)..]);
        return new ProjectPromptParts(
            rawFrontMatter,
            body,
            ReadScalar(parsed.Scalars, TitleKey) ?? ReadScalar(parsed.Scalars, NameKey),
            ReadScalar(parsed.Scalars, DescriptionKey),
            ReadScalar(parsed.Scalars, VersionKey),
            parsed.Scalars
                .Where(pair => pair.Key is not TitleKey and not DescriptionKey and not VersionKey)
                .ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.Ordinal),
            null);
    }

    /// <summary>Parses the frontmatter mapping as YAML.</summary>
    internal static ProjectPromptFrontMatter ParseFrontMatter(string rawFrontMatter)
    {
        var scalars = new Dictionary<string, string>(StringComparer.Ordinal);
        // Whitespace-only frontmatter counts as no metadata, not as an error.
        if (rawFrontMatter.Trim().Length == 0)
        {
            return new ProjectPromptFrontMatter(scalars, null);
        }

        try
        {
            var stream = new YamlStream();
            stream.Load(new StringReader(rawFrontMatter));
            // A block holding only YAML comments loads with no documents, and this case is treated
            // like empty frontmatter.
            if (stream.Documents.Count == 0)
            {
                return new ProjectPromptFrontMatter(scalars, null);
            }

            if (stream.Documents[0].RootNode is not YamlMappingNode mapping)
            {
                return new ProjectPromptFrontMatter(scalars, "The frontmatter must be a YAML mapping.");
            }

            // Non-scalar values such as lists or nested maps, and non-scalar keys, are skipped
            // silently. A repeated key keeps its last value.
            foreach (var entry in mapping.Children)
            {
                if (entry.Key is YamlScalarNode key && key.Value is not null &&
                    entry.Value is YamlScalarNode value)
                {
                    // A YAML null such as "key:" with no value is stored as an empty string, so
                    // ReadScalar treats it as absent.
                    scalars[key.Value] = value.Value ?? string.Empty;
                }
            }

            return new ProjectPromptFrontMatter(scalars, null);
        }
        catch (YamlException ex)
        {
            return new ProjectPromptFrontMatter(scalars, "The frontmatter is not valid YAML: " + ex.Message);
        }
    }

    /// <summary>
    /// Truncates text to at most <paramref name="maxBytes"/> UTF-8 bytes without splitting a
    /// multi-byte character.
    /// </summary>
    internal static string TruncateUtf8(string text, int maxBytes, out bool truncated)
    {
        // This fast path returns the text unchanged when it already fits, which avoids the
        // character-by-character walk.
        if (Encoding.UTF8.GetByteCount(text) <= maxBytes)
        {
            truncated = false;
            return text;
        }

        var bytes = 0;
        var index = 0;
        while (index < text.Length)
        {
            // A valid surrogate pair is measured as one 4-byte character so the cut never
            // separates the pair. A lone surrogate is measured by itself.
            var length = char.IsHighSurrogate(text[index]) && index + 1 < text.Length && char.IsLowSurrogate(text[index + 1])
                ? 2
                : 1;
            var next = Encoding.UTF8.GetByteCount(text.AsSpan(index, length));
            // With maxBytes 5 and "ab€€", the first € brings the total to 5 bytes and the second
            // would reach 8, so "ab€" is returned.
            if (bytes + next > maxBytes)
            {
                break;
            }

            bytes += next;
            index += length;
        }

        truncated = true;
        return text[..index];
    }

    /// <summary>Reads one prompt file into a view model; returns null when the file cannot be read.</summary>
    private static ProjectPromptDto? ReadPrompt(
        ProjectPromptFileCandidate candidate,
        Dictionary<string, ProjectPromptIndexEntry>? snapshot)
    {
        byte[] bytes;
        FileInfo fileInfo;
        try
        {
            bytes = File.ReadAllBytes(candidate.FullPath);
            // FileInfo is built after the read, so ModifiedAt can come from a later write than the
            // bytes that were hashed.
            fileInfo = new FileInfo(candidate.FullPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }

        // The hash covers the raw bytes, including any BOM and CRLF, not the decoded text.
        var hash = ProjectPromptIndexFile.ComputeHash(bytes);
        // Frontmatter errors do not drop the file. The prompt is still listed, with the whole text
        // as body and the error attached.
        var parts = ParseParts(DecodeText(bytes));
        var trimmedBody = TruncateUtf8(parts.Body, MaxBodyBytes, out var bodyTruncated);

        return new ProjectPromptDto
        {
            RelativePath = FolderPath + "/" + candidate.FileName,
            FileName = candidate.FileName,
            Title = parts.Title ?? Path.GetFileNameWithoutExtension(candidate.FileName),
            Description = parts.Description,
            Version = parts.Version,
            Metadata = parts.Metadata,
            FrontMatter = parts.FrontMatter,
            Body = trimmedBody,
            BodyTruncated = bodyTruncated,
            FrontMatterError = parts.FrontMatterError,
            IndexStatus = ResolveIndexStatus(candidate.FileName, hash, snapshot),
            Hash = hash,
            Size = bytes.Length,
            ModifiedAt = new DateTimeOffset(fileInfo.LastWriteTimeUtc)
        };
    }

    /// <summary>Classifies how a prompt file relates to the index snapshot.</summary>
    private static string ResolveIndexStatus(
        string fileName,
        string hash,
        Dictionary<string, ProjectPromptIndexEntry>? snapshot)
    {
        // Lookup uses the snapshot's own key comparer, which may differ from the case-insensitive
        // matching used for disk names.
        if (snapshot is null || !snapshot.TryGetValue(fileName, out var entry))
        {
            return "unindexed";
        }

        // Hex case differences in the stored SHA-256 do not make an entry stale.
        return string.Equals(entry.Sha256, hash, StringComparison.OrdinalIgnoreCase)
            ? "indexed"
            : "stale";
    }

    /// <summary>Resolves collection membership against the prompt files present on disk.</summary>
    private static List<ProjectPromptCollectionDto> BuildCollections(
        List<ProjectPromptIndexCollection> collections,
        HashSet<string> diskNames)
    {
        return collections.Select(collection => new ProjectPromptCollectionDto
        {
            Id = collection.Id,
            Title = string.IsNullOrWhiteSpace(collection.Title) ? collection.Id : collection.Title,
            Description = collection.Description,
            Prompts = collection.Prompts
                .Where(diskNames.Contains)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList()
        }).ToList();
    }

    /// <summary>
    /// Lists file names the snapshot remembers but the disk no longer has, so the page can
    /// offer repair and cleanup without deleting anything automatically.
    /// </summary>
    private static List<string> BuildMissingFromDisk(
        Dictionary<string, ProjectPromptIndexEntry> snapshot,
        List<ProjectPromptIndexCollection> collections,
        HashSet<string> diskNames)
    {
        // The case-insensitive sorted set removes duplicates between snapshot keys and collection
        // members and gives a stable alphabetical order.
        var missing = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var fileName in snapshot.Keys.Where(fileName => !diskNames.Contains(fileName)))
        {
            missing.Add(fileName);
        }

        foreach (var member in collections.SelectMany(collection => collection.Prompts)
                                          .Where(member => !diskNames.Contains(member)))
        {
            missing.Add(member);
        }

        return missing.ToList();
    }

    /// <summary>Reads an optional non-blank top-level frontmatter scalar.</summary>
    private static string? ReadScalar(Dictionary<string, string> scalars, string key)
    {
        return scalars.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value) ? value : null;
    }
}

/// <summary>Outcome of reading <c>index.yaml</c> for the prompt library endpoint.</summary>
internal sealed record ProjectPromptIndexReadResult(
    string State,
    ProjectPromptIndexFile Index,
    string Hash,
    string? Error)
{
    /// <summary>True when the index file is present but unusable.</summary>
    public bool IsInvalid => State == "invalid";

    /// <summary>Creates an unusable result carrying the observed file hash for stale-action guards.</summary>
    public static ProjectPromptIndexReadResult Invalid(string hash, string error)
    {
        // An invalid result carries an empty index, so callers must check State before they use
        // Index.
        return new ProjectPromptIndexReadResult("invalid", new ProjectPromptIndexFile(), hash, error);
    }
}

/// <summary>A top-level markdown file discovered inside the prompt library folder.</summary>
internal sealed record ProjectPromptFileCandidate(string FileName, string FullPath);

/// <summary>The frontmatter mapping parsed from a prompt file.</summary>
/// <param name="Scalars">Top-level string scalars keyed by their original YAML key.</param>
/// <param name="Error">Parse failure message, or null when the frontmatter parsed cleanly.</param>
internal sealed record ProjectPromptFrontMatter(
    Dictionary<string, string> Scalars,
    string? Error);
