/*
 * Filters an agent template index down to the templates shown for one requested locale, then
 * rebuilds the tag filters from the templates that remain. Apply normalizes the locale through the
 * alias table and works out each template's languages from its declared fields. When a template
 * declares none, its languages are inferred from the script of its name and summary. IsIncluded
 * then decides which templates stay. The alias dictionaries are built once, when the type is
 * initialized; LocaleAliases is declared after SupportedDisplayLanguages because static
 * initializers run in textual order and it reads that array. English is both the fallback locale
 * and a language accepted under every locale.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Controllers;

public static class AgentTemplateLanguageFilter
{
    public const string EnglishLanguage = "en-US";
    public const string GenericChineseLanguage = "zh";
    private const string SimplifiedChineseLanguage = "zh-CN";
    private const string TraditionalChineseLanguage = "zh-Hant";
    private const string JapaneseLanguage = "ja-JP";
    private const string KoreanLanguage = "ko-KR";
    private const string RussianLanguage = "ru-RU";

    /// <summary>
    /// Maps each display locale to its aliases. Lookups are ordinal and inputs are lowercased and
    /// hyphenated before lookup, so the aliases must stay lowercase with hyphens. A bare "zh" maps
    /// to simplified Chinese here.
    /// </summary>
    private static readonly (string DisplayLocale, string[] Aliases)[] SupportedDisplayLanguages =
    [
        (SimplifiedChineseLanguage, ["zh", "zh-cn", "zh-hans", "zh-sg"]),
        (TraditionalChineseLanguage, ["zh-hant", "zh-tw", "zh-hk", "zh-mo"]),
        (EnglishLanguage, ["en", "en-us"]),
        (JapaneseLanguage, ["ja", "ja-jp"]),
        (KoreanLanguage, ["ko", "ko-kr"]),
        ("de-DE", ["de", "de-de", "de-at", "de-ch"]),
        ("fr-FR", ["fr", "fr-fr", "fr-ca", "fr-be", "fr-ch"]),
        ("es-ES", ["es", "es-es", "es-mx", "es-ar", "es-cl", "es-co"]),
        ("pt-BR", ["pt", "pt-br", "pt-pt"]),
        (RussianLanguage, ["ru", "ru-ru"])
    ];

    private static readonly IReadOnlyDictionary<string, string> LocaleAliases = BuildLocaleAliases();

    /// <summary>
    /// Aliases for language codes declared by catalog templates, checked before LocaleAliases in
    /// AddDeclaredLanguage. Generic "zh" is deliberately absent, so a template declared as plain
    /// "zh" keeps that value.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> CatalogLanguageAliases =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["en"] = EnglishLanguage,
            ["zh-cn"] = SimplifiedChineseLanguage,
            ["zh-tw"] = TraditionalChineseLanguage,
            ["ja-jp"] = JapaneseLanguage,
            ["ko-kr"] = KoreanLanguage,
            ["pt-br"] = "pt-BR"
        };

    /// <summary>
    /// Trims the locale, turns underscores into hyphens and lowercases it before lookup. For
    /// example "zh_TW" becomes "zh-tw" and resolves to "zh-Hant", while an unlisted "it-IT" falls
    /// back to "en-US", as does a blank or null locale.
    /// </summary>
    public static string NormalizeLocale(string? locale)
    {
        if (string.IsNullOrWhiteSpace(locale))
        {
            return EnglishLanguage;
        }

        var normalizedLocale = locale.Trim().Replace('_', '-').ToLowerInvariant();
        return LocaleAliases.TryGetValue(normalizedLocale, out var supportedLocale)
            ? supportedLocale
            : EnglishLanguage;
    }

    /// <summary>
    /// Expects an already normalized locale, for example "ja-JP" gives ["ja-JP", "en-US"], while
    /// English gives a single entry so it is not listed twice.
    /// </summary>
    public static List<string> GetIncludedLanguages(string displayLocale)
    {
        return string.Equals(displayLocale, EnglishLanguage, StringComparison.Ordinal)
            ? [EnglishLanguage]
            : [displayLocale, EnglishLanguage];
    }

    /// <summary>
    /// Collects Language first and then AvailableLanguages, normalized and deduplicated in that
    /// order. Script inference only runs when neither field yields a usable value, and it always
    /// yields exactly one language.
    /// </summary>
    public static List<string> ResolveTemplateLanguages(AgentTemplateSummaryDto template)
    {
        var languages = new List<string>();
        AddDeclaredLanguage(languages, template.Language);

        if (template.AvailableLanguages is not null)
        {
            foreach (var availableLanguage in template.AvailableLanguages)
            {
                AddDeclaredLanguage(languages, availableLanguage);
            }
        }

        return languages.Count > 0
            ? languages
            : [InferLanguageFromScript(template.Name, template.Summary)];
    }

    /// <summary>
    /// A template passes if any of its languages is English or equals the display locale, so
    /// English templates appear under every locale. Generic "zh" passes only for the two Chinese
    /// display locales; for example ["zh"] is excluded under "ja-JP" but included under "zh-Hant".
    /// </summary>
    public static bool IsIncluded(IReadOnlyList<string> templateLanguages, string displayLocale)
    {
        foreach (var language in templateLanguages)
        {
            // "zh" never equals a normalized display locale, so it needs its own test. The
            // continue lets later languages in the list still match.
            if (string.Equals(language, GenericChineseLanguage, StringComparison.Ordinal))
            {
                if (!IsChineseDisplayLanguage(displayLocale))
                {
                    continue;
                }

                return true;
            }

            if (string.Equals(language, EnglishLanguage, StringComparison.Ordinal) ||
                string.Equals(language, displayLocale, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Null entries in Templates are skipped and a null Templates list is treated as empty.
    /// TotalCount is taken before filtering, so a client can compare it with the returned list to
    /// see how many templates the locale hid.
    /// </summary>
    public static AgentTemplateTypeIndexResponseDto Apply(
        AgentTemplateTypeIndexResponseDto index,
        string locale)
    {
        var normalizedLocale = NormalizeLocale(locale);
        var sourceTemplates = index.Templates ?? [];
        var filteredTemplates = sourceTemplates
            .Where(template => template is not null &&
                               IsIncluded(ResolveTemplateLanguages(template), normalizedLocale))
            .ToList();

        // Header fields are copied unchanged, but the tag groups are rebuilt from the filtered
        // templates so the offered filters only name tags that some visible template carries.
        return new AgentTemplateTypeIndexResponseDto
        {
            Version = index.Version,
            GeneratedAt = index.GeneratedAt,
            TemplateType = index.TemplateType,
            Title = index.Title,
            Description = index.Description,
            AvailableTagGroups = BuildAvailableTagGroups(filteredTemplates),
            Templates = filteredTemplates,
            LanguageScope = new AgentTemplateLanguageScopeDto
            {
                Locale = normalizedLocale,
                IncludedLanguages = GetIncludedLanguages(normalizedLocale),
                TotalCount = sourceTemplates.Count
            }
        };
    }

    /// <summary>
    /// Registers each display locale's lowercased form and every alias. The indexer overwrites
    /// silently, so an alias repeated across entries would resolve to the later entry.
    /// </summary>
    private static Dictionary<string, string> BuildLocaleAliases()
    {
        var aliases = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (displayLocale, language) in SupportedDisplayLanguages)
        {
            aliases[displayLocale.ToLowerInvariant()] = displayLocale;
            foreach (var alias in language)
            {
                aliases[alias] = displayLocale;
            }
        }

        return aliases;
    }

    /// <summary>
    /// Blank values are ignored. Catalog aliases win first, then locale aliases, and otherwise the
    /// trimmed original is kept with its case unchanged. For example "zh_CN" gives "zh-CN", "ZH-HK"
    /// gives "zh-Hant" through LocaleAliases, and "it" stays "it" and only matches a display locale
    /// that is literally "it". Duplicates are dropped by ordinal comparison.
    /// </summary>
    private static void AddDeclaredLanguage(List<string> languages, string? declaredLanguage)
    {
        if (string.IsNullOrWhiteSpace(declaredLanguage))
        {
            return;
        }

        var trimmedLanguage = declaredLanguage.Trim();
        var normalizedAlias = trimmedLanguage.Replace('_', '-').ToLowerInvariant();
        // "zh" is kept out of the LocaleAliases lookup, which would map it to "zh-CN" and hide
        // generic Chinese templates from traditional Chinese readers.
        var normalizedLanguage = CatalogLanguageAliases.TryGetValue(normalizedAlias, out var catalogLanguage)
            ? catalogLanguage
            : !string.Equals(normalizedAlias, GenericChineseLanguage, StringComparison.Ordinal) &&
              LocaleAliases.TryGetValue(normalizedAlias, out var localeLanguage)
                ? localeLanguage
                : trimmedLanguage;

        if (!languages.Contains(normalizedLanguage, StringComparer.Ordinal))
        {
            languages.Add(normalizedLanguage);
        }
    }

    /// <summary>
    /// Name and summary are joined with a space; null parts interpolate as empty. Kana is checked
    /// before Han because Japanese text mixes both, so "東京 ガイド" gives "ja-JP". Then come Hangul and
    /// Cyrillic, and Han alone gives generic "zh". Text with none of these scripts is treated as
    /// English.
    /// </summary>
    private static string InferLanguageFromScript(string? name, string? summary)
    {
        var combined = $"{name} {summary}";
        var hasKana = false;
        var hasHangul = false;
        var hasCyrillic = false;
        var hasHan = false;

        // Every character is checked against all four scripts without an early exit; the
        // precedence is applied only after the scan.
        foreach (var character in combined)
        {
            hasKana |= IsKana(character);
            hasHangul |= IsHangul(character);
            hasCyrillic |= IsCyrillic(character);
            hasHan |= IsHan(character);
        }

        if (hasKana)
        {
            return JapaneseLanguage;
        }

        if (hasHangul)
        {
            return KoreanLanguage;
        }

        if (hasCyrillic)
        {
            return RussianLanguage;
        }

        if (hasHan)
        {
            return GenericChineseLanguage;
        }

        return EnglishLanguage;
    }

    /// <summary>
    /// Tests single UTF-16 code units. Surrogate halves fall outside every range in these helpers,
    /// so characters beyond the Basic Multilingual Plane never count toward any script.
    /// </summary>
    private static bool IsKana(char character)
    {
        return character is >= '\u3040' and <= '\u30ff' or >= '\u31f0' and <= '\u31ff' or >= '\uff66' and <= '\uff9d';
    }

    private static bool IsHangul(char character)
    {
        return character is >= '\u1100' and <= '\u11ff' or >= '\u3130' and <= '\u318f' or >= '\uac00' and <= '\ud7af';
    }

    private static bool IsCyrillic(char character)
    {
        return character is >= '\u0400' and <= '\u052f';
    }

    private static bool IsHan(char character)
    {
        return character is >= '\u3400' and <= '\u4dbf' or >= '\u4e00' and <= '\u9fff' or >= '\uf900' and <= '\ufaff';
    }

    /// <summary>
    /// Only these two locales accept templates tagged with generic "zh".
    /// </summary>
    private static bool IsChineseDisplayLanguage(string displayLocale)
    {
        return string.Equals(displayLocale, SimplifiedChineseLanguage, StringComparison.Ordinal) ||
               string.Equals(displayLocale, TraditionalChineseLanguage, StringComparison.Ordinal);
    }

    /// <summary>
    /// The input is materialized once because it is enumerated three times below.
    /// </summary>
    private static AgentTemplateTagGroupsDto BuildAvailableTagGroups(
        IEnumerable<AgentTemplateSummaryDto> templates)
    {
        var templateList = templates.ToList();

        return new AgentTemplateTagGroupsDto
        {
            Languages = CollectTagValues(
                templateList,
                template => template.TagGroups?.Languages),
            Domains = CollectTagValues(
                templateList,
                template => template.TagGroups?.Domains),
            Roles = CollectTagValues(
                templateList,
                template => template.TagGroups?.Roles)
        };
    }

    /// <summary>
    /// Null selector results count as empty and blank values are dropped. Deduplication and sorting
    /// are ordinal, so "AI" and "ai" both survive, and the order is stable across cultures.
    /// </summary>
    private static List<string> CollectTagValues(
        IEnumerable<AgentTemplateSummaryDto> templates,
        Func<AgentTemplateSummaryDto, IEnumerable<string>?> selector)
    {
        return templates
            .SelectMany(template => selector(template) ?? [])
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.Ordinal)
            .OrderBy(value => value, StringComparer.Ordinal)
            .ToList();
    }
}
