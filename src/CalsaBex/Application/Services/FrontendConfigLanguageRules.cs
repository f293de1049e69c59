using Volo.Abp;

namespace CalsaBex.Application.Services;

/// <summary>
/// Language codes of the frontend config. The interface speaks zh-CN or en-US (the file keeps the
/// UI language as zh-CN or en); the AI language preference is one of those two or "follow", which
/// follows the interface.
/// </summary>
public static class FrontendConfigLanguageRules
{
    public const string Chinese = "zh-CN";
    public const string English = "en-US";
    public const string Follow = "follow";
    private const string EnglishUiLanguage = "en";

    /// <summary>Maps zh/en spellings to zh-CN or en-US; anything else gives null.</summary>
    public static string? NormalizeStartupInterfaceLanguageOrNull(string? language)
    {
        var normalized = language?.Trim().Replace('_', '-').ToLowerInvariant();
        return normalized switch
        {
            null or "" => null,
            "zh" or "zh-cn" or "zh-hans" or "zh-hans-cn" => Chinese,
            "en" or "en-us" => English,
            _ => null
        };
    }

    /// <summary>Throws a user-facing error for a language that is not zh-CN or en-US.</summary>
    public static string NormalizeInterfaceLanguageAlias(string language)
    {
        return NormalizeStartupInterfaceLanguageOrNull(language)
               ?? throw new UserFriendlyException($"Unsupported interface language: {language}. Supported values: zh-CN, en-US");
    }

    /// <summary>Chinese stays zh-CN; every other value falls back to the file's default en.</summary>
    public static string NormalizeUiLanguage(string? uiLanguage)
    {
        return NormalizeStartupInterfaceLanguageOrNull(uiLanguage) == Chinese ? Chinese : EnglishUiLanguage;
    }

    public static string ResolveAiLanguageFromUiLanguage(string? uiLanguage)
    {
        return NormalizeStartupInterfaceLanguageOrNull(uiLanguage) ?? English;
    }

    /// <summary>A blank preference means follow; an unsupported one throws a user-facing error.</summary>
    public static string NormalizeAiPreference(string? language)
    {
        if (string.IsNullOrWhiteSpace(language) || string.Equals(language.Trim(), Follow, StringComparison.OrdinalIgnoreCase))
        {
            return Follow;
        }

        return NormalizeStartupInterfaceLanguageOrNull(language)
               ?? throw new UserFriendlyException($"Unsupported AI language: {language}. Supported values: follow, zh-CN, en-US");
    }

    /// <summary>"follow" takes the interface language, zh-CN when that is unknown.</summary>
    public static string ResolveEffectiveAiLanguage(string aiPreference, string currentInterfaceLanguage)
    {
        return aiPreference == Follow
            ? NormalizeStartupInterfaceLanguageOrNull(currentInterfaceLanguage) ?? Chinese
            : aiPreference;
    }
}
