using System;

namespace CalsaBex.Models;

/// <summary>
/// Stage 执行器注册元数据
/// </summary>
#pragma warning disable ORLEANS0004 // only the [Id] members travel through Orleans, as documented below
[GenerateSerializer]
[GenerateAlias]
[MessagePack.MessagePackObject]
public record StageExecutorInfoDto
{
    /// <summary>
    /// Id(0) and Id(1) are the only Orleans field numbers here; init-only setters mean a changed
    /// snapshot is built with a `with` expression, not edited in place.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("providerType")]
    [MessagePack.Key("providerType")]
    [Id(0)]
    public AIProviderType ProviderType { get; init; }

    /// <summary>实际可用的 API Key 数量</summary>
    [System.Text.Json.Serialization.JsonPropertyName("availableKeyCount")]
    [MessagePack.Key("availableKeyCount")]
    public int? AvailableKeyCount { get; init; }

    /// <summary>冷却中的 Key 数量</summary>
    [System.Text.Json.Serialization.JsonPropertyName("cooldownKeyCount")]
    [MessagePack.Key("cooldownKeyCount")]
    public int? CooldownKeyCount { get; init; }

    /// <summary>是否不依赖 API Key</summary>
    [System.Text.Json.Serialization.JsonPropertyName("keyless")]
    [MessagePack.Key("keyless")]
    public bool IsKeyless { get; init; }

    /// <summary>Provider 显示名</summary>
    [System.Text.Json.Serialization.JsonPropertyName("displayName")]
    [MessagePack.Key("displayName")]
    public string? DisplayName { get; init; }

    /// <summary>Provider 描述</summary>
    [System.Text.Json.Serialization.JsonPropertyName("description")]
    [MessagePack.Key("description")]
    public string? Description { get; init; }

    /// <summary>最后更新时间</summary>
    [System.Text.Json.Serialization.JsonPropertyName("lastUpdated")]
    [MessagePack.Key("lastUpdated")]
    [Id(1)]
    public DateTime LastUpdated { get; init; }
}
