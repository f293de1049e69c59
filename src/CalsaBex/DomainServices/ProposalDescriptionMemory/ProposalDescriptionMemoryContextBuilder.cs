/*
 * Turns a memory retrieval result and the current query into a bounded prompt context for
 * description optimization, spending one shared budget of estimated tokens. Build charges the
 * project summary first, then fills conventions, keyword normalization, similar examples and
 * negative patterns in that order, so earlier sections can use up budget that later ones would
 * need. Each admitted item is also recorded as a used-memory entry, and the closing diagnostics
 * count what was kept. The helper methods write the repository, relevance and keyword guidance
 * text, and EstimateTokens prices every string at about one token per four characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalsaBex.DomainServices.ProposalDescriptionMemory;

public class ProposalDescriptionMemoryContextBuilder : IProposalDescriptionMemoryContextBuilder
{
    /// <summary>
    /// Fixed ids under which conventions and keyword normalization are each recorded once in the
    /// used-memory list, as a group rather than per rule or keyword.
    /// </summary>
    private const string ActiveConventionsMemoryId = "conventions:active";
    private const string KeywordNormalizationMemoryId = "keyword-normalization:semantic-graph";

    public DescriptionOptimizationMemoryContext Build(
        ProposalDescriptionMemoryRetrievalResult retrievalResult,
        ProposalDescriptionMemoryQuery query)
    {
        var context = new DescriptionOptimizationMemoryContext
        {
            ProjectKey = retrievalResult.ProjectProfile.ProjectKey,
            ProjectName = retrievalResult.ProjectProfile.ProjectName,
            ProjectSummary = BuildProjectSummary(retrievalResult),
            TokenBudgetHint = 1400
        };

        // The project summary is charged before anything else, so it is never trimmed; a null
        // summary costs 0.
        var remainingBudget = context.TokenBudgetHint - EstimateTokens(context.ProjectSummary);

        // Active conventions
        var conventions = new List<string>();
        // Blank rules are filtered before Take(5), so up to five non-blank rules are considered,
        // in source order.
        foreach (var rule in retrievalResult.ActiveConventions.Rules.Where(rule => !string.IsNullOrWhiteSpace(rule)).Take(5))
        {
            var cost = EstimateTokens(rule);
            // The first item of a section is admitted even when it exceeds the budget, so
            // remainingBudget can go negative. For example, with 3 tokens left and a 40-character
            // rule costing 10, the rule is still added when the list is empty, leaving -7, and the
            // next rule stops the loop.
            if (conventions.Count > 0 && remainingBudget < cost)
            {
                break;
            }

            conventions.Add(rule);
            remainingBudget -= cost;
        }

        context.Conventions = conventions;

        var usedMemories = new List<DescriptionOptimizationMemoryUsedItem>();
        // A convention entry is recorded when rules were admitted or a summary exists; the ??
        // fallback to the first rule applies only when Summary is null.
        if (context.Conventions.Count > 0 || !string.IsNullOrWhiteSpace(retrievalResult.ActiveConventions.Summary))
        {
            usedMemories.Add(new DescriptionOptimizationMemoryUsedItem
            {
                MemoryId = ActiveConventionsMemoryId,
                SourceType = ProposalDescriptionMemoryUsageSourceType.ActiveConvention,
                Summary = ProposalDescriptionMemoryTextAnalyzer.BuildSummary(
                    retrievalResult.ActiveConventions.Summary ?? context.Conventions.FirstOrDefault(),
                    maxLength: 180)
            });
        }

        // Semantic keyword normalization guidance
        context.KeywordNormalization = BuildKeywordNormalization(retrievalResult.KeywordNormalization, ref remainingBudget);
        // The entry reflects the trimmed normalization, so its summary describes only the keywords
        // that fit the budget.
        if (context.KeywordNormalization.HasGuidance)
        {
            usedMemories.Add(new DescriptionOptimizationMemoryUsedItem
            {
                MemoryId = KeywordNormalizationMemoryId,
                SourceType = ProposalDescriptionMemoryUsageSourceType.KeywordNormalization,
                Summary = BuildKeywordNormalizationSummary(context.KeywordNormalization)
            });
        }

        // Similar examples
        var examples = new List<DescriptionOptimizationMemoryExampleContextItem>();
        // At most three examples are tried, in the order retrieval returned them, and each keeps
        // its own source type (accepted or candidate).
        foreach (var item in retrievalResult.SimilarExamples.Take(3))
        {
            var example = item.Example;
            // When the stored summary is blank, a summary is cut from the optimized description at
            // 180 characters.
            var exampleContext = new DescriptionOptimizationMemoryExampleContextItem
            {
                MemoryId = example.MemoryId,
                Summary = !string.IsNullOrWhiteSpace(example.Summary)
                    ? example.Summary
                    : ProposalDescriptionMemoryTextAnalyzer.BuildSummary(example.OptimizedDescription, maxLength: 180),
                Locale = example.Locale,
                RepositorySummary = BuildRepositorySummary(example.RepositoryNames, query.RepositoryNames),
                RelevanceSummary = BuildExampleRelevanceSummary(example, query),
                SourceType = item.SourceType
            };

            // Only the three summary strings are priced; the id and locale add no cost.
            var cost = EstimateTokens($"{exampleContext.Summary} {exampleContext.RepositorySummary} {exampleContext.RelevanceSummary}");
            if (examples.Count > 0 && remainingBudget < cost)
            {
                // Breaking rather than skipping means a smaller later example is not tried once
                // one does not fit.
                break;
            }

            examples.Add(exampleContext);
            // Only admitted examples become used-memory entries, so diagnostics match what the
            // prompt actually receives.
            usedMemories.Add(new DescriptionOptimizationMemoryUsedItem
            {
                MemoryId = exampleContext.MemoryId,
                SourceType = exampleContext.SourceType,
                Summary = exampleContext.Summary
            });
            remainingBudget -= cost;
        }

        context.SimilarExamples = examples;

        // Negative patterns
        var negativePatterns = new List<DescriptionOptimizationMemoryNegativePatternContextItem>();
        foreach (var pattern in retrievalResult.NegativePatterns.Take(3))
        {
            var patternContext = new DescriptionOptimizationMemoryNegativePatternContextItem
            {
                PatternId = pattern.PatternId,
                Summary = pattern.Summary,
                AvoidanceSummary = string.IsNullOrWhiteSpace(pattern.Guidance)
                    ? "Avoid repeating this historical issue."
                    : pattern.Guidance,
                RepositorySummary = BuildRepositorySummary(pattern.RepositoryNames, query.RepositoryNames),
                SourceType = ProposalDescriptionMemoryUsageSourceType.NegativePattern
            };

            var cost = EstimateTokens($"{patternContext.Summary} {patternContext.AvoidanceSummary} {patternContext.RepositorySummary}");
            if (negativePatterns.Count > 0 && remainingBudget < cost)
            {
                break;
            }

            negativePatterns.Add(patternContext);
            usedMemories.Add(new DescriptionOptimizationMemoryUsedItem
            {
                MemoryId = patternContext.PatternId,
                SourceType = patternContext.SourceType,
                Summary = patternContext.Summary
            });
            remainingBudget -= cost;
        }

        context.NegativePatterns = negativePatterns;
        context.UsedMemories = usedMemories;
        // UsedMemories may hold the same id twice; the id list collapses those case-insensitively.
        context.UsedMemoryIds = usedMemories
            .Select(item => item.MemoryId)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Example counts split by source type, so an example with any other source type is counted
        // in neither. Expanded keywords come from the trimmed context, not from the retrieval
        // source.
        context.RetrievalSummary = new DescriptionOptimizationMemoryRetrievalDiagnostics
        {
            IncludesConventions = usedMemories.Any(item => item.SourceType == ProposalDescriptionMemoryUsageSourceType.ActiveConvention),
            AcceptedExampleCount = context.SimilarExamples.Count(item => item.SourceType == ProposalDescriptionMemoryUsageSourceType.AcceptedExample),
            CandidateFillCount = context.SimilarExamples.Count(item => item.SourceType == ProposalDescriptionMemoryUsageSourceType.CandidateExample),
            NegativePatternCount = context.NegativePatterns.Count,
            QueryKeywords = query.Keywords.ToList(),
            ExpandedQueryKeywords = context.KeywordNormalization.ExpandedQueryKeywords.ToList(),
            RepositoryNames = query.RepositoryNames.ToList(),
            OptimizationDirection = query.OptimizationDirection
        };

        return context;
    }

    private static DescriptionOptimizationKeywordNormalizationContext BuildKeywordNormalization(
        DescriptionOptimizationKeywordNormalizationContext source,
        ref int remainingBudget)
    {
        // Without guidance an empty context is returned and the budget is not touched.
        if (!source.HasGuidance)
        {
            return new DescriptionOptimizationKeywordNormalizationContext();
        }

        var normalization = new DescriptionOptimizationKeywordNormalizationContext();

        // Each subsection has its own cap (6 expanded keywords, 4 canonical keywords, 4 alias
        // mappings, 3 typo corrections) and shares the same first-item rule and budget as Build.
        foreach (var keyword in source.ExpandedQueryKeywords.Take(6))
        {
            var cost = EstimateTokens(keyword);
            if (normalization.ExpandedQueryKeywords.Count > 0 && remainingBudget < cost)
            {
                break;
            }

            normalization.ExpandedQueryKeywords.Add(keyword);
            remainingBudget -= cost;
        }

        foreach (var item in source.CanonicalKeywords.Take(4))
        {
            // The cost counts every alias, although only the first four are kept.
            var cost = EstimateTokens(item.CanonicalKeyword + " " + string.Join(" ", item.Aliases));
            if (normalization.CanonicalKeywords.Count > 0 && remainingBudget < cost)
            {
                break;
            }

            normalization.CanonicalKeywords.Add(new DescriptionOptimizationCanonicalKeywordContextItem
            {
                CanonicalKeyword = item.CanonicalKeyword,
                Aliases = item.Aliases.Take(4).ToList()
            });
            remainingBudget -= cost;
        }

        foreach (var item in source.AliasMappings.Take(4))
        {
            var cost = EstimateTokens(item.AliasKeyword + " " + item.CanonicalKeyword);
            if (normalization.AliasMappings.Count > 0 && remainingBudget < cost)
            {
                break;
            }

            normalization.AliasMappings.Add(new DescriptionOptimizationAliasMappingContextItem
            {
                AliasKeyword = item.AliasKeyword,
                CanonicalKeyword = item.CanonicalKeyword
            });
            remainingBudget -= cost;
        }

        // Ordering by confidence descending puts the most confident corrections first, both for
        // the cap of three and for the summary, which reads index 0.
        foreach (var item in source.TypoCorrections.OrderByDescending(item => item.Confidence).Take(3))
        {
            var cost = EstimateTokens($"{item.InputKeyword} {item.CanonicalKeyword} {item.Reason}");
            if (normalization.TypoCorrections.Count > 0 && remainingBudget < cost)
            {
                break;
            }

            normalization.TypoCorrections.Add(new DescriptionOptimizationTypoCorrectionContextItem
            {
                InputKeyword = item.InputKeyword,
                CanonicalKeyword = item.CanonicalKeyword,
                Confidence = item.Confidence,
                Reason = item.Reason
            });
            remainingBudget -= cost;
        }

        return normalization;
    }

    private static string BuildKeywordNormalizationSummary(DescriptionOptimizationKeywordNormalizationContext keywordNormalization)
    {
        // Summary text follows a fixed priority: canonical keywords first, then the top typo
        // correction, then the expanded keywords.
        if (keywordNormalization.CanonicalKeywords.Count > 0)
        {
            var keywords = string.Join(", ", keywordNormalization.CanonicalKeywords
                .Select(item => item.CanonicalKeyword)
                .Take(3));
            return ProposalDescriptionMemoryTextAnalyzer.BuildSummary(
                "Prefer canonical keywords: " + keywords + ".",
                maxLength: 180);
        }

        if (keywordNormalization.TypoCorrections.Count > 0)
        {
            var correction = keywordNormalization.TypoCorrections[0];
            return ProposalDescriptionMemoryTextAnalyzer.BuildSummary(
                $"Correct '{correction.InputKeyword}' to '{correction.CanonicalKeyword}' when it does not change user facts.",
                maxLength: 180);
        }

        return ProposalDescriptionMemoryTextAnalyzer.BuildSummary(
            "Expanded query keywords: " +
            string.Join(", ", keywordNormalization.ExpandedQueryKeywords.Take(4)) +
            ".",
            maxLength: 180);
    }

    private static string BuildProjectSummary(ProposalDescriptionMemoryRetrievalResult retrievalResult)
    {
        // When retrieval returned nothing usable the summary is null, so a project name alone does
        // not produce one.
        var hasAnyContext = retrievalResult.ActiveConventions.Rules.Count > 0
            || !string.IsNullOrWhiteSpace(retrievalResult.ActiveConventions.Summary)
            || retrievalResult.SimilarExamples.Count > 0
            || retrievalResult.NegativePatterns.Count > 0
            || retrievalResult.KeywordNormalization.HasGuidance;

        if (!hasAnyContext)
        {
            return null;
        }

        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(retrievalResult.ProjectProfile.ProjectName))
        {
            parts.Add("Project " + retrievalResult.ProjectProfile.ProjectName);
        }

        if (!string.IsNullOrWhiteSpace(retrievalResult.ActiveConventions.Summary))
        {
            parts.Add(retrievalResult.ActiveConventions.Summary);
        }

        if (retrievalResult.KeywordNormalization.HasGuidance)
        {
            parts.Add("Keyword normalization guidance is available for this project.");
        }

        // Null is returned when no part applies, for example when only examples were found and the
        // project has no name.
        return parts.Count == 0 ? null : string.Join("; ", parts);
    }

    private static string BuildRepositorySummary(
        IReadOnlyCollection<string> historicalRepositories,
        IReadOnlyCollection<string> currentRepositories)
    {
        // Three outcomes follow from this guard: no current repositories means background only,
        // any overlap names the shared ones, and no overlap marks the history as reference-only.
        if (historicalRepositories.Count == 0)
        {
            return "No repository-specific history.";
        }

        // At most four historical names are listed in either of the non-overlap messages.
        var historical = string.Join(", ", historicalRepositories.Take(4));

        if (currentRepositories.Count == 0)
        {
            return "Historical repositories: " + historical + ". Use only as background; do not invent repositories for the current request.";
        }

        // Intersect yields names from the historical list, so their casing is kept. With
        // historical {Api, Web} and current {api}, the result is "Relevant repositories: Api."
        var overlap = historicalRepositories.Intersect(currentRepositories, StringComparer.OrdinalIgnoreCase).ToList();
        if (overlap.Count > 0)
        {
            return "Relevant repositories: " + string.Join(", ", overlap) + ".";
        }

        return "Historical repositories: " + historical + ". They conflict with the current boundary and are reference-only.";
    }

    private static string BuildExampleRelevanceSummary(ProposalDescriptionExampleDocument example, ProposalDescriptionMemoryQuery query)
    {
        var parts = new List<string>();

        // Locale, repository and keyword matches are all compared case-insensitively.
        if (string.Equals(example.Locale, query.Locale, StringComparison.OrdinalIgnoreCase))
        {
            parts.Add("same language");
        }

        var repositoryOverlap = example.RepositoryNames
            .Intersect(query.RepositoryNames, StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (repositoryOverlap.Count > 0)
        {
            parts.Add("overlapping repositories: " + string.Join(", ", repositoryOverlap));
        }

        var keywordOverlap = example.Keywords.Intersect(query.Keywords, StringComparer.OrdinalIgnoreCase).ToList();
        if (keywordOverlap.Count > 0)
        {
            // Only the first three matching keywords are named, though every match counts toward
            // including this part.
            parts.Add("matching keywords: " + string.Join(", ", keywordOverlap.Take(3)));
        }

        // With no locale, repository or keyword match, the example is still described as relevant
        // through the shared project style.
        if (parts.Count == 0)
        {
            parts.Add("same project writing style");
        }

        return string.Join("; ", parts);
    }

    private static int EstimateTokens(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return 0;
        }

        // One token is counted per four characters, rounded up, with a minimum of 1 for non-blank
        // text. A 10-character string costs ceiling(2.5) = 3, and a 1-character string costs 1.
        return Math.Max(1, (int)Math.Ceiling(text.Length / 4d));
    }
}
