namespace CalsaBex.DomainServices.Options;

/// <summary>
/// Images-Upload 图片资源存储配置。
/// </summary>
public class ImagesStorageOptions
{
    /// <summary>
    /// Configuration section the options bind from; with no DirectoryPath set, the relative default
    /// "./data/images" applies.
    /// </summary>
    public const string SectionName = "ImagesStorage";
    public const string DefaultRelativeDirectoryPath = "./data/images";

    /// <summary>
    /// 图片存储目录。
    /// </summary>
    public string? DirectoryPath { get; set; }
}
