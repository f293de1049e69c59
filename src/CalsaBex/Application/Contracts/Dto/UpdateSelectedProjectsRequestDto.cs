using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 更新选中项目列表的请求
/// </summary>
public class UpdateSelectedProjectsRequestDto
{
    /// <summary>
    /// 选中项目ID列表（空数组表示清空）
    /// </summary>
    [Required]
    public List<string> SelectedProjectIds { get; set; } = new List<string>();
}
