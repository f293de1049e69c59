using System.ComponentModel.DataAnnotations;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 兼容旧 HTTP 客户端的请求体；实体写入由 HeroWorkflowAppService / Orleans 闭环承担。
/// </summary>
public class UpdateHeroDto
{
    /// <summary>
    /// 英雄名称
    /// </summary>
    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 是否启用
    /// </summary>
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// 执行器类型
    /// </summary>
    [Required]
    public AIProviderType ExecutorType { get; set; }

    /// <summary>
    /// 图标（可选）
    /// </summary>
    [StringLength(200)]
    public string? Icon { get; set; }

    /// <summary>
    /// 描述（可选）
    /// </summary>
    [StringLength(2000)]
    public string? Description { get; set; }

    /// <summary>
    /// 头像配置（可选）
    /// </summary>
    public HeroCustomAvatarDto? CustomAvatar { get; set; }

    /// <summary>
    /// 是否使用头像
    /// </summary>
    public bool UseCustomAvatar { get; set; } = false;

    /// <summary>
    /// 是否删除已上传头像
    /// </summary>
    public bool RemoveCustomAvatar { get; set; } = false;

    /// <summary>
    /// Soul定义（可选）
    /// </summary>
    [StringLength(8000)]
    public string? Soul { get; set; }

    /// <summary>
    /// Roster Creator 目录来源 ID（可选）
    /// </summary>
    [StringLength(64)]
    public string? SoulCatalogId { get; set; }

    /// <summary>
    /// 角色配置（必需）
    /// </summary>
    [Required]
    public HeroConfigurationDto Configuration { get; set; } = new HeroConfigurationDto();

    /// <summary>
    /// Agent CLI装备ID（必需）
    /// </summary>
    [Required]
    [StringLength(200)]
    public string CliEquipmentId { get; set; } = string.Empty;

    /// <summary>
    /// 模型装备ID（必需）
    /// </summary>
    [Required]
    [StringLength(200)]
    public string ModelEquipmentId { get; set; } = string.Empty;

    /// <summary>
    /// 模型（可选）
    /// </summary>
    [StringLength(200)]
    public string? Model { get; set; }

    /// <summary>
    /// 排序（可选）
    /// </summary>
    public int SortOrder { get; set; }

    /// <summary>
    /// Agent CLI 品牌系标识
    /// </summary>
    [StringLength(100)]
    public string? AgentCliFamily { get; set; }

    /// <summary>
    /// CLI+Model 品牌系标识
    /// </summary>
    [StringLength(100)]
    public string? ModelFamily { get; set; }

    /// <summary>
    /// CLI 与模型组合摘要
    /// </summary>
    [StringLength(1000)]
    public string? AgentCliModelSummary { get; set; }

    /// <summary>
    /// 风格装备 ID
    /// </summary>
    [StringLength(200)]
    public string? StyleEquipmentId { get; set; }
}
