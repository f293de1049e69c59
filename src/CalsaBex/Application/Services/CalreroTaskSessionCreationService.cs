/*
 * Prepares and checks the inputs for creating task sessions. It normalizes request values such as
 * the target branch mode, repository paths, research URLs and vault id lists. It also resolves a
 * hero chosen by GUID and checks that its provider can run, parses the auto-compose runtime
 * context JSON, and builds commit trailers and co-author prompt context. Most helpers are static
 * and return null or a failure result instead of throwing, so callers can branch on the outcome.
 * Services that may be absent (the hero provider resolver and the DLC access service) are looked
 * up from the root service provider at call time rather than injected.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Prompts;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.SignalR;
using CalsaBex.Web.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Orleans;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public sealed partial class CalreroTaskSessionCreationService : ICalreroTaskSessionCreationService, ITransientDependency
{
    private const string ChatBindingMetadataKey = "chatBinding";
    private const string ChatHeroIdMetadataKey = "heroId";
    private readonly IGitService _gitService;
    private readonly IDefaultGitProfileResolver _defaultGitProfileResolver;
    private readonly IGrainFactory _grainFactory;
    private readonly IHeroAppService _heroAppService;
    private readonly IHeroReferenceResolver _heroReferenceResolver;
    private readonly IHeroRepository _heroRepository;
    private readonly IImagesDomainService _imagesDomainService;
    private readonly ILogger<CalreroTaskSessionCreationService> _logger;
    private readonly IMessageService _messageService;
    private readonly IMonoSpecsService _monoSpecsService;
    private readonly IPresetTaskCatalogProvider _presetTaskCatalogProvider;
    private readonly IPresetTaskRequirementCheckService _presetTaskRequirementCheckService;
    private readonly IProjectRepository _projectRepository;
    private readonly IPromptProvider _promptProvider;
    private readonly IRootServiceProvider _rootServiceProvider;
    private readonly SelectAllRepositoryResolver _selectAllRepositoryResolver;
    private readonly ISessionAppService _sessionAppService;
    private readonly ISessionRepository _sessionRepository;
    private readonly IVaultLookup _vaultLookup;
    /// <summary>
    /// Marks the main repository; IsMainRepositoryPath compares against it exactly and ordinally,
    /// so "./" or " . " do not count as the main repository.
    /// </summary>
    private const string MainRepositoryPath = ".";
    private const string ResearchInvestigationPromptPrefix = "research-investigation.";
    private const string ResearchInvestigationPresetTaskId = "research-investigation";
    private const string NormalSessionPresetTaskId = "normal-session";
    private const string CodeRefVaultType = "coderef";
    private const string VaultAccessRead = "read";
    private const string VaultAccessWrite = "write";
    /// <summary>
    /// The value "default" is also the co-author mode that AddCoAuthoredByPromptContext tests
    /// against, through GitProfileSourceDefault.
    /// </summary>
    private const string NoDefaultGitProfileCode = "no-default-git-profile";
    private const string GitProfileSourceRequest = "request";
    private const string GitProfileSourceDefault = "default";
    /// <summary>
    /// The only three values NormalizeTargetBranchMode can return besides null;
    /// ResolvePullRebaseBeforePush enables rebase only for the "current" mode.
    /// </summary>
    private const string AutoComposeTargetBranchModeCurrent = "current";
    private const string AutoComposeTargetBranchModeNewCustom = "new-custom";
    private const string AutoComposeTargetBranchModeAiGeneratedNew = "ai-generated-new";

    public CalreroTaskSessionCreationService(
        IGitService gitService,
        IGrainFactory grainFactory,
        IHeroAppService heroAppService,
        IHeroRepository heroRepository,
        IImagesDomainService imagesDomainService,
        ILogger<CalreroTaskSessionCreationService> logger,
        IMessageService messageService,
        IMonoSpecsService monoSpecsService,
        IPresetTaskCatalogProvider presetTaskCatalogProvider,
        IPresetTaskRequirementCheckService presetTaskRequirementCheckService,
        IProjectRepository projectRepository,
        IPromptProvider promptProvider,
        IRootServiceProvider rootServiceProvider,
        SelectAllRepositoryResolver selectAllRepositoryResolver,
        ISessionAppService sessionAppService,
        ISessionRepository sessionRepository,
        IVaultLookup vaultLookup,
        IDefaultGitProfileResolver defaultGitProfileResolver,
        IHeroReferenceResolver? heroReferenceResolver = null)
    {
        _defaultGitProfileResolver = defaultGitProfileResolver;
        _gitService = gitService;
        _grainFactory = grainFactory;
        _heroAppService = heroAppService;
        _heroRepository = heroRepository;
        _imagesDomainService = imagesDomainService;
        _logger = logger;
        _messageService = messageService;
        _monoSpecsService = monoSpecsService;
        _presetTaskCatalogProvider = presetTaskCatalogProvider;
        _presetTaskRequirementCheckService = presetTaskRequirementCheckService;
        _projectRepository = projectRepository;
        _promptProvider = promptProvider;
        _rootServiceProvider = rootServiceProvider;
        _selectAllRepositoryResolver = selectAllRepositoryResolver;
        _sessionAppService = sessionAppService;
        _sessionRepository = sessionRepository;
        _vaultLookup = vaultLookup;
        // The hero reference resolver is optional at construction; when none is supplied, one is
        // built over the same hero repository that was injected above.
        _heroReferenceResolver = heroReferenceResolver ?? new HeroReferenceResolver(heroRepository);
    }

    /// <summary>
    /// Writes a timeline event saying an auto-compose commit was generated for the session. Every
    /// exception is caught and logged, so a failure to record the event never reaches the caller.
    /// </summary>
    private async Task TryRecordAutoComposeCommitAchievementAsync(
        SessionCreationResult createdSession,
        string promptId,
        string scriptKey,
        string repositoryPath,
        string workingDirectory)
    {
        try
        {
            var occurredAtUtc = DateTime.UtcNow;
            var sessionId = createdSession.SessionId.Value;
            // The "D" format gives the hyphenated 32-digit GUID form, for example
            // 00000000-0000-0000-0000-000000000000 in shape.
            var projectId = createdSession.ProjectId.Value.ToString("D");
            // The key depends only on the session id, so every call for the same session produces
            // the same key, and it is passed both as the event key and again in a later argument.
            var eventKey = $"auto-compose-commit-created:{sessionId}";
            var achievementEvent = CalsaBex.DomainServices.SystemHistoryFactory.CreateTimelineEvent(
                "session",
                sessionId,
                "git.ai-commit.generated",
                eventKey,
                new Dictionary<string, object?>
                {
                    ["promptId"] = promptId,
                    ["calreroTaskScriptKey"] = scriptKey,
                    ["repositoryPath"] = repositoryPath,
                    ["workingDirectory"] = workingDirectory,
                    ["source"] = "hagitask-auto-compose-commit"
                },
                occurredAtUtc,
                projectId,
                sessionId,
                "sessions-controller-hagitask",
                null,
                eventKey,
                null);

            // A grain reference is fetched separately for Record and for Flush; the flush follows
            // straight after this single event is recorded.
            await _grainFactory.GetHistoricalTimelineGrain().RecordAsync(achievementEvent);
            await _grainFactory.GetHistoricalTimelineGrain().FlushAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to record auto compose commit achievement event for session {SessionId}",
                createdSession.SessionId.Value);
        }
    }

    /// <summary>
    /// The DLC access service is resolved from the root provider on each call; GetRequiredService
    /// throws if it is not registered, and that exception is not caught here.
    /// </summary>
    private async Task<DlcAccessStateSnapshot> GetTurboEngineAccessStateAsync(CancellationToken cancellationToken)
    {
        var dlcFeatureAccessService = _rootServiceProvider.GetRequiredService<CalsaBex.Web.Dlc.IDlcFeatureAccessService>();
        return await dlcFeatureAccessService.GetAccessStateAsync("pcode.turbo-engine", cancellationToken);
    }

    /// <summary>
    /// The prefix includes the trailing dot and is matched case-insensitively, so
    /// "Research-Investigation.deep" matches but the bare "research-investigation" does not.
    /// </summary>
    private static bool IsResearchInvestigationPrompt(string promptId)
    {
        return promptId.StartsWith(ResearchInvestigationPromptPrefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Produces one of three outcomes. When the id is blank or not a GUID, the result is "not a
    /// GUID override" with no error, so the caller can treat the value another way. When it is a
    /// GUID, the hero must pass three checks in order: it exists and is enabled, its executor type
    /// is not compatibility-only, and its provider resolves. The first check that fails returns an
    /// error, and success returns the trimmed id, executor type and hero name.
    /// </summary>
    private async Task<CalreroTaskManualHeroOverrideResolution> ResolveCalreroTaskManualHeroOverrideAsync(
        string? heroId,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(heroId))
        {
            return new CalreroTaskManualHeroOverrideResolution(
                IsGuidHeroOverride: false,
                Error: null,
                HeroId: null,
                ExecutorType: null,
                HeroName: null);
        }

        var requestedHeroId = heroId.Trim();
        // The empty GUID is rejected like any non-GUID text, so
        // "00000000-0000-0000-0000-000000000000" falls back to the no-override result instead of a
        // lookup.
        if (!Guid.TryParse(requestedHeroId, out var parsedHeroId) || parsedHeroId == Guid.Empty)
        {
            return new CalreroTaskManualHeroOverrideResolution(
                IsGuidHeroOverride: false,
                Error: null,
                HeroId: null,
                ExecutorType: null,
                HeroName: null);
        }

        var hero = await _heroRepository.FindAsync(
            HeroId.From(parsedHeroId),
            includeDetails: true,
            cancellationToken: cancellationToken);

        if (hero is null || !hero.IsEnabled)
        {
            return new CalreroTaskManualHeroOverrideResolution(
                IsGuidHeroOverride: true,
                Error: $"Selected hero '{requestedHeroId}' is unavailable.",
                HeroId: null,
                ExecutorType: null,
                HeroName: null);
        }

        if (hero.ExecutorType.IsCompatibilityOnlyProviderType())
        {
            return new CalreroTaskManualHeroOverrideResolution(
                IsGuidHeroOverride: true,
                Error: $"Selected hero '{requestedHeroId}' uses a provider that is no longer supported.",
                HeroId: null,
                ExecutorType: null,
                HeroName: null);
        }

        // The preflight is given the trimmed string id rather than the parsed GUID.
        var providerResolvable = await IsCalreroTaskHeroProviderExecutableAsync(
            requestedHeroId,
            cancellationToken);
        if (!providerResolvable)
        {
            return new CalreroTaskManualHeroOverrideResolution(
                IsGuidHeroOverride: true,
                Error: $"Selected hero '{requestedHeroId}' cannot execute with its current provider configuration.",
                HeroId: null,
                ExecutorType: null,
                HeroName: null);
        }

        return new CalreroTaskManualHeroOverrideResolution(
            IsGuidHeroOverride: true,
            Error: null,
            HeroId: requestedHeroId,
            ExecutorType: hero.ExecutorType,
            HeroName: hero.Name);
    }

    /// <summary>
    /// Reports whether the hero's provider can be obtained. If no IHeroProviderResolver is
    /// registered, the check is skipped and the method returns true. A null provider or any
    /// exception from the resolver returns false and is logged only at Information level.
    /// </summary>
    private async Task<bool> IsCalreroTaskHeroProviderExecutableAsync(
        string heroId,
        CancellationToken cancellationToken = default)
    {
        var heroProviderResolver = _rootServiceProvider.GetService(typeof(IHeroProviderResolver)) as IHeroProviderResolver;
        if (heroProviderResolver is null)
        {
            _logger.LogInformation(
                "Skipping CalreroTask hero provider preflight for hero {HeroId} because IHeroProviderResolver is unavailable.",
                heroId);
            return true;
        }

        try
        {
            var provider = await heroProviderResolver.GetProviderAsync(heroId, cancellationToken);
            if (provider is null)
            {
                // Turning a null provider into an exception routes both failure cases through the
                // same catch block and log message.
                throw new InvalidOperationException($"Hero provider '{heroId}' is not available.");
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogInformation(
                ex,
                "CalreroTask hero {HeroId} cannot execute because its provider is unavailable.",
                heroId);
            return false;
        }
    }

    /// <summary>
    /// Parses the runtime context JSON with case-insensitive property names. It returns null for
    /// blank input, malformed JSON, or a payload that has no GitProfile, so callers only ever see a
    /// context that carries a profile.
    /// </summary>
    private static AutoComposeRuntimeContextMessage? TryParseAutoComposeRuntimeContext(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return null;
        }

        try
        {
            var parsed = JsonSerializer.Deserialize<AutoComposeRuntimeContextMessage>(
                message,
                new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

            if (parsed?.GitProfile is null)
            {
                return null;
            }

            // Null profile fields become empty strings, while the co-author name and email below
            // stay null. Later checks therefore test the profile fields for emptiness and the
            // co-author fields for null.
            parsed.GitProfile.Id = parsed.GitProfile.Id?.Trim() ?? string.Empty;
            parsed.GitProfile.Name = parsed.GitProfile.Name?.Trim() ?? string.Empty;
            parsed.GitProfile.Email = parsed.GitProfile.Email?.Trim() ?? string.Empty;

            if (parsed.CoAuthoredBy is not null)
            {
                parsed.CoAuthoredBy.Mode = parsed.CoAuthoredBy.Mode?.Trim() ?? string.Empty;
                parsed.CoAuthoredBy.Name = parsed.CoAuthoredBy.Name?.Trim();
                parsed.CoAuthoredBy.Email = parsed.CoAuthoredBy.Email?.Trim();
            }

            return parsed;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The context's SignedOffBy.Enabled wins when it has a value; a missing context, a missing
    /// SignedOffBy or a null Enabled falls back to defaultValue.
    /// </summary>
    private static bool ResolveSignedOffByEnabled(
        AutoComposeRuntimeContextMessage? runtimeContext,
        bool defaultValue)
    {
        return runtimeContext?.SignedOffBy?.Enabled ?? defaultValue;
    }

    /// <summary>
    /// Pull-rebase applies only when pushing. The request's explicit value takes precedence over
    /// the runtime context, which takes precedence over false, and even an enabled setting counts
    /// only in "current" branch mode. For example, a request value of null, a context value of true
    /// and mode "new-custom" give false, while the same inputs with mode "current" give true.
    /// </summary>
    private static bool ResolvePullRebaseBeforePush(
        CreateCalreroTaskSessionRequest request,
        AutoComposeRuntimeContextMessage? runtimeContext,
        string? normalizedTargetBranchMode)
    {
        if (!request.NeedPush)
        {
            return false;
        }

        var configuredBySession = request.PullRebaseBeforePush ?? runtimeContext?.PullRebaseBeforePush?.Enabled ?? false;
        return configuredBySession && string.Equals(normalizedTargetBranchMode, AutoComposeTargetBranchModeCurrent, StringComparison.Ordinal);
    }

    /// <summary>
    /// Blank input defaults to "current". Other input is trimmed and lower-cased before matching,
    /// so " New-Custom " becomes "new-custom". Unknown text returns null, which callers can treat
    /// as an invalid mode.
    /// </summary>
    private static string? NormalizeTargetBranchMode(string? targetBranchMode)
    {
        if (string.IsNullOrWhiteSpace(targetBranchMode))
        {
            return AutoComposeTargetBranchModeCurrent;
        }

        return targetBranchMode.Trim().ToLowerInvariant() switch
        {
            AutoComposeTargetBranchModeCurrent => AutoComposeTargetBranchModeCurrent,
            AutoComposeTargetBranchModeNewCustom => AutoComposeTargetBranchModeNewCustom,
            AutoComposeTargetBranchModeAiGeneratedNew => AutoComposeTargetBranchModeAiGeneratedNew,
            _ => null
        };
    }

    /// <summary>
    /// Blank paths become null and others are trimmed; the text is not otherwise validated or
    /// resolved against the file system.
    /// </summary>
    private static string? NormalizeRepositoryPath(string? repositoryPath)
    {
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            return null;
        }

        return repositoryPath.Trim();
    }

    private static string? NormalizeOptionalText(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return value.Trim();
    }

    /// <summary>
    /// The three mode flags are always written, even when the mode matches none of them. The name,
    /// email, trailer and source keys are added only when the resolution carries a signature, so
    /// templates must allow those keys to be missing.
    /// </summary>
    private static void AddCoAuthoredByPromptContext(
        Dictionary<string, object?> promptContext,
        CoAuthorInjector.CoAuthorResolution resolution)
    {
        promptContext["coAuthoredByMode"] = resolution.Mode;
        promptContext["coAuthoredByIsDefault"] = string.Equals(resolution.Mode, GitProfileSourceDefault, StringComparison.Ordinal);
        promptContext["coAuthoredByIsCustom"] = string.Equals(resolution.Mode, "custom", StringComparison.Ordinal);
        promptContext["coAuthoredByIsNone"] = string.Equals(resolution.Mode, "none", StringComparison.Ordinal);
        if (resolution.Signature is null)
        {
            return;
        }

        promptContext["coAuthoredByName"] = resolution.Signature.Name;
        promptContext["coAuthoredByEmail"] = resolution.Signature.Email;
        promptContext["coAuthoredByTrailer"] = resolution.Signature.Trailer;
        promptContext["coAuthoredBySource"] = resolution.Signature.Source;
    }

    /// <summary>
    /// Puts the co-author trailer first and the Signed-off-by line second, joined by a single LF.
    /// When neither is present it returns null rather than an empty string; with only a sign-off
    /// profile, the result is one line of the form "Signed-off-by: Name &lt;email&gt;".
    /// </summary>
    internal static string? BuildCommitTrailerBlock(
        CoAuthorInjector.CoAuthorResolution? coAuthorResolution,
        AutoComposeGitProfileContext? signOffProfile)
    {
        List<string> trailers = new(2);
        if (coAuthorResolution?.Signature is not null)
        {
            trailers.Add(coAuthorResolution.Signature.Trailer);
        }

        if (signOffProfile is not null)
        {
            trailers.Add($"Signed-off-by: {signOffProfile.Name} <{signOffProfile.Email}>");
        }

        return trailers.Count == 0 ? null : string.Join('\n', trailers);
    }

    /// <summary>
    /// A requested preference is built only when overrides are allowed and the context carries a
    /// CoAuthoredBy block. Otherwise null is passed and the git service decides the preference from
    /// the repository path alone.
    /// </summary>
    private Task<CoAuthorInjector.CoAuthorResolution> ResolveCoAuthoredByPreferenceAsync(
        string repositoryPath,
        AutoComposeRuntimeContextMessage? runtimeContext,
        bool allowRequestedOverride)
    {
        CoAuthorInjector.CoAuthorPreference? requestedPreference = null;
        if (allowRequestedOverride && runtimeContext?.CoAuthoredBy is not null)
        {
            requestedPreference = new CoAuthorInjector.CoAuthorPreference(
                Mode: CoAuthorInjector.NormalizeMode(runtimeContext.CoAuthoredBy.Mode),
                Name: NormalizeOptionalText(runtimeContext.CoAuthoredBy.Name),
                Email: NormalizeOptionalText(runtimeContext.CoAuthoredBy.Email));
        }

        return _gitService.ResolveCoAuthorPreferenceAsync(repositoryPath, requestedPreference);
    }

    /// <summary>
    /// Trims, drops blanks and removes duplicates case-sensitively, keeping first-seen order. For
    /// example, ["a", " a ", "A"] yields ["a", "A"]. An input with no usable entries returns null,
    /// just as a null input does.
    /// </summary>
    private static List<string>? NormalizeResearchRepositoryUrls(IEnumerable<string>? repositoryUrls)
    {
        if (repositoryUrls == null)
        {
            return null;
        }

        var normalized = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var repositoryUrl in repositoryUrls)
        {
            var trimmed = NormalizeOptionalText(repositoryUrl);
            if (trimmed == null || !seen.Add(trimmed))
            {
                continue;
            }

            normalized.Add(trimmed);
        }

        return normalized.Count == 0 ? null : normalized;
    }

    /// <summary>
    /// Works like the URL normalizer, but duplicates are compared case-insensitively, so ["v1", "V1
    /// ", ""] yields ["v1"], keeping the spelling seen first.
    /// </summary>
    private static List<string>? NormalizeVaultIdList(IEnumerable<string>? vaultIds)
    {
        if (vaultIds == null)
        {
            return null;
        }

        var normalized = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var vaultId in vaultIds)
        {
            var trimmed = NormalizeOptionalText(vaultId);
            if (trimmed == null || !seen.Add(trimmed))
            {
                continue;
            }

            normalized.Add(trimmed);
        }

        return normalized.Count == 0 ? null : normalized;
    }

    private static List<string>? NormalizeDistinctStringList(IEnumerable<string>? values)
    {
        if (values == null)
        {
            return null;
        }

        var normalized = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var value in values)
        {
            var trimmed = NormalizeOptionalText(value);
            if (trimmed == null || !seen.Add(trimmed))
            {
                continue;
            }

            normalized.Add(trimmed);
        }

        return normalized.Count == 0 ? null : normalized;
    }

    private static List<string> CollectInvalidResearchRepositoryUrls(IEnumerable<string>? repositoryUrls)
    {
        if (repositoryUrls == null)
        {
            return new List<string>();
        }

        return repositoryUrls
            .Where(url => !Uri.TryCreate(url, UriKind.Absolute, out var parsed)
                || (parsed.Scheme != Uri.UriSchemeHttp && parsed.Scheme != Uri.UriSchemeHttps))
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Trims the type and compares it case-insensitively, so " CodeRef " counts as the code
    /// reference vault type.
    /// </summary>
    private static bool IsCodeRefVaultType(string? vaultType)
    {
        return string.Equals(vaultType?.Trim(), CodeRefVaultType, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// An explicit "vault" (trimmed, any case) or any non-blank vault id selects "vault", and
    /// everything else is "repository". For example, targetType "repository" with vaultId "v1"
    /// still gives "vault".
    /// </summary>
    private static string NormalizeTargetType(string? targetType, string? vaultId)
    {
        if (!string.IsNullOrWhiteSpace(targetType) &&
            string.Equals(targetType.Trim().ToLowerInvariant(), "vault", StringComparison.Ordinal))
        {
            return "vault";
        }

        if (!string.IsNullOrWhiteSpace(vaultId))
        {
            return "vault";
        }

        return "repository";
    }

    private static bool IsMainRepositoryPath(string repositoryPath)
    {
        return string.Equals(repositoryPath, MainRepositoryPath, StringComparison.Ordinal);
    }

    /// <summary>
    /// Builds a failed result whose metadata always contains "error". Each optional value is added
    /// only when it is non-blank, or for lists when non-empty, so consumers must treat every other
    /// key as optional.
    /// </summary>
    private CalreroTaskSessionCreationResult BuildCalreroTaskFailure(
        string error,
        string? repositoryPath = null,
        string? workingDirectory = null,
        string? scriptKey = null,
        string? rejectedPrecondition = null,
        string? currentBranch = null,
        string? targetType = null,
        string? vaultId = null,
        string? outputVaultId = null,
        string? referenceVaultId = null,
        string? targetProjectId = null,
        IReadOnlyList<string>? referenceVaultIds = null,
        IReadOnlyList<PresetTaskPluginDiagnostic>? presetTaskDiagnostics = null,
        IReadOnlyList<PresetTaskRequirementCheckItem>? failedRequirements = null)
    {
        var metadata = new Dictionary<string, object?>
        {
            ["error"] = error
        };

        if (!string.IsNullOrWhiteSpace(repositoryPath))
        {
            metadata["repositoryPath"] = repositoryPath;
        }

        if (!string.IsNullOrWhiteSpace(workingDirectory))
        {
            metadata["workingDirectory"] = workingDirectory;
        }

        if (!string.IsNullOrWhiteSpace(scriptKey))
        {
            metadata["scriptKey"] = scriptKey;
        }

        if (!string.IsNullOrWhiteSpace(rejectedPrecondition))
        {
            metadata["rejectedPrecondition"] = rejectedPrecondition;
        }

        if (!string.IsNullOrWhiteSpace(currentBranch))
        {
            metadata["currentBranch"] = currentBranch;
        }

        if (!string.IsNullOrWhiteSpace(targetType))
        {
            metadata["targetType"] = targetType;
        }

        if (!string.IsNullOrWhiteSpace(vaultId))
        {
            metadata["vaultId"] = vaultId;
        }

        if (!string.IsNullOrWhiteSpace(outputVaultId))
        {
            metadata["outputVaultId"] = outputVaultId;
        }

        if (!string.IsNullOrWhiteSpace(referenceVaultId))
        {
            metadata["referenceVaultId"] = referenceVaultId;
        }

        if (!string.IsNullOrWhiteSpace(targetProjectId))
        {
            metadata["targetProjectId"] = targetProjectId;
        }

        if (referenceVaultIds is { Count: > 0 })
        {
            metadata["referenceVaultIds"] = referenceVaultIds;
        }

        if (presetTaskDiagnostics is { Count: > 0 })
        {
            // Diagnostics are flattened into plain dictionaries of code, message and path, so the
            // metadata holds only simple values instead of the diagnostic objects.
            metadata["presetTaskDiagnostics"] = presetTaskDiagnostics
                .Select(diagnostic => new Dictionary<string, object?>
                {
                    ["code"] = diagnostic.Code,
                    ["message"] = diagnostic.Message,
                    ["path"] = diagnostic.Path
                })
                .ToList();
        }

        if (failedRequirements is { Count: > 0 })
        {
            // Each failed requirement becomes a dictionary with its own nested diagnostics list,
            // which holds code and message only; unlike preset diagnostics, there is no path.
            metadata["failedRequirements"] = failedRequirements
                .Select(requirement => new Dictionary<string, object?>
                {
                    ["type"] = requirement.Type,
                    ["name"] = requirement.Name,
                    ["passed"] = requirement.Passed,
                    ["message"] = requirement.Message,
                    ["diagnostics"] = requirement.Diagnostics
                        .Select(diagnostic => new Dictionary<string, object?>
                        {
                            ["code"] = diagnostic.Code,
                            ["message"] = diagnostic.Message
                        })
                        .ToList()
                })
                .ToList();
        }

        return CalreroTaskSessionCreationResult.Failed(metadata);
    }

    /// <summary>
    /// Resolves each reference vault id in order, one lookup at a time. Processing stops at the
    /// first vault that is missing, has a blank physical path or points to a directory that does
    /// not exist. In that case an empty list is returned together with a failure naming that vault;
    /// otherwise the full list is returned with a null failure.
    /// </summary>
    private async Task<(List<ResearchReferenceVaultSummary> ResolvedReferenceVaults, CalreroTaskSessionCreationResult? FailureResult)> TryResolveResearchReferenceVaultsAsync(
        IReadOnlyList<string>? referenceVaultIds,
        IReadOnlyCollection<string>? editableVaultIds,
        string normalizedTargetType,
        string? outputVaultId)
    {
        // A null or empty id list is not an error; it yields an empty list and no failure.
        if (referenceVaultIds is not { Count: > 0 })
        {
            return (new List<ResearchReferenceVaultSummary>(), null);
        }

        var resolvedReferenceVaults = new List<ResearchReferenceVaultSummary>(referenceVaultIds.Count);
        foreach (var referenceVaultId in referenceVaultIds)
        {
            var referenceVault = await _vaultLookup.FindAsync(referenceVaultId);
            if (referenceVault == null)
            {
                return (new List<ResearchReferenceVaultSummary>(), BuildCalreroTaskFailure($"Reference vault '{referenceVaultId}' was not found.", targetType: normalizedTargetType, outputVaultId: outputVaultId, referenceVaultId: referenceVaultId, referenceVaultIds: referenceVaultIds));
            }

            if (string.IsNullOrWhiteSpace(referenceVault.PhysicalPath))
            {
                return (new List<ResearchReferenceVaultSummary>(), BuildCalreroTaskFailure($"Reference vault '{referenceVaultId}' does not have a physical path.", targetType: normalizedTargetType, outputVaultId: outputVaultId, referenceVaultId: referenceVaultId, referenceVaultIds: referenceVaultIds));
            }

            // The physical path is made absolute before the existence check, so both the error
            // message and the summary carry the full path.
            var resolvedPath = Path.GetFullPath(referenceVault.PhysicalPath);
            if (!Directory.Exists(resolvedPath))
            {
                return (new List<ResearchReferenceVaultSummary>(), BuildCalreroTaskFailure($"Research reference vault path does not exist: '{resolvedPath}'", targetType: normalizedTargetType, outputVaultId: outputVaultId, referenceVaultId: referenceVaultId, referenceVaultIds: referenceVaultIds));
            }

            resolvedReferenceVaults.Add(new ResearchReferenceVaultSummary(
                referenceVault.Id,
                referenceVault.Name,
                referenceVault.Type,
                resolvedPath,
                editableVaultIds?.Contains(referenceVaultId, StringComparer.OrdinalIgnoreCase) == true
                    ? VaultAccessWrite
                    : VaultAccessRead));
        }

        return (resolvedReferenceVaults, null);
    }
}
