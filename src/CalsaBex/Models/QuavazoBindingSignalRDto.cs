using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Models;

/// <summary>
/// Quavazo 绑定信号 DTO
/// 用于 SignalR 实时推送数字英雄绑定数据
/// </summary>
public class QuavazoBindingSignalRDto
{
    /// <summary>
    /// 数字英雄 ID（如 1000001）
    /// </summary>
    [Required]
    public required string HeroId { get; set; }

    /// <summary>
    /// 数字英雄名称
    /// </summary>
    [Required]
    public required string HeroName { get; set; }

    /// <summary>
    /// 数字英雄图标 URL
    /// </summary>
    public string? HeroIcon { get; set; }

    /// <summary>
    /// 算力余额
    /// </summary>
    [Required]
    public required long Balance { get; set; }
}
