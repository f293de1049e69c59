/*
 * Turns a scenario-tagged BusinessRequest into an AIRequest by looking up a per-scenario builder
 * method in a dictionary filled in the constructor, using the custom builder for any scenario that
 * has no entry. Every builder starts from BuildBaseRequest, which resolves the language
 * preference, may prepend a language directive to the prompt, and copies the prompt into a single
 * user message. Scenario builders then add a system message or replace the prompt with a
 * with-expression. Proposal optimization asks the optional prompt provider first and uses a
 * hardcoded system message when no provider is registered, the provider returns null, or it
 * throws.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.AI.Business.Models;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.AI.Prompts;

namespace CalsaBex.ClaudeHelper.AI.Business;

/// <summary>
/// Routes business scenarios to their dedicated AI request builders.
/// </summary>
public class BusinessRequestBuilder
{
    private readonly ILogger<BusinessRequestBuilder> _logger;
    /// <summary>
    /// Scenario-to-builder table, filled once in the constructor and afterwards only read by Build.
    /// </summary>
    private readonly IDictionary<BusinessScenario, Func<BusinessRequest, AIRequest>> _builders;
    /// <summary>
    /// Optional; when null, every scenario uses its hardcoded system message.
    /// </summary>
    private readonly IPromptProvider? _promptProvider;
    private readonly AIServiceSettings _settings;

    /// <summary>Initializes a new instance of the <see cref="BusinessRequestBuilder" /> class.</summary>
    public BusinessRequestBuilder(
        ILogger<BusinessRequestBuilder> logger,
        IOptions<AIServiceSettings> settings,
        IPromptProvider? promptProvider = null)
    {
        _logger = logger;
        _settings = settings.Value;
        _promptProvider = promptProvider;
        // Method groups bind to this instance, so each builder sees the same settings, logger and
        // prompt provider. A scenario without an entry here still gets a request, but it goes
        // through BuildCustomRequest with a warning.
        _builders = new Dictionary<BusinessScenario, Func<BusinessRequest, AIRequest>>
        {
            [BusinessScenario.ProposalGeneration] = BuildProposalGenerationRequest,
            [BusinessScenario.ProposalOptimization] = BuildProposalOptimizationRequest,
            [BusinessScenario.SessionCreation] = BuildSessionCreationRequest,
            [BusinessScenario.SessionOperation] = BuildSessionOperationRequest,
            [BusinessScenario.CodeReview] = BuildCodeReviewRequest,
            [BusinessScenario.DocumentationGeneration] = BuildDocumentationRequest,
            [BusinessScenario.Custom] = BuildCustomRequest
        };
    }

    /// <summary>Builds the AI request for the scenario of the given business request.</summary>
    public AIRequest Build(BusinessRequest businessRequest)
    {
        // An enum value with no table entry is not an error: it is logged and handled like Custom.
        if (!_builders.TryGetValue(businessRequest.Scenario, out var builder))
        {
            _logger.LogWarning("No builder found for scenario '{Scenario}', using default", businessRequest.Scenario);
            builder = BuildCustomRequest;
        }

        var aiRequest = builder(businessRequest);
        _logger.LogDebug("Built AI request for scenario '{Scenario}'", businessRequest.Scenario);
        return aiRequest;
    }

    private AIRequest BuildBaseRequest(BusinessRequest businessRequest)
    {
        // The raw preference is kept because the injection check is made on what the caller sent,
        // while the directive itself is built from the resolved value that settings may have
        // filled in.
        var originalLanguagePreference = businessRequest.LanguagePreference;
        var resolvedLanguagePreference = ResolveLanguagePreference(businessRequest);
        // A null prompt becomes empty, so neither the helper nor the concatenation below receives
        // null.
        var prompt = businessRequest.Prompt ?? string.Empty;

        if (LanguagePreferenceHelper.ShouldInjectLanguagePreference(
                _settings,
                prompt,
                originalLanguagePreference))
        {
            var languageDirective = LanguagePreferenceHelper.BuildLanguageDirective(resolvedLanguagePreference);
            if (!string.IsNullOrEmpty(languageDirective))
            {
                // The directive goes first, followed by a blank line and then the user text.
                // Because this runs before the request is built, both Prompt and the user message
                // carry the injected text. An empty directive leaves the prompt untouched.
                prompt = languageDirective + "\n\n" + prompt;
                _logger.LogDebug(
                    "Auto-injected language preference '{LanguagePreference}' into prompt",
                    resolvedLanguagePreference);
            }
        }

        // The base request leaves CessionId and Model null and holds exactly one user message.
        // Scenario builders copy it with a with-expression and change only the members they need.
        return new AIRequest
        {
            Prompt = prompt,
            CessionId = null,
            Messages = new List<AIMessage>
            {
                new()
                {
                    Role = MessageRole.User,
                    Content = prompt
                }
            },
            LanguagePreference = resolvedLanguagePreference,
            Model = null,
            HeroId = ResolveHeroId(businessRequest)
        };
    }

    private AIRequest BuildProposalGenerationRequest(BusinessRequest businessRequest)
    {
        var baseRequest = BuildBaseRequest(businessRequest);

        _logger.LogDebug("Using hardcoded prompt for proposal-generation");
        // Built from the optional context parameter; this scenario does not consult the prompt
        // provider.
        var systemMessage = BuildProposalSystemPrompt(businessRequest);

        return baseRequest with { SystemMessage = systemMessage };
    }

    private AIRequest BuildProposalOptimizationRequest(BusinessRequest businessRequest)
    {
        var baseRequest = BuildBaseRequest(businessRequest);
        // The locale is narrowed to zh-CN or en-US here, so the prompt provider only ever receives
        // one of those two values.
        var locale = ResolveLocale(businessRequest);

        if (_promptProvider != null)
        {
            try
            {
                // The async provider call is waited on synchronously because Build is synchronous,
                // which blocks the calling thread. The title comes from original_title, then
                // title, then empty. The flag passed is the inverse of TryGetHasCustomTitle, so a
                // missing has_custom_title parameter sends false.
                var systemPrompt = _promptProvider
                    .GetProposalOptimizationBundlePromptAsync(
                        businessRequest.GetParameter<string>("original_title") ?? businessRequest.GetParameter<string>("title") ?? "",
                        businessRequest.GetParameter<string>("description") ?? "",
                        locale,
                        !TryGetHasCustomTitle(businessRequest),
                        businessRequest.GetParameter<string>("optimization_direction"))
                    .GetAwaiter()
                    .GetResult();

                if (systemPrompt != null)
                {
                    _logger.LogDebug(
                        "Using IPromptProvider for optimize-proposal-bundle ({Locale})",
                        locale);
                    // The provider text replaces Prompt and no SystemMessage is set; Messages
                    // still hold the base user message built from the incoming prompt.
                    return baseRequest with { Prompt = systemPrompt };
                }
            }
            catch (Exception ex)
            {
                // Any exception from the provider is logged, and the hardcoded system message
                // below is used instead.
                _logger.LogWarning(ex, "Failed to get prompt from IPromptProvider, falling back to default");
            }
        }

        _logger.LogDebug("Using hardcoded prompt for proposal-optimization");
        var systemMessage = "You are an expert at bundled proposal optimization. Return valid JSON with title, proposal name, description, optional draft, and keywords.";
        return baseRequest with { SystemMessage = systemMessage };
    }

    private AIRequest BuildSessionCreationRequest(BusinessRequest businessRequest)
    {
        return BuildBaseRequest(businessRequest);
    }

    private AIRequest BuildSessionOperationRequest(BusinessRequest businessRequest)
    {
        var baseRequest = BuildBaseRequest(businessRequest);
        // Parameters are read here only to log sessionId; the returned request is the unchanged
        // base request.
        var parameters = businessRequest.Parameters ?? new Dictionary<string, object>();

        if (parameters.TryGetValue("sessionId", out var sessionId))
        {
            _logger.LogDebug("Building request for session '{SessionId}'", sessionId);
        }

        return baseRequest;
    }

    private AIRequest BuildCodeReviewRequest(BusinessRequest businessRequest)
    {
        var baseRequest = BuildBaseRequest(businessRequest);
        var locale = ResolveLocale(businessRequest);

        if (_promptProvider != null)
        {
            try
            {
                _logger.LogDebug("Code review scenario not yet migrated to IPromptProvider, using hardcoded prompt");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to get prompt from IPromptProvider, falling back to default");
            }
        }

        _logger.LogDebug("Using hardcoded prompt for code-review");
        var systemMessage = "You are an expert code reviewer. Analyze the code for correctness, performance, security, and best practices.";

        return baseRequest with { SystemMessage = systemMessage };
    }

    private AIRequest BuildDocumentationRequest(BusinessRequest businessRequest)
    {
        var baseRequest = BuildBaseRequest(businessRequest);
        var locale = ResolveLocale(businessRequest);

        if (_promptProvider != null)
        {
            try
            {
                _logger.LogDebug("Documentation generation scenario not yet migrated to IPromptProvider, using hardcoded prompt");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to get prompt from IPromptProvider, falling back to default");
            }
        }

        _logger.LogDebug("Using hardcoded prompt for documentation-generation");
        var systemMessage = "You are a technical writer. Generate clear, comprehensive, and well-structured documentation.";

        return baseRequest with { SystemMessage = systemMessage };
    }

    private AIRequest BuildCustomRequest(BusinessRequest businessRequest)
    {
        return BuildBaseRequest(businessRequest);
    }

    /// <summary>
    /// GetParameter returns null when context is missing or is not a string, which gives the bare
    /// prompt. With context "checkout page", the result ends in " Context: checkout page".
    /// </summary>
    private string BuildProposalSystemPrompt(BusinessRequest businessRequest)
    {
        var context = businessRequest.GetParameter<string>("context");
        var basePrompt = "You are an expert at creating software development proposals. Generate clear, actionable proposals that address the user's needs.";

        return context != null ? $"{basePrompt} Context: {context}" : basePrompt;
    }

    private string ResolveLanguagePreference(BusinessRequest businessRequest)
    {
        return LanguagePreferenceHelper.ResolveLanguagePreference(
            businessRequest.LanguagePreference,
            _settings);
    }

    /// <summary>
    /// Maps the raw preference to a locale the prompt provider accepts. Blank, "follow" and
    /// unsupported values all become en-US. A supported value is returned exactly as the caller
    /// wrote it, so "zh-cn" passes the case-insensitive check and comes back as "zh-cn", not
    /// "zh-CN".
    /// </summary>
    private string ResolveLocale(BusinessRequest businessRequest)
    {
        var languagePreference = businessRequest.LanguagePreference;
        if (string.IsNullOrWhiteSpace(languagePreference))
        {
            _logger.LogWarning("Language preference is null or empty, using default locale 'en-US'");
            return "en-US";
        }

        // "follow" means follow system language, which cannot be determined from the request
        if (languagePreference.Equals("follow", StringComparison.OrdinalIgnoreCase))
        {
            _logger.LogDebug("Language preference is 'follow', using default locale 'en-US'");
            return "en-US";
        }

        // Validate the language preference is a supported locale
        var supportedLocales = new[] { "zh-CN", "en-US" };
        if (supportedLocales.Contains(languagePreference, StringComparer.OrdinalIgnoreCase))
        {
            return languagePreference;
        }

        _logger.LogWarning("Unsupported language preference '{LanguagePreference}', using default locale 'en-US'", languagePreference);
        return "en-US";
    }

    /// <summary>
    /// Defaults to true when Parameters or the key is missing, the value is null, or the value is
    /// neither a bool nor a string that bool.TryParse accepts. For example, "False" parses to
    /// false, while "no" or 0 yield true.
    /// </summary>
    private static bool TryGetHasCustomTitle(BusinessRequest businessRequest)
    {
        if (businessRequest.Parameters == null ||
            !businessRequest.Parameters.TryGetValue("has_custom_title", out var value) ||
            value == null)
        {
            return true;
        }

        return value switch
        {
            bool boolValue => boolValue,
            string textValue when bool.TryParse(textValue, out var parsed) => parsed,
            _ => true
        };
    }

    /// <summary>
    /// Accepts a non-blank string, which is returned trimmed, or a non-empty Guid, which is
    /// returned in its default hyphenated form. Any other type, such as an int, and blank or empty
    /// values give null.
    /// </summary>
    private static string? ResolveHeroId(BusinessRequest businessRequest)
    {
        if (businessRequest.Parameters == null ||
            !businessRequest.Parameters.TryGetValue("heroId", out var value) ||
            value is null)
        {
            return null;
        }

        return value switch
        {
            string stringValue when !string.IsNullOrWhiteSpace(stringValue) => stringValue.Trim(),
            Guid guidValue when guidValue != Guid.Empty => guidValue.ToString(),
            _ => null
        };
    }
}
