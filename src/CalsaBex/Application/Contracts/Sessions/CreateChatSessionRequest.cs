using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Sessions;

/// <summary>
/// Chat session request; Title and ProjectId are required and the Hero fields are optional.
/// </summary>
public class CreateChatSessionRequest
{
    [Required]
    public string Title { get; set; } = string.Empty;

    [Required]
    public Guid ProjectId { get; set; }

    public bool IsDefaultTitle { get; set; }

    /// <summary>
    /// 当前会话指定的 Hero ID。
    /// </summary>
    public string? HeroId { get; set; }

    /// <summary>
    /// 当前会话指定的 Hero 展示名称快照。
    /// </summary>
    public string? HeroName { get; set; }

    /// <summary>
    /// 会话元数据
    /// </summary>
    public Dictionary<string, string>? Metadata { get; set; }
}
