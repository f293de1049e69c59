namespace CalsaBex.Web.Controllers;

/// <summary>
/// GitHub Issue 元数据模型（用于 multipart/form-data 解析）
/// </summary>
public class GitHubIssueMetadata
{
    /// <summary>
    /// GitHub Issue 编号
    /// </summary>
    public int IssueNumber { get; set; }

    /// <summary>
    /// 仓库所有者
    /// </summary>
    public string Owner { get; set; } = string.Empty;

    /// <summary>
    /// 仓库名称
    /// </summary>
    public string Repo { get; set; } = string.Empty;

    /// <summary>
    /// Issue 标题
    /// </summary>
    public string IssueTitle { get; set; } = string.Empty;

    /// <summary>
    /// Issue URL
    /// </summary>
    public string IssueUrl { get; set; } = string.Empty;
}
