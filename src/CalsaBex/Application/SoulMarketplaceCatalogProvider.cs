/*
 * Builds an in-memory catalog of 500 persona entries from an embedded JSON resource by pairing
 * every main catalog with every orthogonal catalog. It then serves lookups by id, filtered queries
 * and the list of style types. The catalog loads lazily the first time GetAll, Query,
 * GetAvailableStyleTypes or a non-blank FindById needs it. All of them share the resulting
 * read-only state record. Loading checks the 50-by-10 source shape, derives each entry's id,
 * nickname, summary, snapshot prompt, example and keywords, and indexes the entries by id.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices.Contracts;

namespace CalsaBex.Application;

internal sealed class SoulMarketplaceCatalogProvider : ISoulMarketplaceCatalogProvider
{
    /// <summary>
    /// Web defaults use camelCase names and case-insensitive property matching when the catalog
    /// JSON is read.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// Splits the two core texts into keyword candidates on runs of full-width or ASCII punctuation
    /// and whitespace; it is compiled once because it runs for each pair during loading.
    /// </summary>
    private static readonly Regex KeywordSplitRegex = new("[，、；。,.:\\s]+", RegexOptions.Compiled);

    // 50 主 × 10 辅 = 500 组合。nickname 由主轴前缀与辅轴后缀拼接而成。
    private static readonly string[] MainHandleRoots =
    [
        "雾港", "夜航", "零帧", "星渊", "霓虹", "断云", "灰塔", "回声", "赤潮", "雾糖",
        "冷焰", "白噪", "月轨", "空域", "钨芯", "砂暴", "幽蓝", "锈雀", "孤岛", "银弦",
        "跃迁", "霜序", "碎光", "极昼", "暗潮", "风暴", "裂隙", "野火", "悬月", "深潜",
        "潮汐", "镜域", "焰尾", "星幕", "隐栈", "雾刃", "雷迹", "雪栈", "岚核", "夜阈",
        "像素", "荒频", "远界", "蓝焰", "棱镜", "余烬", "尘歌", "虚轴", "鲸落", "曜斑"
    ];
    /// <summary>
    /// Roots and suffixes are picked by Index minus one, so both arrays must stay in the order of
    /// the 1-based catalog indexes; reordering either array renames entries.
    /// </summary>
    private static readonly string[] OrthogonalHandleSuffixes =
    [
        "旅人", "猎手", "术师", "行者", "星使", "守望", "游侠", "司书", "领主", "咏者"
    ];

    /// <summary>
    /// Built by LoadState: All keeps main-then-orthogonal index order, ById holds the same entry
    /// instances under case-insensitive keys, and StyleTypes holds distinct sorted categories.
    /// </summary>
    private sealed record SoulMarketplaceCatalogState(
        IReadOnlyList<SoulMarketplaceCatalogEntry> All,
        IReadOnlyDictionary<string, SoulMarketplaceCatalogEntry> ById,
        IReadOnlyList<string> StyleTypes);

    private readonly Lazy<SoulMarketplaceCatalogState> _state;

    public SoulMarketplaceCatalogProvider()
    {
        // ExecutionAndPublication makes concurrent first callers wait for a single LoadState run;
        // if it throws, Lazy caches the exception and every later access rethrows it instead of
        // retrying.
        _state = new Lazy<SoulMarketplaceCatalogState>(LoadState, LazyThreadSafetyMode.ExecutionAndPublication);
    }

    public IReadOnlyList<SoulMarketplaceCatalogEntry> GetAll()
    {
        return _state.Value.All;
    }

    public SoulMarketplaceCatalogEntry? FindById(string soulCatalogId)
    {
        // A null or blank id returns null without forcing the catalog to load.
        if (string.IsNullOrWhiteSpace(soulCatalogId))
        {
            return null;
        }

        // Trimming plus the case-insensitive dictionary lets " SOUL-03-07 " find soul-03-07; on a
        // miss, entry stays null.
        _state.Value.ById.TryGetValue(soulCatalogId.Trim(), out var entry);
        return entry;
    }

    public IReadOnlyList<SoulMarketplaceCatalogEntry> Query(string? query, string? styleType)
    {
        // Blank filters become null and are ignored, so Query(null, "  ") returns every entry in
        // catalog order.
        var normalizedQuery = NormalizeOptional(query);
        var normalizedStyleType = NormalizeOptional(styleType);

        return GetAll()
            .Where(entry =>
                (normalizedStyleType is null ||
                 string.Equals(entry.StyleType, normalizedStyleType, StringComparison.OrdinalIgnoreCase)) &&
                (normalizedQuery is null || MatchesQuery(entry, normalizedQuery)))
            .ToList();
    }

    public IReadOnlyList<string> GetAvailableStyleTypes()
    {
        return _state.Value.StyleTypes;
    }

    private static bool MatchesQuery(SoulMarketplaceCatalogEntry entry, string query)
    {
        // The summary already contains both core texts, so a fragment of them matches even when it
        // was not kept as a keyword.
        return entry.DisplayName.Contains(query, StringComparison.OrdinalIgnoreCase)
            || entry.StyleType.Contains(query, StringComparison.OrdinalIgnoreCase)
            || entry.Summary.Contains(query, StringComparison.OrdinalIgnoreCase)
            || entry.MainCatalogName.Contains(query, StringComparison.OrdinalIgnoreCase)
            || entry.OrthogonalCatalogName.Contains(query, StringComparison.OrdinalIgnoreCase)
            || entry.Keywords.Any(keyword => keyword.Contains(query, StringComparison.OrdinalIgnoreCase));
    }

    private static string? NormalizeOptional(string? value)
    {
        var normalized = value?.Trim();
        return string.IsNullOrWhiteSpace(normalized) ? null : normalized;
    }

    private static SoulMarketplaceCatalogState LoadState()
    {
        // The resource is read from the assembly that contains this class; a missing resource
        // throws, and through Lazy that same failure reaches every later call.
        using var stream = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream("PCode.Application.SoulMarketplace.catalog-sources.json");
        if (stream is null)
        {
            throw new InvalidOperationException("Embedded SOUL Marketplace catalog resource was not found.");
        }

        var document = JsonSerializer.Deserialize<SoulMarketplaceCatalogSourceDocument>(stream, JsonOptions)
            ?? throw new InvalidOperationException("Failed to deserialize SOUL Marketplace catalog resource.");
        // Exactly 50 main and 10 orthogonal catalogs are required so that each index can have a
        // nickname seed; BuildNickname still checks each Index separately.
        if (document.MainCatalogs.Count != 50 || document.OrthogonalCatalogs.Count != 10)
        {
            throw new InvalidOperationException(
                $"Unexpected SOUL catalog source shape: {document.MainCatalogs.Count} main catalogs, {document.OrthogonalCatalogs.Count} orthogonal catalogs.");
        }

        var entries = new List<SoulMarketplaceCatalogEntry>(document.MainCatalogs.Count * document.OrthogonalCatalogs.Count);
        // Sorting by Index fixes the output order, e.g. soul-01-01 through soul-01-10 come before
        // soul-02-01.
        foreach (var main in document.MainCatalogs.OrderBy(item => item.Index))
        {
            foreach (var orthogonal in document.OrthogonalCatalogs.OrderBy(item => item.Index))
            {
                // Indexes 3 and 7 format as soul-03-07; duplicate Index values give duplicate ids,
                // which makes the ToDictionary call below throw.
                var soulCatalogId = $"soul-{main.Index:00}-{orthogonal.Index:00}";
                var nickname = BuildNickname(main, orthogonal);
                var summary = $"{main.Core}；表达规则：{orthogonal.Core}";
                var keywords = BuildKeywords(main, orthogonal);
                // The provenance text is the same for every entry: both source paths followed by
                // the combination formula in parentheses.
                entries.Add(new SoulMarketplaceCatalogEntry(
                    soulCatalogId,
                    nickname,
                    main.Category,
                    summary,
                    BuildSoulSnapshot(main, orthogonal),
                    BuildExample(main, orthogonal),
                    $"{document.Provenance.MainPath} × {document.Provenance.OrthPath} ({document.Provenance.CombinationFormula})",
                    main.Name,
                    orthogonal.Name,
                    keywords));
            }
        }

        var byId = entries.ToDictionary(item => item.SoulCatalogId, StringComparer.OrdinalIgnoreCase);
        // Style types come only from main catalog categories, deduplicated and sorted ignoring
        // case.
        var styleTypes = document.MainCatalogs
            .Select(item => item.Category)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(item => item, StringComparer.OrdinalIgnoreCase)
            .ToList();
        return new SoulMarketplaceCatalogState(entries, byId, styleTypes);
    }

    private static IReadOnlyList<string> BuildKeywords(
        SoulMarketplaceMainCatalogSource main,
        SoulMarketplaceOrthogonalCatalogSource orthogonal)
    {
        // The case-insensitive set drops repeats, so a name equal to the category counts once.
        var keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            main.Category,
            main.Name,
            orthogonal.Name
        };

        // A space joins the two cores, so the last main token and the first orthogonal token stay
        // separate.
        foreach (var token in KeywordSplitRegex.Split(main.Core + " " + orthogonal.Core))
        {
            // Strips surrounding full-width and ASCII brackets and quotes; empty tokens from
            // leading or trailing separators fail the 2-to-16 length check.
            var trimmed = token.Trim('「', '」', '（', '）', '(', ')', '"', '\'');
            if (trimmed.Length is >= 2 and <= 16)
            {
                keywords.Add(trimmed);
            }

            // The cap is checked after each token, so there are at most 12 keywords; three
            // distinct seeds leave room for nine tokens.
            if (keywords.Count >= 12)
            {
                break;
            }
        }

        return keywords.OrderBy(item => item, StringComparer.OrdinalIgnoreCase).ToList();
    }

    private static string BuildNickname(
        SoulMarketplaceMainCatalogSource main,
        SoulMarketplaceOrthogonalCatalogSource orthogonal)
    {
        if (main.Index is < 1 or > 50)
        {
            throw new InvalidOperationException($"Main catalog index {main.Index} is outside the nickname seed range.");
        }

        if (orthogonal.Index is < 1 or > 10)
        {
            throw new InvalidOperationException($"Orthogonal catalog index {orthogonal.Index} is outside the nickname seed range.");
        }

        // Indexes 1 and 1 give the first root joined with the first suffix; the range checks above
        // keep both lookups inside the arrays.
        var root = MainHandleRoots[main.Index - 1];
        var suffix = OrthogonalHandleSuffixes[orthogonal.Index - 1];
        return root + suffix;
    }

    private static string BuildSoulSnapshot(
        SoulMarketplaceMainCatalogSource main,
        SoulMarketplaceOrthogonalCatalogSource orthogonal)
    {
        const char idDelimiter = '\n';
        var lines = new[]
        {
            // 主角核心
            $"你的人设内核来自「{main.Name}」：{main.Core}",
            $"保持以下标志性语言特征：{main.Signature}",
            // 辅群体核心
            $"你的表达规则来自「{orthogonal.Name}」：{orthogonal.Core}",
            $"必须遵循这些输出约束：{orthogonal.Signature.Replace('\n', ' ')}",
        };
        // Gives four newline-separated lines; the orthogonal signature has its own newlines
        // replaced by spaces so its constraints stay on one line.
        return string.Join(idDelimiter, lines);
    }

    private static string BuildExample(
        SoulMarketplaceMainCatalogSource main,
        SoulMarketplaceOrthogonalCatalogSource orthogonal)
    {
        return $"示例：先以「{main.Name}」的人设立场接住用户，再按「{orthogonal.Name}」的表达规则组织回应。";
    }
}
