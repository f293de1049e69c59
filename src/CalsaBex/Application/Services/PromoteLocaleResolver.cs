using System;
using System.Collections.Generic;
using System.Linq;

namespace CalsaBex.Application.Services;

/// <summary>
/// Resolves the promote site's requested UI locale to one of the catalog locales and
/// defines the fallback order used when picking a metadata string.
/// </summary>
/// <remarks>
/// This mapping MUST stay byte-for-byte in sync with index's
/// <c>tools/index-site/src/lib/i18n.ts</c> <c>resolveLocale</c> and
/// <c>PROMOTE_LOCALE_FALLBACKS</c>, so picked strings are what the site renders.
/// </remarks>
internal static class PromoteLocaleResolver
{
    /// <summary>
    /// Default locale. The unspecified case deliberately resolves to zh-CN, not the web UI
    /// default (en-US).
    /// </summary>
    public const string DefaultLocale = "zh-CN";

    /// <summary>Final safety net for an unsupported but parseable locale.</summary>
    public const string UnsupportedLocaleFallback = "en-US";

    /// <summary>
    /// Every catalog locale, ordered to mirror the <c>LANGUAGES</c> array in
    /// tools/index-site/pages/promote.html (zh-CN first, en-US third).
    /// </summary>
    public static IReadOnlyList<string> SupportedLocales { get; } =
    [
        "zh-CN",
        "zh-Hant",
        "en-US",
        "ja-JP",
        "ko-KR",
        "de-DE",
        "fr-FR",
        "es-ES",
        "pt-BR",
        "ru-RU",
    ];

    /// <summary>Ordered fallback chains, transcribed from <c>PROMOTE_LOCALE_FALLBACKS</c>.</summary>
    public static IReadOnlyDictionary<string, IReadOnlyList<string>> Fallbacks { get; } =
        new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal)
        {
            ["zh-CN"] = ["en-US"],
            ["zh-Hant"] = ["zh-CN", "en-US"],
            ["en-US"] = ["en-US"],
            ["ja-JP"] = ["en-US"],
            ["ko-KR"] = ["en-US"],
            ["de-DE"] = ["en-US"],
            ["fr-FR"] = ["en-US"],
            ["es-ES"] = ["en-US"],
            ["pt-BR"] = ["en-US"],
            ["ru-RU"] = ["en-US"],
        };

    /// <summary>
    /// Resolves a requested locale to a supported catalog locale, mirroring i18n.ts
    /// <c>resolveLocale</c>: empty becomes <see cref="DefaultLocale"/>; parseable languages
    /// map case-insensitively into the supported set, to zh-Hant/zh-CN for Chinese variants,
    /// or to a matching language fallback; anything else becomes <see cref="UnsupportedLocaleFallback"/>.
    /// </summary>
    public static string ResolveLocale(string? requested)
    {
        if (string.IsNullOrWhiteSpace(requested))
        {
            return DefaultLocale;
        }

        // Non-blank input that cannot be mapped goes to en-US, not to the zh-CN default.
        return Normalize(requested) ?? UnsupportedLocaleFallback;
    }

    /// <summary>
    /// Ordered lookup keys for picking a metadata string: the resolved locale, its bare
    /// language code, then the fallback chain's locales and languages. Duplicates are removed.
    /// </summary>
    public static IReadOnlyList<string> GetLookupKeys(string resolvedLocale)
    {
        // A locale without its own chain uses the en-US chain.
        IReadOnlyList<string> chain = Fallbacks.TryGetValue(resolvedLocale, out IReadOnlyList<string>? knownChain)
            ? knownChain
            : Fallbacks[UnsupportedLocaleFallback];

        List<string> keys = [];
        AddUnique(keys, resolvedLocale);
        // Example: "zh-Hant" yields zh-Hant, zh, zh-CN, en-US, then en, because zh is already
        // present.
        AddUnique(keys, LanguagePart(resolvedLocale));
        foreach (string locale in chain)
        {
            AddUnique(keys, locale);
        }

        // Bare languages come after every full chain locale, so a regional entry in the chain
        // beats a bare code.
        foreach (string locale in chain)
        {
            AddUnique(keys, LanguagePart(locale));
        }

        return keys;
    }

    /// <summary>
    /// Picks the first non-blank value whose key matches any of
    /// <see cref="GetLookupKeys"/>, trying the lookup keys in order (case-insensitive).
    /// Returns null when the dictionary is null, empty or has no usable match.
    /// </summary>
    public static string? PickLocalized(IReadOnlyDictionary<string, string>? values, string resolvedLocale)
    {
        if (values is null || values.Count == 0)
        {
            return null;
        }

        // The outer loop runs over lookup keys, so lookup-key priority decides the result, not
        // dictionary order.
        foreach (string key in GetLookupKeys(resolvedLocale))
        {
            // Key capitalization may differ from the lookup keys, so match OrdinalIgnoreCase.
            foreach (KeyValuePair<string, string> pair in values)
            {
                if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase)
                    && !string.IsNullOrWhiteSpace(pair.Value))
                {
                    // Returned trimmed; a key whose value is blank is skipped and the next lookup
                    // key is tried.
                    return pair.Value.Trim();
                }
            }
        }

        return null;
    }

    /// <summary>Maps a raw locale to a supported catalog locale, or null when it cannot be honoured.</summary>
    private static string? Normalize(string requested)
    {
        // Underscores become hyphens, so zh_TW and zh-TW are treated alike.
        string value = requested.Trim().Replace('_', '-').ToLowerInvariant();
        if (value.Length == 0)
        {
            return null;
        }

        // Traditional is checked first, so a tag like "zh-hant-cn" resolves to zh-Hant.
        bool traditionalChinese =
            value.Contains("-hant", StringComparison.Ordinal)
            || value is "zh-tw" or "zh-hk" or "zh-mo";
        if (traditionalChinese)
        {
            return "zh-Hant";
        }

        bool simplifiedChinese =
            value is "zh" or "zh-cn" or "zh-sg"
            || value.Contains("-hans", StringComparison.Ordinal);
        if (simplifiedChinese)
        {
            return DefaultLocale;
        }

        // Exact match first so regional locales win over the bare-language fallback below.
        foreach (string locale in SupportedLocales)
        {
            if (string.Equals(locale, value, StringComparison.OrdinalIgnoreCase))
            {
                return locale;
            }
        }

        // Example: "pt-PT" matches no supported locale exactly and falls to pt-BR by language.
        return LanguagePart(value) switch
        {
            "en" => "en-US",
            "ja" => "ja-JP",
            "ko" => "ko-KR",
            "de" => "de-DE",
            "fr" => "fr-FR",
            "es" => "es-ES",
            "pt" => "pt-BR",
            "ru" => "ru-RU",
            _ => null,
        };
    }

    /// <summary>Bare language code of a locale tag: the part before the region.</summary>
    private static string LanguagePart(string code)
    {
        int separator = code.IndexOf('-');
        return separator < 0 ? code : code[..separator];
    }

    private static void AddUnique(List<string> keys, string key)
    {
        if (!keys.Contains(key, StringComparer.Ordinal))
        {
            keys.Add(key);
        }
    }
}
