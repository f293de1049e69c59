namespace CalsaBex.Models;

/// <summary>
/// 与 <see cref="PCode.Abstractions.Session.SessionMessage.Images" /> 对齐的展示元数据；
/// 见数据流说明文档「SessionMessage.Images 字段约定」。
/// </summary>
public class SessionMessageImageReference
{
    /// <summary>会话 ID（<see cref="SessionId" /> 的字符串形式）。</summary>
    public string SessionId { get; set; } = string.Empty;

    /// <summary>CALRERO 图片资源 ID。</summary>
    public string ImageId { get; set; } = string.Empty;

    /// <summary>原图 URL（指向 CALRERO，可能带限时 token）。</summary>
    public string CalreroImageUrl { get; set; } = string.Empty;

    /// <summary>略缩图 URL（原图不可直接放入上下文时使用；无可为 <c>null</c>）。</summary>
    public string? PreviewUrl { get; set; }

    /// <summary>原始文件名（可为空）。</summary>
    public string? FileName { get; set; }

    /// <summary>MIME 类型（可为空）。</summary>
    public string? ContentType { get; set; }

    /// <summary>文件大小（字节）；未知可为 <c>null</c>。</summary>
    public long? FileSize { get; set; }
}
