/*
 * Stores and reads the user's AI reply language preference through a shared frontend config store.
 * SetAILanguageAsync normalizes the preference. When the preference is "follow" or null, it also
 * normalizes the current interface language. It then hands both values to the store and logs the
 * state the store returns. The three getters each read the same stored state and return one of its
 * fields: the raw preference, the last known interface language, or the effective language.
 */
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

[AutoConstructor]
public partial class AILanguageAppService : ApplicationService, IAILanguageAppService
{
    private readonly IFrontendConfigStore _frontendConfigStore;

    public async Task SetAILanguageAsync(string language, string? currentInterfaceLanguage = null)
    {
        // A null preference skips normalization and goes to the store as is. A value the rules
        // reject raises UserFriendlyException, which is logged with the allowed values and
        // rethrown unchanged.
        if (language != null)
        {
            try
            {
                language = FrontendConfigLanguageRules.NormalizeAiPreference(language);
            }
            catch (UserFriendlyException)
            {
                Logger.LogWarning(
                    "Invalid AI language preference: {Language}. Supported values: follow, zh-CN, en-US",
                    language);
                throw;
            }
        }

        // The interface language is normalized only when the preference follows the interface.
        // With an explicit preference such as "en-US", it reaches the store unnormalized.
        if ((language == "follow" || language == null) &&
            currentInterfaceLanguage != null)
        {
            try
            {
                currentInterfaceLanguage = NormalizeInterfaceLanguageAlias(currentInterfaceLanguage);
            }
            catch (UserFriendlyException)
            {
                Logger.LogWarning(
                    "Invalid current interface language: {CurrentInterfaceLanguage}. Supported values: zh-CN, en-US",
                    currentInterfaceLanguage);
                throw;
            }
        }

        var state = await _frontendConfigStore.SetAiLanguageAsync(language, currentInterfaceLanguage);
        Logger.LogInformation(
            "AI language preference set to: {Language}, Last known interface language: {LastKnown}",
            state.Preference,
            state.LastKnownInterfaceLanguage);
    }

    /// <summary>
    /// Null passes through as null so callers need no guard; any other value goes to the shared
    /// alias rules.
    /// </summary>
    internal static string? NormalizeInterfaceLanguageAlias(string? currentInterfaceLanguage)
    {
        if (currentInterfaceLanguage is null)
        {
            return null;
        }

        return FrontendConfigLanguageRules.NormalizeInterfaceLanguageAlias(currentInterfaceLanguage);
    }

    public async Task<string?> GetAILanguageAsync()
    {
        var state = await _frontendConfigStore.GetAiLanguageStateAsync();
        var language = state.Preference;
        Logger.LogDebug("AI language preference retrieved: {Language}", language ?? "null (follow)");
        return language;
    }

    public async Task<string> GetLastKnownInterfaceLanguageAsync()
    {
        var state = await _frontendConfigStore.GetAiLanguageStateAsync();
        var language = state.LastKnownInterfaceLanguage;
        // The "zh-CN" fallback only changes the log text; the method still returns the stored
        // value.
        Logger.LogDebug("Last known interface language retrieved: {Language}", language ?? "zh-CN");
        return language;
    }

    public async Task<string> GetEffectiveAILanguageAsync()
    {
        var state = await _frontendConfigStore.GetAiLanguageStateAsync();
        var language = state.EffectiveLanguage;
        Logger.LogDebug("Effective AI language retrieved: {Language}", language);
        return language;
    }
}

/// <summary>
/// With nothing stored, the state follows the interface, whose language is taken as zh-CN, so the
/// effective language is zh-CN as well.
/// </summary>
public sealed class FrontendConfigAiLanguageState
{
    public string Preference { get; init; } = "follow";

    public string LastKnownInterfaceLanguage { get; init; } = "zh-CN";

    public string EffectiveLanguage { get; init; } = "zh-CN";
}
