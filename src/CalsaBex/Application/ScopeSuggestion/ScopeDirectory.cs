using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto.ScopeSuggestion;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.ScopeSuggestion;

/// <summary>
/// A bounded directory of real project identities offered to the AI pass next to the lightweight
/// Hint Card evidence. The directory is a pruned catalogue of candidate identities only.
/// </summary>
public sealed record ScopeDirectory(
    IReadOnlyList<ScopeCandidateDto> Candidates,
    ScopeDirectoryLayeringDto Layering,
    bool Truncated);

/// <summary>
/// Builds a bounded, query-sensitive identity directory from the workspace project catalogue.
/// </summary>
public sealed class ScopeDirectoryBuilder : ITransientDependency
{
    /// <summary>Hard cap on entries in one Smart Scope recommendation pass.</summary>
    public const int MaxEntries = 200;

    private static readonly Regex TokenSeparator = new(@"[^\p{L}\p{N}]+", RegexOptions.Compiled);

    private readonly ScopeHintCardResolver _cardResolver;
    private readonly ILogger<ScopeDirectoryBuilder> _logger;

    public ScopeDirectoryBuilder(ScopeHintCardResolver cardResolver, ILogger<ScopeDirectoryBuilder> logger)
    {
        _cardResolver = cardResolver;
        _logger = logger;
    }

    /// <summary>
    /// Loads the project catalogue, scores it against <paramref name="requestText"/>, and keeps at
    /// most <see cref="MaxEntries"/> minus <paramref name="reservedEntries"/> entries within
    /// <paramref name="remainingCardBudget"/> characters. The main project is excluded from the directory.
    /// </summary>
    public async Task<ScopeDirectory> BuildAsync(
        Guid? mainProjectId,
        string requestText,
        int reservedEntries,
        int remainingCardBudget,
        IReadOnlyList<Project> projects,
        CancellationToken cancellationToken = default)
    {
        var catalogs = new List<ScopeHintCardResolver.ScopeProjectCatalog>();
        // The main project is skipped by id; with a null mainProjectId every project is loaded.
        foreach (var project in projects.Where(project => mainProjectId == null || project.Id.Value != mainProjectId.Value))
        {
            cancellationToken.ThrowIfCancellationRequested();
            catalogs.Add(await _cardResolver.LoadProjectCatalogAsync(project.Id.Value, project.Name, project.Description, project.Path, cancellationToken));
        }

        // Lower-casing here is required because FieldMatches compares ordinally against
        // lower-cased fields.
        var text = (requestText ?? string.Empty).ToLowerInvariant();
        var tokens = TokenizeRequest(text);

        // Catalogue order is preserved; matching only promotes request-relevant entries ahead of it.
        var ordered = catalogs
            .Select((catalog, index) => (Catalog: catalog, Index: index, Matched: Matches(catalog, text, tokens)))
            .OrderByDescending(entry => entry.Matched)
            .ThenBy(entry => entry.Index)
            .ToList();

        // Negative inputs clamp to zero; a reservedEntries of 250 leaves no entries, so every card
        // is refused and TruncatedByEntries is set.
        var budget = new DirectoryBudget(Math.Max(0, MaxEntries - reservedEntries), Math.Max(0, remainingCardBudget));
        var candidates = new List<ScopeCandidateDto>();
        var consumedProjects = new HashSet<Guid>();
        var evidenceOmitted = false;

        var projectCards = 0;
        var expandedProjects = 0;
        var repositoryCards = 0;
        var omittedEntries = 0;

        // Every project card is tried first with its hint chain; when it does not fit, it degrades
        // to a plain identity without the hint card before it is omitted.
        foreach (var (catalog, _, _) in ordered)
        {
            var card = _cardResolver.BuildProjectCandidate(catalog, ref evidenceOmitted);
            if (budget.TryTake(card))
            {
                candidates.Add(card);
                consumedProjects.Add(catalog.ProjectId);
                projectCards++;
                continue;
            }

            // The stripped card is tried even when the entry cap caused the failure, in which case
            // it fails again and only the omission is counted.
            var stripped = ScopeHintCardResolver.WithoutHintCard(card);
            if (budget.TryTake(stripped))
            {
                candidates.Add(stripped);
                consumedProjects.Add(catalog.ProjectId);
                projectCards++;
                continue;
            }

            // After the entry cap is hit every remaining project lands here, so omittedEntries
            // counts all of them, not just oversized ones.
            omittedEntries++;
        }

        // Repositories of kept mono/specs projects are expanded until the first card that does not
        // fit; the rest of that project and the repositories of every later project are omitted.
        var expansionTruncated = false;
        foreach (var (catalog, _, _) in ordered)
        {
            // Only projects whose card was kept are expanded; repositories of an omitted project
            // are not counted in omittedEntries.
            if (!catalog.IsMonoSpecs || catalog.Repositories.Count == 0 || !consumedProjects.Contains(catalog.ProjectId))
            {
                continue;
            }

            // Once one repository card fails, no later project is tried even if its cards are
            // smaller, so expansion keeps catalogue-match order and never skips ahead.
            if (expansionTruncated)
            {
                omittedEntries += catalog.Repositories.Count;
                continue;
            }

            var expansionCount = 0;
            for (var index = 0; index < catalog.Repositories.Count; index++)
            {
                var repository = catalog.Repositories[index];
                var card = _cardResolver.BuildRepositoryCandidate(catalog, repository, ref evidenceOmitted);
                if (!budget.TryTake(card))
                {
                    expansionTruncated = true;
                    // Counts the failing card and every card after it; with 5 repositories and
                    // failure at index 2, three are added.
                    omittedEntries += catalog.Repositories.Count - index;
                    break;
                }

                candidates.Add(card);
                repositoryCards++;
                expansionCount++;
            }

            if (expansionCount > 0)
            {
                expandedProjects++;
            }
        }

        // Evidence dropped inside a card also counts as truncation even when every identity fit,
        // so the flag can be true with zero omitted entries.
        var truncated = (budget.TruncatedByEntries || budget.TruncatedByBudget) || evidenceOmitted;
        if (truncated)
        {
            _logger.LogWarning(
                "Smart Scope directory was truncated: {ProjectCards} project cards, {RepositoryCards} repository cards, {Omitted} omitted.",
                projectCards,
                repositoryCards,
                omittedEntries);
        }

        return new ScopeDirectory(
            candidates,
            new ScopeDirectoryLayeringDto
            {
                ProjectCards = projectCards,
                ExpandedProjects = expandedProjects,
                RepositoryCards = repositoryCards,
                OmittedEntries = omittedEntries,
                TruncatedByEntries = budget.TruncatedByEntries,
                TruncatedByBudget = budget.TruncatedByBudget
            },
            truncated);
    }

