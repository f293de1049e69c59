namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 被撤销消息信息
/// </summary>
public class CancelledMessageInfo
{
    /// <summary>
    /// 内容模式：text/uri
    /// </summary>
    public required string Mode { get; set; }

    /// <summary>
    /// 统一的内容预览（文本截取或URI转换后的文本预览）
    /// </summary>
    public required string ContentPreview { get; set; }
}
