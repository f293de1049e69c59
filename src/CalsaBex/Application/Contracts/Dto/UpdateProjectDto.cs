using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 更新项目DTO
/// </summary>
public class UpdateProjectDto
{
    /// <summary>
    /// 项目名称
    /// </summary>
    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 项目路径
    /// </summary>
    [Required]
    [StringLength(1000)]
    public string Path { get; set; } = string.Empty;

    /// <summary>
    /// 项目描述（可选）
    /// </summary>
    [StringLength(1000)]
    public string? Description { get; set; }
}
