/*
 * Reads two YAML files under a project root, a shared project file and a per-user overlay, and
 * merges them into flat, sorted lists of groups and phrases, caching the result per root under a
 * size-and-timestamp signature. A separate management path reads only the shared file into
 * editable groups with diagnostics and reports the overlay as counts. Saving validates the request
 * and compares a content-hash version against the file to catch concurrent edits. It then rebuilds
 * the nested YAML tree from flat parent ids, swaps the file in through a temporary file and evicts
 * the cache entry. Read, parse and content problems become diagnostic records, while a save with
 * any error diagnostic throws an exception that carries them. The cache dictionary is the only
 * state kept between calls; every helper is static.
 */
using CalsaBex.Application.Contracts.Dto;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Volo.Abp.DependencyInjection;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace CalsaBex.Application.Services;

/// <summary>
/// Loads and saves the project-local standard words files.
/// </summary>
public sealed class ProjectStandardWordsStore : IProjectStandardWordsStore, ISingletonDependency
{
    /// <summary>
    /// Files and requests must carry this schema version, compared case-insensitively after
    /// trimming; a missing or blank version counts as equal to it, and it is also stamped on every
    /// response and management document.
    /// </summary>
    private const string CurrentSchemaVersion = "1.0";
    /// <summary>
    /// These type strings tag each SourceSpec, each loaded group and phrase, and each diagnostic,
    /// and the management methods pick the shared and overlay specs by matching on them.
    /// </summary>
    private const string ProjectSourceType = "project";
    private const string UserSourceType = "user";
    /// <summary>
    /// These relative paths are only reported in DTOs and diagnostics; CreateSourceSpecs builds the
    /// real paths from the same segments with Path.Combine, so both places must change together.
    /// </summary>
    private const string ProjectRelativePath = ".tallatia/standard_words.yaml";
    private const string UserRelativePath = ".tallatia/standard_words.user.yaml";

