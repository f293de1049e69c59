using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// 模型目录条目状态
/// </summary>
[GenerateSerializer]
public sealed class ModelCatalogEntryState
{
    /// <summary>
    /// 标识
    /// </summary>
    [Id(0)]
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// 关联的 Agent CLI 标识
    /// </summary>
    [Id(1)]
    public string AgentCliId { get; set; } = string.Empty;

    /// <summary>
    /// 模型族群
    /// </summary>
    [Id(2)]
    public string Family { get; set; } = string.Empty;

    /// <summary>
    /// 名称
    /// </summary>
    [Id(3)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 描述
    /// </summary>
    [Id(4)]
    public string? Summary { get; set; }

    /// <summary>
    /// 来源标签
    /// </summary>
    [Id(5)]
    public string? SourceLabel { get; set; }

    /// <summary>
    /// 排序顺序
    /// </summary>
    [Id(6)]
    public int? SortOrder { get; set; }

    /// <summary>
    /// 默认参数
    /// </summary>
    [Id(7)]
    public Dictionary<string, string?>? DefaultParameters { get; set; }

    /// <summary>
    /// 字段约束
    /// </summary>
    [Id(8)]
    public List<ModelFieldConstraintState>? FieldConstraints { get; set; }

    /// <summary>
    /// 图标
    /// </summary>
    [Id(9)]
    public string? Icon { get; set; }
}

/// <summary>
/// 模型目录系统项快照
/// </summary>
[GenerateSerializer]
public sealed class ModelCatalogSystemItemSnapshot
{
    /// <summary>
    /// 标识
    /// </summary>
    [Id(0)]
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// 显示名称
    /// </summary>
    [Id(1)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 模型族群（GLM/ARK 等）
    /// </summary>
    [Id(2)]
    public string Family { get; set; } = string.Empty;

    /// <summary>
    /// ACP Agent CLI 标识（兼容标准 ACP 客户端的参数名）
    /// </summary>
    [Id(3)]
    public string AgentCliId { get; set; } = string.Empty;

    /// <summary>
    /// 描述
    /// </summary>
    [Id(4)]
    public string? Summary { get; set; }

    /// <summary>
    /// 图标
    /// </summary>
    [Id(5)]
    public string? Icon { get; set; }

    /// <summary>
    /// 来源标签
    /// </summary>
    [Id(6)]
    public string? SourceLabel { get; set; }

    /// <summary>
    /// 排序顺序
    /// </summary>
    [Id(7)]
    public int? SortOrder { get; set; }

    /// <summary>
    /// 兼容的主系列標識
    /// </summary>
    [Id(9)]
    public List<string>? CompatiblePrimaryFamilies { get; set; }

    /// <summary>
    /// 默认参数
    /// </summary>
    [Id(10)]
    public Dictionary<string, string?>? DefaultParameters { get; set; }

    /// <summary>
    /// 字段约束集合
    /// </summary>
    [Id(11)]
    public List<ModelFieldConstraintState>? FieldConstraints { get; set; }

    /// <summary>
    /// auth top-level 模型切换项的偏好分组，例如 Byok
    /// </summary>
    [Id(12)]
    public string? PreferenceGroup { get; set; }
}

/// <summary>
/// 模型目录 grain 可持久化快照。
/// </summary>
[GenerateSerializer]
public sealed class ModelCatalogSnapshot
{
    /// <summary>
    /// 快照版本
    /// </summary>
    [Id(0)]
    public int Version = 0;

    /// <summary>
    /// 按 Agent CLI 标识索引的模型项字典
    /// </summary>
    [Id(1)]
    public Dictionary<string, List<ModelCatalogEntryState>>? EntriesByAgentCliId;
}
