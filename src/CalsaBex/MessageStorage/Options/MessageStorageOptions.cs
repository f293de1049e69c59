namespace CalsaBex.MessageStorage.Options;

/// <summary>
/// 聊天消息附属 SQLite 存储配置。
/// </summary>
public class MessageStorageOptions
{
    public const string SectionName = "MessageStorage";
    /// <summary>
    /// Relative path, resolved against the process's current working directory; each shard becomes
    /// one .db file inside it.
    /// </summary>
    public const string DefaultDirectoryPath = "./saves/save0/data/messages";

    /// <summary>
    /// 分片 SQLite 数据库根目录。
    /// </summary>
    public string DirectoryPath { get; set; } = DefaultDirectoryPath;

    /// <summary>
    /// 是否启用 WAL。
    /// </summary>
    public bool UseWalMode { get; set; } = true;

    /// <summary>
    /// 忙等待超时（毫秒）。
    /// </summary>
    public int BusyTimeoutMs { get; set; } = 5000;
}
