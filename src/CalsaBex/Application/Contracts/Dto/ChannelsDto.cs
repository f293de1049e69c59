namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 频道映射关系DTO
/// </summary>
public class ChannelsDto
{
    /// <summary>
    /// 正式版版本列表
    /// </summary>
    public List<string> Stable { get; set; }

    /// <summary>
    /// 测试版版本列表
    /// </summary>
    public List<string> Beta { get; set; }

    /// <summary>
    /// 预览版版本列表
    /// </summary>
    public List<string> Preview { get; set; }

    /// <summary>
    /// 自定义频道版本列表
    /// </summary>
    public Dictionary<string, List<string>> Custom { get; set; }
}
