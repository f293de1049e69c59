namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 版本索引完整响应DTO
/// </summary>
public class VersionIndexDto
{
    /// <summary>
    /// 生成时间
    /// </summary>
    public string UpdatedAt { get; set; } = string.Empty;

    /// <summary>
    /// 版本列表
    /// </summary>
    public List<VersionIndexEntryDto> Versions { get; set; } = new();

    /// <summary>
    /// 频道映射关系
    /// </summary>
    public ChannelsDto Channels { get; set; }
}

/// <summary>
/// 版本索引条目DTO
/// </summary>
public class VersionIndexEntryDto
{
    /// <summary>
    /// 版本号
    /// </summary>
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// 文件列表
    /// </summary>
    public List<string> Files { get; set; } = new();

    /// <summary>
    /// 资源详细信息
    /// </summary>
    public List<VersionAssetDto> Assets { get; set; } = new();
}