    internal static IReadOnlyList<string> TokenizeRequest(string lowerCaseText)
    {
        // Splitting on any run of non-letter, non-digit characters can yield empty strings at the
        // ends; the length filter drops them along with one-character tokens.
        return TokenSeparator.Split(lowerCaseText)
            .Where(token => token.Length >= 2)
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// True when the request mentions a project or repository identity field (name, keyword, path,
    /// scope keyword, tag or topic), or a request token of at least three characters appears in one.
    /// </summary>
    internal static bool Matches(ScopeHintCardResolver.ScopeProjectCatalog catalog, string lowerCaseText, IReadOnlyList<string> tokens)
    {
        // Repository fields count too, so a project is promoted when the request names any of its
        // repositories.
        var fields = new List<string> { catalog.Name };
        fields.AddRange(catalog.SummaryKeywords);
        foreach (var repository in catalog.Repositories)
        {
            fields.Add(repository.DisplayName);
            fields.Add(repository.Path);
            fields.AddRange(repository.Source.ScopeKeywords);
            fields.AddRange(repository.Source.Tags);
            fields.AddRange(repository.Source.Topics);
        }

        return fields.Any(field => FieldMatches(field, lowerCaseText, tokens));
    }

    private static bool FieldMatches(string field, string lowerCaseText, IReadOnlyList<string> tokens)
    {
        // Fields shorter than two characters after trimming never match, so empty names or
        // single-letter tags cannot promote a project.
        var normalized = field.Trim().ToLowerInvariant();
        if (normalized.Length < 2)
        {
            return false;
        }

        if (lowerCaseText.Contains(normalized, StringComparison.Ordinal))
        {
            return true;
        }

        return tokens.Any(token => token.Length >= 3 && normalized.Contains(token, StringComparison.Ordinal));
    }

    /// <summary>Combined early-stop budget shared by identity cards and directory characters.</summary>
    private sealed class DirectoryBudget
    {
        private int _entries;
        private int _characters;

        public DirectoryBudget(int entries, int characters)
        {
            _entries = entries;
            _characters = characters;
        }

        public bool TruncatedByEntries { get; private set; }
        public bool TruncatedByBudget { get; private set; }

        /// <summary>Takes the card when both caps fit; <see langword="false"/> sets the matching omission flag.</summary>
        public bool TryTake(ScopeCandidateDto candidate)
        {
            // The entry cap is checked before the character cost, so once entries run out only
            // TruncatedByEntries is set, even for cards that would also exceed the characters.
            if (_entries < 1)
            {
                TruncatedByEntries = true;
                return false;
            }

            var cost = ScopeHintCardResolver.CardTextLength([candidate]);
            // A card costing exactly the remaining characters fits and leaves zero; a later
            // empty-text card could still fit while entries remain.
            if (cost > _characters)
            {
                TruncatedByBudget = true;
                return false;
            }

            _entries--;
            _characters -= cost;
            return true;
        }
    }
}
