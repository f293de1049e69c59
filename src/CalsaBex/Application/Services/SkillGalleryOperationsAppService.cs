/*
 * Serves the full skill gallery API. Local inventory and skill base calls go on to the gallery app
 * service, while this class searches the online gallery, builds install context, uninstalls global
 * skills and edits trusted providers. Gallery search results are each checked against one snapshot
 * of the trusted provider registry. A detail request builds on the install context, which
 * normalizes the id into an install request and resolves trust through the registry grain. Every
 * provider edit is sent to that grain and answers with the registry's full list as the grain
 * reports it afterwards.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Options;
using CalsaBex.Orleans;
using Microsoft.Extensions.Options;
using TallaTia.Libs.Skills.ClawHub;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// The skill gallery with its operations: the online gallery search (the configured seed searches when no query is
/// given), a gallery skill's detail and install context with its trusted provider, installs through the install
/// service, global uninstalls and the trusted provider registry grain. The local skills and skill bases are handed
/// on to <see cref="ISkillGalleryAppService"/>.
/// </summary>
public sealed class SkillGalleryOperationsAppService : ApplicationService, ISkillGalleryOperationsAppService
{
    /// <summary>
    /// Fixed key, so every instance of this service reaches the same single registry grain.
    /// </summary>
    internal const string TrustedSkillProviderGrainKey = "default";

    private readonly ISkillGalleryAppService _skillGalleryAppService;
    private readonly ISkillInstallService _skillInstallService;
    private readonly ILocalSkillCommandAdapter _localSkillCommandAdapter;
    private readonly ISkillInstallReferenceNormalizer _referenceNormalizer;
    private readonly ClawHubClient _galleryClient;
    private readonly IGrainFactory _grainFactory;
    /// <summary>
    /// Supplies the seed searches, seed queries and per-query limit used when listing the gallery.
    /// </summary>
    private readonly IOptions<SkillGalleryOptions> _options;

    public SkillGalleryOperationsAppService(
        ISkillGalleryAppService skillGalleryAppService,
        ISkillInstallService skillInstallService,
        ILocalSkillCommandAdapter localSkillCommandAdapter,
        ISkillInstallReferenceNormalizer referenceNormalizer,
        ClawHubClient galleryClient,
        IGrainFactory grainFactory,
        IOptions<SkillGalleryOptions> options)
    {
        _skillGalleryAppService = skillGalleryAppService;
        _skillInstallService = skillInstallService;
        _localSkillCommandAdapter = localSkillCommandAdapter;
        _referenceNormalizer = referenceNormalizer;
        _galleryClient = galleryClient;
        _grainFactory = grainFactory;
        _options = options;
    }

    /// <summary>
    /// The grain reference is fetched on each access rather than stored, but the fixed key means
    /// every call lands on the same grain.
    /// </summary>
    private ITrustedSkillProviderGrain TrustedProviders => _grainFactory.GetGrain<ITrustedSkillProviderGrain>(TrustedSkillProviderGrainKey);

    /// <summary>
    /// The local inventory, built-in and user skill base members only forward to the gallery app
    /// service, which owns their behaviour.
    /// </summary>
    public Task<LocalSkillInventoryResponseDto> GetLocalSkillsAsync(CancellationToken cancellationToken = default)
        => _skillGalleryAppService.GetLocalSkillsAsync(cancellationToken);

    public Task<BuiltInSkillDetailDto> GetBuiltInSkillDetailAsync(string slug, CancellationToken cancellationToken = default)
        => _skillGalleryAppService.GetBuiltInSkillDetailAsync(slug, cancellationToken);

    public Task<SetBuiltInSkillAvailabilityResultDto> SetBuiltInSkillAvailabilityAsync(
        SetBuiltInSkillAvailabilityRequestDto input,
        CancellationToken cancellationToken = default)
        => _skillGalleryAppService.SetBuiltInSkillAvailabilityAsync(input, cancellationToken);

    public Task<UserSkillBaseListResultDto> ListUserSkillBasesAsync(CancellationToken cancellationToken = default)
        => _skillGalleryAppService.ListUserSkillBasesAsync(cancellationToken);

    public Task<UserSkillBaseResultDto> AddUserSkillBaseAsync(AddUserSkillBaseRequestDto input, CancellationToken cancellationToken = default)
        => _skillGalleryAppService.AddUserSkillBaseAsync(input, cancellationToken);

    public Task<UserSkillBaseResultDto> RescanUserSkillBaseAsync(string baseId, CancellationToken cancellationToken = default)
        => _skillGalleryAppService.RescanUserSkillBaseAsync(baseId, cancellationToken);

    public Task<RemoveUserSkillBaseResultDto> RemoveUserSkillBaseAsync(string baseId, CancellationToken cancellationToken = default)
        => _skillGalleryAppService.RemoveUserSkillBaseAsync(baseId, cancellationToken);

    public Task<UserSkillBaseResultDto> SetUserSkillBaseExcludedFoldersAsync(
        SetUserSkillBaseExcludedFoldersRequestDto input,
        CancellationToken cancellationToken = default)
        => _skillGalleryAppService.SetUserSkillBaseExcludedFoldersAsync(input, cancellationToken);

    public Task<SetUserSkillEnabledResultDto> SetUserSkillEnabledAsync(
        SetUserSkillEnabledRequestDto input,
        CancellationToken cancellationToken = default)
        => _skillGalleryAppService.SetUserSkillEnabledAsync(input, cancellationToken);

    public async Task<UninstallLocalSkillResultDto> UninstallLocalSkillAsync(
        UninstallLocalSkillRequestDto input,
        CancellationToken cancellationToken = default)
    {
        // The adapter gets the skill name as given, while the response reports it trimmed. A blank
        // diagnostic becomes null, so clients see either text or nothing.
        var result = await _localSkillCommandAdapter.UninstallGlobalSkillAsync(input.SkillName, cancellationToken);
        return new UninstallLocalSkillResultDto
        {
            SkillName = input.SkillName.Trim(),
            Status = result.Succeeded ? HeroAgentCliInstallStatus.Succeeded : HeroAgentCliInstallStatus.Failed,
            UserMessage = result.Succeeded
                ? "The skill was removed."
                : "The skill could not be removed. Review the diagnostics and try again.",
            DiagnosticMessage = string.IsNullOrWhiteSpace(result.DiagnosticMessage) ? null : result.DiagnosticMessage.Trim()
        };
    }

    /// <summary>
    /// A query is searched in every catalogue source; without one, the configured seed searches and seed queries
    /// are run. A skill found by several searches is listed once. An unreachable gallery is reported in the
    /// repository discovery instead of failing the call.
    /// </summary>
    public async Task<SkillGalleryResponseDto> GetSkillGalleryAsync(string? query, CancellationToken cancellationToken = default)
    {
        var options = _options.Value;
        var requestedQuery = string.IsNullOrWhiteSpace(query) ? null : query.Trim();
        // With a query, exactly one search runs, with an empty source list. Without one, each seed
        // search runs first with its own allowed sources, then each seed query with an empty list.
        // The list is materialized once, so the order used below is fixed.
        IEnumerable<(string Query, IReadOnlyCollection<string> Sources)> searches = requestedQuery is not null
            ? [(requestedQuery, (IReadOnlyCollection<string>)[])]
            : options.SeedSearches.Select(search => (search.Query, (IReadOnlyCollection<string>)search.AllowedSources))
                .Concat(options.SeedQueries.Select(seedQuery => (seedQuery, (IReadOnlyCollection<string>)[])))
                .ToList();

        var skills = new List<ClawHubSkill>();
        try
        {
            // Searches run one after another. A failure of the caught kinds in any of them drops
            // the results already gathered and returns a failed discovery with no items.
            foreach (var (searchQuery, sources) in searches)
            {
                skills.AddRange(await _galleryClient.SearchAsync(searchQuery, sources, options.LimitPerQuery, cancellationToken));
            }
        }
        catch (Exception exception) when (exception is HttpRequestException or InvalidOperationException
                                              || (exception is TaskCanceledException && !cancellationToken.IsCancellationRequested))
        {
            // A cancelled task counts as an unreachable gallery only when the caller's token was
            // not cancelled, such as a client timeout. A cancellation by the caller is not caught
            // and propagates.
            return new SkillGalleryResponseDto
            {
                GeneratedAtUtc = DateTime.UtcNow,
                RepositoryDiscovery = new SkillGalleryRepositoryDiscoveryDto
                {
                    Outcome = "failed",
                    RequestedQuery = requestedQuery,
                    ErrorCode = "gallery-unavailable",
                    Message = exception.Message
                }
            };
        }

        // One registry snapshot is read after all searches and used for every item, so all items
        // are judged against the same version of the rules. It is read even when nothing was
        // found.
        var snapshot = await TrustedProviders.GetSnapshotAsync();
        // Duplicates are matched on lowercased source and lowercased gallery id, and the first
        // copy is kept, so seed searches win over seed queries. For example, "Owner/Repo/x" from
        // "GitHub" and "owner/repo/x" from "github" become one item.
        var items = skills
            .DistinctBy(skill => (skill.Source.ToLowerInvariant(), GalleryId(skill).ToLowerInvariant()))
            .Select(skill =>
            {
                // Trust is resolved from the snapshot by gallery id. A non-null result marks the
                // item trusted and becomes its trust summary.
                var trust = TrustedSkillProviderResolutionHelper.Resolve(snapshot, GalleryId(skill));
                // The name falls back to the slug when the gallery gives a blank one.
                return new SkillGallerySkillDto
                {
                    Id = GalleryId(skill),
                    Name = string.IsNullOrWhiteSpace(skill.Name) ? skill.Slug : skill.Name,
                    Source = skill.Source,
                    Installs = skill.Installs,
                    IsTrustedSource = trust is not null,
                    TrustedProvider = ToTrustSummary(trust)
                };
            })
            .ToList();
        // The outcome only tells whether any item survived deduplication. With no query and no
        // seeds configured, nothing is searched and the outcome is "no-skills-found".
        return new SkillGalleryResponseDto
        {
            Items = items,
            GeneratedAtUtc = DateTime.UtcNow,
            RepositoryDiscovery = new SkillGalleryRepositoryDiscoveryDto
            {
                Outcome = items.Count > 0 ? "skills-found" : "no-skills-found",
                RequestedQuery = requestedQuery
            }
        };
    }

    /// <summary>
    /// The install context, with the description the gallery gives for the skill and the repository named by the
    /// id ("owner/repo" or "owner/repo/slug").
    /// </summary>
    public async Task<SkillGalleryDetailDto> GetSkillGalleryDetailAsync(
        string? id,
        string? source,
        CancellationToken cancellationToken = default)
    {
        // The install context is built first: its trimmed id, slug and resolved source drive the
        // description lookup and the repository split below.
        var context = await GetSkillGalleryInstallContextAsync(id, source, cancellationToken);
        // For "owner/repo/slug" this gives RepositoryName "repo" and RepositoryFullName
        // "owner/repo". A single-segment id leaves both null.
        var segments = context.Id.Split('/');
        string? description = null;
        try
        {
            // Searches by slug within the context's source only, using the client's default limit.
            // It takes the result whose gallery id equals the context id ignoring case. A gallery
            // failure of the caught kinds leaves the description null rather than failing the
            // whole detail.
            description = (await _galleryClient.SearchAsync(context.SkillSlug, [context.Source], cancellationToken: cancellationToken))
                .FirstOrDefault(skill => string.Equals(GalleryId(skill), context.Id, StringComparison.OrdinalIgnoreCase))?.Description;
        }
        catch (Exception exception) when (exception is HttpRequestException or InvalidOperationException
                                              || (exception is TaskCanceledException && !cancellationToken.IsCancellationRequested))
        {
        }

        return new SkillGalleryDetailDto
        {
            Id = context.Id,
            Source = context.Source,
            SkillSlug = context.SkillSlug,
            Description = description,
            RepositoryName = segments.Length >= 2 ? segments[1] : null,
            RepositoryFullName = segments.Length >= 2 ? segments[0] + "/" + segments[1] : null,
            IsInstallable = context.IsInstallable,
            IsTrustedSource = context.IsTrustedSource,
            TrustedProvider = context.TrustedProvider,
            InstallReference = context.InstallReference,
            InstallCommandPreview = context.InstallCommandPreview,
            InstallVersion = context.InstallVersion,
            InstallHint = context.InstallHint
        };
    }

    /// <summary>
    /// The skill slug is the last segment of the id. A skill the installer cannot take is not installable, and the
    /// reason is its install hint.
    /// </summary>
    public async Task<SkillGalleryInstallContextDto> GetSkillGalleryInstallContextAsync(
        string? id,
        string? source,
        CancellationToken cancellationToken = default)
    {
        // Whitespace is trimmed before slashes, so " /owner/repo/x/ " becomes "owner/repo/x" with
        // slug "x". A null or blank id gives an empty id and an empty slug.
        var trimmedId = id?.Trim().Trim('/') ?? string.Empty;
        var skillSlug = trimmedId.Split('/')[^1];
        // The normalizer gets the trimmed id and slug but the source untrimmed, with null passed
        // as empty.
        var normalization = _referenceNormalizer.Normalize(trimmedId, source ?? string.Empty, skillSlug);
        // Unlike the gallery listing, trust here is resolved by the grain itself against the
        // trimmed id, not from a snapshot.
        var trust = await TrustedProviders.ResolveAsync(trimmedId);
        var request = normalization.Request;
        // The source prefers the one the normalizer settled on, then the caller's trimmed source,
        // then empty. The normalizer's user message is passed on as the hint whether or not the
        // skill is installable.
        return new SkillGalleryInstallContextDto
        {
            Id = trimmedId,
            Source = request?.Source ?? source?.Trim() ?? string.Empty,
            SkillSlug = skillSlug,
            IsInstallable = normalization.IsSupported && request is not null,
            IsTrustedSource = trust is not null,
            TrustedProvider = ToTrustSummary(trust),
            InstallReference = request?.InstallReference,
            InstallCommandPreview = request?.CommandPreview,
            InstallVersion = request?.Version,
            InstallHint = normalization.UserMessage
        };
    }

    public async Task<TrustedSkillProviderListResponseDto> GetTrustedSkillProvidersAsync(CancellationToken cancellationToken = default)
        => ToListResponse(await TrustedProviders.GetSnapshotAsync());

    /// <summary>
    /// Match types are the rule type names ("exact", "prefix", "ownerPrefix"), in any case; the grain refuses an
    /// entry without id, display name or usable rule.
    /// </summary>
    public async Task<TrustedSkillProviderListResponseDto> UpsertTrustedSkillProviderAsync(
        UpsertTrustedSkillProviderRequestDto input,
        CancellationToken cancellationToken = default)
    {
        // The rule list is materialized inside the initializer, so an unknown match type throws
        // before the grain is called and nothing is stored. A null badge label is stored as empty.
        var entry = new TrustedSkillProviderEntryState
        {
            ProviderId = input.ProviderId,
            DisplayName = input.DisplayName,
            BadgeLabel = input.BadgeLabel ?? string.Empty,
            IsEnabled = input.IsEnabled,
            SortOrder = input.SortOrder,
            MatchRules = input.MatchRules.Select(rule => new TrustedSkillProviderMatchRuleState
            {
                MatchType = Enum.TryParse<TrustedSkillProviderMatchRuleType>(rule.MatchType?.Trim(), ignoreCase: true, out var matchType)
                    ? matchType
                    : throw new ArgumentException($"Unknown match type '{rule.MatchType}'.", nameof(input)),
                Value = rule.Value
            }).ToList()
        };
        // Answers with the whole registry as the grain reports it after the upsert, not only the
        // changed entry.
        return ToListResponse(await TrustedProviders.UpsertAsync(entry));
    }

    /// <summary>
    /// Delete and reset likewise answer with the snapshot the grain returns after the change.
    /// </summary>
    public async Task<TrustedSkillProviderListResponseDto> DeleteTrustedSkillProviderAsync(
        DeleteTrustedSkillProviderRequestDto input,
        CancellationToken cancellationToken = default)
        => ToListResponse(await TrustedProviders.DeleteAsync(input.ProviderId));

    public async Task<TrustedSkillProviderListResponseDto> ResetTrustedSkillProvidersAsync(CancellationToken cancellationToken = default)
        => ToListResponse(await TrustedProviders.ResetToDefaultsAsync());

    /// <summary>
    /// Both install calls go to the install service unchanged. This one returns a single result,
    /// and the next one returns the install's events as a stream.
    /// </summary>
    public Task<InstallSkillResultDto> InstallSkillAsync(InstallSkillRequestDto input, CancellationToken cancellationToken = default)
        => _skillInstallService.InstallAsync(input, cancellationToken);

    public IAsyncEnumerable<InstallSkillStreamEventDto> StreamInstallSkillAsync(
        InstallSkillRequestDto input,
        CancellationToken cancellationToken = default)
        => _skillInstallService.InstallStreamAsync(input, cancellationToken);

    /// <summary>The gallery's id of the skill; a skill listed without one goes by its slug.</summary>
    private static string GalleryId(ClawHubSkill skill)
        => string.IsNullOrWhiteSpace(skill.Id) ? skill.Slug : skill.Id.Trim().Trim('/');

    /// <summary>
    /// Lowercases only the first letter of the enum name, so OwnerPrefix becomes "ownerPrefix", a
    /// spelling the upsert's case-insensitive parse accepts back.
    /// </summary>
    private static string MatchTypeName(TrustedSkillProviderMatchRuleType matchType)
        => char.ToLowerInvariant(matchType.ToString()[0]) + matchType.ToString()[1..];

    /// <summary>
    /// A null resolution maps to a null summary, matching the false trusted flag set beside it.
    /// </summary>
    private static TrustedSkillProviderTrustSummaryDto? ToTrustSummary(TrustedSkillProviderResolutionSnapshot? trust)
        => trust is null
            ? null
            : new TrustedSkillProviderTrustSummaryDto
            {
                ProviderId = trust.ProviderId,
                DisplayName = trust.DisplayName,
                BadgeLabel = trust.BadgeLabel,
                MatchedRuleType = MatchTypeName(trust.MatchedRuleType),
                MatchedRuleValue = trust.MatchedRuleValue,
                IsPreset = trust.IsPreset
            };

    /// <summary>
    /// Entries keep the snapshot's order. RuleCount and SourceExamples both come from the match
    /// rules, the examples being each rule's value in rule order.
    /// </summary>
    private static TrustedSkillProviderListResponseDto ToListResponse(TrustedSkillProviderSnapshot snapshot)
        => new()
        {
            GeneratedAtUtc = DateTime.UtcNow,
            Version = snapshot.Version,
            Items = snapshot.Entries.Select(entry => new TrustedSkillProviderDto
            {
                ProviderId = entry.ProviderId,
                DisplayName = entry.DisplayName,
                BadgeLabel = entry.BadgeLabel,
                IsPreset = entry.IsPreset,
                IsEnabled = entry.IsEnabled,
                SortOrder = entry.SortOrder,
                RuleCount = entry.MatchRules.Count,
                SourceExamples = entry.MatchRules.Select(rule => rule.Value).ToList(),
                MatchRules = entry.MatchRules.Select(rule => new TrustedSkillProviderMatchRuleDto
                {
                    MatchType = MatchTypeName(rule.MatchType),
                    Value = rule.Value
                }).ToList()
            }).ToList()
        };
}
