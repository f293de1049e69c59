/*
 * Picks memory to feed a description optimizer. It first normalizes the query's keywords against a
 * locale-scoped semantic graph (canonical keywords, aliases, typo corrections and co-occurring
 * terms), then uses the resulting keyword sets to score stored examples and negative patterns.
 * Accepted examples are ranked first, and LLM candidates only fill the slots left over, up to
 * three in total, and must clear a higher bar. Negative patterns are scored separately, and the
 * active conventions are passed through unless they are an empty document for another locale. All
 * work runs synchronously on the snapshot, and the returned task is already completed.
 */
namespace CalsaBex.DomainServices.ProposalDescriptionMemory;

/// <summary>
/// Retrieval service responsible for selecting examples, conventions, and negative patterns for description optimization.
/// </summary>
public class ProposalDescriptionMemoryRetriever : IProposalDescriptionMemoryRetriever
{
    /// <summary>
    /// Caps the combined number of accepted and candidate examples returned, and separately caps
    /// the number of negative patterns.
    /// </summary>
    private const int MaxAutomaticExamples = 3;
    /// <summary>
    /// Lowest score an accepted example may have; accepted scoring starts at 58, so with no other
    /// gains only an index hint below -3 drops one under this line.
    /// </summary>
    private const double MinimumAcceptedExampleScore = 55;
    /// <summary>
    /// Bar for candidates; candidate scoring starts at 36, so a same-locale candidate (56) still
    /// needs 12 more points, for example one shared repository name.
    /// </summary>
    private const double MinimumCandidateFillScore = 68;

    /// <summary>
    /// Retrieves the most relevant learned examples for the supplied query.
    /// </summary>
    public Task<ProposalDescriptionMemoryRetrievalResult> RetrieveAsync(
        ProposalDescriptionMemoryProjectSnapshot snapshot,
        ProposalDescriptionMemoryQuery query,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only here; everything after runs synchronously to completion.
        cancellationToken.ThrowIfCancellationRequested();

        // Normalization must run first because both the expanded keyword set and the typo set
        // below are derived from it.
        var keywordNormalization = BuildKeywordNormalization(snapshot.SemanticGraph, query);
        var expandedKeywordSet = BuildExpandedKeywordSet(query, keywordNormalization);
        // Holds the corrected canonical forms, not the misspelled inputs, so examples containing
        // the intended word earn the typo bonus in scoring.
        var typoCorrectionSet = keywordNormalization.TypoCorrections.Select(item => item.CanonicalKeyword).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // One index entry per memory id, compared without case; when an id appears more than once,
        // the last entry in the index wins.
        var indexLookup = snapshot.KeywordIndex.Entries
            .GroupBy(entry => entry.MemoryId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.Last(), StringComparer.OrdinalIgnoreCase);

        // Accepted examples are scored with the accepted weights, filtered at 55, ordered by score
        // then newest update, and trimmed to three.
        var acceptedExamples = snapshot.AcceptedExamples
            .Select(example => new
            {
                Example = new ProposalDescriptionMemoryRetrievedExample
                {
                    Example = example,
                    SourceType = ProposalDescriptionMemoryUsageSourceType.OriginalProposal,
                    Score = ScoreExample(example, query, indexLookup, expandedKeywordSet, typoCorrectionSet, preferAccepted: true)
                }
            })
            .Where(item => item.Example.Score >= MinimumAcceptedExampleScore)
            .OrderByDescending(item => item.Example.Score)
            .ThenByDescending(item => item.Example.Example.UpdatedAtUtc)
            .Select(item => item.Example)
            .Take(MaxAutomaticExamples)
            .ToList();

        // Candidates only top up free slots: with two accepted examples, at most one candidate is
        // taken.
        if (acceptedExamples.Count < MaxAutomaticExamples)
        {
            var candidateFill = snapshot.CandidateExamples
                .Select(example => new ProposalDescriptionMemoryRetrievedExample
                {
                    Example = example,
                    SourceType = ProposalDescriptionMemoryUsageSourceType.LlmCandidate,
                    Score = ScoreExample(example, query, indexLookup, expandedKeywordSet, typoCorrectionSet, preferAccepted: false)
                })
                .Where(item => item.Score >= MinimumCandidateFillScore)
                .OrderByDescending(item => item.Score)
                .ThenByDescending(item => item.Example.UpdatedAtUtc)
                .Take(MaxAutomaticExamples - acceptedExamples.Count)
                .ToList();
            // Candidates are appended after the accepted ones, so a high-scoring candidate never
            // precedes an accepted example in the combined list.
            acceptedExamples.AddRange(candidateFill);
        }

        // Patterns are kept only with a score above zero, then ranked by score and recency and
        // capped at three, like the examples.
        var patterns = snapshot.NegativePatterns.Entries
            .Select(pattern => new
            {
                Pattern = pattern,
                Score = ScorePattern(pattern, query, expandedKeywordSet, typoCorrectionSet)
            })
            .Where(item => item.Score > 0)
            .OrderByDescending(item => item.Score)
            .ThenByDescending(item => item.Pattern.UpdatedAtUtc)
            .Take(MaxAutomaticExamples)
            .Select(item => item.Pattern)
            .ToList();

        var conventions = snapshot.ActiveConventions;
        // Conventions for another locale are dropped only when they carry no rules and no summary;
        // non-empty conventions for a different locale are still passed through.
        if (!string.IsNullOrWhiteSpace(conventions.Locale) &&
            !string.Equals(conventions.Locale, query.Locale, StringComparison.OrdinalIgnoreCase) &&
            conventions.Rules.Count == 0 &&
            string.IsNullOrWhiteSpace(conventions.Summary))
        {
            // The replacement keeps just the project key, so consumers see an empty convention set
            // tied to the right project.
            conventions = new ProposalDescriptionConventionsDocument
            {
                ProjectKey = snapshot.ProjectProfile.ProjectKey
            };
        }

        return Task.FromResult(new ProposalDescriptionMemoryRetrievalResult
        {
            Query = query,
            ProjectProfile = snapshot.ProjectProfile,
            ActiveConventions = conventions,
            SimilarExamples = acceptedExamples,
            NegativePatterns = patterns,
            KeywordNormalization = keywordNormalization
        });
    }

