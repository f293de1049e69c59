using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Special Emergency Team 更新请求DTO
/// </summary>
public class UpdateHeroSpecialEmergencyTeamDto
{
    /// <summary>
    /// 英雄ID列表（按顺序）
    /// </summary>
    [Required]
    public List<string> HeroIds { get; set; } = new List<string>();

    /// <summary>
    /// Enables optimistic concurrency for mutating composite calls.
    /// Null preserves legacy last-write-wins behavior.
    /// </summary>
    public int? ExpectedVersion { get; set; }
}
