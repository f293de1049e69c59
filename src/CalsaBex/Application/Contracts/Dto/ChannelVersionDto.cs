namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 频道版本DTO
/// </summary>
public class ChannelVersionDto
{
    /// <summary>
    /// 位置索引（0=最新，1+=历史）
    /// </summary>
    public int Position { get; set; }

    /// <summary>
    /// 版本号
    /// </summary>
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// 渠道名
    /// </summary>
    public string Channel { get; set; } = string.Empty;

    /// <summary>
    /// 文件列表
    /// </summary>
    public List<string> Files { get; set; } = new();

    /// <summary>
    /// 资产详细信息列表
    /// </summary>
    public List<VersionAssetDto> Assets { get; set; } = new();
}

/// <summary>
/// 版本资产DTO
/// </summary>
public class VersionAssetDto
{
    /// <summary>
    /// 文件名
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 文件大小（字节）
    /// </summary>
    public long Size { get; set; }

    /// <summary>
    /// 文件路径
    /// </summary>
    public string Path { get; set; } = string.Empty;

    /// <summary>
    /// 最后修改时间
    /// </summary>
    public string LastModified { get; set; } = string.Empty;
}