    /// <summary>
    /// Maps each query term to the semantic graph in a fixed precedence: exact canonical match,
    /// then alias, then typo correction. Along the way it collects canonical items, alias mappings,
    /// corrections and the expanded keyword set.
    /// </summary>
    private static DescriptionOptimizationKeywordNormalizationContext BuildKeywordNormalization(
        ProposalDescriptionSemanticGraphDocument semanticGraph,
        ProposalDescriptionMemoryQuery query)
    {
        // Nodes with a blank locale apply to every locale; all others must match the query locale.
        var scopedNodes = semanticGraph.Nodes
            .Where(node => string.IsNullOrWhiteSpace(node.Locale) || string.Equals(node.Locale, query.Locale, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // The check counts all corrections, not just those for this locale, so an empty context is
        // returned only when the graph has neither scoped nodes nor any corrections.
        if (scopedNodes.Count == 0 && semanticGraph.Corrections.Count == 0)
        {
            return new DescriptionOptimizationKeywordNormalizationContext();
        }

        // Duplicate canonical keywords collapse to the node with the highest occurrence count.
        var nodeLookup = scopedNodes
            .GroupBy(node => node.CanonicalKeyword, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.OrderByDescending(item => item.OccurrenceCount).First(), StringComparer.OrdinalIgnoreCase);
        // Stored corrections are locale-scoped, limited to high-confidence ones, and ordered so
        // the lookup below picks the most confident, then best-evidenced, match.
        var topCorrections = semanticGraph.Corrections
            .Where(entry => string.IsNullOrWhiteSpace(entry.Locale) || string.Equals(entry.Locale, query.Locale, StringComparison.OrdinalIgnoreCase))
            .Where(ProposalDescriptionMemoryTextAnalyzer.IsHighConfidenceCorrection)
            .OrderByDescending(entry => entry.Confidence)
            .ThenByDescending(entry => entry.EvidenceCount)
            .ToList();

        var canonicalKeywords = new Dictionary<string, DescriptionOptimizationCanonicalKeywordContextItem>(StringComparer.OrdinalIgnoreCase);
        var aliasMappings = new Dictionary<string, DescriptionOptimizationAliasMappingContextItem>(StringComparer.OrdinalIgnoreCase);
        var typoCorrections = new Dictionary<string, DescriptionOptimizationTypoCorrectionContextItem>(StringComparer.OrdinalIgnoreCase);
        var expandedKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Terms keep the order keywords, title keywords, optimization keywords. Duplicates are
        // dropped before normalization, so two spellings that normalize to the same form are both
        // processed.
        var orderedTerms = query.Keywords
            .Concat(query.TitleKeywords)
            .Concat(query.OptimizationKeywords)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        foreach (var term in orderedTerms)
        {
            var normalizedTerm = ProposalDescriptionMemoryTextAnalyzer.NormalizeKeyword(term);
            if (string.IsNullOrWhiteSpace(normalizedTerm))
            {
                continue;
            }

            // The normalized term itself is always part of the expansion, even if nothing in the
            // graph matches it.
            expandedKeywords.Add(normalizedTerm);
            if (nodeLookup.TryGetValue(normalizedTerm, out var exactNode))
            {
                AddCanonicalKeyword(canonicalKeywords, exactNode);
                foreach (var alias in exactNode.Aliases)
                {
                    // Every alias of the node is mapped as stored, not normalized; a later term
                    // whose node shares an alias overwrites the earlier mapping.
                    aliasMappings[alias] = new DescriptionOptimizationAliasMappingContextItem
                    {
                        AliasKeyword = alias,
                        CanonicalKeyword = exactNode.CanonicalKeyword
                    };
                }

                AddExpandedKeywords(expandedKeywords, exactNode.CanonicalKeyword, exactNode.Aliases);
                ExpandWithCooccurrence(expandedKeywords, semanticGraph, exactNode.CanonicalKeyword, query.Locale);
                continue;
            }

            // Alias lookup takes the first scoped node in graph order that lists the term, even if
            // several do.
            var aliasNode = scopedNodes.FirstOrDefault(node => node.Aliases.Contains(normalizedTerm, StringComparer.OrdinalIgnoreCase));
            if (aliasNode != null)
            {
                AddCanonicalKeyword(canonicalKeywords, aliasNode);
                aliasMappings[normalizedTerm] = new DescriptionOptimizationAliasMappingContextItem
                {
                    AliasKeyword = normalizedTerm,
                    CanonicalKeyword = aliasNode.CanonicalKeyword
                };
                AddExpandedKeywords(expandedKeywords, aliasNode.CanonicalKeyword, aliasNode.Aliases);
                ExpandWithCooccurrence(expandedKeywords, semanticGraph, aliasNode.CanonicalKeyword, query.Locale);
                continue;
            }

            // A stored correction for this exact input wins. Only if none exists is a fresh
            // correction scored against every scoped canonical keyword, passing its occurrence
            // count, and the most confident high-confidence result kept.
            var correctionEntry = topCorrections.FirstOrDefault(entry => string.Equals(entry.InputKeyword, normalizedTerm, StringComparison.OrdinalIgnoreCase))
                                  ?? scopedNodes
                                      .Select(node => ProposalDescriptionMemoryTextAnalyzer.ScoreTypoCorrection(
                                          normalizedTerm,
                                          node.CanonicalKeyword,
                                          query.Locale,
                                          node.OccurrenceCount))
                                      .Where(entry => entry != null && ProposalDescriptionMemoryTextAnalyzer.IsHighConfidenceCorrection(entry))
                                      .OrderByDescending(entry => entry!.Confidence)
                                      .FirstOrDefault();
            if (correctionEntry != null)
            {
                typoCorrections[normalizedTerm] = new DescriptionOptimizationTypoCorrectionContextItem
                {
                    InputKeyword = correctionEntry.InputKeyword,
                    CanonicalKeyword = correctionEntry.CanonicalKeyword,
                    Confidence = correctionEntry.Confidence,
                    Reason = correctionEntry.Reason
                };

                // If the corrected word is a known node, it is expanded like an exact match;
                // otherwise only the corrected word itself is added.
                if (nodeLookup.TryGetValue(correctionEntry.CanonicalKeyword, out var canonicalNode))
                {
                    AddCanonicalKeyword(canonicalKeywords, canonicalNode);
                    AddExpandedKeywords(expandedKeywords, canonicalNode.CanonicalKeyword, canonicalNode.Aliases);
                    ExpandWithCooccurrence(expandedKeywords, semanticGraph, canonicalNode.CanonicalKeyword, query.Locale);
                }
                else
                {
                    expandedKeywords.Add(correctionEntry.CanonicalKeyword);
                }
            }
        }

        // Outputs are sorted so the context does not depend on term order: keywords and aliases
        // alphabetically, corrections by confidence then input.
        return new DescriptionOptimizationKeywordNormalizationContext
        {
            CanonicalKeywords = canonicalKeywords.Values.OrderBy(item => item.CanonicalKeyword, StringComparer.OrdinalIgnoreCase).ToList(),
            AliasMappings = aliasMappings.Values.OrderBy(item => item.AliasKeyword, StringComparer.OrdinalIgnoreCase).ToList(),
            TypoCorrections = typoCorrections.Values.OrderByDescending(item => item.Confidence).ThenBy(item => item.InputKeyword, StringComparer.OrdinalIgnoreCase).ToList(),
            ExpandedQueryKeywords = expandedKeywords.OrderBy(item => item, StringComparer.OrdinalIgnoreCase).ToList()
        };
    }

    /// <summary>
    /// Unions the raw query terms with the normalization's expansion and normalizes each, which
    /// also normalizes co-occurring keywords that were added as stored.
    /// </summary>
    private static HashSet<string> BuildExpandedKeywordSet(
        ProposalDescriptionMemoryQuery query,
        DescriptionOptimizationKeywordNormalizationContext keywordNormalization)
    {
        var expanded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var term in query.Keywords
                     .Concat(query.TitleKeywords)
                     .Concat(query.OptimizationKeywords)
                     .Concat(keywordNormalization.ExpandedQueryKeywords))
        {
            var normalized = ProposalDescriptionMemoryTextAnalyzer.NormalizeKeyword(term);
            if (!string.IsNullOrWhiteSpace(normalized))
            {
                expanded.Add(normalized);
            }
        }

        return expanded;
    }

    private static void AddCanonicalKeyword(
        IDictionary<string, DescriptionOptimizationCanonicalKeywordContextItem> canonicalKeywords,
        ProposalDescriptionSemanticKeywordNode node)
    {
        // Creates the context item the first time a canonical keyword is seen; later calls for the
        // same keyword merge into it.
        if (!canonicalKeywords.TryGetValue(node.CanonicalKeyword, out var context))
        {
            context = new DescriptionOptimizationCanonicalKeywordContextItem
            {
                CanonicalKeyword = node.CanonicalKeyword
            };
            canonicalKeywords[node.CanonicalKeyword] = context;
        }

        // Aliases are merged, de-duplicated without case, sorted and cut to four, so from aliases
        // a, b, c, d, e only a to d survive, whatever node they came from.
        context.Aliases = context.Aliases
            .Concat(node.Aliases)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(alias => alias, StringComparer.OrdinalIgnoreCase)
            .Take(4)
            .ToList();
    }

    private static void AddExpandedKeywords(
        ISet<string> expandedKeywords,
        string canonicalKeyword,
        IEnumerable<string> aliases)
    {
        // The canonical keyword is added as is, while aliases go through normalization and blanks
        // are skipped.
        if (!string.IsNullOrWhiteSpace(canonicalKeyword))
        {
            expandedKeywords.Add(canonicalKeyword);
        }

        foreach (var alias in aliases)
        {
            var normalized = ProposalDescriptionMemoryTextAnalyzer.NormalizeKeyword(alias);
            if (!string.IsNullOrWhiteSpace(normalized))
            {
                expandedKeywords.Add(normalized);
            }
        }
    }

    private static void ExpandWithCooccurrence(
        ISet<string> expandedKeywords,
        ProposalDescriptionSemanticGraphDocument semanticGraph,
        string canonicalKeyword,
        string locale)
    {
        // Only the two strongest co-occurrence edges leaving the keyword are followed, by weight
        // then evidence count; their targets are not expanded further, so expansion is one hop.
        var topCooccurring = semanticGraph.Edges
            .Where(edge => edge.RelationshipType == ProposalDescriptionSemanticRelationshipType.CoOccurs &&
                           string.Equals(edge.FromKeyword, canonicalKeyword, StringComparison.OrdinalIgnoreCase) &&
                           (string.IsNullOrWhiteSpace(edge.Locale) || string.Equals(edge.Locale, locale, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(edge => edge.Weight)
            .ThenByDescending(edge => edge.EvidenceCount)
            .Take(2)
            .ToList();

        foreach (var edge in topCooccurring)
        {
            expandedKeywords.Add(edge.ToKeyword);
        }
    }

    private static double ScoreExample(
        ProposalDescriptionExampleDocument example,
        ProposalDescriptionMemoryQuery query,
        IReadOnlyDictionary<string, ProposalDescriptionKeywordIndexEntry> indexLookup,
        IReadOnlyCollection<string> expandedKeywords,
        IReadOnlySet<string> typoCorrectionSet,
        bool preferAccepted)
    {
        // Accepted examples start higher (58 vs 36). For example, an accepted same-locale example
        // sharing one repository name, with quality 0.5, scores 58 + 20 + 12 + 10 = 100 before
        // keyword, recency and index terms.
        var score = preferAccepted ? 58d : 36d;
        if (string.Equals(example.Locale, query.Locale, StringComparison.OrdinalIgnoreCase))
        {
            score += 20;
        }

        // Overlaps stack: a keyword present in both the query list and the expanded set is counted
        // in each sum, so direct matches earn more than expansion-only ones.
        score += IntersectCount(example.TitleKeywords, query.TitleKeywords) * 6;
        score += IntersectCount(example.Keywords, query.Keywords) * 4;
        score += IntersectCount(example.Keywords, query.OptimizationKeywords) * 6;
        score += IntersectCount(example.Keywords, expandedKeywords) * 5;
        score += IntersectCount(example.TitleKeywords, expandedKeywords) * 4;
        score += IntersectCount(example.Keywords, typoCorrectionSet) * 6;
        score += IntersectCount(example.RepositoryNames, query.RepositoryNames) * 12;
        // Negative quality scores are clamped to zero rather than subtracting.
        score += Math.Max(0, example.QualityScore) * (preferAccepted ? 20 : 14);

        // Examples updated within 14 days get a bonus, larger for candidates; candidates older
        // than 90 days lose 8, while old accepted examples lose nothing.
        if (example.UpdatedAtUtc >= DateTime.UtcNow.AddDays(-14))
        {
            score += preferAccepted ? 10 : 14;
        }
        else if (!preferAccepted && example.UpdatedAtUtc < DateTime.UtcNow.AddDays(-90))
        {
            score -= 8;
        }

        // The index entry's hint is added unchanged, so it can raise or lower the score.
        if (indexLookup.TryGetValue(example.MemoryId, out var indexEntry))
        {
            score += indexEntry.ScoreHint;
            score += IntersectCount(indexEntry.Keywords, expandedKeywords) * 2;
        }

        return score;
    }

    private static double ScorePattern(
        ProposalDescriptionNegativePatternEntry pattern,
        ProposalDescriptionMemoryQuery query,
        IReadOnlyCollection<string> expandedKeywords,
        IReadOnlySet<string> typoCorrectionSet)
    {
        // Uses the same scheme as examples, with a fixed base of 20 and no recency or quality
        // term; the pattern's own ScoreHint is added directly.
        var score = 20d;
        if (string.Equals(pattern.Locale, query.Locale, StringComparison.OrdinalIgnoreCase))
        {
            score += 20;
        }

        score += IntersectCount(pattern.Keywords, query.Keywords) * 5;
        score += IntersectCount(pattern.Keywords, query.OptimizationKeywords) * 6;
        score += IntersectCount(pattern.Keywords, expandedKeywords) * 4;
        score += IntersectCount(pattern.Keywords, typoCorrectionSet) * 5;
        score += IntersectCount(pattern.RepositoryNames, query.RepositoryNames) * 10;
        score += pattern.ScoreHint;
        return score;
    }

    /// <summary>
    /// Counts items of left found in right, ignoring case; duplicates in left are each counted,
    /// duplicates in right are not.
    /// </summary>
    private static int IntersectCount(IEnumerable<string> left, IEnumerable<string> right)
    {
        var set = new HashSet<string>(right, StringComparer.OrdinalIgnoreCase);
        var count = 0;
        foreach (var item in left)
        {
            if (set.Contains(item))
            {
                count++;
            }
        }

        return count;
    }
}
