namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 分支验证响应数据传输对象
/// </summary>
public class BranchValidationResponseDto
{
    /// <summary>
    /// 分支名称
    /// </summary>
    public required string BranchName { get; set; } = string.Empty;

    /// <summary>
    /// 分支是否存在（本地或远程）
    /// </summary>
    public required bool Exists { get; set; }

    /// <summary>
    /// 分支名称是否有效
    /// </summary>
    public bool IsValid { get; set; }

    /// <summary>
    /// 是否可用于创建新分支
    /// </summary>
    public bool IsAvailable { get; set; }
}
