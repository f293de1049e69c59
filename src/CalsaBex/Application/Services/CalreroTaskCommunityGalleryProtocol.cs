/*
 * Checks and converts the JSON documents of a community task gallery: an index that lists tasks,
 * and a per-task detail document. It also builds and resolves the relative paths those documents
 * point to. Each Try method either fills its result and sets error to null, or leaves the result
 * null and returns false with the first failure message; checks run in a fixed order and stop at
 * the first failure. The index and detail parsers share the same ID, version, hash and package
 * path rules. Their private DTOs are mapped into the public gallery records through small Read
 * helpers that replace missing parts with empty values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace CalsaBex.Application.Services;

public static partial class CalreroTaskCommunityGalleryProtocol
{
    /// <summary>
    /// The web defaults match JSON names case-insensitively with camelCase naming, so a DTO
    /// property SchemaVersion reads the JSON key "schemaVersion". These options are shared by both
    /// parsers.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// The index and detail documents must both declare exactly this value. A document without the
    /// field deserializes to 0 and is rejected.
    /// </summary>
    public const int SupportedSchemaVersion = 1;
    public const string DetailPathPrefix = "/tasks/";
    public const string DetailPathSuffix = ".json";
    public const string PackagePathPrefix = "/packages/";
    public const string PackagePathSuffix = ".zip";

    /// <summary>
    /// Task IDs start with a lowercase letter or digit, followed by lowercase letters, digits or
    /// hyphens. For example "csv-export2" matches, while "-csv", "Csv" and "csv_export" do not.
    /// </summary>
    [GeneratedRegex("^[a-z0-9][a-z0-9-]*$")]
    private static partial Regex TaskIdPattern();

    /// <summary>
    /// Versions have exactly three numeric dot-separated parts. "1.10.0" matches, while "1.2",
    /// "v1.2.3" and "1.2.3-beta" do not.
    /// </summary>
    [GeneratedRegex(@"^[0-9]+\.[0-9]+\.[0-9]+$")]
    private static partial Regex VersionPattern();

    /// <summary>
    /// The hash must be exactly 64 lowercase hexadecimal characters, so an uppercase hex string
    /// fails this check.
    /// </summary>
    [GeneratedRegex("^[a-f0-9]{64}$")]
    private static partial Regex Sha256Pattern();

    public static bool IsValidTaskId(string value) =>
        !string.IsNullOrEmpty(value) && TaskIdPattern().IsMatch(value);

    public static bool IsValidVersion(string value) =>
        !string.IsNullOrEmpty(value) && VersionPattern().IsMatch(value);

    public static bool IsValidSha256(string value) =>
        !string.IsNullOrEmpty(value) && Sha256Pattern().IsMatch(value);

    /// <summary>
    /// Concatenates without validating, e.g. "csv-export" gives "/tasks/csv-export.json". The
    /// parsers compare advertised URLs against this exact string.
    /// </summary>
    public static string BuildDetailPath(string taskId) =>
        DetailPathPrefix + taskId + DetailPathSuffix;

    /// <summary>
    /// For example, "csv-export" gives "/packages/csv-export.zip".
    /// </summary>
    public static string BuildPackagePath(string taskId) =>
        PackagePathPrefix + taskId + PackagePathSuffix;

    /// <summary>
    /// Resolves a path advertised by the trusted index against the configured origin,
    /// while staying on the same scheme, host, and port.
    /// </summary>
    public static bool TryResolveTrustedUrl(
        Uri baseUri,
        string relativePath,
        out Uri absolute,
        out string error)
    {
        // The out value stays null on every failure path, and only the final success path sets it.
        absolute = null;

        if (string.IsNullOrWhiteSpace(relativePath))
        {
            error = "Community URL is empty.";
            return false;
        }

        var candidate = relativePath.Trim();
        // The path must start with one slash. A leading "//" is refused because a reference
        // starting with "//" would name a different host.
        if (!candidate.StartsWith('/') || candidate.StartsWith("//", StringComparison.Ordinal))
        {
            error = $"Community URL '{candidate}' must be a site-root-relative path.";
            return false;
        }

        // Backslashes, any ".." sequence and absolute URIs are refused before resolving, so the
        // result cannot climb above the base path.
        if (candidate.Contains('\\', StringComparison.Ordinal) ||
            candidate.Contains("..", StringComparison.Ordinal) ||
            Uri.IsWellFormedUriString(candidate, UriKind.Absolute))
        {
            error = $"Community URL '{candidate}' is not allowed.";
            return false;
        }

        if (!Uri.TryCreate(baseUri, candidate.TrimStart('/'), out var resolved))
        {
            error = $"Community URL '{candidate}' could not be resolved.";
            return false;
        }

        // After resolving, the result must sit under the base URI and keep its scheme, host
        // (compared case-insensitively) and port.
        if (!baseUri.IsBaseOf(resolved) ||
            resolved.Scheme != baseUri.Scheme ||
            !string.Equals(resolved.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase) ||
            resolved.Port != baseUri.Port)
        {
            error = $"Community URL '{candidate}' resolves outside the trusted community origin.";
            return false;
        }

        absolute = resolved;
        error = null;
        return true;
    }

    public static bool TryParseIndex(string json, out CommunityGalleryIndex index, out string error)
    {
        index = null;

        IndexDocument document;
        try
        {
            // Only JsonException is turned into an error message.
            document = JsonSerializer.Deserialize<IndexDocument>(json, SerializerOptions);
        }
        catch (JsonException exception)
        {
            error = $"Community index is not valid JSON: {exception.Message}";
            return false;
        }

        // The JSON literal null deserializes to a null document.
        if (document == null)
        {
            error = "Community index document is empty.";
            return false;
        }

        if (document.SchemaVersion != SupportedSchemaVersion)
        {
            error = $"Unsupported community index schemaVersion '{document.SchemaVersion}'.";
            return false;
        }

        // The pattern both checks that the nullable timestamp is present and copies it into
        // generatedAt for the constructor below.
        if (document.GeneratedAt is not { } generatedAt)
        {
            error = "Community index is missing a valid 'generatedAt' timestamp.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(document.Publisher))
        {
            error = "Community index is missing 'publisher'.";
            return false;
        }

        // An index with an empty or absent task array is an error, not an empty gallery.
        if (document.Tasks == null || document.Tasks.Count == 0)
        {
            error = "Community index does not contain any tasks.";
            return false;
        }

        var entries = new List<CommunityGalleryTaskEntry>(document.Tasks.Count);
        // Ordinal comparison is enough here because valid IDs are lowercase only.
        var seen = new HashSet<string>(StringComparer.Ordinal);

        // Entries are checked in document order. The first bad entry or repeated ID ends parsing,
        // and the error from TryParseEntry is returned unchanged.
        foreach (var task in document.Tasks)
        {
            if (!TryParseEntry(task, out var entry, out error))
            {
                return false;
            }

            if (!seen.Add(entry.TaskId))
            {
                error = $"Community index contains duplicate task id '{entry.TaskId}'.";
                return false;
            }

            entries.Add(entry);
        }

        // The index-level source is optional: a blank value becomes null, and otherwise it is
        // trimmed.
        index = new CommunityGalleryIndex(
            SupportedSchemaVersion,
            generatedAt,
            document.Publisher.Trim(),
            string.IsNullOrWhiteSpace(document.Source) ? null : document.Source.Trim(),
            entries);
        error = null;
        return true;
    }

    /// <summary>
    /// Checks run in this order: entry present, ID, version, localized name and summary, category,
    /// publisher and source, detail URL, package URL, then integrity. The error message therefore
    /// names the first failing field.
    /// </summary>
    private static bool TryParseEntry(IndexTaskEntry task, out CommunityGalleryTaskEntry entry, out string error)
    {
        entry = null;

        if (task == null)
        {
            error = "Community index contains an empty task entry.";
            return false;
        }

        if (!IsValidTaskId(task.TaskId))
        {
            error = $"Community index contains an invalid task id '{task.TaskId}'.";
            return false;
        }

        // The ID is used only after it passes the pattern check, so every later message and built
        // path uses a well-formed ID.
        var taskId = task.TaskId;

        // The version is stored exactly as written, without trimming, so surrounding spaces make
        // it fail.
        if (!IsValidVersion(task.Version))
        {
            error = $"Community task '{taskId}' declares an invalid version '{task.Version}'.";
            return false;
        }

        if (!TryReadLocaleMap(task.Name, out var name) ||
            !TryReadLocaleMap(task.Summary, out var summary))
        {
            error = $"Community task '{taskId}' is missing a localized name or summary.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(task.Category))
        {
            error = $"Community task '{taskId}' is missing a category.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(task.Publisher) || string.IsNullOrWhiteSpace(task.Source))
        {
            error = $"Community task '{taskId}' is missing publisher or source.";
            return false;
        }

        // The advertised URLs must equal the built paths character for character. For ID "a", only
        // "/tasks/a.json" and "/packages/a.zip" are accepted.
        if (!string.Equals(task.DetailUrl, BuildDetailPath(taskId), StringComparison.Ordinal))
        {
            error = $"Community task '{taskId}' declares an unexpected detail URL '{task.DetailUrl}'.";
            return false;
        }

        if (!string.Equals(task.PackageUrl, BuildPackagePath(taskId), StringComparison.Ordinal))
        {
            error = $"Community task '{taskId}' declares an unexpected package URL '{task.PackageUrl}'.";
            return false;
        }

        if (task.Integrity == null || !IsValidSha256(task.Integrity.Sha256))
        {
            error = $"Community task '{taskId}' declares an invalid integrity hash.";
            return false;
        }

        // A missing or blank algorithm counts as sha256, and any casing of "sha256" is accepted.
        // The entry always stores the literal "sha256".
        if (!string.IsNullOrWhiteSpace(task.Integrity.Algorithm) &&
            !string.Equals(task.Integrity.Algorithm, "sha256", StringComparison.OrdinalIgnoreCase))
        {
            error = $"Community task '{taskId}' declares an unsupported integrity algorithm.";
            return false;
        }

        entry = new CommunityGalleryTaskEntry(
            taskId,
            name,
            summary,
            task.Category.Trim(),
            ReadStringList(task.Tags),
            task.Publisher.Trim(),
            task.Source.Trim(),
            task.Version,
            task.PublishedAt,
            task.DetailUrl,
            task.PackageUrl,
            ReadCompatibility(task.Compatibility),
            new CommunityGalleryIntegrity("sha256", task.Integrity.Sha256.ToLowerInvariant()),
            NormalizeOptional(task.Icon));
        error = null;
        return true;
    }

    /// <summary>
    /// Validates and parses a community task detail document.
    /// Security-sensitive fields are validated against the same patterns as for the index entries.
    /// </summary>
    public static bool TryParseDetail(string json, string expectedTaskId, out CommunityGalleryTaskDetail detail, out string error)
    {
        detail = null;

        DetailDocument document;
        try
        {
            document = JsonSerializer.Deserialize<DetailDocument>(json, SerializerOptions);
        }
        catch (JsonException exception)
        {
            error = $"Community task detail is not valid JSON: {exception.Message}";
            return false;
        }

        if (document == null)
        {
            error = "Community task detail document is empty.";
            return false;
        }

        if (document.SchemaVersion != SupportedSchemaVersion)
        {
            error = $"Unsupported community detail schemaVersion '{document.SchemaVersion}'.";
            return false;
        }

        // The pattern check also rejects a null expectedTaskId, because the document ID must then
        // be both valid and equal to it.
        if (!IsValidTaskId(document.TaskId) || !string.Equals(document.TaskId, expectedTaskId, StringComparison.Ordinal))
        {
            error = $"Community task detail does not describe task '{expectedTaskId}'.";
            return false;
        }

        if (!IsValidVersion(document.Version))
        {
            error = $"Community task '{expectedTaskId}' declares an invalid version.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(document.Publisher) || string.IsNullOrWhiteSpace(document.Source))
        {
            error = $"Community task '{expectedTaskId}' detail is missing publisher or source.";
            return false;
        }

        if (!TryReadLocaleMap(document.Name, out var name) ||
            !TryReadLocaleMap(document.Summary, out var summary))
        {
            error = $"Community task '{expectedTaskId}' detail is missing localized name or summary.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(document.Category))
        {
            error = $"Community task '{expectedTaskId}' detail is missing a category.";
            return false;
        }

        var installation = document.Installation;
        if (installation == null || !IsValidSha256(installation.Sha256))
        {
            error = $"Community task '{expectedTaskId}' detail is missing a valid installation SHA-256.";
            return false;
        }

        // The expected path is built from expectedTaskId, which equals document.TaskId once the
        // earlier check passes.
        if (!string.Equals(installation.PackageUrl, BuildPackagePath(expectedTaskId), StringComparison.Ordinal))
        {
            error = $"Community task '{expectedTaskId}' detail declares an unexpected package URL.";
            return false;
        }

        // A blank media type is allowed and stored below as "application/zip". Any other value
        // must be that type, in any casing, and is kept as written.
        if (!string.IsNullOrWhiteSpace(installation.MediaType) &&
            !string.Equals(installation.MediaType, "application/zip", StringComparison.OrdinalIgnoreCase))
        {
            error = $"Community task '{expectedTaskId}' detail declares an unsupported package media type.";
            return false;
        }

        // Optional sections such as description, compatibility, requirements, resources and
        // documentation never fail parsing. Their helpers turn missing input into empty
        // collections or null fields.
        detail = new CommunityGalleryTaskDetail(
            SupportedSchemaVersion,
            document.TaskId,
            document.Version,
            document.Publisher.Trim(),
            document.Source.Trim(),
            document.PublishedAt,
            document.GeneratedAt,
            name,
            summary,
            ReadOptionalLocaleMap(document.Description),
            document.Category.Trim(),
            ReadStringList(document.Tags),
            ReadCompatibility(document.Compatibility),
            ReadRequirements(document.Requirements),
            ReadResources(document.Resources),
            new CommunityGalleryPackageInfo(
                installation.PackageUrl,
                string.IsNullOrWhiteSpace(installation.MediaType) ? "application/zip" : installation.MediaType,
                installation.Size,
                installation.Sha256.ToLowerInvariant(),
                installation.Algorithm),
            ReadDocumentation(document.Documentation),
            document.Localization == null
                ? null
                : new CommunityGalleryLocalization(document.Localization.DefaultLocale, ReadStringList(document.Localization.SupportedLocales)),
            NormalizeOptional(document.Icon));
        error = null;
        return true;
    }

    /// <summary>
    /// Succeeds only if at least one usable pair survives filtering. Either way, map is set to a
    /// non-null dictionary.
    /// </summary>
    private static bool TryReadLocaleMap(Dictionary<string, string> source, out IReadOnlyDictionary<string, string> map)
    {
        map = ReadOptionalLocaleMap(source);
        return map.Count > 0;
    }

    /// <summary>
    /// Always returns a new case-insensitive dictionary, even for null input. Pairs with a blank
    /// key or null value are dropped. For example, {"en":"X", " ":"Y", "de":null} gives {"en":"X"}.
    /// Keys differing only in case, such as "en" and "EN", collapse into one entry, and the later
    /// value wins.
    /// </summary>
    private static IReadOnlyDictionary<string, string> ReadOptionalLocaleMap(Dictionary<string, string> source)
    {
        if (source == null || source.Count == 0)
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        var result = new Dictionary<string, string>(source.Count, StringComparer.OrdinalIgnoreCase);
        foreach (var pair in source)
        {
            if (!string.IsNullOrWhiteSpace(pair.Key) && pair.Value != null)
            {
                result[pair.Key] = pair.Value;
            }
        }

        return result;
    }

    /// <summary>
    /// Removes null or blank items but does not trim the rest. For example, [" a ", "", null] gives
    /// [" a "].
    /// </summary>
    private static IReadOnlyList<string> ReadStringList(List<string> source) =>
        source == null
            ? new List<string>()
            : source.Where(value => !string.IsNullOrWhiteSpace(value)).ToList();

    private static string NormalizeOptional(string value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// A missing section produces null Agent and empty Skills and Cli lists. CLI items without a
    /// name are dropped, while their Command may remain null.
    /// </summary>
    private static CommunityGalleryCompatibility ReadCompatibility(CompatibilityDocument source) =>
        new(
            string.IsNullOrWhiteSpace(source?.Agent) ? null : source.Agent,
            ReadStringList(source?.Skills),
            source?.Cli == null
                ? new List<CommunityGalleryCliRequirement>()
                : source.Cli.Where(cli => cli != null && !string.IsNullOrWhiteSpace(cli.Name))
                    .Select(cli => new CommunityGalleryCliRequirement(cli.Name, cli.Command, ReadStringList(cli.Args)))
                    .ToList());

    /// <summary>
    /// Items need both a type and a name to be kept. A null list gives an empty list through the
    /// null-coalescing fallback.
    /// </summary>
    private static IReadOnlyList<CommunityGalleryRequirement> ReadRequirements(List<RequirementDocument> source) =>
        source?.Where(item => item != null && !string.IsNullOrWhiteSpace(item.Type) && !string.IsNullOrWhiteSpace(item.Name))
            .Select(item => new CommunityGalleryRequirement(item.Type, item.Name, item.Command, ReadStringList(item.Args)))
            .ToList()
        ?? new List<CommunityGalleryRequirement>();

    /// <summary>
    /// Resource path strings are passed through as given. A missing section gives all-null paths
    /// and empty lists.
    /// </summary>
    private static CommunityGalleryResources ReadResources(ResourcesDocument source) =>
        new(
            source?.Manifest,
            source?.Backend,
            source?.Frontend,
            source?.Prompts,
            ReadStringList(source?.Locales),
            ReadStringList(source?.StorePage));

    /// <summary>
    /// Links need both a label and a URL to be kept. The URL text is not passed through
    /// TryResolveTrustedUrl here.
    /// </summary>
    private static CommunityGalleryDocumentation ReadDocumentation(DocumentationDocument source) =>
        new(
            ReadOptionalLocaleMap(source?.StorePage),
            source?.External == null
                ? new List<CommunityGalleryDocumentationLink>()
                : source.External.Where(link => link != null && !string.IsNullOrWhiteSpace(link.Label) && !string.IsNullOrWhiteSpace(link.Url))
                    .Select(link => new CommunityGalleryDocumentationLink(link.Label, link.Url))
                    .ToList());

    /// <summary>
    /// Top-level index shape. SchemaVersion is a plain int, so a missing field reads as 0, while
    /// GeneratedAt is nullable so its absence can be detected.
    /// </summary>
    private sealed class IndexDocument
    {
        public int SchemaVersion { get; set; }

        public DateTimeOffset? GeneratedAt { get; set; }

        public string Publisher { get; set; }

        public string Source { get; set; }

        public List<IndexTaskEntry> Tasks { get; set; }
    }

    /// <summary>
    /// One raw index entry. Every property may be null after deserialization, and TryParseEntry
    /// checks them before anything is built from them.
    /// </summary>
    private sealed class IndexTaskEntry
    {
        public string TaskId { get; set; }

        public Dictionary<string, string> Name { get; set; }

        public Dictionary<string, string> Summary { get; set; }

        public string Category { get; set; }

        public List<string> Tags { get; set; }

        public string Publisher { get; set; }

        public string Source { get; set; }

        public string Version { get; set; }

        public DateTimeOffset? PublishedAt { get; set; }

        public string DetailUrl { get; set; }

        public string PackageUrl { get; set; }

        public string Icon { get; set; }

        public CompatibilityDocument Compatibility { get; set; }

        public IntegrityDocument Integrity { get; set; }
    }

    private sealed class CompatibilityDocument
    {
        public string Agent { get; set; }

        public List<string> Skills { get; set; }

        public List<CliRequirementDocument> Cli { get; set; }
    }

    private sealed class CliRequirementDocument
    {
        public string Name { get; set; }

        public string Command { get; set; }

        public List<string> Args { get; set; }
    }

    /// <summary>
    /// An absent Algorithm is allowed by TryParseEntry, but Sha256 is required.
    /// </summary>
    private sealed class IntegrityDocument
    {
        public string Algorithm { get; set; }

        public string Sha256 { get; set; }
    }

    /// <summary>
    /// Raw detail document shape. Unlike the index entry, it has no detail URL, and its package URL
    /// and hash sit under Installation.
    /// </summary>
    private sealed class DetailDocument
    {
        public int SchemaVersion { get; set; }

        public string TaskId { get; set; }

        public string Version { get; set; }

        public string Publisher { get; set; }

        public string Source { get; set; }

        public DateTimeOffset? PublishedAt { get; set; }

        public DateTimeOffset? GeneratedAt { get; set; }

        public Dictionary<string, string> Name { get; set; }

        public Dictionary<string, string> Summary { get; set; }

        public Dictionary<string, string> Description { get; set; }

        public string Category { get; set; }

        public List<string> Tags { get; set; }

        public CompatibilityDocument Compatibility { get; set; }

        public List<RequirementDocument> Requirements { get; set; }

        public ResourcesDocument Resources { get; set; }

        public InstallationDocument Installation { get; set; }

        public DocumentationDocument Documentation { get; set; }

        public LocalizationDocument Localization { get; set; }

        public string Icon { get; set; }
    }

    private sealed class RequirementDocument
    {
        public string Type { get; set; }

        public string Name { get; set; }

        public string Command { get; set; }

        public List<string> Args { get; set; }
    }

    private sealed class ResourcesDocument
    {
        public string Manifest { get; set; }

        public string Backend { get; set; }

        public string Frontend { get; set; }

        public string Prompts { get; set; }

        public List<string> Locales { get; set; }

        public List<string> StorePage { get; set; }
    }

    /// <summary>
    /// Size is nullable and passed through unchecked. Sha256 and PackageUrl are the fields
    /// TryParseDetail requires.
    /// </summary>
    private sealed class InstallationDocument
    {
        public string PackageUrl { get; set; }

        public string MediaType { get; set; }

        public long? Size { get; set; }

        public string Sha256 { get; set; }

        public string Algorithm { get; set; }
    }

    private sealed class DocumentationDocument
    {
        public Dictionary<string, string> StorePage { get; set; }

        public List<DocumentationLinkDocument> External { get; set; }
    }

    private sealed class DocumentationLinkDocument
    {
        public string Label { get; set; }

        public string Url { get; set; }
    }

    private sealed class LocalizationDocument
    {
        public string DefaultLocale { get; set; }

        public List<string> SupportedLocales { get; set; }
    }
}
