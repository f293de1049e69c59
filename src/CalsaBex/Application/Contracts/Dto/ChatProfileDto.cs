namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 当前用户聊天资料 DTO
/// </summary>
public class ChatProfileDto
{
    /// <summary>
    /// 服务端兜底昵称（用于接口驱动的聊天头像展示）
    /// </summary>
    public string? Nickname { get; set; }

    /// <summary>
    /// 昵称是否来自用户自定义（而非兜底）
    /// </summary>
    public bool HasCustomNickname { get; set; }

    /// <summary>
    /// 当前头像图片ID，便于本地缓存与渲染决策
    /// </summary>
    public string? AvatarImageId { get; set; }

    /// <summary>
    /// 当前头像图片URL
    /// </summary>
    public string? AvatarPreviewUrl { get; set; }

    /// <summary>
    /// 哈吉流协议的头像图片URL（黑底500x500 PNG）
    /// </summary>
    public string? AvatarCalreroImageUrl { get; set; }

    /// <summary>
    /// 头像是否来自用户自定义（而非兜底）
    /// </summary>
    public bool HasCustomAvatar { get; set; }

    /// <summary>
    /// 最后更新时间（UTC）
    /// </summary>
    public DateTimeOffset? UpdatedAt { get; set; }
}
