/*
 * Keeps a file-based memory of proposal descriptions per project under a configured root, as JSON
 * files in one directory per project key. Each project directory holds a profile, example
 * documents split into candidate and accepted folders, and two derived indexes: a keyword index
 * and a semantic keyword graph. Saving adds a candidate example and folds it into the existing
 * indexes incrementally. Moderation moves or deletes an example and then rebuilds both indexes
 * from scratch out of every remaining example. Every mutation first runs directory initialisation,
 * which takes and releases the project's in-process semaphore, then takes that semaphore again for
 * the actual work, and writes each file through a temp-file-and-replace step.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.DomainServices.Contracts.ProposalDescriptionMemory;
using CalsaBex.DomainServices.Options;
using Volo.Abp;

namespace CalsaBex.DomainServices.ProposalDescriptionMemory;

/// <summary>
/// The options object is read once at construction, so changing RootPath later has no effect on an
/// existing instance.
/// </summary>
public class ProposalDescriptionMemoryStore(
    ILogger<ProposalDescriptionMemoryStore> logger,
    IOptions<ProposalDescriptionMemoryOptions> options) : IProposalDescriptionMemoryStore
{
    private readonly ILogger<ProposalDescriptionMemoryStore> _logger = logger;
    /// <summary>
    /// Only a null RootPath is rejected here; an empty or relative path is accepted and used as is.
    /// </summary>
    private readonly string _rootPath = options.Value.RootPath
        ?? throw new InvalidOperationException($"{nameof(ProposalDescriptionMemoryOptions)}.{nameof(ProposalDescriptionMemoryOptions.RootPath)} has not been configured.");
    /// <summary>
    /// Error codes passed to BusinessException by ModerateAsync for a missing memory, a memory
    /// owned by another project, and a blank id.
    /// </summary>
    private const string MemoryNotFoundCode = "CalsaBex.ProjectKnowledge.MemoryNotFound";
    private const string MemoryOutOfScopeCode = "CalsaBex.ProjectKnowledge.MemoryOutOfScope";
    private const string MemoryIdRequiredCode = "CalsaBex.ProjectKnowledge.MemoryIdRequired";

    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching on read; indented
    /// output keeps the stored files readable by hand.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    /// <summary>
    /// One semaphore of count 1 per project key, compared case-insensitively so keys that differ
    /// only in case share it. Entries are never removed or disposed, and the lock only serialises
    /// callers within this instance.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _projectLocks = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Loads a project's files, creating the directory layout and seed files on first use. The
    /// snapshot is read without holding the project lock.
    /// </summary>
    public async Task<ProposalDescriptionMemoryProjectSnapshot> LoadProjectAsync(
        string projectPath,
        CancellationToken cancellationToken = default)
    {
        var normalizedPath = ProposalDescriptionProjectKey.NormalizeProjectPath(projectPath);
        var projectKey = ProposalDescriptionProjectKey.Resolve(normalizedPath);
        // Initialisation takes and releases the project lock itself, so it must run before, not
        // inside, any section that already holds that lock.
        await EnsureProjectInitializedAsync(normalizedPath, projectKey, cancellationToken);
        return await LoadProjectSnapshotCoreAsync(normalizedPath, projectKey, cancellationToken);
    }

    /// <summary>
    /// Records one optimisation run as a new candidate example and updates the keyword index,
    /// semantic graph and profile to include it.
    /// </summary>
    public async Task SaveCandidateAsync(
        ProposalDescriptionMemoryCandidateWriteRequest request,
        CancellationToken cancellationToken = default)
    {
        var normalizedPath = ProposalDescriptionProjectKey.NormalizeProjectPath(request.ProjectPath);
        var projectKey = ProposalDescriptionProjectKey.Resolve(normalizedPath);
        // Called before WaitAsync below because SemaphoreSlim is not re-entrant; calling it while
        // holding the lock would wait forever on a count of 1.
        await EnsureProjectInitializedAsync(normalizedPath, projectKey, cancellationToken);

        var projectLock = GetProjectLock(projectKey);
        await projectLock.WaitAsync(cancellationToken);
        try
        {
            var profilePath = GetProjectProfilePath(projectKey);
            // The profile is re-read under the lock so a concurrent save's UpdatedAtUtc is not
            // lost; if the file is missing or unreadable a fresh profile is built from the path.
            var profile = await ReadJsonOrDefaultAsync(profilePath, () => CreateProjectProfile(projectKey, normalizedPath), cancellationToken);
            // One timestamp is reused for the example, the file name, the index entry, graph nodes
            // and edges, so all artefacts of one save line up exactly.
            var now = DateTime.UtcNow;
            profile.UpdatedAtUtc = now;

            // Main keywords come from title and both descriptions; title keywords are analysed
            // separately so the index can keep them apart.
            var keywordAnalysis = ProposalDescriptionMemoryTextAnalyzer.AnalyzeKeywords(
                request.Locale,
                [request.Title, request.OriginalDescription, request.OptimizedDescription]);
            var titleKeywordAnalysis = ProposalDescriptionMemoryTextAnalyzer.AnalyzeKeywords(
                request.Locale,
                [request.Title]);
            var repositoryNames = ProposalDescriptionMemoryTextAnalyzer.ExtractRepositoryNames(
                [request.OriginalDescription, request.OptimizedDescription]);
            // A random GUID in "N" format, 32 hex digits without hyphens, which is the id later
            // used by moderation lookups.
            var memoryId = Guid.NewGuid().ToString("N");
            var summarySource = ResolveSummarySource(request);

            // Text fields are passed through SanitizeText before storage; the summary is built
            // from the first non-blank of chief complaint, original or optimized text, with a
            // limit argument of 220.
            var candidateExample = new ProposalDescriptionExampleDocument
            {
                MemoryId = memoryId,
                ProjectKey = projectKey,
                ProjectName = profile.ProjectName,
                Locale = request.Locale,
                Status = ProposalDescriptionMemoryEntryStatus.Candidate,
                Title = ProposalDescriptionMemoryTextAnalyzer.SanitizeText(request.Title),
                OriginalChiefComplaint = ProposalDescriptionMemoryTextAnalyzer.SanitizeText(request.OriginalChiefComplaint),
                OriginalDescription = ProposalDescriptionMemoryTextAnalyzer.SanitizeText(request.OriginalDescription),
                OptimizedDescription = ProposalDescriptionMemoryTextAnalyzer.SanitizeText(request.OptimizedDescription),
                Summary = ProposalDescriptionMemoryTextAnalyzer.BuildSummary(summarySource, 220),
                Keywords = keywordAnalysis.Keywords,
                TitleKeywords = titleKeywordAnalysis.Keywords,
                RepositoryNames = repositoryNames,
                QualityScore = 0.35d,
                PromptVersion = request.PromptVersion,
                RetrievalSummary = new ProposalDescriptionMemoryRetrievalSummary
                {
                    ProjectSummary = request.ProjectSummary,
                    UsedMemoryIds = request.UsedMemoryIds.Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
                    UsedMemories = request.UsedMemories
                        .GroupBy(item => item.MemoryId, StringComparer.OrdinalIgnoreCase)
                        .Select(group => group.First())
                        .ToList(),
                    RepositoryNames = repositoryNames,
                    RetrievalContext = request.RetrievalSummary ?? new DescriptionOptimizationMemoryRetrievalDiagnostics(),
                    OptimizationDirection = ProposalDescriptionMemoryTextAnalyzer.SanitizeText(request.OptimizationDirection)
                },
                CreatedAtUtc = now,
                UpdatedAtUtc = now
            };

            // The name is a 17-digit UTC timestamp down to milliseconds, a hyphen and the id, so
            // the ordinal name sort used when reading a directory lists examples in creation
            // order.
            var exampleFileName = $"{now:yyyyMMddHHmmssfff}-{memoryId}.json";
            var exampleFilePath = Path.Combine(GetCandidateExamplesDirectory(projectKey), exampleFileName);
            // The example file is written before the indexes. If a later write fails, the example
            // still exists on disk and is picked up by the next full rebuild, since
            // RebuildDerivedArtifactsAsync works from example files only.
            await AtomicWriteJsonAsync(exampleFilePath, candidateExample, cancellationToken);

            var keywordIndexPath = GetKeywordIndexPath(projectKey);
            // Index and graph fall back to empty documents when missing or corrupt, so a damaged
            // index restarts from this save rather than failing it.
            var keywordIndex = await ReadJsonOrDefaultAsync(
                keywordIndexPath,
                () => CreateKeywordIndex(projectKey, now),
                cancellationToken);
            var semanticGraphPath = GetSemanticGraphPath(projectKey);
            var semanticGraph = await ReadJsonOrDefaultAsync(
                semanticGraphPath,
                () => CreateSemanticGraph(projectKey, now),
                cancellationToken);

            // ProjectKey is reassigned in case the stored file carried a different or blank key.
            keywordIndex.ProjectKey = projectKey;
            keywordIndex.UpdatedAtUtc = now;
            semanticGraph.ProjectKey = projectKey;
            semanticGraph.UpdatedAtUtc = now;

            // Adds this save's keywords, aliases and any typo corrections to the graph in place;
            // the result drives the feature flags and score hint below.
            var graphUpdate = UpdateSemanticGraph(semanticGraph, request, keywordAnalysis, titleKeywordAnalysis, now);

            // Keeps at most one index entry per memory id, matched case-insensitively, before the
            // new entry is appended.
            keywordIndex.Entries.RemoveAll(entry => string.Equals(entry.MemoryId, memoryId, StringComparison.OrdinalIgnoreCase));
            keywordIndex.Entries.Add(new ProposalDescriptionKeywordIndexEntry
            {
                MemoryId = memoryId,
                Status = ProposalDescriptionMemoryEntryStatus.Candidate,
                Keywords = keywordAnalysis.Keywords,
                TitleKeywords = titleKeywordAnalysis.Keywords,
                RepositoryNames = repositoryNames,
                FeatureFlags = BuildFeatureFlags(
                    request.UsedMemories,
                    request.OptimizationDirection,
                    graphUpdate.HasGraphEvidence),
                ScoreHint = CalculateScoreHint(request.UsedMemories, graphUpdate.StoredCorrections.Count),
                UpdatedAtUtc = now
            });

            // The three writes are separate; each file is replaced atomically on its own, but they
            // are not one transaction.
            await AtomicWriteJsonAsync(keywordIndexPath, keywordIndex, cancellationToken);
            await AtomicWriteJsonAsync(semanticGraphPath, semanticGraph, cancellationToken);
            await AtomicWriteJsonAsync(profilePath, profile, cancellationToken);
        }
        finally
        {
            // Released in finally so an exception or cancellation during the writes cannot leave
            // the project locked for later callers.
            projectLock.Release();
        }
    }

    /// <summary>
    /// Chooses the summary text by priority: chief complaint, then original description, then
    /// optimized description. The last one is returned even when it is blank, because there is
    /// nothing further to fall back to.
    /// </summary>
    private static string ResolveSummarySource(ProposalDescriptionMemoryCandidateWriteRequest request)
    {
        if (!string.IsNullOrWhiteSpace(request.OriginalChiefComplaint))
        {
            return request.OriginalChiefComplaint;
        }

        return !string.IsNullOrWhiteSpace(request.OriginalDescription)
            ? request.OriginalDescription
            : request.OptimizedDescription;
    }

    /// <summary>
    /// Creates the full directory tree for a project and seeds the profile, keyword index and
    /// semantic graph files when they are absent. Existing files are never overwritten, so repeated
    /// calls are cheap and idempotent.
    /// </summary>
    private async Task EnsureProjectInitializedAsync(
        string normalizedPath,
        string projectKey,
        CancellationToken cancellationToken)
    {
        // The shared projects root is created outside the lock; Directory.CreateDirectory does
        // nothing when the directory already exists.
        Directory.CreateDirectory(GetProjectsRootPath());

        var projectLock = GetProjectLock(projectKey);
        await projectLock.WaitAsync(cancellationToken);
        try
        {
            // Creating the project's subfolders under the lock keeps this step from interleaving
            // with another caller seeding the same project.
            Directory.CreateDirectory(GetProjectDirectory(projectKey));
            Directory.CreateDirectory(GetConventionsDirectory(projectKey));
            Directory.CreateDirectory(GetAcceptedExamplesDirectory(projectKey));
            Directory.CreateDirectory(GetCandidateExamplesDirectory(projectKey));
            Directory.CreateDirectory(GetPatternsDirectory(projectKey));
            Directory.CreateDirectory(GetIndexesDirectory(projectKey));

            var profilePath = GetProjectProfilePath(projectKey);
            // Checked file by file, so a project missing only one of the three seed files gets
            // just that one recreated.
            if (!File.Exists(profilePath))
            {
                var profile = CreateProjectProfile(projectKey, normalizedPath);
                await AtomicWriteJsonAsync(profilePath, profile, cancellationToken);
            }

            var keywordIndexPath = GetKeywordIndexPath(projectKey);
            if (!File.Exists(keywordIndexPath))
            {
                var keywordIndex = CreateKeywordIndex(projectKey, DateTime.UtcNow);
                await AtomicWriteJsonAsync(keywordIndexPath, keywordIndex, cancellationToken);
            }

            var semanticGraphPath = GetSemanticGraphPath(projectKey);
            if (!File.Exists(semanticGraphPath))
            {
                var semanticGraph = CreateSemanticGraph(projectKey, DateTime.UtcNow);
                await AtomicWriteJsonAsync(semanticGraphPath, semanticGraph, cancellationToken);
            }
        }
        finally
        {
            projectLock.Release();
        }
    }

    /// <summary>
    /// Reads every top-level JSON file in a directory as an example document, in case-insensitive
    /// file-name order, which for files named by SaveCandidateAsync is chronological. A missing
    /// directory yields an empty list.
    /// </summary>
    private async Task<List<ProposalDescriptionExampleDocument>> ReadExampleDirectoryAsync(
        string directoryPath,
        CancellationToken cancellationToken)
    {
        if (!Directory.Exists(directoryPath))
        {
            return [];
        }

        var files = Directory.GetFiles(directoryPath, "*.json", SearchOption.TopDirectoryOnly)
            .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var result = new List<ProposalDescriptionExampleDocument>(files.Count);
        foreach (var file in files)
        {
            // A file that fails to parse comes back as a freshly constructed document rather than
            // throwing, and then faces the same MemoryId check as any other.
            var document = await ReadJsonOrDefaultAsync(file, static () => new ProposalDescriptionExampleDocument(), cancellationToken);
            // Documents with a null or whitespace MemoryId are left out of the result.
            if (!string.IsNullOrWhiteSpace(document.MemoryId))
            {
                result.Add(document);
            }
        }

        return result;
    }

    /// <summary>
    /// Deserialises a JSON file, or returns the factory's value when the file is absent,
    /// deserialises to null, or cannot be parsed. Only JsonException and NotSupportedException are
    /// caught; I/O errors and cancellation still propagate to the caller.
    /// </summary>
    private async Task<T> ReadJsonOrDefaultAsync<T>(
        string path,
        Func<T> defaultFactory,
        CancellationToken cancellationToken)
    {
        if (!File.Exists(path))
        {
            return defaultFactory();
        }

        try
        {
            // FileShare.ReadWrite lets the read proceed while another handle has the file open for
            // writing.
            await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, bufferSize: 4096, useAsync: true);
            var value = await JsonSerializer.DeserializeAsync<T>(stream, JsonOptions, cancellationToken);
            return value ?? defaultFactory();
        }
        catch (JsonException exception)
        {
            _logger.LogWarning(exception, "Failed to deserialize proposal description memory file {Path}; falling back to defaults.", path);
            return defaultFactory();
        }
        catch (NotSupportedException exception)
        {
            _logger.LogWarning(exception, "Failed to deserialize proposal description memory file {Path}; falling back to defaults.", path);
            return defaultFactory();
        }
    }

    /// <summary>
    /// Writes JSON so readers see either the old file or the complete new one: the data goes to a
    /// uniquely named temp file in the same directory and is then swapped into place.
    /// </summary>
    private async Task AtomicWriteJsonAsync<T>(string path, T value, CancellationToken cancellationToken)
    {
        var directoryPath = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        // A GUID in the name keeps concurrent writers from sharing a temp file; the .tmp suffix
        // keeps it out of the "*.json" directory scans.
        var tempPath = $"{path}.{Guid.NewGuid():N}.tmp";

        try
        {
            await using (var stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 4096, useAsync: true))
            {
                await JsonSerializer.SerializeAsync(stream, value, JsonOptions, cancellationToken);
                await stream.FlushAsync(cancellationToken);
                // FlushAsync empties the stream buffer; Flush(true) additionally asks the OS to
                // push the bytes to disk before the swap.
                stream.Flush(flushToDisk: true);
            }

            // On Windows an existing target is swapped with File.Replace; elsewhere, or when the
            // target does not exist yet, File.Move with overwrite is used.
            if (File.Exists(path) && OperatingSystem.IsWindows())
            {
                File.Replace(tempPath, path, null, ignoreMetadataErrors: true);
            }
            else
            {
                File.Move(tempPath, path, overwrite: true);
            }
        }
        catch
        {
            // On any failure the temp file is removed and the original exception rethrown, so the
            // target keeps its previous content.
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }

            throw;
        }
    }

    /// <summary>
    /// Adapts a save request to the shared graph update, replacing a null chief complaint with an
    /// empty string.
    /// </summary>
    private static GraphUpdateResult UpdateSemanticGraph(
        ProposalDescriptionSemanticGraphDocument semanticGraph,
        ProposalDescriptionMemoryCandidateWriteRequest request,
        ProposalDescriptionKeywordExtractionResult keywordAnalysis,
        ProposalDescriptionKeywordExtractionResult titleKeywordAnalysis,
        DateTime now)
    {
        return UpdateSemanticGraph(
            semanticGraph,
            new MemoryGraphSource(
                request.Title,
                request.OriginalChiefComplaint ?? string.Empty,
                request.OriginalDescription,
                request.OptimizedDescription,
                request.Locale),
            keywordAnalysis,
            titleKeywordAnalysis,
            now);
    }

    /// <summary>
    /// Folds one example into the semantic graph in three passes: keyword nodes, alias edges, then
    /// symmetric co-occurrence edges, followed by a typo-correction search. Finally nodes, edges
    /// and corrections are sorted so the serialised file is deterministic. The same routine serves
    /// incremental saves and full rebuilds.
    /// </summary>
    private static GraphUpdateResult UpdateSemanticGraph(
        ProposalDescriptionSemanticGraphDocument semanticGraph,
        MemoryGraphSource source,
        ProposalDescriptionKeywordExtractionResult keywordAnalysis,
        ProposalDescriptionKeywordExtractionResult titleKeywordAnalysis,
        DateTime now)
    {
        // Union of body and title keywords, deduplicated case-insensitively, so a keyword found in
        // both counts once toward the occurrence count.
        var allKeywords = keywordAnalysis.Keywords
            .Concat(titleKeywordAnalysis.Keywords)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        foreach (var canonicalKeyword in allKeywords)
        {
            var node = GetOrCreateNode(semanticGraph, canonicalKeyword, source.Locale, now);
            node.OccurrenceCount += 1;
            node.LastSeenAtUtc = now;
        }

        // Each alias mapping adds the alias to the canonical node's alias list, kept unique and
        // sorted, and strengthens an alias edge from alias to canonical by 0.9.
        foreach (var alias in keywordAnalysis.AliasMappings.Concat(titleKeywordAnalysis.AliasMappings))
        {
            var canonicalNode = GetOrCreateNode(semanticGraph, alias.CanonicalKeyword, source.Locale, now);
            if (!canonicalNode.Aliases.Contains(alias.AliasKeyword, StringComparer.OrdinalIgnoreCase))
            {
                canonicalNode.Aliases.Add(alias.AliasKeyword);
                canonicalNode.Aliases = canonicalNode.Aliases
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(value => value, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }

            UpdateEdge(
                semanticGraph,
                alias.AliasKeyword,
                alias.CanonicalKeyword,
                source.Locale,
                ProposalDescriptionSemanticRelationshipType.Alias,
                0.9d,
                now);
        }

        // Each unordered pair gets an edge in both directions with weight +1. For 3 keywords that
        // is 3 pairs and 6 UpdateEdge calls; for n keywords it is n(n-1), so the cost grows
        // quadratically with keyword count.
        for (var left = 0; left < allKeywords.Count; left++)
        {
            for (var right = left + 1; right < allKeywords.Count; right++)
            {
                UpdateEdge(
                    semanticGraph,
                    allKeywords[left],
                    allKeywords[right],
                    source.Locale,
                    ProposalDescriptionSemanticRelationshipType.CoOccurs,
                    weightIncrement: 1d,
                    now);
                UpdateEdge(
                    semanticGraph,
                    allKeywords[right],
                    allKeywords[left],
                    source.Locale,
                    ProposalDescriptionSemanticRelationshipType.CoOccurs,
                    weightIncrement: 1d,
                    now);
            }
        }

        // The input side covers title, chief complaint and original description; the optimized
        // side covers title and optimized description. Corrections are looked for from input words
        // toward optimized words.
        var inputAnalysis = ProposalDescriptionMemoryTextAnalyzer.AnalyzeKeywords(
            source.Locale,
            [source.Title, source.OriginalChiefComplaint, source.OriginalDescription]);
        var optimizedAnalysis = ProposalDescriptionMemoryTextAnalyzer.AnalyzeKeywords(
            source.Locale,
            [source.Title, source.OptimizedDescription]);
        // Nodes with a matching locale or no locale at all contribute their canonical keywords as
        // further correction candidates, alongside the optimized keywords.
        var graphKeywordNodes = semanticGraph.Nodes
            .Where(node => string.IsNullOrWhiteSpace(node.Locale) || string.Equals(node.Locale, source.Locale, StringComparison.OrdinalIgnoreCase))
            .ToList();
        var graphKeywordCorpus = optimizedAnalysis.Keywords
            .Concat(graphKeywordNodes.Select(node => node.CanonicalKeyword))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        var storedCorrections = new List<ProposalDescriptionSemanticCorrectionEntry>();

        // For each input keyword, every other corpus word is scored as a possible correction
        // target, weighted by how often that same correction has been seen before.
        foreach (var inputKeyword in inputAnalysis.Keywords)
        {
            var bestCorrection = graphKeywordCorpus
                .Where(candidate => !string.Equals(candidate, inputKeyword, StringComparison.OrdinalIgnoreCase))
                .Select(candidate =>
                {
                    // Prior evidence is the largest EvidenceCount among stored corrections with
                    // the same normalised input, target and locale; DefaultIfEmpty supplies a null
                    // entry so the Max is 0 when none exist.
                    var priorEvidence = semanticGraph.Corrections
                        .Where(entry =>
                            string.Equals(entry.InputKeyword, ProposalDescriptionMemoryTextAnalyzer.NormalizeKeyword(inputKeyword), StringComparison.OrdinalIgnoreCase) &&
                            string.Equals(entry.CanonicalKeyword, ProposalDescriptionMemoryTextAnalyzer.NormalizeKeyword(candidate), StringComparison.OrdinalIgnoreCase) &&
                            string.Equals(entry.Locale, source.Locale, StringComparison.OrdinalIgnoreCase))
                        .DefaultIfEmpty()
                        .Max(entry => entry?.EvidenceCount ?? 0);

                    return ProposalDescriptionMemoryTextAnalyzer.ScoreTypoCorrection(
                        inputKeyword,
                        candidate,
                        source.Locale,
                        priorEvidence);
                })
                .Where(correction => correction is not null)
                .OrderByDescending(correction => correction!.Confidence)
                .FirstOrDefault();

            // Even the best candidate is stored only when ShouldPersistCorrection accepts it;
            // otherwise this input keyword adds nothing.
            if (bestCorrection is null || !ProposalDescriptionMemoryTextAnalyzer.ShouldPersistCorrection(bestCorrection))
            {
                continue;
            }

            // A persisted correction is recorded twice: as a correction entry and as a Correction
            // edge whose weight grows by the correction's confidence.
            MergeCorrection(semanticGraph, bestCorrection, now);
            UpdateEdge(
                semanticGraph,
                bestCorrection.InputKeyword,
                bestCorrection.CanonicalKeyword,
                source.Locale,
                ProposalDescriptionSemanticRelationshipType.Correction,
                bestCorrection.Confidence,
                now);
            storedCorrections.Add(bestCorrection);
        }

        // Sorting every list on each update keeps the serialised graph in a stable order
        // regardless of insertion order.
        semanticGraph.Nodes = semanticGraph.Nodes
            .OrderBy(node => node.CanonicalKeyword, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Locale, StringComparer.OrdinalIgnoreCase)
            .ToList();
        semanticGraph.Edges = semanticGraph.Edges
            .OrderBy(edge => edge.RelationshipType)
            .ThenBy(edge => edge.FromKeyword, StringComparer.OrdinalIgnoreCase)
            .ThenBy(edge => edge.ToKeyword, StringComparer.OrdinalIgnoreCase)
            .ThenBy(edge => edge.Locale, StringComparer.OrdinalIgnoreCase)
            .ToList();
        semanticGraph.Corrections = semanticGraph.Corrections
            .OrderBy(correction => correction.InputKeyword, StringComparer.OrdinalIgnoreCase)
            .ThenBy(correction => correction.CanonicalKeyword, StringComparer.OrdinalIgnoreCase)
            .ThenBy(correction => correction.Locale, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Evidence means the text produced alias mappings or at least one correction was stored
        // during this update.
        return new GraphUpdateResult
        {
            HasGraphEvidence = keywordAnalysis.AliasMappings.Count > 0
                || titleKeywordAnalysis.AliasMappings.Count > 0
                || storedCorrections.Count > 0,
            StoredCorrections = storedCorrections
        };
    }

    /// <summary>
    /// Finds the node for a keyword and locale, case-insensitively, or appends a new one. A match
    /// has its keyword text overwritten with the casing seen now.
    /// </summary>
    private static ProposalDescriptionSemanticKeywordNode GetOrCreateNode(
        ProposalDescriptionSemanticGraphDocument semanticGraph,
        string canonicalKeyword,
        string locale,
        DateTime now)
    {
        var existing = semanticGraph.Nodes
            .LastOrDefault(node =>
                string.Equals(node.CanonicalKeyword, canonicalKeyword, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(node.Locale, locale, StringComparison.OrdinalIgnoreCase));
        if (existing is not null)
        {
            existing.Keyword = canonicalKeyword;
            existing.CanonicalKeyword = canonicalKeyword;
            existing.Locale = locale;
            existing.LastSeenAtUtc = now;
            return existing;
        }

        var node = new ProposalDescriptionSemanticKeywordNode
        {
            Keyword = canonicalKeyword,
            CanonicalKeyword = canonicalKeyword,
            Locale = locale,
            OccurrenceCount = 0,
            LastSeenAtUtc = now
        };
        semanticGraph.Nodes.Add(node);
        return node;
    }

    /// <summary>
    /// Adds or strengthens a directed edge identified by normalised endpoints, locale and
    /// relationship type. A new edge takes the increment as its weight with evidence 1; an existing
    /// one adds the increment and bumps evidence. For example, the same alias seen twice gives
    /// weight 0.9 then 1.8, and evidence 1 then 2.
    /// </summary>
    private static void UpdateEdge(
        ProposalDescriptionSemanticGraphDocument semanticGraph,
        string fromKeyword,
        string toKeyword,
        string locale,
        ProposalDescriptionSemanticRelationshipType relationshipType,
        double weightIncrement,
        DateTime now)
    {
        var normalizedFrom = NormalizeEdgeKeyword(fromKeyword, relationshipType, isSource: true);
        var normalizedTo = NormalizeEdgeKeyword(toKeyword, relationshipType, isSource: false);
        // If either endpoint normalises to blank the edge is skipped entirely.
        if (string.IsNullOrWhiteSpace(normalizedFrom) || string.IsNullOrWhiteSpace(normalizedTo))
        {
            return;
        }

        var existing = semanticGraph.Edges.LastOrDefault(existing =>
            string.Equals(existing.FromKeyword, normalizedFrom, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(existing.ToKeyword, normalizedTo, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(existing.Locale, locale, StringComparison.OrdinalIgnoreCase) &&
            existing.RelationshipType == relationshipType);
        if (existing is null)
        {
            semanticGraph.Edges.Add(new ProposalDescriptionSemanticKeywordEdge
            {
                FromKeyword = normalizedFrom,
                ToKeyword = normalizedTo,
                Locale = locale,
                RelationshipType = relationshipType,
                Weight = Math.Round(weightIncrement, 4),
                EvidenceCount = 1,
                LastSeenAtUtc = now
            });
            return;
        }

        // Weights are rounded to 4 decimal places on every update, so repeated additions of a
        // confidence value do not accumulate long fractions.
        existing.Weight = Math.Round(existing.Weight + weightIncrement, 4);
        existing.EvidenceCount += 1;
        existing.LastSeenAtUtc = now;
    }

    /// <summary>
    /// Normalises an edge endpoint. The source of an alias or correction edge keeps its surface
    /// form, only trimmed, stripped of backticks and lowercased, because that form is exactly what
    /// the edge maps from. All other endpoints go through the analyzer's NormalizeKeyword.
    /// </summary>
    private static string NormalizeEdgeKeyword(
        string keyword,
        ProposalDescriptionSemanticRelationshipType relationshipType,
        bool isSource)
    {
        if ((
                relationshipType == ProposalDescriptionSemanticRelationshipType.Alias
                || relationshipType == ProposalDescriptionSemanticRelationshipType.Correction
            )
            && isSource)
        {
            // For example "`Foo`" becomes "foo"; a result shorter than 2 characters becomes empty,
            // so the edge is skipped, and one longer than 48 is cut to its first 48 characters.
            var sanitized = keyword.Trim().Trim('`').ToLowerInvariant();
            return sanitized.Length < 2
                ? string.Empty
                : sanitized.Length > 48
                    ? sanitized[..48]
                    : sanitized;
        }

        return ProposalDescriptionMemoryTextAnalyzer.NormalizeKeyword(keyword);
    }

    /// <summary>
    /// Adds a new correction entry or merges it into an existing one for the same input, target and
    /// locale. On merge the confidence keeps its maximum, the reason takes the latest value and the
    /// evidence count increments by one.
    /// </summary>
    private static void MergeCorrection(
        ProposalDescriptionSemanticGraphDocument semanticGraph,
        ProposalDescriptionSemanticCorrectionEntry correction,
        DateTime now)
    {
        var existing = semanticGraph.Corrections.LastOrDefault(entry =>
            string.Equals(entry.InputKeyword, correction.InputKeyword, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(entry.CanonicalKeyword, correction.CanonicalKeyword, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(entry.Locale, correction.Locale, StringComparison.OrdinalIgnoreCase));
        if (existing is null)
        {
            correction.LastSeenAtUtc = now;
            // A new entry carries at least 1 evidence, even when the scored correction arrived
            // with 0.
            correction.EvidenceCount = Math.Max(1, correction.EvidenceCount);
            semanticGraph.Corrections.Add(correction);
            return;
        }

        existing.Confidence = Math.Max(existing.Confidence, correction.Confidence);
        existing.Reason = correction.Reason;
        existing.EvidenceCount += 1;
        existing.LastSeenAtUtc = now;
    }

    /// <summary>
    /// Builds a default profile whose project name is the last segment of the normalised path.
    /// </summary>
    private static ProposalDescriptionProjectProfile CreateProjectProfile(string projectKey, string normalizedPath)
    {
        var now = DateTime.UtcNow;
        return new ProposalDescriptionProjectProfile
        {
            ProjectKey = projectKey,
            ProjectName = Path.GetFileName(normalizedPath),
            ProjectPath = normalizedPath,
            CreatedAtUtc = now,
            UpdatedAtUtc = now
        };
    }

    private static ProposalDescriptionKeywordIndexDocument CreateKeywordIndex(string projectKey, DateTime updatedAtUtc)
    {
        return new ProposalDescriptionKeywordIndexDocument
        {
            ProjectKey = projectKey,
            UpdatedAtUtc = updatedAtUtc
        };
    }

    private static ProposalDescriptionSemanticGraphDocument CreateSemanticGraph(string projectKey, DateTime updatedAtUtc)
    {
        return new ProposalDescriptionSemanticGraphDocument
        {
            ProjectKey = projectKey,
            UpdatedAtUtc = updatedAtUtc
        };
    }

    /// <summary>
    /// Builds index tags in a fixed order from the kinds of memory used and the graph result. For
    /// example, one candidate example used plus a non-blank direction gives "memory-assisted",
    /// "candidate-fill", "direction-guided".
    /// </summary>
    private static List<string> BuildFeatureFlags(
        IReadOnlyCollection<DescriptionOptimizationMemoryUsedItem> usedMemories,
        string optimizationDirection,
        bool hasGraphEvidence)
    {
        var flags = new List<string>();

        if (usedMemories.Count > 0)
        {
            flags.Add("memory-assisted");
        }

        if (usedMemories.Any(item => item.SourceType == ProposalDescriptionMemoryUsageSourceType.CandidateExample))
        {
            flags.Add("candidate-fill");
        }

        if (usedMemories.Any(item => item.SourceType == ProposalDescriptionMemoryUsageSourceType.NegativePattern))
        {
            flags.Add("negative-pattern");
        }

        if (usedMemories.Any(item => item.SourceType == ProposalDescriptionMemoryUsageSourceType.ProjectConvention))
        {
            flags.Add("conventions");
        }

        // Set either when a semantic alias memory was used or when this update produced graph
        // evidence.
        if (usedMemories.Any(item => item.SourceType == ProposalDescriptionMemoryUsageSourceType.SemanticAlias) || hasGraphEvidence)
        {
            flags.Add("keyword-normalization");
        }

        if (!string.IsNullOrWhiteSpace(optimizationDirection))
        {
            flags.Add("direction-guided");
        }

        return flags;
    }

    /// <summary>
    /// Derives an index score hint. No used memories and no corrections gives 2; otherwise 10, plus
    /// 2 per used memory, plus 1.5 per stored correction, plus 3 if any candidate example was used,
    /// plus 2 if any semantic alias was used. For example, 2 used memories including one candidate
    /// example and 1 correction give 10 + 4 + 1.5 + 3 = 18.5.
    /// </summary>
    private static double CalculateScoreHint(
        IReadOnlyCollection<DescriptionOptimizationMemoryUsedItem> usedMemories,
        int storedCorrectionCount)
    {
        if (usedMemories.Count == 0 && storedCorrectionCount == 0)
        {
            return 2d;
        }

        var scoreHint = 10d + (usedMemories.Count * 2d) + (storedCorrectionCount * 1.5d);
        if (usedMemories.Any(item => item.SourceType == ProposalDescriptionMemoryUsageSourceType.CandidateExample))
        {
            scoreHint += 3d;
        }

        if (usedMemories.Any(item => item.SourceType == ProposalDescriptionMemoryUsageSourceType.SemanticAlias))
        {
            scoreHint += 2d;
        }

        return scoreHint;
    }

    /// <summary>
    /// GetOrAdd may run the factory more than once under contention, but only one semaphore is
    /// stored and returned to every caller for a key.
    /// </summary>
    private SemaphoreSlim GetProjectLock(string projectKey)
    {
        return _projectLocks.GetOrAdd(projectKey, _ => new SemaphoreSlim(1, 1));
    }

    /// <summary>
    /// Layout: root/projects/{projectKey}/ holding project-profile.json, conventions/active.json,
    /// examples/accepted, examples/candidate, patterns/negative.json and indexes/ with
    /// keyword-index.json and semantic-graph.json.
    /// </summary>
    private string GetProjectsRootPath()
    {
        return Path.Combine(_rootPath, "projects");
    }

    private string GetProjectDirectory(string projectKey)
    {
        return Path.Combine(GetProjectsRootPath(), projectKey);
    }

    private string GetProjectProfilePath(string projectKey)
    {
        return Path.Combine(GetProjectDirectory(projectKey), "project-profile.json");
    }

    private string GetConventionsDirectory(string projectKey)
    {
        return Path.Combine(GetProjectDirectory(projectKey), "conventions");
    }

    private string GetActiveConventionsPath(string projectKey)
    {
        return Path.Combine(GetConventionsDirectory(projectKey), "active.json");
    }

    private string GetAcceptedExamplesDirectory(string projectKey)
    {
        return Path.Combine(GetProjectDirectory(projectKey), "examples", "accepted");
    }

    private string GetCandidateExamplesDirectory(string projectKey)
    {
        return Path.Combine(GetProjectDirectory(projectKey), "examples", "candidate");
    }

    private string GetPatternsDirectory(string projectKey)
    {
        return Path.Combine(GetProjectDirectory(projectKey), "patterns");
    }

    private string GetNegativePatternsPath(string projectKey)
    {
        return Path.Combine(GetPatternsDirectory(projectKey), "negative.json");
    }

    private string GetIndexesDirectory(string projectKey)
    {
        return Path.Combine(GetProjectDirectory(projectKey), "indexes");
    }

    private string GetKeywordIndexPath(string projectKey)
    {
        return Path.Combine(GetIndexesDirectory(projectKey), "keyword-index.json");
    }

    private string GetSemanticGraphPath(string projectKey)
    {
        return Path.Combine(GetIndexesDirectory(projectKey), "semantic-graph.json");
    }

    /// <summary>
    /// Applies a moderation action to one memory of a project: Confirm moves it to accepted, Demote
    /// moves it to candidate, and Purge deletes it. Afterwards the derived indexes are rebuilt and
    /// the new snapshot is returned.
    /// </summary>
    public async Task<ProposalDescriptionMemoryModerationResult> ModerateAsync(
        ProposalDescriptionMemoryModerationRequest request,
        CancellationToken cancellationToken = default)
    {
        // Rejected before any file-system work, so a blank id never triggers project
        // initialisation.
        if (string.IsNullOrWhiteSpace(request.MemoryId))
        {
            throw new BusinessException(MemoryIdRequiredCode, "Memory id is required.", logLevel: LogLevel.Warning);
        }

        var normalizedPath = ProposalDescriptionProjectKey.NormalizeProjectPath(request.ProjectPath);
        var projectKey = ProposalDescriptionProjectKey.Resolve(normalizedPath);
        await EnsureProjectInitializedAsync(normalizedPath, projectKey, cancellationToken);

        var projectLock = GetProjectLock(projectKey);
        await projectLock.WaitAsync(cancellationToken);
        try
        {
            // Accepted examples are searched before candidates, so if an id exists in both folders
            // the accepted copy is the one acted on.
            var locatedMemory = await FindManagedMemoryAsync(projectKey, request.MemoryId, cancellationToken);
            if (locatedMemory is null)
            {
                // When the id is not in this project, every project directory is scanned so the
                // caller can tell a memory owned by another project from one that does not exist
                // at all.
                var ownerProjectKey = await FindMemoryOwnerProjectKeyAsync(request.MemoryId, cancellationToken);
                if (!string.IsNullOrWhiteSpace(ownerProjectKey) && !string.Equals(ownerProjectKey, projectKey, StringComparison.OrdinalIgnoreCase))
                {
                    throw new BusinessException(
                        MemoryOutOfScopeCode,
                        $"Memory '{request.MemoryId}' belongs to project '{ownerProjectKey}', not '{projectKey}'.",
                        logLevel: LogLevel.Warning);
                }

                throw new BusinessException(
                    MemoryNotFoundCode,
                    $"Memory '{request.MemoryId}' was not found for project '{projectKey}'.",
                    logLevel: LogLevel.Warning);
            }

            var now = DateTime.UtcNow;
            var previousStatus = locatedMemory.Document.Status;
            // Nullable because Purge leaves the memory with no status; the result then reports
            // CurrentStatus as null.
            ProposalDescriptionMemoryEntryStatus? currentStatus = previousStatus;

            switch (request.Action)
            {
                case ProposalDescriptionMemoryModerationAction.Confirm:
                    currentStatus = ProposalDescriptionMemoryEntryStatus.Accepted;
                    // Confirm on an already accepted memory rewrites the file in place with a new
                    // UpdatedAtUtc, since its destination path equals its current path.
                    await MoveManagedMemoryAsync(
                        locatedMemory,
                        GetAcceptedExamplesDirectory(projectKey),
                        currentStatus.Value,
                        now,
                        cancellationToken);
                    break;
                case ProposalDescriptionMemoryModerationAction.Demote:
                    currentStatus = ProposalDescriptionMemoryEntryStatus.Candidate;
                    await MoveManagedMemoryAsync(
                        locatedMemory,
                        GetCandidateExamplesDirectory(projectKey),
                        currentStatus.Value,
                        now,
                        cancellationToken);
                    break;
                case ProposalDescriptionMemoryModerationAction.Purge:
                    // Purge removes the example file only; its keywords leave the index and graph
                    // through the rebuild below, not through any edit here.
                    File.Delete(locatedMemory.Path);
                    currentStatus = null;
                    break;
                // An unknown action throws before the rebuild, so nothing on disk changes beyond
                // what initialisation created.
                default:
                    throw new BusinessException(
                        "CalsaBex.ProjectKnowledge.InvalidAction",
                        $"Unsupported moderation action '{request.Action}'.",
                        logLevel: LogLevel.Warning);
            }

            // The rebuild runs while still holding the project lock, so no save can slip in
            // between the file move and the index rewrite.
            var snapshot = await RebuildDerivedArtifactsAsync(normalizedPath, projectKey, now, cancellationToken);
            return new ProposalDescriptionMemoryModerationResult
            {
                ProjectKey = projectKey,
                MemoryId = locatedMemory.Document.MemoryId,
                Action = request.Action,
                PreviousStatus = previousStatus,
                CurrentStatus = currentStatus,
                Snapshot = snapshot,
                UpdatedAtUtc = now
            };
        }
        finally
        {
            projectLock.Release();
        }
    }

    /// <summary>
    /// Recreates the keyword index and semantic graph from nothing by replaying every candidate and
    /// accepted example. Anything only present in the old index or graph, such as entries for
    /// purged memories, is dropped. It must be called with the project lock held.
    /// </summary>
    private async Task<ProposalDescriptionMemoryProjectSnapshot> RebuildDerivedArtifactsAsync(
        string normalizedPath,
        string projectKey,
        DateTime now,
        CancellationToken cancellationToken)
    {
        var snapshot = await LoadProjectSnapshotCoreAsync(normalizedPath, projectKey, cancellationToken);
        // Examples are replayed by creation time, then update time, then id, so correction
        // evidence accumulates in the same order on every rebuild and produces identical files.
        var allExamples = snapshot.CandidateExamples
            .Concat(snapshot.AcceptedExamples)
            .OrderBy(example => example.CreatedAtUtc)
            .ThenBy(example => example.UpdatedAtUtc)
            .ThenBy(example => example.MemoryId, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var rebuiltIndex = CreateKeywordIndex(projectKey, now);
        var rebuiltSemanticGraph = CreateSemanticGraph(projectKey, now);

        foreach (var document in allExamples)
        {
            // Rebuilt keywords are analysed over title, chief complaint and both descriptions of
            // the stored document.
            var keywordAnalysis = ProposalDescriptionMemoryTextAnalyzer.AnalyzeKeywords(
                document.Locale,
                [document.Title, document.OriginalChiefComplaint, document.OriginalDescription, document.OptimizedDescription]);
            var titleKeywordAnalysis = ProposalDescriptionMemoryTextAnalyzer.AnalyzeKeywords(
                document.Locale,
                [document.Title]);
            // Repository names already stored on the example are reused; they are extracted from
            // the descriptions again only when the stored list is empty.
            var repositoryNames = document.RepositoryNames.Count > 0
                ? document.RepositoryNames
                : ProposalDescriptionMemoryTextAnalyzer.ExtractRepositoryNames(
                    [document.OriginalDescription, document.OptimizedDescription]);
            var graphUpdate = UpdateSemanticGraph(
                rebuiltSemanticGraph,
                new MemoryGraphSource(
                    document.Title,
                    document.OriginalChiefComplaint,
                    document.OriginalDescription,
                    document.OptimizedDescription,
                    document.Locale),
                keywordAnalysis,
                titleKeywordAnalysis,
                document.UpdatedAtUtc == default ? now : document.UpdatedAtUtc);

            rebuiltIndex.Entries.Add(new ProposalDescriptionKeywordIndexEntry
            {
                MemoryId = document.MemoryId,
                Status = document.Status,
                Keywords = keywordAnalysis.Keywords,
                TitleKeywords = titleKeywordAnalysis.Keywords,
                RepositoryNames = repositoryNames,
                FeatureFlags = BuildFeatureFlags(
                    document.RetrievalSummary.UsedMemories,
                    document.RetrievalSummary.OptimizationDirection,
                    graphUpdate.HasGraphEvidence),
                ScoreHint = CalculateScoreHint(
                    document.RetrievalSummary.UsedMemories,
                    graphUpdate.StoredCorrections.Count),
                UpdatedAtUtc = document.UpdatedAtUtc == default ? now : document.UpdatedAtUtc
            });
        }

        // Entries are ordered by the numeric order of the status enum, newest first within each
        // status, with the id breaking ties.
        rebuiltIndex.Entries = rebuiltIndex.Entries
            .OrderBy(entry => entry.Status)
            .ThenByDescending(entry => entry.UpdatedAtUtc)
            .ThenBy(entry => entry.MemoryId, StringComparer.OrdinalIgnoreCase)
            .ToList();

        await AtomicWriteJsonAsync(GetKeywordIndexPath(projectKey), rebuiltIndex, cancellationToken);
        await AtomicWriteJsonAsync(GetSemanticGraphPath(projectKey), rebuiltSemanticGraph, cancellationToken);

        var projectProfilePath = GetProjectProfilePath(projectKey);
        var projectProfile = snapshot.ProjectProfile;
        projectProfile.UpdatedAtUtc = now;
        // The profile's UpdatedAtUtc is stamped with the rebuild time and the profile is saved
        // back.
        await AtomicWriteJsonAsync(projectProfilePath, projectProfile, cancellationToken);

        // Reloaded rather than patched so the returned snapshot reflects exactly what is now on
        // disk.
        return await LoadProjectSnapshotCoreAsync(normalizedPath, projectKey, cancellationToken);
    }

    /// <summary>
    /// Moves an example into a folder under the same file name, updating its status and timestamp.
    /// The destination is written before the source is deleted, so a failure in between leaves two
    /// copies rather than none.
    /// </summary>
    private async Task MoveManagedMemoryAsync(
        ManagedMemoryDocument locatedMemory,
        string targetDirectory,
        ProposalDescriptionMemoryEntryStatus targetStatus,
        DateTime now,
        CancellationToken cancellationToken)
    {
        var destinationPath = Path.Combine(targetDirectory, Path.GetFileName(locatedMemory.Path));
        var document = locatedMemory.Document;
        document.Status = targetStatus;
        document.UpdatedAtUtc = now;

        await AtomicWriteJsonAsync(destinationPath, document, cancellationToken);
        // The path comparison is case-insensitive so that moving a file onto itself never deletes
        // it.
        if (!string.Equals(destinationPath, locatedMemory.Path, StringComparison.OrdinalIgnoreCase) &&
            File.Exists(locatedMemory.Path))
        {
            File.Delete(locatedMemory.Path);
        }
    }

    /// <summary>
    /// Trims the id before searching, then looks in accepted and then candidate, returning the
    /// first match.
    /// </summary>
    private async Task<ManagedMemoryDocument?> FindManagedMemoryAsync(
        string projectKey,
        string memoryId,
        CancellationToken cancellationToken)
    {
        var normalizedMemoryId = memoryId.Trim();
        var acceptedDirectory = GetAcceptedExamplesDirectory(projectKey);
        var acceptedDocument = await FindManagedMemoryInDirectoryAsync(
            acceptedDirectory,
            ProposalDescriptionMemoryEntryStatus.Accepted,
            normalizedMemoryId,
            cancellationToken);
        if (acceptedDocument is not null)
        {
            return acceptedDocument;
        }

        var candidateDirectory = GetCandidateExamplesDirectory(projectKey);
        return await FindManagedMemoryInDirectoryAsync(
            candidateDirectory,
            ProposalDescriptionMemoryEntryStatus.Candidate,
            normalizedMemoryId,
            cancellationToken);
    }

    /// <summary>
    /// Scans a folder's JSON files for an example whose MemoryId equals the id case-insensitively.
    /// Every file may be parsed, so the cost grows with the folder's size.
    /// </summary>
    private async Task<ManagedMemoryDocument?> FindManagedMemoryInDirectoryAsync(
        string directoryPath,
        ProposalDescriptionMemoryEntryStatus status,
        string memoryId,
        CancellationToken cancellationToken)
    {
        if (!Directory.Exists(directoryPath))
        {
            return null;
        }

        foreach (var filePath in Directory.GetFiles(directoryPath, "*.json", SearchOption.TopDirectoryOnly))
        {
            var document = await ReadJsonOrDefaultAsync(
                filePath,
                static () => new ProposalDescriptionExampleDocument(),
                cancellationToken);
            if (!string.Equals(document.MemoryId, memoryId, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // The status is taken from the folder the file sits in, overriding whatever status the
            // file itself stored.
            document.Status = status;
            return new ManagedMemoryDocument(filePath, document);
        }

        return null;
    }

    /// <summary>
    /// Returns the key of the first project directory, in Directory.GetDirectories order, whose
    /// accepted or candidate folder holds the id; otherwise null. The folder names here mirror
    /// GetAcceptedExamplesDirectory and GetCandidateExamplesDirectory and must be kept in step with
    /// them.
    /// </summary>
    private async Task<string?> FindMemoryOwnerProjectKeyAsync(
        string memoryId,
        CancellationToken cancellationToken)
    {
        var projectsRootPath = GetProjectsRootPath();
        if (!Directory.Exists(projectsRootPath))
        {
            return null;
        }

        foreach (var projectDirectory in Directory.GetDirectories(projectsRootPath))
        {
            var projectKey = Path.GetFileName(projectDirectory);
            if (string.IsNullOrWhiteSpace(projectKey))
            {
                continue;
            }

            var acceptedDocument = await FindManagedMemoryInDirectoryAsync(
                Path.Combine(projectDirectory, "examples", "accepted"),
                ProposalDescriptionMemoryEntryStatus.Accepted,
                memoryId,
                cancellationToken);
            if (acceptedDocument is not null)
            {
                return projectKey;
            }

            var candidateDocument = await FindManagedMemoryInDirectoryAsync(
                Path.Combine(projectDirectory, "examples", "candidate"),
                ProposalDescriptionMemoryEntryStatus.Candidate,
                memoryId,
                cancellationToken);
            if (candidateDocument is not null)
            {
                return projectKey;
            }
        }

        return null;
    }

    /// <summary>
    /// Reads every artefact of a project into one snapshot, substituting defaults for any file that
    /// is missing or unreadable. It takes no lock; callers that need a consistent view hold the
    /// project lock.
    /// </summary>
    private async Task<ProposalDescriptionMemoryProjectSnapshot> LoadProjectSnapshotCoreAsync(
        string normalizedPath,
        string projectKey,
        CancellationToken cancellationToken)
    {
        var projectDirectory = GetProjectDirectory(projectKey);
        // The profile is read first because the default conventions, negative patterns, index and
        // graph are all stamped with its UpdatedAtUtc.
        var profile = await ReadJsonOrDefaultAsync(
            GetProjectProfilePath(projectKey),
            () => CreateProjectProfile(projectKey, normalizedPath),
            cancellationToken);
        // Conventions and negative patterns are only read in this class; when their files are
        // absent they default to empty documents for the project.
        var conventions = await ReadJsonOrDefaultAsync(
            GetActiveConventionsPath(projectKey),
            () => new ProposalDescriptionConventionsDocument
            {
                ProjectKey = projectKey,
                UpdatedAtUtc = profile.UpdatedAtUtc
            },
            cancellationToken);
        var negativePatterns = await ReadJsonOrDefaultAsync(
            GetNegativePatternsPath(projectKey),
            () => new ProposalDescriptionNegativePatternsDocument
            {
                ProjectKey = projectKey,
                UpdatedAtUtc = profile.UpdatedAtUtc
            },
            cancellationToken);
        var keywordIndex = await ReadJsonOrDefaultAsync(
            GetKeywordIndexPath(projectKey),
            () => CreateKeywordIndex(projectKey, profile.UpdatedAtUtc),
            cancellationToken);
        var semanticGraph = await ReadJsonOrDefaultAsync(
            GetSemanticGraphPath(projectKey),
            () => CreateSemanticGraph(projectKey, profile.UpdatedAtUtc),
            cancellationToken);

        var acceptedExamples = await ReadExampleDirectoryAsync(GetAcceptedExamplesDirectory(projectKey), cancellationToken);
        var candidateExamples = await ReadExampleDirectoryAsync(GetCandidateExamplesDirectory(projectKey), cancellationToken);

        return new ProposalDescriptionMemoryProjectSnapshot
        {
            ProjectDirectoryPath = projectDirectory,
            ProjectProfile = profile,
            ActiveConventions = conventions,
            AcceptedExamples = acceptedExamples,
            CandidateExamples = candidateExamples,
            NegativePatterns = negativePatterns,
            KeywordIndex = keywordIndex,
            SemanticGraph = semanticGraph
        };
    }

    /// <summary>
    /// Pairs an example with the file it was read from, so moderation can move or delete that exact
    /// file.
    /// </summary>
    private sealed record ManagedMemoryDocument(string Path, ProposalDescriptionExampleDocument Document);

    /// <summary>
    /// Common input for the graph update, letting a save request and a stored example feed the same
    /// routine.
    /// </summary>
    private sealed record MemoryGraphSource(
        string Title,
        string OriginalChiefComplaint,
        string OriginalDescription,
        string OptimizedDescription,
        string Locale);

    /// <summary>
    /// Carries back from a graph update whether alias or correction evidence appeared and which
    /// corrections were persisted; their count feeds CalculateScoreHint.
    /// </summary>
    private sealed class GraphUpdateResult
    {
        public bool HasGraphEvidence { get; init; }

        public List<ProposalDescriptionSemanticCorrectionEntry> StoredCorrections { get; init; } = [];
    }
}
