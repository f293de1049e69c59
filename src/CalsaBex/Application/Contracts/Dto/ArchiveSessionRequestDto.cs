namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 归档会话请求数据传输对象
/// </summary>
public class ArchiveSessionRequestDto
{
    /// <summary>
    /// 执行器实例 ID（可选，用于精确匹配）
    /// 示例：primary-claudecode
    /// </summary>
    public string? HeroId { get; set; }
}
