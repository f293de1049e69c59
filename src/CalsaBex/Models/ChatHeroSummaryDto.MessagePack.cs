using System.ComponentModel.DataAnnotations;

using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

using Orleans;

namespace CalsaBex.Models;

/// <summary>
/// 当前对话所使用的主控英雄运行时信息快照（通过 <see cref="SessionMessageType.ExternalNotification" />
/// 下发到会话）。
/// - UI 层（聊天标题、成员面板）只消费 <see cref="HeroId" />/<see cref="Name" />/<see cref="Description" />/<see cref="Icon" />；
/// - 数据面板（详情模态框）消费 <see cref="ExecutorType" />/<see cref="AgentCliIcon" />/<see cref="ModelIcon" />/
///   <see cref="SecondaryModelLabel" /> 等运行时字段，渲染
///   「AgentCliName + AgentCliIcon + ModelName + ModelIcon + SecondaryModelLabel」为单卡片。
/// </summary>
[GenerateSerializer]
[Alias("PCode.Models.ChatHeroSummaryDto")]
[MessagePackObject]
public class ChatHeroSummaryDto
{
    /// <summary>英雄ID。</summary>
    [Id(0)]
    [Required]
    [Key("heroId")]
    public required string HeroId { get; set; } = string.Empty;

    /// <summary>英雄名。</summary>
    [Id(1)]
    [Required]
    [StringLength(200)]
    [Key("name")]
    public required string Name { get; set; } = string.Empty;

    /// <summary>英雄简介。</summary>
    [Id(2)]
    [StringLength(2000)]
    [Key("description")]
    public string? Description { get; set; }

    /// <summary>英雄图标（URL 或 Ant Design 图标名）。</summary>
    [Id(3)]
    [StringLength(200)]
    [Key("icon")]
    public string? Icon { get; set; }

    /// <summary>英雄绑定的执行器类型（区分 AI/EXTERNAL/HUMAN）。</summary>
    [Id(4)]
    [Key("executorType")]
    public AIProviderType ExecutorType { get; set; }

    /// <summary>执行器 ID（AgentCliId 或 ModelId）。</summary>
    [Id(5)]
    [StringLength(200)]
    [Key("agentCliId")]
    public string? AgentCliId { get; set; }

    /// <summary>AgentCli 展示名（来自 CliService；找不到时为 null 或空）。</summary>
    [Id(6)]
    [StringLength(200)]
    [Key("agentCliName")]
    public string? AgentCliName { get; set; }

    /// <summary>AgentCli 图标（URL 或图标名；找不到时为 null）。</summary>
    [Id(7)]
    [StringLength(200)]
    [Key("agentCliIcon")]
    public string? AgentCliIcon { get; set; }

    /// <summary>绑定模型 ID（ModelId）。</summary>
    [Id(8)]
    [StringLength(200)]
    [Key("modelId")]
    public string? ModelId { get; set; }

    /// <summary>模型展示名（来自模型注册表；找不到时为 null 或空）。</summary>
    [Id(9)]
    [StringLength(200)]
    [Key("modelName")]
    public string? ModelName { get; set; }

    /// <summary>模型图标（URL；找不到时为 null）。</summary>
    [Id(10)]
    [StringLength(200)]
    [Key("modelIcon")]
    public string? ModelIcon { get; set; }

    /// <summary>大/小模型标签：优先取结论槽（大），否则取思考议论槽（小）。</summary>
    [Id(11)]
    [StringLength(200)]
    [Key("secondaryModelLabel")]
    public string? SecondaryModelLabel { get; set; }
}
