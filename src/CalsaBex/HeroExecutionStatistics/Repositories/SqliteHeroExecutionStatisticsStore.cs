/*
 * Persists hero execution statistics into SQLite shards. The resolver picks a shard key from the
 * hero id, and the connection factory opens that shard, setting up its schema on first use.
 * LinqToDB then writes one row, copied field by field from the domain statistic.
 */
using LinqToDB;
using LinqToDB.Async;
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices;
using CalsaBex.HeroExecutionStatistics.Infrastructure;

namespace CalsaBex.HeroExecutionStatistics.Repositories;

public class SqliteHeroExecutionStatisticsStore(
    IHeroExecutionStatisticsShardResolver shardResolver,
    ShardedHeroExecutionStatisticsConnectionFactory connectionFactory,
    ILogger<SqliteHeroExecutionStatisticsStore> logger) : IHeroExecutionStatisticsStore
{
    /// <summary>
    /// Writes the statistic into the shard of its hero; saving the same execution message again
    /// replaces the earlier row.
    /// </summary>
    public async Task SaveAsync(HeroExecutionStatistic statistic, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(statistic);

        var shardKey = shardResolver.ResolveShardKey(statistic.HeroId);
        // Each save opens its own context, which is disposed when the method returns; nothing is
        // batched or kept open between saves.
        await using var db = await connectionFactory.CreateAsync(shardKey, cancellationToken);
        // Because the match is on ExecutionMessageId, saving the same execution again overwrites
        // every column, CreatedAtUtc included, instead of adding a row. A row with that id in a
        // different shard is left untouched.
        await db.InsertOrReplaceAsync(new HeroExecutionStatisticsRecord
        {
            ExecutionMessageId = statistic.ExecutionMessageId,
            HeroId = statistic.HeroId,
            ToolCallCount = statistic.ToolCallCount,
            InputTokens = statistic.InputTokens,
            CacheInputTokens = statistic.CacheInputTokens,
            OutputTokens = statistic.OutputTokens,
            CacheOutputTokens = statistic.CacheOutputTokens,
            TotalDurationMs = statistic.TotalDurationMs,
            Provider = statistic.Provider,
            Model = statistic.Model,
            CreatedAtUtc = statistic.CreatedAtUtc,
            CompletedAtUtc = statistic.CompletedAtUtc
        }, token: cancellationToken);

        // Logged at debug level only, so routine saves produce no output at the default levels.
        logger.LogDebug(
            "Saved hero execution statistic {ExecutionMessageId} for hero {HeroId} into shard {ShardKey}",
            statistic.ExecutionMessageId,
            statistic.HeroId,
            shardKey);
    }
}
