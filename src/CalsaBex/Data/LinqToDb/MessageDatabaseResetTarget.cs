using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using CalsaBex.MessageStorage.Infrastructure;

namespace CalsaBex.Data.LinqToDb;

/// <summary>
/// Deletes message shard databases via the sharded factory's managed delete path.
/// </summary>
internal sealed class MessageDatabaseResetTarget : ISystemResetTarget
{
    private readonly ShardedMessageConnectionFactory _connectionFactory;
    private readonly IMessageDatabaseFileOperationService _fileOperationService;
    private readonly ILogger<MessageDatabaseResetTarget> _logger;

    public MessageDatabaseResetTarget(
        ShardedMessageConnectionFactory connectionFactory,
        IMessageDatabaseFileOperationService fileOperationService,
        ILogger<MessageDatabaseResetTarget> logger)
    {
        _connectionFactory = connectionFactory;
        _fileOperationService = fileOperationService;
        _logger = logger;
    }

    public string Name => "message-database";

    public SystemResetTargetKind Kind => SystemResetTargetKind.Database;

    public async Task<SystemResetTargetOutcome> ResetAsync(CancellationToken cancellationToken)
    {
        IReadOnlyList<string> shardKeys = _connectionFactory.GetExistingShardKeys();
        var deleted = 0;
        var failed = new List<string>();

        foreach (string shardKey in shardKeys)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                MessageDatabaseFileDeleteResultDto result =
                    await _fileOperationService.DeleteFileAsync(shardKey, cancellationToken);
                if (result.Success)
                    deleted++;
                else
                    failed.Add(shardKey);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to delete message shard {ShardKey}", shardKey);
                failed.Add(shardKey);
            }
        }

        if (failed.Count > 0)
        {
            return new SystemResetTargetOutcome(
                SystemResetTargetStatus.Failed,
                deleted,
                $"Failed to delete message shards: {string.Join(", ", failed)}");
        }

        return new SystemResetTargetOutcome(
            SystemResetTargetStatus.Succeeded,
            deleted,
            "Message shard files deleted");
    }
}
