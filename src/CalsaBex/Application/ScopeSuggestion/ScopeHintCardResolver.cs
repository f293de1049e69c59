/*
 * Builds short advisory cards (hint, avoid text and keywords) for scope candidates, filling
 * whatever a candidate lacks from repository metadata read through the MonoSpecs service of the
 * candidate's owning project. ResolveAsync resolves each candidate's owner, loads that project's
 * repository sources once per call through LoadSourcesByPathAsync and LoadProjectCatalogAsync, and
 * passes each candidate to BuildCard. It then shrinks the cards until their combined text fits
 * TotalCardBudget. Metadata read failures are logged and produce empty sources, while cancellation
 * still propagates. A `truncated` flag, passed by ref, records whether any text was cut.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto.ScopeSuggestion;
using CalsaBex.Application.MonoSpecs;
using CalsaBex.ClaudeHelper.Services;

namespace CalsaBex.Application.ScopeSuggestion;

public sealed class ScopeHintCardResolver
{
    /// <summary>
    /// Per-field caps applied by Truncate and NormalizeKeywords; the total budget counts only hint,
    /// avoid and keyword characters, as CardTextLength does, not names, ids or paths.
    /// </summary>
    public const int HintMaxLength = 240;
    public const int AvoidMaxLength = 120;
    public const int KeywordMaxCount = 8;
    public const int KeywordMaxLength = 40;
    public const int TotalCardBudget = 24_000;

    private const string RepositoryKind = "repository";
    private const string ProjectKind = "project";

    /// <summary>
    /// Shared source map for candidates with no owner project and for project candidates, whose
    /// kind never triggers a source lookup in BuildCard.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, ScopeRepositoryCardSource> EmptySources =
        new Dictionary<string, ScopeRepositoryCardSource>();

    private readonly IProjectAppService _projectAppService;
    private readonly IMonoSpecsService _monoSpecsService;
    private readonly ILogger<ScopeHintCardResolver> _logger;

    public ScopeHintCardResolver(
        IProjectAppService projectAppService,
        IMonoSpecsService monoSpecsService,
        ILogger<ScopeHintCardResolver> logger)
    {
        _projectAppService = projectAppService;
        _monoSpecsService = monoSpecsService;
        _logger = logger;
    }

    /// <summary>
    /// Returns one rebuilt card per input candidate, in the same order, plus whether any text was
    /// shortened or dropped.
    /// </summary>
    public async Task<ResolvedScopeCandidates> ResolveAsync(
        Guid? projectId,
        string? requestText,
        IReadOnlyList<ScopeCandidateDto> candidates,
        CancellationToken cancellationToken = default)
    {
        // Caches sources per owner project, so a project shared by many candidates is read at most
        // once per call; an empty map from a failed read is cached as well and is not retried.
        var sourcesByProject = new Dictionary<Guid, IReadOnlyDictionary<string, ScopeRepositoryCardSource>>();
        var truncated = false;
        var resolved = new List<ScopeCandidateDto>(candidates.Count);

        foreach (var candidate in candidates)
        {
            var owner = ResolveOwner(candidate, projectId);
            IReadOnlyDictionary<string, ScopeRepositoryCardSource> sources;
            if (owner.HasValue)
            {
                if (!sourcesByProject.ContainsKey(owner.Value))
                {
                    sourcesByProject[owner.Value] = await LoadSourcesByPathAsync(owner.Value, cancellationToken);
                }

                sources = sourcesByProject[owner.Value];
            }
            else
            {
                sources = EmptySources;
            }

            resolved.Add(BuildCard(candidate, sources, ref truncated));
        }

        // Shrinks in three passes, rechecking the total after each change. Example: 40 candidates
        // with full 240+120+320-character cards total 27,200; dropping hint and avoid (360 each)
        // from the first nine candidates the request does not mention gives 23,960, which fits, so
        // the loop stops there.
        if (CardTextLength(resolved) > TotalCardBudget)
        {
            truncated = true;
            // Computed once up front; WithCard never alters Name, Id or Path, so these flags stay
            // valid through every pass.
            var mentionedByRequest = resolved
                .Select(candidate => RequestMentionsCandidate(requestText, candidate))
                .ToList();
            for (var index = 0; index < resolved.Count && CardTextLength(resolved) > TotalCardBudget; index++)
            {
                if (!mentionedByRequest[index])
                {
                    resolved[index] = WithCard(resolved[index], null, null, resolved[index].Keywords);
                }
            }

            // Second pass also strips candidates the request mentions; candidates already stripped
            // just get an identical copy.
            for (var index = 0; index < resolved.Count && CardTextLength(resolved) > TotalCardBudget; index++)
            {
                resolved[index] = WithCard(resolved[index], null, null, resolved[index].Keywords);
            }

            // Last resort also drops keywords; once every card is empty the total is zero, so the
            // loop always ends within budget.
            for (var index = 0; index < resolved.Count && CardTextLength(resolved) > TotalCardBudget; index++)
            {
                resolved[index] = WithCard(resolved[index], null, null, []);
            }

            _logger.LogInformation(
                "Smart Scope hint cards exceeded the {Budget}-character budget; fell back to name, tag and keyword cards.",
                TotalCardBudget);
        }

        return new ResolvedScopeCandidates(resolved, truncated);
    }

    /// <summary>
    /// Repositories are listed only when a path is given and the config both marks the project as
    /// MonoSpecs and lists repositories; otherwise the catalog has none.
    /// </summary>
    public async Task<ScopeProjectCatalog> LoadProjectCatalogAsync(
        Guid projectId,
        string name,
        string? description,
        string? path,
        CancellationToken cancellationToken = default)
    {
        var repositories = new List<ScopeRepositoryEntry>();
        var isMonoSpecs = false;

        try
        {
            var config = string.IsNullOrWhiteSpace(path)
                ? null
                : await _monoSpecsService.GetConfigAsync(path);
            if (config?.IsMonoSpecs == true && config.Repositories is not null)
            {
                isMonoSpecs = true;
                // Keys are compared case-insensitively after normalization, so "Svc\\Api\\" and
                // "svc/api" are duplicates and only the first entry is kept.
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var repo in config.Repositories)
                {
                    var repositoryPath = NormalizePathKey(repo.Path);
                    if (repositoryPath is null || !seen.Add(repositoryPath))
                    {
                        continue;
                    }

                    var source = CreateSource(repo);
                    // Without a display name the last path segment is used, e.g.
                    // "services/billing" becomes "billing".
                    var repositoryDisplayName = NormalizeText(repo.DisplayName) ?? LastSegment(repositoryPath);
                    repositories.Add(new ScopeRepositoryEntry(repositoryPath, repositoryDisplayName, source));
                }
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex,
                "Smart Scope could not read MonoSpecs metadata for project {ProjectId}.",
                projectId);
        }

        // GetConfigAsync takes no token, so cancellation is checked here; it also stops a
        // swallowed failure from hiding a cancel.
        cancellationToken.ThrowIfCancellationRequested();
        return new ScopeProjectCatalog(
            projectId,
            name,
            NormalizeText(description),
            isMonoSpecs,
            repositories);
    }

    /// <summary>
    /// The one-entry map is keyed by the repository path, which is also the candidate's Path, so
    /// BuildCard finds this repository's metadata directly.
    /// </summary>
    public ScopeCandidateDto BuildRepositoryCandidate(
        ScopeProjectCatalog catalog,
        ScopeRepositoryEntry repository,
        ref bool truncated)
    {
        var candidate = new ScopeCandidateDto
        {
            Kind = RepositoryKind,
            Id = ComposeRepositoryId(catalog.ProjectId, repository.Path),
            Name = repository.DisplayName,
            Path = repository.Path,
            CanEdit = true,
            OwnerProjectId = catalog.ProjectId.ToString(),
            OwnerProjectName = catalog.Name
        };
        var sources = new Dictionary<string, ScopeRepositoryCardSource>(StringComparer.OrdinalIgnoreCase)
        {
            [repository.Path] = repository.Source
        };
        return BuildCard(candidate, sources, ref truncated);
    }

    /// <summary>
    /// MonoSpecs projects are not editable as a whole; keywords come from the tags and topics of
    /// all their repositories, and the hint falls back to the description.
    /// </summary>
    public ScopeCandidateDto BuildProjectCandidate(ScopeProjectCatalog catalog, ref bool truncated)
    {
        var candidate = new ScopeCandidateDto
        {
            Kind = ProjectKind,
            Id = catalog.ProjectId.ToString(),
            Name = catalog.Name,
            Description = catalog.Description,
            CanEdit = !catalog.IsMonoSpecs,
            Keywords = [.. catalog.SummaryKeywords],
            OwnerProjectId = catalog.ProjectId.ToString(),
            OwnerProjectName = catalog.Name
        };
        return BuildCard(candidate, EmptySources, ref truncated);
    }

    public static string ComposeRepositoryId(Guid projectId, string repositoryPath)
        => $"{projectId}::{repositoryPath}";

    /// <summary>
    /// Null hint, avoid or keyword list counts as zero characters.
    /// </summary>
    public static int CardTextLength(IEnumerable<ScopeCandidateDto> candidates)
        => candidates.Sum(candidate =>
            (candidate.Hint?.Length ?? 0) +
            (candidate.Avoid?.Length ?? 0) +
            (candidate.Keywords?.Sum(keyword => keyword.Length) ?? 0));

    /// <summary>
    /// Same reduction as the first two budget passes: hint and avoid removed, keywords kept.
    /// </summary>
    public static ScopeCandidateDto WithoutHintCard(ScopeCandidateDto candidate)
        => WithCard(candidate, null, null, candidate.Keywords);

    public static IReadOnlyList<string> NormalizeKeywordValues(IEnumerable<string> values)
        => NormalizeKeywords(values);

    /// <summary>
    /// An owner id that is blank, unparsable or all-zero is ignored in favour of the request's
    /// project; a null result means no metadata is loaded.
    /// </summary>
    private static Guid? ResolveOwner(ScopeCandidateDto candidate, Guid? requestProjectId)
    {
        if (!string.IsNullOrWhiteSpace(candidate.OwnerProjectId) &&
            Guid.TryParse(candidate.OwnerProjectId, out var parsedOwner) &&
            parsedOwner != Guid.Empty)
        {
            return parsedOwner;
        }

        return requestProjectId is { } projectId && projectId != Guid.Empty ? projectId : null;
    }

    /// <summary>
    /// Builds a case-insensitive path-to-source map for one project; a project without a path
    /// yields an empty map without calling the MonoSpecs service.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, ScopeRepositoryCardSource>> LoadSourcesByPathAsync(
        Guid projectId,
        CancellationToken cancellationToken)
    {
        var result = new Dictionary<string, ScopeRepositoryCardSource>(StringComparer.OrdinalIgnoreCase);
        try
        {
            var project = await _projectAppService.GetAsync(projectId);
            if (string.IsNullOrWhiteSpace(project.Path))
            {
                return result;
            }

            var catalog = await LoadProjectCatalogAsync(
                projectId,
                project.Name,
                project.Description,
                project.Path,
                cancellationToken);
            foreach (var repository in catalog.Repositories)
            {
                result[repository.Path] = repository.Source;
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogDebug(ex,
                "Smart Scope could not read MonoSpecs hint metadata for project {ProjectId}.",
                projectId);
        }

        cancellationToken.ThrowIfCancellationRequested();
        return result;
    }

    /// <summary>
    /// Values already on the candidate win over metadata, and every field is normalized and capped
    /// whichever source it came from.
    /// </summary>
    private static ScopeCandidateDto BuildCard(
        ScopeCandidateDto candidate,
        IReadOnlyDictionary<string, ScopeRepositoryCardSource> sourcesByPath,
        ref bool truncated)
    {
        var source = string.Equals(candidate.Kind, RepositoryKind, StringComparison.OrdinalIgnoreCase)
            ? ResolveRepositorySource(candidate, sourcesByPath)
            : null;

        // Hint order: candidate hint, scope.hint, github.description, then the candidate's
        // description; NormalizeText turns blanks into null so the chain falls through.
        var hint = NormalizeText(candidate.Hint) ?? source?.ScopeHint ?? source?.GitHubDescription ?? NormalizeText(candidate.Description);
        var avoid = NormalizeText(candidate.Avoid) ?? source?.ScopeAvoid;
        var keywords = NormalizeKeywords(candidate.Keywords);
        if (keywords.Count == 0)
        {
            // Keywords fall back to scope.keywords, then to tags and topics, each list
            // deduplicated and capped separately.
            keywords = NormalizeKeywords(source?.ScopeKeywords ?? []);
        }

        if (keywords.Count == 0 && source is not null)
        {
            keywords = NormalizeKeywords([.. source.Tags, .. source.Topics]);
        }

        hint = Truncate(hint, HintMaxLength, ref truncated);
        avoid = Truncate(avoid, AvoidMaxLength, ref truncated);
        return WithCard(candidate, hint, avoid, keywords);
    }

    /// <summary>
    /// The lookup key is normalized exactly as catalog keys are, with the Id used only when Path is
    /// blank.
    /// </summary>
    private static ScopeRepositoryCardSource? ResolveRepositorySource(
        ScopeCandidateDto candidate,
        IReadOnlyDictionary<string, ScopeRepositoryCardSource> sourcesByPath)
    {
        var path = NormalizePathKey(candidate.Path) ?? NormalizePathKey(candidate.Id);
        return path is not null && sourcesByPath.TryGetValue(path, out var source) ? source : null;
    }

    /// <summary>
    /// Recognized keys match case-sensitively; repeated hint, avoid or description entries
    /// overwrite earlier ones, while keywords and topics accumulate.
    /// </summary>
    private static ScopeRepositoryCardSource CreateSource(MonoSpecsRepositoryConfig repository)
    {
        string? hint = null;
        string? avoid = null;
        string? gitHubDescription = null;
        var keywords = new List<string>();
        var topics = new List<string>();

        foreach (var entry in repository.MetadataEntries ?? [])
        {
            var key = entry.Key?.Trim();
            var value = entry.Value?.Trim();
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(value))
            {
                continue;
            }

            switch (key)
            {
                case "scope.hint":
                    hint = value;
                    break;
                case "scope.avoid":
                    avoid = value;
                    break;
                case "scope.keywords":
                    keywords.AddRange(SplitKeywords(value));
                    break;
                case "github.description":
                    gitHubDescription = value;
                    break;
                case "github.topics":
                    topics.AddRange(ParseTopics(entry));
                    break;
            }
        }

        return new ScopeRepositoryCardSource(
            hint,
            avoid,
            keywords,
            gitHubDescription,
            topics,
            repository.Tags ?? []);
    }

    /// <summary>
    /// A "raw" entry is read as a JSON array and only its string elements are kept, e.g. ["api", 3,
    /// "web"] gives api and web; invalid JSON or a non-array falls back to comma splitting.
    /// </summary>
    private static IEnumerable<string> ParseTopics(MonoSpecsMetadataEntry entry)
    {
        if (entry.ValueKind == "raw")
        {
            try
            {
                using var document = JsonDocument.Parse(entry.Value);
                if (document.RootElement.ValueKind == JsonValueKind.Array)
                {
                    return document.RootElement.EnumerateArray()
                        .Where(element => element.ValueKind == JsonValueKind.String)
                        .Select(element => element.GetString() ?? string.Empty)
                        .ToList();
                }
            }
            catch (JsonException)
            {
                // Smart Scope is advisory. Invalid repository metadata must not fail the card build.
            }
        }

        return SplitKeywords(entry.Value);
    }

    /// <summary>
    /// Empty pieces and surrounding spaces are dropped, e.g. "a, b,,c" gives a, b and c.
    /// </summary>
    private static IEnumerable<string> SplitKeywords(string value)
        => value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>
    /// Keeps first-seen order and drops case-insensitive duplicates. Each keyword is cut to 40
    /// characters before the duplicate check, so two long keywords sharing a 40-character prefix
    /// collapse into one; collection stops at 8 items.
    /// </summary>
    private static IReadOnlyList<string> NormalizeKeywords(IEnumerable<string> values)
    {
        var items = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var value in values)
        {
            var normalized = NormalizeText(value);
            if (normalized is null)
            {
                continue;
            }

            if (normalized.Length > KeywordMaxLength)
            {
                normalized = normalized[..KeywordMaxLength].Trim();
            }

            if (seen.Add(normalized))
            {
                items.Add(normalized);
            }

            if (items.Count == KeywordMaxCount)
            {
                break;
            }
        }

        return items;
    }

    /// <summary>
    /// Sets the flag only when text is actually cut; trailing whitespace is trimmed after the cut,
    /// so the result can be shorter than the cap.
    /// </summary>
    private static string? Truncate(string? value, int maxLength, ref bool truncated)
    {
        if (value is null || value.Length <= maxLength)
        {
            return value;
        }

        truncated = true;
        return value[..maxLength].TrimEnd();
    }

    /// <summary>
    /// Line breaks become spaces, e.g. "a\r\nb" becomes "a  b", and blank input becomes null.
    /// </summary>
    private static string? NormalizeText(string? value)
    {
        var normalized = value?
            .Replace("\r", " ", StringComparison.Ordinal)
            .Replace("\n", " ", StringComparison.Ordinal)
            .Trim();
        return string.IsNullOrWhiteSpace(normalized) ? null : normalized;
    }

    /// <summary>
    /// Trims, switches backslashes to slashes and drops trailing slashes, e.g. " src\\api\\ "
    /// becomes "src/api".
    /// </summary>
    private static string? NormalizePathKey(string? path)
    {
        var normalized = path?
            .Trim()
            .Replace('\\', '/')
            .TrimEnd('/');
        return string.IsNullOrWhiteSpace(normalized) ? null : normalized;
    }

    private static string LastSegment(string path)
    {
        var slash = path.LastIndexOf('/');
        return slash < 0 ? path : path[(slash + 1)..];
    }

    /// <summary>
    /// Any case-insensitive substring match counts, so a short name can match inside an unrelated
    /// word.
    /// </summary>
    private static bool RequestMentionsCandidate(string? requestText, ScopeCandidateDto candidate)
    {
        if (string.IsNullOrWhiteSpace(requestText))
        {
            return false;
        }

        return ContainsIgnoreCase(requestText, candidate.Name)
               || ContainsIgnoreCase(requestText, candidate.Id)
               || ContainsIgnoreCase(requestText, candidate.Path);
    }

    private static bool ContainsIgnoreCase(string text, string? value)
        => !string.IsNullOrWhiteSpace(value)
           && text.Contains(value.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Builds a new DTO rather than mutating the input, carrying identity fields over and replacing
    /// only the card fields; keywords go into a new list.
    /// </summary>
    private static ScopeCandidateDto WithCard(
        ScopeCandidateDto candidate,
        string? hint,
        string? avoid,
        IReadOnlyList<string> keywords)
        => new()
        {
            Kind = candidate.Kind,
            Id = candidate.Id,
            Name = candidate.Name,
            Path = candidate.Path,
            Description = candidate.Description,
            CanEdit = candidate.CanEdit,
            Hint = hint,
            Avoid = avoid,
            Keywords = [.. keywords],
            OwnerProjectId = candidate.OwnerProjectId,
            OwnerProjectName = candidate.OwnerProjectName
        };

    /// <summary>
    /// Truncated is true when any field was shortened or the total budget forced cards to be
    /// reduced.
    /// </summary>
    public sealed record ResolvedScopeCandidates(
        IReadOnlyList<ScopeCandidateDto> Candidates,
        bool Truncated);

    public sealed record ScopeRepositoryEntry(
        string Path,
        string DisplayName,
        ScopeRepositoryCardSource Source);

    public sealed record ScopeProjectCatalog(
        Guid ProjectId,
        string Name,
        string? Description,
        bool IsMonoSpecs,
        IReadOnlyList<ScopeRepositoryEntry> Repositories)
    {
        /// <summary>
        /// Recomputed on each access; tags come before topics within each repository, and the
        /// result is deduplicated and capped at eight.
        /// </summary>
        public IReadOnlyList<string> SummaryKeywords =>
            NormalizeKeywords(Repositories.SelectMany(repository => repository.Source.Tags.Concat(repository.Source.Topics)));
    }

    /// <summary>
    /// Metadata for one repository, built by CreateSource; the lists are never null, since missing
    /// tags become empty lists.
    /// </summary>
    public sealed record ScopeRepositoryCardSource(
        string? ScopeHint,
        string? ScopeAvoid,
        IReadOnlyList<string> ScopeKeywords,
        string? GitHubDescription,
        IReadOnlyList<string> Topics,
        IReadOnlyList<string> Tags);
}
