/*
 * Startup hook that only makes sure the shard directory exists. Each shard database file and its
 * schema are created later, on first use, through the connection factory.
 */
using Microsoft.Extensions.Logging;

namespace CalsaBex.MessageStorage.Infrastructure;

/// <summary>
/// 消息存储启动初始化器。
/// 延迟初始化：仅确保基目录存在，分片数据库按需创建。
/// </summary>
public class MessageStorageStartupInitializer
{
    private readonly ShardedMessageConnectionFactory _connectionFactory;
    private readonly ILogger<MessageStorageStartupInitializer> _logger;

    public MessageStorageStartupInitializer(
        ShardedMessageConnectionFactory connectionFactory,
        ILogger<MessageStorageStartupInitializer> logger)
    {
        _connectionFactory = connectionFactory;
        _logger = logger;
    }

    /// <summary>
    /// Runs synchronously and returns an already completed task.
    /// </summary>
    public Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        _connectionFactory.EnsureBaseDirectory();
        _logger.LogInformation("Message storage base directory is ready");
        return Task.CompletedTask;
    }
}
