namespace CalsaBex.DomainServices;

/// <summary>
/// Git 仓库变更检测签名，基于 HEAD、index、refs
/// </summary>
public sealed record GitPrecheckSignature(
    string? Head,
    DateTime? IndexLastWriteUtc,
    DateTime? RefsLastWriteUtc)
{
    /// <summary>
    /// 当前 HEAD 提交 SHA，空仓库为 null
    /// </summary>
    public string? Head { get; init; } = Head;

    /// <summary>
    /// index 文件最后修改时间 UTC，无暂存变更为 null
    /// </summary>
    public DateTime? IndexLastWriteUtc { get; init; } = IndexLastWriteUtc;

    /// <summary>
    /// .git/refs 目录树最大修改时间 UTC，无引用或空仓库为 null
    /// </summary>
    public DateTime? RefsLastWriteUtc { get; init; } = RefsLastWriteUtc;
}
