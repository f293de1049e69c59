/*
 * A batch hero-creation request, plus a static pool of automatic names chosen by UI culture. The
 * request carries the count, the Agent Cli and model equipment ids, an avatar strategy with its
 * optional series key or shared custom avatar id, an optional naming seed and an optional explicit
 * name list. GetPool asks IsChineseCulture which of two fixed name lists applies, and returns that
 * list.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 批量创建执行器请求数据传输对象。
/// </summary>
public class BatchCreateHeroDto
{
    /// <summary>
    /// 指定创建个数。
    /// </summary>
    public int Count { get; set; } = 1;

    /// <summary>
    /// Agent Cli 装备 Id。
    /// </summary>
    [Required]
    [StringLength(200)]
    public string AgentCliId { get; set; } = string.Empty;

    /// <summary>
    /// 模型装备 Id。
    /// </summary>
    [Required]
    [StringLength(200)]
    public string ModelId { get; set; } = string.Empty;

    /// <summary>
    /// 小队头像策略。
    /// </summary>
    [Required]
    public BatchCreateHeroAvatarStrategy AvatarStrategy { get; set; }

    /// <summary>
    /// 预置宠物头像系列 key。
    /// </summary>
    [StringLength(100)]
    public string? AvatarSeriesKey { get; set; }

    /// <summary>
    /// 现有自定义头像 id。
    /// </summary>
    [StringLength(64)]
    public string? SharedCustomAvatarId { get; set; }

    /// <summary>
    /// 可选自动命名随机种子，保证测试可复现。
    /// </summary>
    public int? NameSeed { get; set; }

    /// <summary>
    /// 显式名称列表，用于覆盖自动池命名。
    /// </summary>
    public List<string>? HeroNames { get; set; }
}

/// <summary>
/// 批量创建自动命名池。
/// </summary>
public static class BatchCreateHeroNamePool
{
    /// <summary>
    /// Returns the shared static list itself, not a copy. A null culture is passed on to
    /// IsChineseCulture, which falls back to the current UI culture. Examples: "zh-CN" gives
    /// ChineseNames and "en-US" gives EnglishNames.
    /// </summary>
    public static IReadOnlyList<string> GetPool(CultureInfo? culture = null)
    {
        return IsChineseCulture(culture) ? ChineseNames : EnglishNames;
    }

    /// <summary>
    /// Only the culture name's prefix decides the result, so neutral and regional Chinese cultures
    /// such as "zh", "zh-Hans" and "zh-TW" all count as Chinese.
    /// </summary>
    public static bool IsChineseCulture(CultureInfo? culture = null)
    {
        // When no culture is passed, the thread's CurrentUICulture decides, so the same call can
        // return different pools on threads with different UI cultures.
        var cultureName = culture?.Name ?? CultureInfo.CurrentUICulture.Name;
        // An ordinal, case-insensitive comparison keeps the check independent of the current
        // culture's casing rules, so "ZH-cn" still matches.
        return cultureName.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Holds 100 names in 20 rows of five, exposed only as IReadOnlyList so callers get no mutating
    /// members through it. Static fields are initialized before any static method can run, so
    /// GetPool can refer to these lists even though they are declared after it.
    /// </summary>
    public static readonly IReadOnlyList<string> ChineseNames =
    [
        "云岚星刃", "霜羽夜歌", "苍曜龙骁", "月影流光", "赤焰长风",
        "星澜逐影", "风岚裂空", "玄霆破晓", "暮雪鸣刃", "天穹孤锋",
        "雷烬霜牙", "银月逐风", "炽翎焚歌", "黑潮夜刃", "晨曦星痕",
        "烈阳断岳", "朔风苍狼", "灵汐幻羽", "赤霄惊鸿", "玄火逐日",
        "霜华落刃", "夜澜逐月", "龙渊破军", "星火孤城", "风吟长歌",
        "暮云裂影", "苍雪霆歌", "月烬流岚", "曜金断空", "玄霜逐星",
        "赤雷鸣锋", "幽岚暮羽", "晨星踏雪", "烈羽焚天", "墨潮逐浪",
        "风曜战歌", "霜刃飞光", "星陨逐风", "寒川裂岳", "夜幕苍痕",
        "龙曜惊雷", "云烬星河", "月霆逐影", "赤焰鸣沙", "朔雪长夜",
        "玄岚断海", "苍炎逐日", "风雪孤锋", "灵曜追云", "暮火裂空",
        "星岚鸣剑", "夜霜逐电", "雷羽焚影", "银烬长歌", "云曜惊鸿",
        "月华断潮", "霜狼逐月", "苍穹烈刃", "风痕落星", "星焰逐光",
        "夜岚踏火", "赤霆流影", "玄月断岳", "晨曦惊雷", "暮霜裂刃",
        "苍羽逐浪", "烈风鸣空", "云火逐霄", "银岚长锋", "朔曜追光",
        "星痕断夜", "赤羽逐电", "霜烬鸣沙", "夜潮裂空", "龙焰逐风",
        "云霆长歌", "月刃惊鸿", "苍雷逐月", "风曜破军", "玄焰流岚",
        "星澜断空", "暮羽逐星", "烈霜追影", "银火裂岳", "夜雪鸣锋",
        "龙岚逐日", "朔风惊潮", "赤月断刃", "云影逐浪", "玄霆长夜",
        "苍焰追云", "风刃鸣雷", "星火裂空", "夜曜流光", "霜羽断海",
        "龙霄逐影", "晨月鸣歌", "烈潮破晓", "云岚逐星", "赤曜长空"
    ];

    /// <summary>
    /// The English pool also holds 100 names in 20 rows of five, so both cultures offer pools of
    /// the same size.
    /// </summary>
    public static readonly IReadOnlyList<string> EnglishNames =
    [
        "Aether Vayne", "Ashen Draven", "Astrid Stormveil", "Auron Nightbane", "Briar Emberfall",
        "Briggs Ironhowl", "Caelan Duskwalker", "Cassia Moonflare", "Cedric Thornshield", "Cyra Starfrost",
        "Darian Blacktide", "Delia Ravenshard", "Dorian Sunreaver", "Eira Frostwhisper", "Elric Dawnforge",
        "Ember Vale", "Evelyn Shadowfen", "Faelan Swiftmark", "Fiora Nightbloom", "Garrick Stonefang",
        "Gwen Starling", "Hadrian Wolfscar", "Helena Voidsong", "Icarus Flint", "Illyra Dreamthorn",
        "Iris Goldleaf", "Jarek Ashfall", "Juno Silvermere", "Kael Riftborn", "Kara Stormfang",
        "Kieran Voss", "Liora Mistvale", "Lucian Crowe", "Lyra Dawnmist", "Magnus Ironvein",
        "Maelis Starweaver", "Mira Thornwind", "Nadia Brightlance", "Nero Valeblade", "Nyra Frostvale",
        "Orion Nightstar", "Petra Emberlyn", "Quinn Darkwater", "Rhea Sunspire", "Rowan Grimblade",
        "Sabin Stormhart", "Selene Ashbloom", "Seraph Vale", "Silas Thorncrest", "Sylvia Runefall",
        "Talia Frostwing", "Thane Everdark", "Thea Moonstrike", "Torin Blackoak", "Uriel Stormward",
        "Vera Nightshade", "Vesper Hollow", "Viola Sunshadow", "Wren Emberwild", "Xander Riftblade",
        "Yara Thornveil", "Zane Grimward", "Alaric Stormrune", "Amara Duskshard", "Arden Flamecrest",
        "Arlen Coldbrook", "Bellamy Nightroot", "Bianca Valehart", "Calder Skyrend", "Celeste Ironbloom",
        "Corin Duskbane", "Dahlia Stormgleam", "Damien Frostbrand", "Elara Mooncrest", "Elias Ashenford",
        "Freya Thornsong", "Galen Starforge", "Giselle Nightfrost", "Harlan Riftgale", "Isolde Emberwake",
        "Jasper Thornwall", "Kaida Brightforge", "Leona Shadecrest", "Lorcan Stormveil", "Maren Duskhollow",
        "Mira Solstice", "Niall Embercrest", "Odessa Runehart", "Percival Darkthorn", "Riven Hollowmere",
        "Sable Wintermere", "Thalia Starborn", "Ulric Dawnveil", "Valen Nightbrook", "Verena Frostbriar",
        "Wynn Emberford", "Xanthe Duskwhisper", "Yselle Ravenfall", "Zephyr Stormcrown", "Zara Moonveil"
    ];
}
