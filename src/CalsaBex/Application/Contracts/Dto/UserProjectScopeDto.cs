using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 用户项目范围配置DTO
/// </summary>
public class UserProjectScopeDto
{
    /// <summary>
    /// 用户ID
    /// </summary>
    public string UserId { get; set; } = string.Empty;

    /// <summary>
    /// 范围模式
    /// 0 = WholeSoul（整个Soul，Admin用户默认）
    /// 1 = SelectedProjects（选中的Projects，普通用户默认根据角色过滤）
    /// </summary>
    public int ScopeMode { get; set; }

    /// <summary>
    /// 选中的项目ID列表（当ScopeMode=1时）
    /// </summary>
    public List<string>? SelectedProjectIds { get; set; }

    /// <summary>
    /// 最后修改时间
    /// </summary>
    public DateTime LastModifiedAt { get; set; }
}