    /// <summary>
    /// The camel-case convention maps keys such as schemaVersion and submittedText onto the nested
    /// Yaml classes, and unknown keys are ignored rather than failing the parse, so extra fields in
    /// a file pass without any diagnostic.
    /// </summary>
    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    /// <summary>
    /// OmitNull leaves null members out of the written YAML; ToYamlDocument turns empty tags,
    /// metadata, phrases and children into null so they vanish from the output instead of being
    /// written as empty collections.
    /// </summary>
    private static readonly ISerializer YamlSerializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull)
        .Build();

    /// <summary>
    /// Keys are full project roots compared case-insensitively, so roots differing only in letter
    /// case share one entry.
    /// </summary>
    private readonly ConcurrentDictionary<string, CacheEntry> _cache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Builds the merged read view of both files and reuses a cached response while the signature
    /// is unchanged; each call returns a separate object the caller may modify. Two concurrent
    /// calls for one root can both miss, read the files and store, and the later store replaces the
    /// earlier one.
    /// </summary>
    public async Task<ProjectStandardWordsResponseDto> LoadAsync(Guid projectId, string projectRoot, bool refresh = false, CancellationToken cancellationToken = default)
    {
        var normalizedRoot = NormalizeProjectRoot(projectRoot);
        // The specs are always project first and user second, and that order drives both the load
        // order below and the order of the Sources list.
        var sourceSpecs = CreateSourceSpecs(normalizedRoot);
        // The signature only uses length and last write time, so an edit that keeps both unchanged
        // is served from cache until Invalidate or refresh.
        var signature = CreateSignature(sourceSpecs);
        // A hit needs the same normalized root and a matching size-and-timestamp signature for
        // both files; refresh skips the cache but still stores the fresh result.
        if (!refresh && _cache.TryGetValue(normalizedRoot, out var cached) && cached.Signature == signature)
        {
            // Cached responses are cloned and restamped, so the project id of the current caller
            // wins even when another project id populated the entry for the same root.
            var clone = CloneResponse(cached.Response);
            clone.ProjectId = projectId;
            clone.ProjectRoot = normalizedRoot;
            clone.FromCache = true;
            return clone;
        }

        // Groups are keyed by id and phrases by group id plus key, both case-insensitively, so an
        // entry from a later source replaces an earlier one with the same key.
        var loaded = new LoadedStandardWords();
        // LoadedAt and the source statuses are taken before the files are read, and a later cache
        // hit returns this same LoadedAt because CloneResponse copies it.
        var response = new ProjectStandardWordsResponseDto
        {
            SchemaVersion = CurrentSchemaVersion,
            ProjectId = projectId,
            ProjectRoot = normalizedRoot,
            LoadedAt = DateTimeOffset.UtcNow,
            FromCache = false,
            Sources = sourceSpecs.Select(ToSourceDto).ToList(),
        };

        // Sources load in order, project first and user second; a user group with an id already
        // seen from the project file is reported as a duplicate and skipped, since seenGroups is
        // per source but loaded.Groups is shared.
        foreach (var spec in sourceSpecs)
        {
            // Cancellation is checked between sources; within a source the token only reaches the
            // file read, so parsing text that was already read runs to completion.
            cancellationToken.ThrowIfCancellationRequested();
            await LoadSourceAsync(spec, loaded, response.Diagnostics, cancellationToken);
        }

        // Root groups have a null ParentId, which sorts as the empty string, so they come first;
        // for example, roots b (order 0) and a (order 10) and a child c of a list as b, a, c.
        // Children are clustered by parent id alphabetically, not in tree order.
        response.Groups = loaded.Groups.Values
            .OrderBy(group => group.ParentId ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .ThenBy(group => group.Order)
            .ThenBy(group => group.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Phrases are ordered by group id alphabetically, not by the order of their groups, and
        // then by their own order and key.
        response.Phrases = loaded.Phrases.Values
            .OrderBy(phrase => phrase.GroupId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(phrase => phrase.Order)
            .ThenBy(phrase => phrase.Key, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // The cache keeps its own clone so callers mutating the returned response cannot alter
        // what later cache hits hand out.
        _cache[normalizedRoot] = new CacheEntry(signature, CloneResponse(response));
        return response;
    }

    /// <summary>
    /// Reads only the shared project file in editable form, while the user file contributes just a
    /// summary; the cache is not used, and the returned SourceVersion signature is what a later
    /// save must send back to pass the stale check.
    /// </summary>
    public async Task<ProjectStandardWordsManagementDocumentDto> LoadManagementAsync(
        Guid projectId,
        string projectRoot,
        CancellationToken cancellationToken = default)
    {
        var normalizedRoot = NormalizeProjectRoot(projectRoot);
        var sourceSpecs = CreateSourceSpecs(normalizedRoot);
        // Single throws unless exactly one spec has the type, and CreateSourceSpecs yields exactly
        // one of each.
        var projectSpec = sourceSpecs.Single(spec => spec.SourceType == ProjectSourceType);
        var userSpec = sourceSpecs.Single(spec => spec.SourceType == UserSourceType);
        var diagnostics = new List<ProjectStandardWordsDiagnosticDto>();
        // Only the diagnostics from reading the shared file are returned; the overlay read
        // collects into its own list.
        var groups = await LoadEditableProjectGroupsAsync(projectSpec, diagnostics, cancellationToken);
        var overlaySummary = await LoadOverlaySummaryAsync(userSpec, cancellationToken);

        // The overlay summary is passed as a one-element collection expression to fit the list
        // parameter.
        return CreateManagementDocument(projectId, normalizedRoot, sourceSpecs, groups, diagnostics, [overlaySummary]);
    }

    /// <summary>
    /// Validation and the stale check run first and abort the save on any error; otherwise the
    /// groups are trimmed, rebuilt into the nested YAML shape, written, and returned as a fresh
    /// management document.
    /// </summary>
    public async Task<ProjectStandardWordsManagementDocumentDto> SaveManagementAsync(
        Guid projectId,
        string projectRoot,
        SaveProjectStandardWordsManagementRequestDto request,
        CancellationToken cancellationToken = default)
    {
        // A null request throws before any file is read or written.
        ArgumentNullException.ThrowIfNull(request);

        var normalizedRoot = NormalizeProjectRoot(projectRoot);
        var sourceSpecs = CreateSourceSpecs(normalizedRoot);
        var projectSpec = sourceSpecs.Single(spec => spec.SourceType == ProjectSourceType);
        var userSpec = sourceSpecs.Single(spec => spec.SourceType == UserSourceType);
        var validationDiagnostics = ValidateManagementRequest(request, projectSpec);
        // The stale check compares a content hash plus length, not timestamps, so touching the
        // file without changing it does not block a save.
        var currentVersion = CreateSourceVersion(projectSpec, CurrentSchemaVersion);
        // A request without a source version skips the stale check and overwrites whatever is on
        // disk.
        if (request.SourceVersion != null &&
            !string.Equals(request.SourceVersion.Signature, currentVersion.Signature, StringComparison.Ordinal))
        {
            // The stale-version error joins the same list as the field errors, so one response
            // reports both kinds together.
            validationDiagnostics.Add(CreateDiagnostic(
                "error",
                "stale-source-version",
                "The standard words source changed. Refresh before saving again.",
                projectSpec,
                "sourceVersion.signature"));
        }

        // Any error, from validation or staleness, aborts before anything is written; warnings and
        // info never block the save.
        if (validationDiagnostics.Any(diagnostic => string.Equals(diagnostic.Severity, "error", StringComparison.OrdinalIgnoreCase)))
        {
            // The exception carries the full list, including any non-error entries, not just the
            // errors.
            throw new ProjectStandardWordsManagementValidationException(validationDiagnostics);
        }

        // Normalization runs only after validation has rejected null or blank ids, labels, keys
        // and submitted text, so the Trim calls inside it cannot see null.
        var normalizedGroups = NormalizeEditableGroups(request.Groups);
        // ToYamlDocument trims the request schema version or falls back to the current one;
        // validation has already required that it match.
        var document = ToYamlDocument(request.SchemaVersion, normalizedGroups);
        var yaml = YamlSerializer.Serialize(document);
        // If the write throws, the exception propagates before Invalidate, so the cache entry for
        // this root is left as it was.
        await WriteProjectYamlAtomicallyAsync(projectSpec.FullPath, yaml, cancellationToken);
        // Invalidate runs after the write so the next LoadAsync rereads the file instead of
        // serving the pre-save response.
        Invalidate(normalizedRoot);

        // The overlay is summarized again after the write, although the save never changes the
        // user file.
        var overlaySummary = await LoadOverlaySummaryAsync(userSpec, cancellationToken);
        // The returned document uses the groups just written rather than rereading the file, with
        // no diagnostics.
        return CreateManagementDocument(projectId, normalizedRoot, sourceSpecs, normalizedGroups, [], [overlaySummary]);
    }

    /// <summary>
    /// Removes the cached response for a root so the next LoadAsync rereads both files; a null or
    /// blank root is ignored here and never reaches NormalizeProjectRoot.
    /// </summary>
    public void Invalidate(string projectRoot)
    {
        if (string.IsNullOrWhiteSpace(projectRoot))
        {
            return;
        }

        _cache.TryRemove(NormalizeProjectRoot(projectRoot), out _);
    }

    /// <summary>
    /// Reads one source into the shared LoadedStandardWords; a missing file adds nothing and no
    /// diagnostic, so an absent overlay or shared file simply yields fewer entries.
    /// </summary>
    private static async Task LoadSourceAsync(SourceSpec spec, LoadedStandardWords loaded, List<ProjectStandardWordsDiagnosticDto> diagnostics, CancellationToken cancellationToken)
    {
        if (!File.Exists(spec.FullPath))
        {
            return;
        }

        string yaml;
        try
        {
            // Read failures become a file-read-failed error and the source is skipped, while any
            // other exception, including cancellation, reaches the caller.
            yaml = await File.ReadAllTextAsync(spec.FullPath, Encoding.UTF8, cancellationToken);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            diagnostics.Add(CreateDiagnostic("error", "file-read-failed", $"Could not read standard words file: {ex.Message}", spec));
            return;
        }

        try
        {
            // Duplicate mapping keys are checked on a separate raw parse because the deserializer
            // would keep one value silently; a parse failure there throws YamlException and stops
            // the typed load too.
            AddDuplicateKeyDiagnostics(yaml, spec, diagnostics);
            // A null result from the deserializer is replaced by an empty document, so the source
            // then contributes no groups and raises no error.
            var document = YamlDeserializer.Deserialize<ProjectStandardWordsYamlDocument>(yaml) ?? new ProjectStandardWordsYamlDocument();
            NormalizeDocument(document, spec, loaded, diagnostics);
        }
        catch (YamlException ex)
        {
            diagnostics.Add(CreateDiagnostic("error", "yaml-parse-failed", $"YAML could not be parsed: {ex.Message}", spec, "document"));
        }
    }

    /// <summary>
    /// Checks the schema version and walks the top-level groups; a version mismatch drops the whole
    /// source after one error, so nothing from that file is merged.
    /// </summary>
    private static void NormalizeDocument(ProjectStandardWordsYamlDocument document, SourceSpec spec, LoadedStandardWords loaded, List<ProjectStandardWordsDiagnosticDto> diagnostics)
    {
        // A file without schemaVersion is accepted as current, while a value such as 2.0 rejects
        // the file.
        var schemaVersion = string.IsNullOrWhiteSpace(document.SchemaVersion) ? CurrentSchemaVersion : document.SchemaVersion.Trim();
        if (!string.Equals(schemaVersion, CurrentSchemaVersion, StringComparison.OrdinalIgnoreCase))
        {
            diagnostics.Add(CreateDiagnostic("error", "unsupported-schema-version", $"Unsupported standard words schema version '{schemaVersion}'.", spec, "schemaVersion"));
            return;
        }

        // The seen set is new for each source document and spans every nesting level within it.
        var seenGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (group, groupIndex) in (document.Groups ?? []).Select((group, index) => (group, index)))
        {
            // Items without an explicit order get ten times their position, so the third item
            // defaults to 20 and gaps remain for inserting between.
            NormalizeGroup(group, spec, loaded, diagnostics, seenGroups, null, $"groups[{groupIndex}]", groupIndex * 10);
        }
    }

    /// <summary>
    /// Records one group and recurses into its phrases and children; parentId is null for top-level
    /// groups, and fieldPrefix builds the diagnostic path, for example groups[1].children[0].id.
    /// </summary>
    private static void NormalizeGroup(ProjectStandardWordsYamlGroup group, SourceSpec spec, LoadedStandardWords loaded, List<ProjectStandardWordsDiagnosticDto> diagnostics, HashSet<string> seenGroups, string? parentId, string fieldPrefix, int inheritedOrder)
    {
        var id = NormalizeRequired(group.Id, spec, diagnostics, fieldPrefix + ".id");
        // A blank label falls back to the id, so a group given only an id is shown by its id.
        var label = string.IsNullOrWhiteSpace(group.Label) ? id : group.Label.Trim();
        // Order is normalized before the empty-id check so an invalid order is still reported on a
        // group that is then skipped.
        var order = NormalizeOrder(group.Order, spec, diagnostics, fieldPrefix + ".order", inheritedOrder);
        // A group with no id is dropped together with its phrases and children, which are never
        // visited.
        if (id.Length == 0)
        {
            return;
        }

        // Group ids are unique across the whole tree, not just among siblings; the first
        // occurrence wins.
        if (!seenGroups.Add(id))
        {
            diagnostics.Add(CreateDiagnostic("error", "duplicate-group-id", $"Duplicate group id '{id}'.", spec, fieldPrefix + ".id"));
            return;
        }

        // The indexer assignment replaces any group stored under the same id by an earlier source,
        // so a user-file group that reuses a shared-file group id takes its place in the merged
        // result, while phrases already stored under that id remain.
        loaded.Groups[id] = new ProjectStandardWordGroupDto
        {
            Id = id,
            Label = label,
            ParentId = parentId,
            Enabled = group.Enabled ?? true,
            Order = order,
            SourceType = spec.SourceType,
            SourceRelativePath = spec.RelativePath,
            Tags = NormalizeTags(group.Tags),
            Language = NormalizeOptional(group.Language),
            Metadata = NormalizeMetadata(group.Metadata),
        };
        // Duplicate metadata keys are reported after NormalizeMetadata has already kept the first
        // of them, so the stored group still has one value per key.
        AddDuplicateMetadataDiagnostics(group.Metadata, spec, diagnostics, fieldPrefix + ".metadata");

        // Phrase keys are tracked per group, so the set is new on every call.
        var seenPhrases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (phrase, phraseIndex) in (group.Phrases ?? []).Select((phrase, index) => (phrase, index)))
        {
            NormalizePhrase(phrase, id, spec, loaded, diagnostics, seenPhrases, $"{fieldPrefix}.phrases[{phraseIndex}]", phraseIndex * 10);
        }

        foreach (var (child, childIndex) in (group.Children ?? []).Select((child, index) => (child, index)))
        {
            // Each child's default order restarts from its index among siblings, not from the
            // parent's order.
            NormalizeGroup(child, spec, loaded, diagnostics, seenGroups, id, $"{fieldPrefix}.children[{childIndex}]", childIndex * 10);
        }
    }

    /// <summary>
    /// Adds one phrase under groupId; its diagnostics use the same path style, for example
    /// groups[0].phrases[2].key.
    /// </summary>
    private static void NormalizePhrase(ProjectStandardWordsYamlPhrase phrase, string groupId, SourceSpec spec, LoadedStandardWords loaded, List<ProjectStandardWordsDiagnosticDto> diagnostics, HashSet<string> seenPhrases, string fieldPrefix, int inheritedOrder)
    {
        var key = NormalizeRequired(phrase.Key, spec, diagnostics, fieldPrefix + ".key");
        // Label falls back to the key and submitted text falls back to the label, so a phrase with
        // only a key submits the key itself.
        var label = string.IsNullOrWhiteSpace(phrase.Label) ? key : phrase.Label.Trim();
        var submittedText = string.IsNullOrWhiteSpace(phrase.SubmittedText) ? label : phrase.SubmittedText.Trim();
        // Order is normalized before the key check, so an invalid order is reported even on a
        // phrase that is then dropped for a missing key.
        var order = NormalizeOrder(phrase.Order, spec, diagnostics, fieldPrefix + ".order", inheritedOrder);
        if (key.Length == 0)
        {
            return;
        }

        // Phrase keys only need to be unique within one group; the same key may appear in
        // different groups.
        if (!seenPhrases.Add(key))
        {
            diagnostics.Add(CreateDiagnostic("error", "duplicate-phrase-key", $"Duplicate phrase key '{key}' within group '{groupId}'.", spec, fieldPrefix + ".key"));
            return;
        }

        // The unit separator character joins group id and key so that, for example, group "a.b"
        // with key "c" and group "a" with key "b.c" get distinct dictionary keys.
        loaded.Phrases[groupId + "\u001F" + key] = new ProjectStandardWordPhraseDto
        {
            GroupId = groupId,
            Key = key,
            Label = label,
            SubmittedText = submittedText,
            Enabled = phrase.Enabled ?? true,
            Order = order,
            SourceType = spec.SourceType,
            SourceRelativePath = spec.RelativePath,
            Tags = NormalizeTags(phrase.Tags),
            Language = NormalizeOptional(phrase.Language),
            Metadata = NormalizeMetadata(phrase.Metadata),
        };
        AddDuplicateMetadataDiagnostics(phrase.Metadata, spec, diagnostics, fieldPrefix + ".metadata");
    }

    /// <summary>
    /// Parses the text into a raw node tree and reports repeated mapping keys at any depth; it only
    /// adds diagnostics and leaves the typed deserialization to the caller.
    /// </summary>
    private static void AddDuplicateKeyDiagnostics(string yaml, SourceSpec spec, List<ProjectStandardWordsDiagnosticDto> diagnostics)
    {
        using var reader = new StringReader(yaml);
        var stream = new YamlStream();
        stream.Load(reader);
        // Each document in a multi-document stream is walked separately, and its paths start again
        // at the root marker.
        foreach (var document in stream.Documents)
        {
            VisitNode(document.RootNode, "$", spec, diagnostics);
        }
    }

    /// <summary>
    /// Recurses through mappings and sequences, and scalar nodes end the walk. A duplicate is
    /// reported at the path of the mapping that holds it, so a group at groups[0] that repeats
    /// label is reported at groups[0].
    /// </summary>
    private static void VisitNode(YamlNode node, string path, SourceSpec spec, List<ProjectStandardWordsDiagnosticDto> diagnostics)
    {
        if (node is YamlMappingNode mapping)
        {
            // Keys are tracked per mapping, so the same key in sibling mappings is not a
            // duplicate.
            var keys = new HashSet<string>(StringComparer.Ordinal);
            foreach (var child in mapping.Children)
            {
                // Non-scalar keys are compared by their text form; duplicates use ordinal
                // comparison, unlike the case-insensitive id checks.
                var key = child.Key is YamlScalarNode scalar ? scalar.Value ?? string.Empty : child.Key.ToString() ?? string.Empty;
                if (!keys.Add(key))
                {
                    diagnostics.Add(CreateDiagnostic(
                        "error",
                        "duplicate-yaml-key",
                        $"Duplicate YAML key '{key}'.",
                        spec,
                        path));
                }

                // Paths join mapping keys with dots and sequence indexes in brackets, so a key
                // under the first group reads as "groups[0].id"; the root mapping adds no leading
                // "$.".
                VisitNode(child.Value, string.Equals(path, "$", StringComparison.Ordinal) ? key : $"{path}.{key}", spec, diagnostics);
            }

            return;
        }

        if (node is YamlSequenceNode sequence)
        {
            for (var index = 0; index < sequence.Children.Count; index++)
            {
                // Sequence elements take their index in brackets, so the elements under groups
                // become groups[0], groups[1] and so on.
                VisitNode(sequence.Children[index], $"{path}[{index}]", spec, diagnostics);
            }
        }
    }

    /// <summary>
    /// Reads the file for editing; every failure path returns an empty list with a diagnostic
    /// instead of throwing, except cancellation.
    /// </summary>
    private static async Task<List<ProjectStandardWordsEditableGroupDto>> LoadEditableProjectGroupsAsync(
        SourceSpec spec,
        List<ProjectStandardWordsDiagnosticDto> diagnostics,
        CancellationToken cancellationToken)
    {
        if (!File.Exists(spec.FullPath))
        {
            // A missing shared file is info, not an error, so a first save is still allowed.
            diagnostics.Add(CreateDiagnostic("info", "shared-source-missing", "Shared standard words file does not exist yet.", spec));
            return [];
        }

        string yaml;
        try
        {
            yaml = await File.ReadAllTextAsync(spec.FullPath, Encoding.UTF8, cancellationToken);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Unlike the merged load, a failed read here returns an empty group list to the editor
            // alongside the error.
            diagnostics.Add(CreateDiagnostic("error", "file-read-failed", $"Could not read standard words file: {ex.Message}", spec));
            return [];
        }

        try
        {
            AddDuplicateKeyDiagnostics(yaml, spec, diagnostics);
            var document = YamlDeserializer.Deserialize<ProjectStandardWordsYamlDocument>(yaml) ?? new ProjectStandardWordsYamlDocument();
            // Schema handling matches NormalizeDocument: a blank version counts as current, and
            // anything else must equal it after trimming.
            var schemaVersion = string.IsNullOrWhiteSpace(document.SchemaVersion) ? CurrentSchemaVersion : document.SchemaVersion.Trim();
            if (!string.Equals(schemaVersion, CurrentSchemaVersion, StringComparison.OrdinalIgnoreCase))
            {
                diagnostics.Add(CreateDiagnostic(
                    "error",
                    "unsupported-schema-version",
                    $"Unsupported standard words schema version '{schemaVersion}'.",
                    spec,
                    "schemaVersion"));
                // An unsupported version returns no groups at all rather than a partial list.
                return [];
            }

            return NormalizeYamlGroupsForManagement(document.Groups, spec, diagnostics);
        }
        catch (YamlException ex)
        {
            diagnostics.Add(CreateDiagnostic("error", "yaml-parse-failed", $"YAML could not be parsed: {ex.Message}", spec, "document"));
            return [];
        }
    }

    /// <summary>
    /// Walks the YAML tree into editable groups using the same id, label, order and duplicate rules
    /// as the merged load, but keeps each group's phrases inside it instead of in a flat list.
    /// </summary>
    private static List<ProjectStandardWordsEditableGroupDto> NormalizeYamlGroupsForManagement(
        IReadOnlyList<ProjectStandardWordsYamlGroup>? yamlGroups,
        SourceSpec spec,
        List<ProjectStandardWordsDiagnosticDto> diagnostics)
    {
        var groups = new List<ProjectStandardWordsEditableGroupDto>();
        // The local WalkGroup captures groups, seenGroups, spec and diagnostics, so every nesting
        // level appends to one flat list and checks one id set.
        var seenGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (group, groupIndex) in (yamlGroups ?? []).Select((group, index) => (group, index)))
        {
            WalkGroup(group, null, $"groups[{groupIndex}]", groupIndex * 10);
        }

        // Groups come back flat, ordered by parent id and then order; the tree is rebuilt from
        // ParentId when saving.
        return groups
            .OrderBy(group => group.ParentId ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .ThenBy(group => group.Order)
            .ThenBy(group => group.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

        void WalkGroup(ProjectStandardWordsYamlGroup group, string? parentId, string fieldPrefix, int inheritedOrder)
        {
            var id = NormalizeRequired(group.Id, spec, diagnostics, fieldPrefix + ".id");
            var label = string.IsNullOrWhiteSpace(group.Label) ? id : group.Label.Trim();
            var order = NormalizeOrder(group.Order, spec, diagnostics, fieldPrefix + ".order", inheritedOrder);
            if (id.Length == 0)
            {
                return;
            }

            // The first occurrence of an id wins; a later duplicate is dropped together with its
            // phrases and children, which are never walked.
            if (!seenGroups.Add(id))
            {
                diagnostics.Add(CreateDiagnostic("error", "duplicate-group-id", $"Duplicate group id '{id}'.", spec, fieldPrefix + ".id"));
                return;
            }

            var editableGroup = new ProjectStandardWordsEditableGroupDto
            {
                Id = id,
                Label = label,
                ParentId = NormalizeOptional(parentId),
                Enabled = group.Enabled ?? true,
                Order = order,
                Tags = NormalizeTags(group.Tags),
                Language = NormalizeOptional(group.Language),
                Metadata = NormalizeMetadata(group.Metadata),
            };
            AddDuplicateMetadataDiagnostics(group.Metadata, spec, diagnostics, fieldPrefix + ".metadata");

            var seenPhrases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var (phrase, phraseIndex) in (group.Phrases ?? []).Select((phrase, index) => (phrase, index)))
            {
                // Unlike NormalizePhrase, the key is checked before the order is computed, so a
                // phrase without a key gets no order diagnostic.
                var key = NormalizeRequired(phrase.Key, spec, diagnostics, $"{fieldPrefix}.phrases[{phraseIndex}].key");
                if (key.Length == 0)
                {
                    continue;
                }

                if (!seenPhrases.Add(key))
                {
                    diagnostics.Add(CreateDiagnostic("error", "duplicate-phrase-key", $"Duplicate phrase key '{key}' within group '{id}'.", spec, $"{fieldPrefix}.phrases[{phraseIndex}].key"));
                    continue;
                }

                // The label falls back to the key and submitted text falls back to the label, the
                // same defaults as in the merged view.
                var phraseLabel = string.IsNullOrWhiteSpace(phrase.Label) ? key : phrase.Label.Trim();
                editableGroup.Phrases.Add(new ProjectStandardWordsEditablePhraseDto
                {
                    Key = key,
                    Label = phraseLabel,
                    SubmittedText = string.IsNullOrWhiteSpace(phrase.SubmittedText) ? phraseLabel : phrase.SubmittedText.Trim(),
                    Enabled = phrase.Enabled ?? true,
                    Order = NormalizeOrder(phrase.Order, spec, diagnostics, $"{fieldPrefix}.phrases[{phraseIndex}].order", phraseIndex * 10),
                    Tags = NormalizeTags(phrase.Tags),
                    Language = NormalizeOptional(phrase.Language),
                    Metadata = NormalizeMetadata(phrase.Metadata),
                });
                AddDuplicateMetadataDiagnostics(phrase.Metadata, spec, diagnostics, $"{fieldPrefix}.phrases[{phraseIndex}].metadata");
            }

            // Phrases are sorted by order and then by key; for example, orders 10, 0, 10 with keys
            // b, z, a come out as z, a, b.
            editableGroup.Phrases = editableGroup.Phrases
                .OrderBy(phrase => phrase.Order)
                .ThenBy(phrase => phrase.Key, StringComparer.OrdinalIgnoreCase)
                .ToList();
            // Each group is appended before its children are walked, so the list starts in
            // pre-order until the final sort regroups it by parent id.
            groups.Add(editableGroup);

            foreach (var (child, childIndex) in (group.Children ?? []).Select((child, index) => (child, index)))
            {
                WalkGroup(child, id, $"{fieldPrefix}.children[{childIndex}]", childIndex * 10);
            }
        }
    }

    /// <summary>
    /// Diagnostics from the overlay are collected locally and discarded; only existence and counts
    /// reach the caller.
    /// </summary>
    private static async Task<ProjectStandardWordsOverlaySummaryDto> LoadOverlaySummaryAsync(
        SourceSpec spec,
        CancellationToken cancellationToken)
    {
        // ToSourceDto checks existence and write time once, and those values fill both Exists and
        // LastModifiedAt.
        var source = ToSourceDto(spec);
        var summary = new ProjectStandardWordsOverlaySummaryDto
        {
            SourceType = spec.SourceType,
            RelativePath = spec.RelativePath,
            Exists = source.Exists,
            LastModifiedAt = source.LastModifiedAt,
        };
        // Exists comes from ToSourceDto, so the file is checked before parsing and a missing
        // overlay reports zero counts.
        if (!source.Exists)
        {
            return summary;
        }

        var diagnostics = new List<ProjectStandardWordsDiagnosticDto>();
        // The overlay goes through the shared file's editable reader, so the counts leave out
        // entries dropped for missing ids, duplicates or an unsupported schema; a parse failure
        // gives zero counts while Exists stays true.
        var groups = await LoadEditableProjectGroupsAsync(spec, diagnostics, cancellationToken);
        summary.GroupCount = groups.Count;
        summary.PhraseCount = groups.Sum(group => group.Phrases.Count);
        return summary;
    }

    /// <summary>
    /// Collects every problem instead of stopping at the first, so the caller sees all field errors
    /// in one response.
    /// </summary>
    private static List<ProjectStandardWordsDiagnosticDto> ValidateManagementRequest(
        SaveProjectStandardWordsManagementRequestDto request,
        SourceSpec spec)
    {
        var diagnostics = new List<ProjectStandardWordsDiagnosticDto>();
        // A blank version is accepted as current, matching how files are read.
        var schemaVersion = string.IsNullOrWhiteSpace(request.SchemaVersion) ? CurrentSchemaVersion : request.SchemaVersion.Trim();
        if (!string.Equals(schemaVersion, CurrentSchemaVersion, StringComparison.OrdinalIgnoreCase))
        {
            diagnostics.Add(CreateDiagnostic(
                "error",
                "unsupported-schema-version",
                $"Unsupported standard words schema version '{schemaVersion}'.",
                spec,
                "schemaVersion"));
        }

        var normalizedGroupIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // A null Groups list validates as empty, so such a request writes a document with no
        // groups.
        foreach (var (group, groupIndex) in (request.Groups ?? []).Select((group, index) => (group, index)))
        {
            var groupPrefix = $"groups[{groupIndex}]";
            var groupId = NormalizeRequired(group.Id, spec, diagnostics, groupPrefix + ".id");
            // The group label is required on save, although reading a file lets it fall back to
            // the id.
            NormalizeRequired(group.Label, spec, diagnostics, groupPrefix + ".label");
            // Incoming orders are plain ints, so only negatives are rejected; there is no fallback
            // order as there is when reading YAML.
            ValidateOrder(group.Order, spec, diagnostics, groupPrefix + ".order");
            AddDuplicateMetadataDiagnostics(group.Metadata, spec, diagnostics, groupPrefix + ".metadata");
            // Blank ids are already reported as required, so they are not also counted as
            // duplicates.
            if (groupId.Length > 0 && !normalizedGroupIds.Add(groupId))
            {
                diagnostics.Add(CreateDiagnostic(
                    "error",
                    "duplicate-group-id",
                    $"Duplicate group id '{groupId}'.",
                    spec,
                    groupPrefix + ".id"));
            }

            // The phrase key set is reset per group, matching the per-group uniqueness used when
            // reading.
            var normalizedPhraseKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var (phrase, phraseIndex) in (group.Phrases ?? []).Select((phrase, index) => (phrase, index)))
            {
                var phrasePrefix = $"{groupPrefix}.phrases[{phraseIndex}]";
                var key = NormalizeRequired(phrase.Key, spec, diagnostics, phrasePrefix + ".key");
                NormalizeRequired(phrase.Label, spec, diagnostics, phrasePrefix + ".label");
                // Label and submitted text are both required on save, so the fallbacks used when
                // reading files never apply to saved data.
                NormalizeRequired(phrase.SubmittedText, spec, diagnostics, phrasePrefix + ".submittedText");
                ValidateOrder(phrase.Order, spec, diagnostics, phrasePrefix + ".order");
                AddDuplicateMetadataDiagnostics(phrase.Metadata, spec, diagnostics, phrasePrefix + ".metadata");
                // Duplicate keys are counted per group, case-insensitively, after trimming.
                if (key.Length > 0 && !normalizedPhraseKeys.Add(key))
                {
                    diagnostics.Add(CreateDiagnostic(
                        "error",
                        "duplicate-phrase-key",
                        $"Duplicate phrase key '{key}' within group '{groupId}'.",
                        spec,
                        phrasePrefix + ".key"));
                }
            }
        }

        // Every group must be reachable from the root through its parents, or it would not be
        // written.
        var requestGroups = request.Groups ?? [];
        // Passes repeat until one adds nothing, and each pass marks roots and groups whose parent
        // is already marked. For groups listed as C (parent B), B (parent A) and A (root), the
        // passes mark A, then B, then C, and a fourth pass ends the loop. Two groups whose parents
        // point at each other are never marked.
        var reachable = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var added = true;
        while (added)
        {
            added = false;
            foreach (var group in requestGroups)
            {
                // Ids and parent ids are trimmed and compared case-insensitively, the same way
                // NormalizeEditableGroups and ToYamlDocument later match them.
                var id = group.Id?.Trim();
                var parentId = NormalizeOptional(group.ParentId);
                if (!string.IsNullOrEmpty(id) && !reachable.Contains(id) && (parentId == null || reachable.Contains(parentId)))
                {
                    reachable.Add(id);
                    added = true;
                }
            }
        }

        // Only groups with a non-blank id are reported, since blank ids already carry a
        // required-field error.
        foreach (var (group, groupIndex) in requestGroups.Select((group, index) => (group, index)))
        {
            var id = group.Id?.Trim();
            if (!string.IsNullOrEmpty(id) && !reachable.Contains(id))
            {
                diagnostics.Add(CreateDiagnostic(
                    "error",
                    "unreachable-group",
                    $"Group '{id}' has a parent that is missing or part of a cycle.",
                    spec,
                    $"groups[{groupIndex}].parentId"));
            }
        }

        return diagnostics;
    }

    /// <summary>
    /// Keys are compared after trimming and ignoring case, so Owner and a padded owner in one map
    /// are reported as a duplicate owner; whitespace-only keys are skipped because
    /// NormalizeMetadata drops them.
    /// </summary>
    private static void AddDuplicateMetadataDiagnostics(
        Dictionary<string, string>? metadata,
        SourceSpec spec,
        List<ProjectStandardWordsDiagnosticDto> diagnostics,
        string field)
    {
        if (metadata == null)
        {
            return;
        }

        var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var key in metadata.Keys)
        {
            if (!string.IsNullOrWhiteSpace(key) && !keys.Add(key.Trim()))
            {
                diagnostics.Add(CreateDiagnostic("error", "duplicate-metadata-key", $"Duplicate metadata key '{key.Trim()}'.", spec, field));
            }
        }
    }

    /// <summary>
    /// Serves request fields, which are plain ints; unlike NormalizeOrder it only reports a
    /// negative value and returns no replacement.
    /// </summary>
    private static void ValidateOrder(
        int order,
        SourceSpec spec,
        List<ProjectStandardWordsDiagnosticDto> diagnostics,
        string field)
    {
        if (order < 0)
        {
            diagnostics.Add(CreateDiagnostic(
                "error",
                "invalid-order",
                "Order must be zero or greater.",
                spec,
                field));
        }
    }

    /// <summary>
    /// Produces trimmed copies of the request groups and phrases, sorted the same way as when
    /// loading; ids, labels, keys and submitted text are dereferenced directly, relying on
    /// validation having run first.
    /// </summary>
    private static List<ProjectStandardWordsEditableGroupDto> NormalizeEditableGroups(
        IReadOnlyList<ProjectStandardWordsEditableGroupDto>? groups)
    {
        return (groups ?? [])
            .Select(group => new ProjectStandardWordsEditableGroupDto
            {
                Id = group.Id.Trim(),
                Label = group.Label.Trim(),
                ParentId = NormalizeOptional(group.ParentId),
                Enabled = group.Enabled,
                Order = group.Order,
                Tags = NormalizeTags(group.Tags),
                Language = NormalizeOptional(group.Language),
                Metadata = NormalizeMetadata(group.Metadata),
                Phrases = (group.Phrases ?? [])
                    .Select(phrase => new ProjectStandardWordsEditablePhraseDto
                    {
                        Key = phrase.Key.Trim(),
                        Label = phrase.Label.Trim(),
                        SubmittedText = phrase.SubmittedText.Trim(),
                        Enabled = phrase.Enabled,
                        Order = phrase.Order,
                        Tags = NormalizeTags(phrase.Tags),
                        Language = NormalizeOptional(phrase.Language),
                        Metadata = NormalizeMetadata(phrase.Metadata),
                    })
                    .OrderBy(phrase => phrase.Order)
                    .ThenBy(phrase => phrase.Key, StringComparer.OrdinalIgnoreCase)
                    .ToList(),
            })
            .OrderBy(group => group.ParentId ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .ThenBy(group => group.Order)
            .ThenBy(group => group.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Rebuilds the nested YAML shape from flat groups, writing siblings by order and then id, and
    /// phrases in the order of each group's list.
    /// </summary>
    private static ProjectStandardWordsYamlDocument ToYamlDocument(
        string? schemaVersion,
        IReadOnlyList<ProjectStandardWordsEditableGroupDto> groups)
    {
        // Groups are indexed by parent id so Build can recurse; validation has already refused a
        // group that cannot be reached from the root.
        var byParent = groups.ToLookup(group => group.ParentId ?? string.Empty, StringComparer.OrdinalIgnoreCase);
        // Build runs once per parent id; each group's children come from the lookup entry for its
        // own id, and an empty result becomes null so the serializer omits the children key.
        List<ProjectStandardWordsYamlGroup> Build(string? parentId)
        {
            return byParent[parentId ?? string.Empty]
                .OrderBy(group => group.Order)
                .ThenBy(group => group.Id, StringComparer.OrdinalIgnoreCase)
                .Select(group => new ProjectStandardWordsYamlGroup
                {
                    Id = group.Id,
                    Label = group.Label,
                    Enabled = group.Enabled,
                    Order = group.Order,
                    Tags = group.Tags.Count == 0 ? null : [.. group.Tags],
                    Language = group.Language,
                    Metadata = group.Metadata.Count == 0 ? null : new Dictionary<string, string>(group.Metadata, StringComparer.OrdinalIgnoreCase),
                    Phrases = group.Phrases.Count == 0 ? null : group.Phrases.Select(ToYamlPhrase).ToList(),
                    Children = Build(group.Id) is { Count: > 0 } children ? children : null,
                })
                .ToList();
        }

        return new ProjectStandardWordsYamlDocument
        {
            SchemaVersion = string.IsNullOrWhiteSpace(schemaVersion) ? CurrentSchemaVersion : schemaVersion.Trim(),
            Groups = Build(null),
        };
    }

    /// <summary>
    /// Empty tags and metadata become null so the serializer leaves them out, while Enabled and
    /// Order are always written because the editable values are not nullable.
    /// </summary>
    private static ProjectStandardWordsYamlPhrase ToYamlPhrase(ProjectStandardWordsEditablePhraseDto phrase)
    {
        return new ProjectStandardWordsYamlPhrase
        {
            Key = phrase.Key,
            Label = phrase.Label,
            SubmittedText = phrase.SubmittedText,
            Enabled = phrase.Enabled,
            Order = phrase.Order,
            Tags = phrase.Tags.Count == 0 ? null : [.. phrase.Tags],
            Language = phrase.Language,
            Metadata = phrase.Metadata.Count == 0 ? null : new Dictionary<string, string>(phrase.Metadata, StringComparer.OrdinalIgnoreCase),
        };
    }

    /// <summary>
    /// Writes to a uniquely named temporary file next to the target and then swaps it in, so
    /// readers never see a half-written file.
    /// </summary>
    private static async Task WriteProjectYamlAtomicallyAsync(string fullPath, string yaml, CancellationToken cancellationToken)
    {
        // Creates the .tallatia folder when it is missing, so the first save for a project can
        // succeed.
        var directoryName = Path.GetDirectoryName(fullPath);
        if (!string.IsNullOrWhiteSpace(directoryName))
        {
            Directory.CreateDirectory(directoryName);
        }

        // The temporary name adds a 32-hex-digit Guid and .tmp to the target path, so it sits in
        // the same directory and on the same volume as the target.
        var temporaryPath = $"{fullPath}.{Guid.NewGuid():N}.tmp";
        await File.WriteAllTextAsync(temporaryPath, yaml, Encoding.UTF8, cancellationToken);
        try
        {
            if (File.Exists(fullPath))
            {
                // File.Replace is used when the target exists so the swap happens in one step and
                // no backup copy is kept.
                File.Replace(temporaryPath, fullPath, destinationBackupFileName: null);
            }
            else
            {
                File.Move(temporaryPath, fullPath);
            }
        }
        catch (PlatformNotSupportedException)
        {
            // Where File.Replace is not supported, a move with overwrite takes its place.
            File.Move(temporaryPath, fullPath, overwrite: true);
        }
        catch
        {
            // Any other failure removes the temporary file before rethrowing, so no .tmp file is
            // left next to the target.
            if (File.Exists(temporaryPath))
            {
                File.Delete(temporaryPath);
            }

            throw;
        }
    }

    /// <summary>
    /// Assembles the document from copies of the groups, summaries and diagnostics, so the returned
    /// object shares no lists with the inputs passed in.
    /// </summary>
    private static ProjectStandardWordsManagementDocumentDto CreateManagementDocument(
        Guid projectId,
        string normalizedRoot,
        IReadOnlyList<SourceSpec> sourceSpecs,
        IReadOnlyList<ProjectStandardWordsEditableGroupDto> groups,
        IReadOnlyList<ProjectStandardWordsDiagnosticDto> diagnostics,
        IReadOnlyList<ProjectStandardWordsOverlaySummaryDto> overlaySummaries)
    {
        // The version is computed from the file on disk at this moment, so after a save it
        // reflects the newly written content.
        var projectSourceVersion = CreateSourceVersion(
            sourceSpecs.Single(spec => spec.SourceType == ProjectSourceType),
            CurrentSchemaVersion);
        return new ProjectStandardWordsManagementDocumentDto
        {
            SchemaVersion = CurrentSchemaVersion,
            ProjectId = projectId,
            ProjectRoot = normalizedRoot,
            LoadedAt = DateTimeOffset.UtcNow,
            Groups = CloneEditableGroups(groups),
            Sources = sourceSpecs.Select(ToSourceDto).ToList(),
            UserOverlaySummaries = overlaySummaries
                .Select(summary => new ProjectStandardWordsOverlaySummaryDto
                {
                    SourceType = summary.SourceType,
                    RelativePath = summary.RelativePath,
                    Exists = summary.Exists,
                    GroupCount = summary.GroupCount,
                    PhraseCount = summary.PhraseCount,
                    LastModifiedAt = summary.LastModifiedAt,
                })
                .ToList(),
            Statistics = CreateStatistics(groups, projectSourceVersion.Exists),
            SourceVersion = projectSourceVersion,
            Diagnostics = diagnostics.Select(CloneDiagnostic).ToList(),
        };
    }

    /// <summary>
    /// Disabled groups and disabled phrases are summed into one count; a disabled phrase inside a
    /// disabled group counts twice.
    /// </summary>
    private static ProjectStandardWordsStatisticsDto CreateStatistics(
        IReadOnlyList<ProjectStandardWordsEditableGroupDto> groups,
        bool sourceExists)
    {
        // Tags are counted as distinct values across groups and phrases, ignoring case, so Ui on a
        // group and ui on a phrase count once.
        var tags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var disabledEntryCount = 0;
        var phraseCount = 0;
        foreach (var group in groups)
        {
            if (!group.Enabled)
            {
                disabledEntryCount++;
            }

            foreach (var tag in group.Tags)
            {
                tags.Add(tag);
            }

            foreach (var phrase in group.Phrases)
            {
                phraseCount++;
                if (!phrase.Enabled)
                {
                    disabledEntryCount++;
                }

                foreach (var tag in phrase.Tags)
                {
                    tags.Add(tag);
                }
            }
        }

        return new ProjectStandardWordsStatisticsDto
        {
            GroupCount = groups.Count,
            PhraseCount = phraseCount,
            DisabledEntryCount = disabledEntryCount,
            TagCount = tags.Count,
            SourceStatus = sourceExists ? "present" : "missing",
        };
    }

    /// <summary>
    /// Combines the file's existence and UTC write time with the content signature; only Signature
    /// takes part in the stale check of SaveManagementAsync.
    /// </summary>
    private static ProjectStandardWordsSourceVersionDto CreateSourceVersion(SourceSpec spec, string schemaVersion)
    {
        var file = File.Exists(spec.FullPath) ? new FileInfo(spec.FullPath) : null;
        return new ProjectStandardWordsSourceVersionDto
        {
            SchemaVersion = schemaVersion,
            SourceType = spec.SourceType,
            RelativePath = spec.RelativePath,
            FullPath = spec.FullPath,
            Exists = file != null,
            LastModifiedAt = file == null ? null : new DateTimeOffset(file.LastWriteTimeUtc, TimeSpan.Zero),
            Signature = CreateSourceSignature(spec),
        };
    }

    private static string CreateSourceSignature(SourceSpec spec)
    {
        if (!File.Exists(spec.FullPath))
        {
            return "missing";
        }

        // The whole file is read to compute the hash, and the length comes from a separate
        // FileInfo lookup; a 512-byte file, for example, yields sha256:, then 64 hex digits, then
        // :512.
        using var stream = File.OpenRead(spec.FullPath);
        var hash = SHA256.HashData(stream);
        var file = new FileInfo(spec.FullPath);
        // The signature includes the lowercase hex hash and byte length, or "missing" when no file
        // exists.
        return $"sha256:{Convert.ToHexString(hash).ToLowerInvariant()}:{file.Length}";
    }

    /// <summary>
    /// Deep-copies groups, phrases, tag lists and metadata maps; the copied maps always compare
    /// keys case-insensitively, whatever comparer the source maps used.
    /// </summary>
    private static List<ProjectStandardWordsEditableGroupDto> CloneEditableGroups(
        IReadOnlyList<ProjectStandardWordsEditableGroupDto> groups)
    {
        return groups
            .Select(group => new ProjectStandardWordsEditableGroupDto
            {
                Id = group.Id,
                Label = group.Label,
                ParentId = group.ParentId,
                Enabled = group.Enabled,
                Order = group.Order,
                Tags = [.. group.Tags],
                Language = group.Language,
                Metadata = new Dictionary<string, string>(group.Metadata, StringComparer.OrdinalIgnoreCase),
                Phrases = group.Phrases.Select(phrase => new ProjectStandardWordsEditablePhraseDto
                {
                    Key = phrase.Key,
                    Label = phrase.Label,
                    SubmittedText = phrase.SubmittedText,
                    Enabled = phrase.Enabled,
                    Order = phrase.Order,
                    Tags = [.. phrase.Tags],
                    Language = phrase.Language,
                    Metadata = new Dictionary<string, string>(phrase.Metadata, StringComparer.OrdinalIgnoreCase),
                }).ToList(),
            })
            .ToList();
    }

    /// <summary>
    /// Copies each field, so the document's diagnostics list holds new objects rather than the
    /// caller's entries.
    /// </summary>
    private static ProjectStandardWordsDiagnosticDto CloneDiagnostic(ProjectStandardWordsDiagnosticDto diagnostic)
    {
        return new ProjectStandardWordsDiagnosticDto
        {
            Severity = diagnostic.Severity,
            Code = diagnostic.Code,
            Message = diagnostic.Message,
            SourceType = diagnostic.SourceType,
            RelativePath = diagnostic.RelativePath,
            Field = diagnostic.Field,
        };
    }

    private static string NormalizeProjectRoot(string projectRoot)
    {
        // Trimming before GetFullPath turns relative or padded roots into one canonical key for
        // caching; a null root throws here.
        return Path.GetFullPath(projectRoot.Trim());
    }

    /// <summary>
    /// Returns exactly two specs, project then user; LoadAsync relies on this order to let the user
    /// source win on id clashes, and the management methods pick each spec by type.
    /// </summary>
    private static SourceSpec[] CreateSourceSpecs(string projectRoot)
    {
        return
        [
            new SourceSpec(ProjectSourceType, ProjectRelativePath, Path.Combine(projectRoot, ".tallatia", "standard_words.yaml")),
            new SourceSpec(UserSourceType, UserRelativePath, Path.Combine(projectRoot, ".tallatia", "standard_words.user.yaml")),
        ];
    }

    /// <summary>
    /// Builds a change token from each file's length and UTC write ticks, such as
    /// project:512:&lt;ticks&gt;|user:missing when only the shared file exists; a change in either
    /// value, or a file appearing or disappearing, forces a reload.
    /// </summary>
    private static string CreateSignature(IEnumerable<SourceSpec> sourceSpecs)
    {
        return string.Join("|", sourceSpecs.Select(spec =>
        {
            if (!File.Exists(spec.FullPath))
            {
                return spec.SourceType + ":missing";
            }

            var info = new FileInfo(spec.FullPath);
            return $"{spec.SourceType}:{info.Length}:{info.LastWriteTimeUtc.Ticks}";
        }));
    }

    /// <summary>
    /// Existence and write time are read at call time, so the Sources of a fresh response reflect
    /// the moment before the files were read.
    /// </summary>
    private static ProjectStandardWordSourceDto ToSourceDto(SourceSpec spec)
    {
        var info = File.Exists(spec.FullPath) ? new FileInfo(spec.FullPath) : null;
        return new ProjectStandardWordSourceDto
        {
            Type = spec.SourceType,
            RelativePath = spec.RelativePath,
            FullPath = spec.FullPath,
            Exists = info != null,
            LastModifiedAt = info == null ? null : new DateTimeOffset(info.LastWriteTimeUtc, TimeSpan.Zero),
        };
    }

    /// <summary>
    /// Returns the trimmed value, or an empty string plus a required-field-missing error when the
    /// value is null or whitespace; callers test the length to decide whether to drop the item.
    /// </summary>
    private static string NormalizeRequired(string? value, SourceSpec spec, List<ProjectStandardWordsDiagnosticDto> diagnostics, string field)
    {
        var normalized = value?.Trim() ?? string.Empty;
        if (normalized.Length == 0)
        {
            diagnostics.Add(CreateDiagnostic("error", "required-field-missing", "Value is required.", spec, field));
        }

        return normalized;
    }

    /// <summary>
    /// A missing or negative order falls back to the position-based default; only the negative case
    /// adds an error.
    /// </summary>
    private static int NormalizeOrder(int? order, SourceSpec spec, List<ProjectStandardWordsDiagnosticDto> diagnostics, string field, int fallback)
    {
        // A missing order is not an error, and the position-based fallback is used without a
        // diagnostic.
        if (!order.HasValue)
        {
            return fallback;
        }

        // A negative order such as -5 on the third item becomes its fallback of 20, and an
        // invalid-order error is recorded.
        if (order.Value < 0)
        {
            diagnostics.Add(CreateDiagnostic("error", "invalid-order", "Order must be zero or greater.", spec, field));
            return fallback;
        }

        return order.Value;
    }

    /// <summary>
    /// Tags are trimmed, blanks dropped, deduplicated case-insensitively and sorted, so the first
    /// spelling seen is kept.
    /// </summary>
    private static List<string> NormalizeTags(IReadOnlyList<string>? tags)
    {
        return (tags ?? [])
            .Select(tag => tag?.Trim() ?? string.Empty)
            .Where(tag => tag.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(tag => tag, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Null and whitespace-only values both become null, so such optional fields are left out when
    /// the document is serialized.
    /// </summary>
    private static string? NormalizeOptional(string? value)
    {
        var normalized = value?.Trim();
        return string.IsNullOrEmpty(normalized) ? null : normalized;
    }

    private static Dictionary<string, string> NormalizeMetadata(Dictionary<string, string>? metadata)
    {
        // Blank keys are dropped and null values become empty strings; of two keys equal after
        // trimming and ignoring case, the first is kept.
        return (metadata ?? [])
            .Where(pair => !string.IsNullOrWhiteSpace(pair.Key))
            .GroupBy(pair => pair.Key.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First().Value?.Trim() ?? string.Empty, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Every diagnostic carries the type and relative path of the spec it came from; field is a
    /// path such as groups[0].phrases[1].key, or null for whole-file problems.
    /// </summary>
    private static ProjectStandardWordsDiagnosticDto CreateDiagnostic(string severity, string code, string message, SourceSpec spec, string? field = null)
    {
        return new ProjectStandardWordsDiagnosticDto
        {
            Severity = severity,
            Code = code,
            Message = message,
            SourceType = spec.SourceType,
            RelativePath = spec.RelativePath,
            Field = field,
        };
    }

    /// <summary>
    /// Copies every nested list and dictionary so the cached response and the one handed out share
    /// no mutable objects; LoadedAt and FromCache are copied as they are, and LoadAsync then
    /// overrides FromCache on hits.
    /// </summary>
    private static ProjectStandardWordsResponseDto CloneResponse(ProjectStandardWordsResponseDto response)
    {
        return new ProjectStandardWordsResponseDto
        {
            SchemaVersion = response.SchemaVersion,
            ProjectId = response.ProjectId,
            ProjectRoot = response.ProjectRoot,
            LoadedAt = response.LoadedAt,
            FromCache = response.FromCache,
            Sources = response.Sources.Select(source => new ProjectStandardWordSourceDto
            {
                Type = source.Type,
                RelativePath = source.RelativePath,
                FullPath = source.FullPath,
                Exists = source.Exists,
                LastModifiedAt = source.LastModifiedAt,
            }).ToList(),
            Groups = response.Groups.Select(group => new ProjectStandardWordGroupDto
            {
                Id = group.Id,
                Label = group.Label,
                ParentId = group.ParentId,
                Enabled = group.Enabled,
                Order = group.Order,
                SourceType = group.SourceType,
                SourceRelativePath = group.SourceRelativePath,
                Tags = [.. group.Tags],
                Language = group.Language,
                Metadata = new Dictionary<string, string>(group.Metadata, StringComparer.OrdinalIgnoreCase),
            }).ToList(),
            Phrases = response.Phrases.Select(phrase => new ProjectStandardWordPhraseDto
            {
                GroupId = phrase.GroupId,
                Key = phrase.Key,
                Label = phrase.Label,
                SubmittedText = phrase.SubmittedText,
                Enabled = phrase.Enabled,
                Order = phrase.Order,
                SourceType = phrase.SourceType,
                SourceRelativePath = phrase.SourceRelativePath,
                Tags = [.. phrase.Tags],
                Language = phrase.Language,
                Metadata = new Dictionary<string, string>(phrase.Metadata, StringComparer.OrdinalIgnoreCase),
            }).ToList(),
            Diagnostics = response.Diagnostics.Select(diagnostic => new ProjectStandardWordsDiagnosticDto
            {
                Severity = diagnostic.Severity,
                Code = diagnostic.Code,
                Message = diagnostic.Message,
                SourceType = diagnostic.SourceType,
                RelativePath = diagnostic.RelativePath,
                Field = diagnostic.Field,
            }).ToList(),
        };
    }

    /// <summary>
    /// Identifies one source file by its type tag, the relative path reported to callers and the
    /// absolute path used for file access.
    /// </summary>
    private sealed record SourceSpec(string SourceType, string RelativePath, string FullPath);

    /// <summary>
    /// Pairs a cached response with the signature that was current when it was built; a hit needs
    /// the stored and fresh signatures to match exactly.
    /// </summary>
    private sealed record CacheEntry(string Signature, ProjectStandardWordsResponseDto Response);

    /// <summary>
    /// Collects entries from both sources during one LoadAsync call and is created anew for each
    /// call.
    /// </summary>
    private sealed class LoadedStandardWords
    {
        public Dictionary<string, ProjectStandardWordGroupDto> Groups { get; } = new(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, ProjectStandardWordPhraseDto> Phrases { get; } = new(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Mirrors the YAML layout for both reading and writing; its members are nullable, so omitted
    /// keys deserialize as null and null members are left out when serialized.
    /// </summary>
    private sealed class ProjectStandardWordsYamlDocument
    {
        public string? SchemaVersion { get; set; }

        public List<ProjectStandardWordsYamlGroup>? Groups { get; set; }
    }

    /// <summary>
    /// Groups nest through Children and hold their phrases in Phrases; Enabled and Order are
    /// nullable so the loaders can tell a missing value from an explicit one.
    /// </summary>
    private sealed class ProjectStandardWordsYamlGroup
    {
        public string? Id { get; set; }

        public string? Label { get; set; }

        public bool? Enabled { get; set; }

        public int? Order { get; set; }

        public List<string>? Tags { get; set; }

        public string? Language { get; set; }

        public Dictionary<string, string>? Metadata { get; set; }

        public List<ProjectStandardWordsYamlPhrase>? Phrases { get; set; }

        public List<ProjectStandardWordsYamlGroup>? Children { get; set; }
    }

    /// <summary>
    /// Follows the same nullable pattern as the group class; under the camel-case convention
    /// SubmittedText maps to the submittedText key.
    /// </summary>
    private sealed class ProjectStandardWordsYamlPhrase
    {
        public string? Key { get; set; }

        public string? Label { get; set; }

        public string? SubmittedText { get; set; }

        public bool? Enabled { get; set; }

        public int? Order { get; set; }

        public List<string>? Tags { get; set; }

        public string? Language { get; set; }

        public Dictionary<string, string>? Metadata { get; set; }
    }
}
