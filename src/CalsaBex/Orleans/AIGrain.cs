/*
 * Turns application requests into AI calls and parses the replies: bundled proposal title and
 * description optimization, conversation title optimization, Smart Scope suggestions, and health
 * pings. Each request path picks a locale from the request, or from the system configuration grain
 * with zh-CN as the fallback. It then builds a prompt through the prompt provider and wraps it in
 * an AIRequest. A provider is chosen in one of three ways: a hero from the scenario roster grain
 * under the prompt's script key, a hero named by an explicit route, or the AI service default.
 * Image references in a proposal description are found by a generated regex, looked up in one unit
 * of work, and attached only when the stored file exists.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Dto.ScopeSuggestion;
using CalsaBex.Application.DTOs;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Mappers;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.ClaudeHelper.AI.Prompts;
using CalsaBex.ClaudeHelper.Prompts;
using CalsaBex.ClaudeHelper.Prompts.Models;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.Models;
using CalsaBex.Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans grain for AI operations.
/// Provides AI task execution capabilities through the distributed grain system.
/// </summary>
public partial class AIGrain : Grain, IAIGrain
{
    private readonly ILogger<AIGrain> _logger;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Runs every AIRequest, either on its default provider or on an explicitly resolved hero
    /// provider.
    /// </summary>
    private readonly CalsaBex.ClaudeHelper.AI.IAIService _aiService;
    /// <summary>
    /// Used only by the connectivity branch of PingAsync to fetch the ClaudeCodeCli provider
    /// directly.
    /// </summary>
    private readonly CalsaBex.ClaudeHelper.AI.IAIProviderFactory _aiProviderFactory;
    private readonly IGrainFactory _grainFactory;
    /// <summary>
    /// Supplies the health check timeout, which PingAsync caps at the silo response window.
    /// </summary>
    private readonly IOptions<OrleansTimeoutPolicy> _timeoutPolicy;
    private readonly IPromptProvider _promptProvider;
    /// <summary>
    /// Read synchronously to find a scenario's prompt metadata and script key; it does not build
    /// prompt text.
    /// </summary>
    private readonly IPromptLoader _promptLoader;
    private readonly ProposalOptimizationBundleParser _proposalOptimizationBundleParser;
    /// <summary>
    /// Tools granted when a proposal names a project path, so the model can read and search the
    /// project tree used as its working directory.
    /// </summary>
    private static readonly string[] ProposalOptimizationProjectTools = { "Read", "Glob", "Grep" };
    /// <summary>
    /// Tools granted when there is no project path but at least one image resolved, so attached
    /// image files can be read.
    /// </summary>
    private static readonly string[] ProposalOptimizationImageTools = { "Read" };
    /// <summary>
    /// Used when the configuration grain call fails, and as the second locale tried when a scenario
    /// prompt is looked up.
    /// </summary>
    private const string DefaultLocale = "zh-CN";

    /// <summary>
    /// Only stores the injected services; no grain or AI call happens until a public method runs.
    /// </summary>
    public AIGrain(
        ILogger<AIGrain> logger,
        IServiceProvider serviceProvider,
        CalsaBex.ClaudeHelper.AI.IAIService aiService,
        CalsaBex.ClaudeHelper.AI.IAIProviderFactory aiProviderFactory,
        IGrainFactory grainFactory,
        IOptions<OrleansTimeoutPolicy> timeoutPolicy,
        IPromptProvider promptProvider,
        IPromptLoader promptLoader,
        ProposalOptimizationBundleParser proposalOptimizationBundleParser)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _aiService = aiService;
        _aiProviderFactory = aiProviderFactory;
        _grainFactory = grainFactory;
        _timeoutPolicy = timeoutPolicy;
        _promptProvider = promptProvider;
        _promptLoader = promptLoader;
        _proposalOptimizationBundleParser = proposalOptimizationBundleParser;
    }

    /// <summary>
    /// Gets the current working directory for temporary operations.
    /// Uses the system temp directory.
    /// </summary>
    private static string GetTempDirectory()
    {
        // Trims one kind of trailing separator, so a temp path such as "/tmp/" becomes "/tmp"
        // before it is used as a working directory.
        return Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Optimizes title + description in one AI request.
    /// </summary>
    public async Task<ProposalOptimizationBundleResultDto> OptimizeProposalBundleAsync(
        ProposalOptimizationBundleRequestDto request)
    {
        // A null route makes the core pick the provider from the OptimizeBundleProposal scenario
        // configuration.
        return await ExecuteProposalOptimizationBundleCoreAsync(request, executionRoute: null);
    }

    public async Task<ProposalOptimizationBundleResultDto> ExecuteProposalOptimizationBundleAsync(
        ProposalOptimizationBundleRequestDto request,
        ProposalOptimizationExecutionRouteDto? executionRoute)
    {
        // A non-null route bypasses scenario configuration; its HeroId, if set, is resolved
        // directly and must succeed.
        return await ExecuteProposalOptimizationBundleCoreAsync(request, executionRoute);
    }

    /// <summary>
    /// Steps run in a fixed order: locale, images, prompt, tools, then execution. Images must be
    /// resolved before the prompt because the prompt provider receives them.
    /// </summary>
    private async Task<ProposalOptimizationBundleResultDto> ExecuteProposalOptimizationBundleCoreAsync(
        ProposalOptimizationBundleRequestDto request,
        ProposalOptimizationExecutionRouteDto? executionRoute)
    {
        _logger.LogInformation("Optimizing bundled proposal for title: {Title}", request.Title);

        // A whitespace path counts as absent, so no project tools are granted and the temp
        // directory becomes the working directory.
        var projectPath = string.IsNullOrWhiteSpace(request.ProjectPath) ? null : request.ProjectPath;

        // An explicit ProposalContentLanguage wins over the system-wide AI language; for example,
        // " en-US " is trimmed to "en-US" and the configuration grain is never called.
        var effectiveLocale = string.IsNullOrWhiteSpace(request.ProposalContentLanguage)
            ? await ResolveEffectiveAILanguageAsync()
            : request.ProposalContentLanguage.Trim();
        var imageContexts = await ResolveDescriptionImageContextsAsync(request.Description);

        // A missing template is treated as a configuration error and thrown, not degraded, so the
        // caller sees the failure.
        var prompt = await _promptProvider.GetProposalOptimizationBundlePromptAsync(
            request.Title,
            request.Description,
            effectiveLocale,
            request.IsDefaultTitle,
            request.OptimizationDirection,
            request.ScenarioSettings,
            imageContexts)
            ?? throw new InvalidOperationException("The proposal optimization prompt template was not found.");

        // Project tools take precedence. A proposal with a project path and two images gets Read,
        // Glob and Grep. One with only images gets Read. One with neither gets no tools.
        var allowedTools = !string.IsNullOrEmpty(projectPath) ? ProposalOptimizationProjectTools :
            imageContexts.Count > 0 ? ProposalOptimizationImageTools :
            Array.Empty<string>();

        var aiRequest = new AIRequest
        {
            Prompt = prompt,
            ImageContexts = imageContexts.Select(ToChatImageContext).ToList(),
            CessionId = string.IsNullOrWhiteSpace(executionRoute?.CessionId)
                ? null
                : CessionId.From(executionRoute.CessionId),
            WorkingDirectory = projectPath ?? GetTempDirectory(),
            AllowedTools = allowedTools,
            PermissionMode = PermissionMode.Default,
            LanguagePreference = effectiveLocale
        };

        // Either branch returns the raw response; the bundle parser then splits it, using
        // IsDefaultTitle to decide how the title is treated.
        var response = executionRoute is null
            ? await ExecuteWithConfiguredProviderAsync(aiRequest, PromptScenario.OptimizeBundleProposal, effectiveLocale)
            : await ExecuteWithExplicitOptimizationRouteAsync(aiRequest, executionRoute);
        return _proposalOptimizationBundleParser.Parse(response.Content, request.IsDefaultTitle);
    }

    /// <summary>
    /// Optimizes a conversation title using the first user message.
    /// </summary>
    public async Task<OptimizedTitleResponseDto> OptimizeConversationTitleAsync(
        string currentTitle,
        string firstUserMessage,
        ProposalOptimizationScenarioSettingsDto? scenarioSettings = null,
        string? locale = null)
    {
        // A blank current title is passed on as an empty string rather than rejected; only the
        // first user message is mandatory.
        var normalizedTitle = string.IsNullOrWhiteSpace(currentTitle) ? string.Empty : currentTitle.Trim();
        // Validation happens before any grain or AI call, so a blank message costs no remote work.
        var normalizedFirstUserMessage = !string.IsNullOrWhiteSpace(firstUserMessage)
            ? firstUserMessage.Trim()
            : throw new ArgumentException("First user message is required.", nameof(firstUserMessage));

        var effectiveLocale = string.IsNullOrWhiteSpace(locale)
            ? await ResolveEffectiveAILanguageAsync()
            : locale.Trim();

        // Settings supplied by the caller are normalized and kept; otherwise they are read from
        // the scenario roster for this locale's script key.
        var effectiveScenarioSettings = await ResolveScenarioSettingsAsync(
            PromptScenario.OptimizeConversationTitle,
            effectiveLocale,
            scenarioSettings);

        var prompt = await _promptProvider.GetConversationTitleOptimizationPromptAsync(
            normalizedTitle,
            normalizedFirstUserMessage,
            effectiveScenarioSettings,
            effectiveLocale)
            ?? throw new InvalidOperationException("The conversation title optimization prompt template was not found.");

        var request = new AIRequest
        {
            Prompt = prompt,
            CessionId = null,
            WorkingDirectory = GetTempDirectory(),
            AllowedTools = Array.Empty<string>(),
            PermissionMode = PermissionMode.Default,
            LanguagePreference = effectiveLocale
        };

        // The roster is read a second time here to choose the provider, separately from the read
        // done for the settings above.
        var response = await ExecuteWithConfiguredProviderAsync(
            request,
            PromptScenario.OptimizeConversationTitle,
            effectiveLocale);
        var result = ParseOptimizedConversationTitle(response.Content);
        // When the model's JSON omits scenarioSettings, the resolved settings are echoed back
        // instead. A new normalized instance is used so the result does not share the extension
        // dictionary with effectiveScenarioSettings.
        if (result.ScenarioSettings == null && effectiveScenarioSettings != null)
        {
            result.ScenarioSettings = CloneScenarioSettings(effectiveScenarioSettings);
        }

        return result;
    }

    /// <summary>
    /// Suggests Smart Scope selections from a natural-language request.
    /// The AI is asked to pick from the supplied candidates; the response is parsed
    /// against those candidates. Any AI or parsing failure degrades to a non-fatal
    /// result.
    /// </summary>
    public async Task<ScopeSuggestionResultDto> SuggestScopeSelectionAsync(
        ScopeSuggestionRequestDto request)
    {
        // Null requests and blank text throw, unlike AI or parse failures, which come back as a
        // Failure value.
        ArgumentNullException.ThrowIfNull(request);

        var requestText = request.RequestText?.Trim();
        if (string.IsNullOrWhiteSpace(requestText))
        {
            throw new ArgumentException("Request text is required.", nameof(request));
        }

        var truncated = false;
        // For example, a 4500-character request keeps its first 4000 characters, loses any
        // trailing whitespace, and sets Truncated.
        if (requestText.Length > 4000)
        {
            requestText = requestText[..4000].TrimEnd();
            truncated = true;
        }

        // Keep only candidates with a known kind and an id.
        var candidates = (request.Candidates ?? new List<ScopeCandidateDto>())
            .Where(candidate => candidate is not null
                                && ScopeSuggestionResponseParser.NormalizeKind(candidate.Kind) is not null
                                && !string.IsNullOrWhiteSpace(candidate.Id))
            .ToList();
        // The cap applies after filtering, so 250 valid candidates become the first 200 in input
        // order; invalid ones never count toward the limit.
        if (candidates.Count > 200)
        {
            candidates = candidates.Take(200).ToList();
            truncated = true;
        }

        var effectiveLocale = string.IsNullOrWhiteSpace(request.Locale)
            ? await ResolveEffectiveAILanguageAsync()
            : request.Locale.Trim();

        // Caller settings are not accepted here, so the settings always come from the roster or
        // are null.
        var effectiveScenarioSettings = await ResolveScenarioSettingsAsync(
            PromptScenario.SmartScopeSelection,
            effectiveLocale,
            requestedScenarioSettings: null);

        var prompt = await _promptProvider.GetSmartScopeSelectionPromptAsync(
            requestText,
            candidates,
            effectiveScenarioSettings,
            effectiveLocale)
            ?? throw new InvalidOperationException("The smart scope selection prompt template was not found.");

        var aiRequest = new AIRequest
        {
            Prompt = prompt,
            CessionId = null,
            WorkingDirectory = GetTempDirectory(),
            AllowedTools = Array.Empty<string>(),
            PermissionMode = PermissionMode.Default,
            LanguagePreference = effectiveLocale
        };

        CalsaBex.ClaudeHelper.AI.Models.AIResponse response;
        try
        {
            response = await ExecuteWithConfiguredProviderAsync(
                aiRequest,
                PromptScenario.SmartScopeSelection,
                effectiveLocale);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Smart Scope analysis could not run on the configured AI provider.");
            return new ScopeSuggestionResultDto
            {
                Truncated = truncated,
                Failure = ScopeSuggestionFailureKind.ProviderUnavailable
            };
        }

        // Parsing is checked against the same trimmed candidate list the prompt saw, so the reply
        // can only refer to those entries.
        if (!ScopeSuggestionResponseParser.TryParse(response.Content, candidates, out var parsed))
        {
            _logger.LogWarning("Smart Scope analysis returned a reply that could not be parsed.");
            return new ScopeSuggestionResultDto
            {
                Truncated = truncated,
                Failure = ScopeSuggestionFailureKind.InvalidResponse
            };
        }

        // Truncation is set after parsing, so the flag reflects input trimming regardless of what
        // the parser produced.
        parsed.Truncated = truncated;
        return parsed;
    }

    /// <summary>
    /// Missing metadata is filled with defaults: the file name falls back to the image id and the
    /// content type to application/octet-stream.
    /// </summary>
    private static ChatImageExecutionContextItem ToChatImageContext(ResolvedSessionImageDto image)
    {
        return new ChatImageExecutionContextItem
        {
            SessionId = image.SessionId,
            ImageId = image.ImageId,
            FileName = image.FileName ?? image.ImageId,
            ContentType = image.ContentType ?? "application/octet-stream",
            StoragePath = image.StoragePath,
            CalreroImageUrl = image.CalreroImageUrl
        };
    }

    /// <summary>
    /// Collects distinct session and image pairs from the description, resolves them all in one
    /// unit of work, and keeps only images whose storage file exists. The output keeps the order of
    /// first appearance.
    /// </summary>
    private async Task<IReadOnlyList<ResolvedSessionImageDto>> ResolveDescriptionImageContextsAsync(string? description)
    {
        if (string.IsNullOrWhiteSpace(description))
        {
            return Array.Empty<ResolvedSessionImageDto>();
        }

        var references = new List<(string SessionId, string ImageId)>();
        var resolvedImages = new List<ResolvedSessionImageDto>();
        // The key compares case-insensitively, so "ABC/img1" and "abc/img1" count as one
        // reference.
        var seenReferences = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (Match match in DescriptionImageReferenceRegex().Matches(description))
        {
            var sessionId = match.Groups["sessionId"].Value.Trim();
            var imageId = match.Groups["imageId"].Value.Trim();
            // Groups are trimmed before the check, so a match that trims to empty is skipped.
            if (string.IsNullOrWhiteSpace(sessionId) || string.IsNullOrWhiteSpace(imageId))
            {
                continue;
            }

            if (!seenReferences.Add($"{sessionId}/{imageId}"))
            {
                continue;
            }

            references.Add((sessionId, imageId));
        }

        if (references.Count == 0)
        {
            return resolvedImages;
        }

        // Lookups run one after another inside a single unit of work, and each appended result
        // lines up by index with its reference, which the loop below relies on.
        var resolvedReferences = await _serviceProvider.RunInUoWAsync(async (AIGrainDbService dbService) =>
        {
            var resolved = new List<ResolvedSessionImageDto>(references.Count);
            foreach (var (sessionId, imageId) in references)
            {
                resolved.Add(await dbService.ResolveImageReferenceAsync(sessionId, imageId));
            }

            return resolved;
        });

        for (var index = 0; index < references.Count; index++)
        {
            var reference = references[index];
            var image = resolvedReferences[index];
            // A null lookup, a blank path, or a file absent on disk drops the reference with only
            // a debug log, so the request goes ahead without that image.
            if (image == null || string.IsNullOrWhiteSpace(image.StoragePath) || !File.Exists(image.StoragePath))
            {
                _logger.LogDebug(
                    "Skipping unresolved proposal-bundle image reference: session={SessionId}, image={ImageId}",
                    reference.SessionId,
                    reference.ImageId);
                continue;
            }

            resolvedImages.Add(image);
        }

        return resolvedImages;
    }

    /// <summary>
    /// Uses the scenario's configured hero when one resolves. Otherwise it falls back to the AI
    /// service's default provider with the request unchanged.
    /// </summary>
    private async Task<CalsaBex.ClaudeHelper.AI.Models.AIResponse> ExecuteWithConfiguredProviderAsync(
        AIRequest request,
        PromptScenario scenario,
        string locale,
        CancellationToken cancellationToken = default)
    {
        var configuredHero = await TryResolveConfiguredHeroProviderAsync(scenario, locale, cancellationToken);
        if (configuredHero == null)
        {
            return await _aiService.ExecuteAsync(request, cancellationToken);
        }

        // The record copy leaves the caller's request untouched. The hero's configured model
        // replaces the request model only when it is non-null.
        var scenarioRequest = request with
        {
            HeroId = configuredHero.HeroId,
            Model = configuredHero.Model ?? request.Model
        };

        _logger.LogInformation(
            "Executing AIGrain scenario {Scenario} with hero {HeroId} from {Source} ({ScriptKey}), model {Model}",
            scenario,
            configuredHero.HeroId,
            configuredHero.Source,
            configuredHero.ScriptKey,
            scenarioRequest.Model ?? "(default)");

        return await _aiService.ExecuteAsync(scenarioRequest, configuredHero.Provider, cancellationToken);
    }

    /// <summary>
    /// A blank route hero id falls back to the default provider. An id that resolves to nothing
    /// throws, unlike the configured-scenario path, which silently falls back.
    /// </summary>
    private async Task<CalsaBex.ClaudeHelper.AI.Models.AIResponse> ExecuteWithExplicitOptimizationRouteAsync(
        AIRequest request,
        ProposalOptimizationExecutionRouteDto executionRoute,
        CancellationToken cancellationToken = default)
    {
        var heroId = executionRoute.HeroId?.Trim();
        if (string.IsNullOrWhiteSpace(heroId))
        {
            return await _aiService.ExecuteAsync(request, cancellationToken);
        }

        var resolution = await _serviceProvider.ResolveHeroProviderAsync(heroId, cancellationToken)
            ?? throw new InvalidOperationException($"Failed to resolve optimization provider for hero '{heroId}'.");

        var routedRequest = request with
        {
            HeroId = heroId,
            Model = resolution.Configuration.Model ?? request.Model
        };

        _logger.LogInformation(
            "Executing explicit proposal optimization route with hero {HeroId}, selectionSource {SelectionSource}, cessionId {CessionId}",
            heroId,
            executionRoute.SelectionSource,
            executionRoute.CessionId);

        return await _aiService.ExecuteAsync(routedRequest, resolution.Provider, cancellationToken);
    }

    /// <summary>
    /// Returns null, meaning use the default provider, when the scenario has no enabled script key,
    /// no eligible roster member, no provider, or resolution throws. This lookup never fails a
    /// request.
    /// </summary>
    private async Task<ConfiguredHeroProvider?> TryResolveConfiguredHeroProviderAsync(
        PromptScenario scenario,
        string locale,
        CancellationToken cancellationToken)
    {
        var scriptKey = ResolveScenarioScriptKey(scenario, locale);
        if (string.IsNullOrWhiteSpace(scriptKey))
        {
            return null;
        }

        // The roster is read from the hero scenario configuration grain on every call; nothing is
        // cached in this grain.
        var configuration = _grainFactory.GetHeroScenarioConfigurationGrain();
        var scenarioRoster = await configuration.GetScenarioAsync(scriptKey);
        var configuredHero = SelectConfiguredHero(scenarioRoster);

        if (configuredHero == null)
        {
            _logger.LogDebug(
                "No executable hero configured for AIGrain scenario {Scenario} ({ScriptKey}); falling back to default provider.",
                scenario,
                scriptKey);
            return null;
        }

        // Only provider resolution is inside the try; a failed roster grain call above propagates
        // to the caller.
        try
        {
            var resolution = await _serviceProvider.ResolveHeroProviderAsync(configuredHero.HeroId, cancellationToken);
            if (resolution == null)
            {
                _logger.LogWarning(
                    "Configured hero {HeroId} for AIGrain scenario {Scenario} resolved no provider; falling back to default provider.",
                    configuredHero.HeroId,
                    scenario);
                return null;
            }

            return new ConfiguredHeroProvider(
                configuredHero.HeroId,
                resolution.Provider,
                scriptKey,
                resolution.Configuration.Model,
                configuredHero.IsDefault ? ResolveFallbackSelectionSource(configuredHero) : "scenario-captain");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Failed to resolve configured hero provider for AIGrain scenario {Scenario} using hero {HeroId}; falling back to default provider.",
                scenario,
                configuredHero.HeroId);
            return null;
        }
    }

    /// <summary>
    /// Caller settings take priority and get the script key as a fallback. Without them, settings
    /// are built from the roster. A roster failure still yields settings holding only the script
    /// key.
    /// </summary>
    private async Task<ProposalOptimizationScenarioSettingsDto?> ResolveScenarioSettingsAsync(
        PromptScenario scenario,
        string locale,
        ProposalOptimizationScenarioSettingsDto? requestedScenarioSettings)
    {
        var scriptKey = ResolveScenarioScriptKey(scenario, locale);
        if (requestedScenarioSettings != null)
        {
            return NormalizeScenarioSettings(requestedScenarioSettings, scriptKey);
        }

        if (string.IsNullOrWhiteSpace(scriptKey))
        {
            return null;
        }

        try
        {
            var scenarioRoster = await _grainFactory.GetHeroScenarioConfigurationGrain().GetScenarioAsync(scriptKey);
            var selectedHeroId = NormalizeOptional(SelectConfiguredHero(scenarioRoster)?.HeroId);
            // The captain id is taken from the first eligible default member, independent of which
            // member SelectConfiguredHero picked.
            var captainHeroId = NormalizeOptional(scenarioRoster?.Members
                .FirstOrDefault(member => member.IsDefault && IsEligibleScenarioMember(member))?.HeroId);

            return NormalizeScenarioSettings(new ProposalOptimizationScenarioSettingsDto
            {
                ScriptKey = scriptKey,
                SelectedHeroId = selectedHeroId,
                CaptainHeroId = captainHeroId
            }, scriptKey);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Falling back to prompt script key only for {Scenario} scenario settings.", scenario);
            return NormalizeScenarioSettings(new ProposalOptimizationScenarioSettingsDto
            {
                ScriptKey = scriptKey
            }, scriptKey);
        }
    }

    /// <summary>
    /// Any parse failure, including malformed JSON or a missing brace pair, yields an empty result
    /// rather than an exception; the caller then fills in settings.
    /// </summary>
    private static OptimizedTitleResponseDto ParseOptimizedConversationTitle(string? responseContent)
    {
        if (string.IsNullOrWhiteSpace(responseContent))
        {
            return new OptimizedTitleResponseDto();
        }

        try
        {
            var jsonPayload = ExtractConversationTitleJsonPayload(responseContent);
            using var document = JsonDocument.Parse(jsonPayload);
            var root = document.RootElement;

            return new OptimizedTitleResponseDto
            {
                OptimizedTitle = SanitizeOptimizedConversationTitle(ReadOptionalString(root, "optimizedTitle")),
                ScenarioSettings = ParseScenarioSettings(root)
            };
        }
        catch (Exception)
        {
            return new OptimizedTitleResponseDto();
        }
    }

    /// <summary>
    /// For example, "\"My\n   Title\"" becomes "My Title": quotes and backticks are stripped from
    /// the ends, line breaks become spaces, and whitespace runs collapse. Anything past 120
    /// characters is cut, then trimmed again.
    /// </summary>
    private static string SanitizeOptimizedConversationTitle(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var normalized = value.Trim().Trim('"', '\'', '`');
        normalized = normalized.Replace("\r", " ", StringComparison.Ordinal).Replace("\n", " ", StringComparison.Ordinal);
        normalized = System.Text.RegularExpressions.Regex.Replace(normalized, @"\s+", " ").Trim();

        if (normalized.Length > 120)
        {
            normalized = normalized[..120].Trim();
        }

        return normalized;
    }

    /// <summary>
    /// The prompt is looked up for the requested locale, then zh-CN, then en-US. A scenario with no
    /// enabled configuration or a blank script key logs a warning and returns null, which turns off
    /// roster-based routing and settings.
    /// </summary>
    private string? ResolveScenarioScriptKey(PromptScenario scenario, string locale)
    {
        var prompt = _promptLoader.GetPrompt(scenario, locale)
            ?? _promptLoader.GetPrompt(scenario, DefaultLocale)
            ?? _promptLoader.GetPrompt(scenario, "en-US");

        var scenarioConfiguration = GetEffectiveScenarioConfiguration(prompt?.Metadata);
        if (scenarioConfiguration?.Enabled != true || string.IsNullOrWhiteSpace(scenarioConfiguration.ScriptKey))
        {
            _logger.LogWarning("AIGrain scenario {Scenario} does not define an enabled scenario configuration.", scenario);
            return null;
        }

        return HeroScenarioCatalog.NormalizeScriptKey(scenarioConfiguration.ScriptKey);
    }

    private static ProposalOptimizationScenarioSettingsDto? ParseScenarioSettings(JsonElement root)
    {
        // A missing or null scenarioSettings property and a non-object value both yield null
        // rather than an error.
        if (!root.TryGetProperty("scenarioSettings", out var settingsElement) ||
            settingsElement.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            return null;
        }

        if (settingsElement.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        return NormalizeScenarioSettings(new ProposalOptimizationScenarioSettingsDto
        {
            ScriptKey = ReadOptionalString(settingsElement, "scriptKey"),
            SelectedHeroId = ReadOptionalString(settingsElement, "selectedHeroId"),
            CaptainHeroId = ReadOptionalString(settingsElement, "captainHeroId"),
            RosterId = ReadOptionalString(settingsElement, "rosterId"),
            ExtensionFields = ParseExtensionFields(settingsElement)
        });
    }

    /// <summary>
    /// Only string-valued properties are kept. Names and values are trimmed, and entries blank
    /// after trimming are dropped. Keys compare case-insensitively, so a later "Mode" overwrites an
    /// earlier "mode".
    /// </summary>
    private static Dictionary<string, string> ParseExtensionFields(JsonElement settingsElement)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (!settingsElement.TryGetProperty("extensionFields", out var extensionFields) || extensionFields.ValueKind != JsonValueKind.Object)
        {
            return result;
        }

        foreach (var property in extensionFields.EnumerateObject())
        {
            if (property.Value.ValueKind != JsonValueKind.String)
            {
                continue;
            }

            var key = property.Name.Trim();
            var value = property.Value.GetString()?.Trim();
            if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(value))
            {
                result[key] = value;
            }
        }

        return result;
    }

    /// <summary>
    /// Trims every field and turns blanks into null. The script key falls back to fallbackScriptKey
    /// and passes through catalog normalization. A fresh case-insensitive extension dictionary is
    /// built.
    /// </summary>
    private static ProposalOptimizationScenarioSettingsDto? NormalizeScenarioSettings(
        ProposalOptimizationScenarioSettingsDto? scenarioSettings,
        string? fallbackScriptKey = null)
    {
        if (scenarioSettings is null)
        {
            return null;
        }

        var scriptKey = NormalizeOptional(scenarioSettings.ScriptKey);
        if (string.IsNullOrWhiteSpace(scriptKey))
        {
            scriptKey = NormalizeOptional(fallbackScriptKey);
        }

        if (!string.IsNullOrWhiteSpace(scriptKey))
        {
            scriptKey = HeroScenarioCatalog.NormalizeScriptKey(scriptKey);
        }

        var selectedHeroId = NormalizeOptional(scenarioSettings.SelectedHeroId);
        var captainHeroId = NormalizeOptional(scenarioSettings.CaptainHeroId);
        var rosterId = NormalizeOptional(scenarioSettings.RosterId);
        var extensionFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var pair in scenarioSettings.ExtensionFields ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase))
        {
            var key = pair.Key?.Trim();
            var value = pair.Value?.Trim();
            if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(value))
            {
                extensionFields[key] = value;
            }
        }

        // Settings with nothing left after trimming collapse to null, so an object such as
        // {"scriptKey":" "} parses as no settings at all.
        if (string.IsNullOrWhiteSpace(scriptKey) &&
            string.IsNullOrWhiteSpace(selectedHeroId) &&
            string.IsNullOrWhiteSpace(captainHeroId) &&
            string.IsNullOrWhiteSpace(rosterId) &&
            extensionFields.Count == 0)
        {
            return null;
        }

        return new ProposalOptimizationScenarioSettingsDto
        {
            ScriptKey = scriptKey,
            SelectedHeroId = selectedHeroId,
            CaptainHeroId = captainHeroId,
            RosterId = rosterId,
            ExtensionFields = extensionFields
        };
    }

    /// <summary>
    /// Copying relies on NormalizeScenarioSettings always building a new object and dictionary;
    /// note that settings that normalize to nothing clone to null.
    /// </summary>
    private static ProposalOptimizationScenarioSettingsDto? CloneScenarioSettings(
        ProposalOptimizationScenarioSettingsDto? scenarioSettings)
    {
        return NormalizeScenarioSettings(scenarioSettings);
    }

    /// <summary>
    /// Given "```json\n{\"optimizedTitle\":\"X\"}\n```", the first line is dropped and the text is
    /// cut at the last fence. The outermost braces are then kept, giving {"optimizedTitle":"X"}.
    /// Text without a brace pair is returned trimmed for the JSON parser to reject.
    /// </summary>
    private static string ExtractConversationTitleJsonPayload(string rawResponse)
    {
        var trimmed = rawResponse.Trim();

        if (trimmed.StartsWith("```", StringComparison.Ordinal))
        {
            var firstLineBreak = trimmed.IndexOf('\n');
            if (firstLineBreak >= 0)
            {
                trimmed = trimmed[(firstLineBreak + 1)..];
            }

            var lastFence = trimmed.LastIndexOf("```", StringComparison.Ordinal);
            if (lastFence >= 0)
            {
                trimmed = trimmed[..lastFence];
            }
        }

        var firstBrace = trimmed.IndexOf('{');
        var lastBrace = trimmed.LastIndexOf('}');
        if (firstBrace >= 0 && lastBrace > firstBrace)
        {
            return trimmed[firstBrace..(lastBrace + 1)];
        }

        return trimmed;
    }

    private static string? ReadOptionalString(JsonElement root, string propertyName)
    {
        // Missing and JSON null both read as null; a property whose value is an empty string reads
        // as empty rather than null.
        if (!root.TryGetProperty(propertyName, out var value) || value.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            return null;
        }

        // Non-string values are not rejected; a number such as 42 is returned as its JSON text
        // "42".
        if (value.ValueKind != JsonValueKind.String)
        {
            return value.ToString().Trim();
        }

        return value.GetString()?.Trim();
    }

    private static string? NormalizeOptional(string? value)
    {
        var normalized = value?.Trim();
        return string.IsNullOrWhiteSpace(normalized) ? null : normalized;
    }

    private static PromptScenarioConfiguration? GetEffectiveScenarioConfiguration(PromptMetadata? metadata)
    {
        // A runtime appendix scenario configuration, when present, overrides the one at the top
        // level of the metadata.
        return metadata?.Appendices?.Runtime?.ScenarioConfiguration ?? metadata?.ScenarioConfiguration;
    }

    /// <summary>
    /// An eligible non-default member is preferred, in roster order; the first eligible default
    /// member is used only when no such member exists. A null roster yields null.
    /// </summary>
    private static HeroScenarioMemberDto? SelectConfiguredHero(HeroScenarioRosterDto? scenario)
    {
        var captain = scenario?.Members.FirstOrDefault(member => !member.IsDefault && IsEligibleScenarioMember(member));
        if (captain != null)
        {
            return captain;
        }

        return scenario?.Members.FirstOrDefault(member => member.IsDefault && IsEligibleScenarioMember(member));
    }

    private static bool IsEligibleScenarioMember(HeroScenarioMemberDto member)
    {
        // A member counts only if it is non-null, has a non-blank hero id, is enabled, and is not
        // marked missing.
        return member is not null
            && !string.IsNullOrWhiteSpace(member.HeroId)
            && member.IsEnabled
            && !member.IsMissing;
    }

    private static string ResolveFallbackSelectionSource(HeroScenarioMemberDto member)
    {
        // Matching is case-insensitive; any other FallbackSource value, including null, maps to
        // system-default-hero.
        return string.Equals(member.FallbackSource, "special-emergency-team", StringComparison.OrdinalIgnoreCase)
            ? "special-emergency-team"
            : "system-default-hero";
    }

    /// <summary>
    /// Carries the chosen hero, its resolved provider, and what ExecuteWithConfiguredProviderAsync
    /// needs for the request copy and the log entry.
    /// </summary>
    private sealed record ConfiguredHeroProvider(
        string HeroId,
        IAIProvider Provider,
        string ScriptKey,
        string? Model,
        string Source);

    /// <summary>
    /// Health check: Pings the Claude Code provider (default) and returns health status.
    /// If <paramref name="request"/> names a model, a ping-pong probe checks that model.
    /// </summary>
    /// <param name="request">Optional model-aware health check request.</param>
    public async Task<HealthCheckResult> PingAsync(HealthCheckRequest? request = null)
    {
        _logger.LogInformation("Health check ping received at {Timestamp}", DateTime.UtcNow);

        try
        {
            // Linking to CancellationToken.None gives an independent source whose only trigger is
            // the timeout set below.
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken.None);
            var healthCheckTimeout = _timeoutPolicy.Value.GetHealthCheckTimeout();
            // The shorter of the two timeouts wins, so the probe is cancelled before the silo's
            // response window can expire. For example, a 60-second policy against a 30-second
            // window gives 30 seconds.
            var effectiveTimeout = healthCheckTimeout <= GrainTimeouts.DefaultSiloResponseTimeoutWindow
                ? healthCheckTimeout
                : GrainTimeouts.DefaultSiloResponseTimeoutWindow;
            timeoutCts.CancelAfter(effectiveTimeout);
            var checkedModel = request?.Model?.Trim();
            var hasModelContext = !string.IsNullOrWhiteSpace(checkedModel);

            var stopwatch = Stopwatch.StartNew();
            // With no model named, only the ClaudeCodeCli provider's own ping is checked; a named
            // model switches to a ping-pong prompt that must answer exactly pong.
            if (!hasModelContext)
            {
                var provider = await _aiProviderFactory.GetProviderAsync(CalsaBex.Models.AIProviderType.ClaudeCodeCli);
                // A missing provider is reported as unhealthy without throwing.
                if (provider is null)
                {
                    stopwatch.Stop();
                    return new HealthCheckResult
                    {
                        IsHealthy = false,
                        Message = "Claude Code provider is not configured.",
                        Timestamp = DateTime.UtcNow,
                        ValidationMode = "connectivity"
                    };
                }

                var connectivityResult = await provider.PingAsync(timeoutCts.Token);
                stopwatch.Stop();
                _logger.LogInformation(
                    "Connectivity health check completed in {ElapsedMs}ms for Claude Code. Success={Success}",
                    stopwatch.ElapsedMilliseconds,
                    connectivityResult.Success);

                // Validation details come from the provider's result; the mode defaults to
                // connectivity when the provider does not set one.
                return new HealthCheckResult
                {
                    IsHealthy = connectivityResult.Success,
                    Message = connectivityResult.Success
                        ? $"Claude Code CLI readiness confirmed ({stopwatch.ElapsedMilliseconds}ms)."
                        : $"CLI readiness probe failed: {connectivityResult.ErrorMessage ?? "Claude Code provider returned an unhealthy status."}",
                    Timestamp = DateTime.UtcNow,
                    ValidationMode = connectivityResult.ValidationMode ?? "connectivity",
                    CheckedModel = connectivityResult.CheckedModel,
                    ValidationPassed = connectivityResult.ValidationPassed,
                    ExpectedResponse = connectivityResult.ExpectedResponse,
                    ActualResponse = connectivityResult.ActualResponse,
                    NormalizedResponse = connectivityResult.NormalizedResponse
                };
            }

            // Temperature 0 and a 32-token cap keep the reply short and repeatable. The probe runs
            // on the AI service's default provider with the model override, not through a scenario
            // hero.
            var probeRequest = new AIRequest
            {
                Prompt = "ping",
                SystemMessage = "You are a health check probe. Reply with exactly pong. Do not add quotes, markdown, punctuation, or any extra words.",
                CessionId = null,
                WorkingDirectory = GetTempDirectory(),
                AllowedTools = Array.Empty<string>(),
                PermissionMode = PermissionMode.Default,
                LanguagePreference = null,
                Temperature = 0,
                MaxTokens = 32,
                Model = checkedModel
            };

            var probeResponse = await _aiService.ExecuteAsync(
                probeRequest,
                timeoutCts.Token);

            stopwatch.Stop();
            // The raw reply is normalized before comparison, and both forms are returned so a
            // failure can show what the model actually said.
            var normalizedProbeResponse = HealthCheckPingPongProbe.NormalizeResponse(probeResponse.Content);
            var validationPassed = HealthCheckPingPongProbe.IsExpectedResponse(normalizedProbeResponse);
            var message = validationPassed
                ? "Ping-pong validation succeeded."
                : HealthCheckPingPongProbe.BuildFailureMessage(probeResponse.Content, normalizedProbeResponse);

            _logger.LogInformation(
                "Model-aware health check completed in {ElapsedMs}ms for model {Model}. ValidationPassed={ValidationPassed}",
                stopwatch.ElapsedMilliseconds,
                checkedModel,
                validationPassed);

            return new HealthCheckResult
            {
                IsHealthy = validationPassed,
                Message = message,
                Timestamp = DateTime.UtcNow,
                ValidationMode = "ping-pong",
                CheckedModel = checkedModel,
                ValidationPassed = validationPassed,
                ExpectedResponse = "pong",
                ActualResponse = probeResponse.Content,
                NormalizedResponse = normalizedProbeResponse
            };
        }
        catch (Exception ex)
        {
            // The model is re-read here because the try block's locals are out of scope. It
            // decides whether the failure is reported in ping-pong or connectivity form, including
            // the timeout cancellation.
            var requestedModel = request?.Model?.Trim();
            var hasModelContext = !string.IsNullOrWhiteSpace(requestedModel);

            _logger.LogError(ex, "Health check ping failed");
            return new HealthCheckResult
            {
                IsHealthy = false,
                Message = hasModelContext
                    ? $"Ping-pong validation failed: {ex.Message}"
                    : $"CLI readiness probe failed: {ex.Message}",
                Timestamp = DateTime.UtcNow,
                ValidationMode = hasModelContext ? "ping-pong" : "connectivity",
                CheckedModel = requestedModel,
                ValidationPassed = hasModelContext ? false : null,
                ExpectedResponse = hasModelContext ? "pong" : null
            };
        }
    }

    /// <summary>
    /// Resolves the effective AI response language for prompts.
    /// </summary>
    private async Task<string> ResolveEffectiveAILanguageAsync()
    {
        // Any failure of the configuration grain is logged and replaced by zh-CN, so locale lookup
        // never fails a request.
        try
        {
            return await _grainFactory.GetSystemConfigurationGrain().GetEffectiveAILanguageAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to resolve the effective AI language, falling back to {DefaultLocale}", DefaultLocale);
            return DefaultLocale;
        }
    }

    [System.Text.RegularExpressions.GeneratedRegex("hagiimag://(?<sessionId>[^/\\s\\)]+)/(?<imageId>[^)\\s]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex DescriptionImageReferenceRegex();
}
