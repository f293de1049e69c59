/*
 * Records one hero choice for a stage within a given story outline, along with the provider used
 * for it and whether a fallback was taken. Every member has an Orleans [Id] from 0 to 9 and a
 * MessagePack key equal to its JSON name, so all three formats carry the same fields. Strings
 * default to "" rather than null, so readers need no null checks after plain construction. Unlike
 * the executor info record, setters are public and the record can be changed after creation.
 */
using System;

namespace CalsaBex.Models;

/// <summary>
/// Stage 英雄选择条目。
/// </summary>
[GenerateSerializer]
[GenerateAlias]
[MessagePack.MessagePackObject]
public record StageHeroSelectionDto
{
    /// <summary>Stage 名称</summary>
    [System.Text.Json.Serialization.JsonPropertyName("stageKey")]
    [MessagePack.Key("stageKey")]
    [Id(0)]
    public string StageKey { get; set; } = "";

    /// <summary>故事大纲 ScriptKey（用于区分不同故事）</summary>
    [System.Text.Json.Serialization.JsonPropertyName("scriptKey")]
    [MessagePack.Key("scriptKey")]
    [Id(1)]
    public string ScriptKey { get; set; } = "";

    /// <summary>故事大纲名称（用于展示）</summary>
    [System.Text.Json.Serialization.JsonPropertyName("scenarioName")]
    [MessagePack.Key("scenarioName")]
    [Id(2)]
    public string ScenarioName { get; set; } = "";

    /// <summary>选中的英雄 GUID</summary>
    [System.Text.Json.Serialization.JsonPropertyName("heroId")]
    [MessagePack.Key("heroId")]
    [Id(3)]
    public string HeroId { get; set; } = "";

    /// <summary>选中的英雄名称(用于展示)</summary>
    [System.Text.Json.Serialization.JsonPropertyName("heroName")]
    [MessagePack.Key("heroName")]
    [Id(4)]
    public string HeroName { get; set; } = "";

    /// <summary>英雄图标(用于展示)</summary>
    [System.Text.Json.Serialization.JsonPropertyName("heroIcon")]
    [MessagePack.Key("heroIcon")]
    [Id(5)]
    public string HeroIcon { get; set; } = "";

    /// <summary>选中的 Provider 类型</summary>
    [System.Text.Json.Serialization.JsonPropertyName("executorType")]
    [MessagePack.Key("executorType")]
    [Id(6)]
    public AIProviderType ExecutorType { get; set; }

    /// <summary>是否使用了降级方案</summary>
    [System.Text.Json.Serialization.JsonPropertyName("usedFallback")]
    [MessagePack.Key("usedFallback")]
    [Id(7)]
    public bool UsedFallback { get; set; }

    /// <summary>
    /// Defaults to "auto" when the caller does not set it; Id(8) must stay fixed, and any new
    /// member needs an unused number above 9 so data already stored keeps reading correctly.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("selectionSource")]
    [MessagePack.Key("selectionSource")]
    [Id(8)]
    public string SelectionSource { get; set; } = "auto";

    /// <summary>选择时间</summary>
    [System.Text.Json.Serialization.JsonPropertyName("selectedAt")]
    [MessagePack.Key("selectedAt")]
    [Id(9)]
    public DateTime SelectedAt { get; set; }
}
