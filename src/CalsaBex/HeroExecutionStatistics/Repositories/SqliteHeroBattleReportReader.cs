/*
 * Reads hero execution statistics from ten SQLite shards, querying them in parallel and merging
 * the results in memory. For daily stats, each shard groups its own rows by hero in SQL. The
 * merged groups are then combined across shards by hero id. For raw statistics, matching rows from
 * all shards are concatenated and sorted by completion time. A shard whose file is absent
 * contributes an empty list.
 */
using LinqToDB;
using LinqToDB.Async;
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices;
using CalsaBex.HeroExecutionStatistics.Infrastructure;

namespace CalsaBex.HeroExecutionStatistics.Repositories;

public class SqliteHeroBattleReportReader(
    ShardedHeroExecutionStatisticsConnectionFactory connectionFactory,
    ILogger<SqliteHeroBattleReportReader> logger) : IHeroBattleReportReader
{
    /// <summary>
    /// Shard keys "0" through "9"; each key is passed both to BuildShardPath and to CreateAsync.
    /// </summary>
    private static readonly string[] ShardKeys = Enumerable.Range(0, 10).Select(index => index.ToString()).ToArray();

    private readonly ShardedHeroExecutionStatisticsConnectionFactory _connectionFactory = connectionFactory;
    private readonly ILogger<SqliteHeroBattleReportReader> _logger = logger;

    public async Task<IReadOnlyList<HeroDailyExecutionStats>> GetDailyHeroStatsAsync(
        DateTime rangeStartUtc,
        DateTime rangeEndUtc,
        CancellationToken cancellationToken = default)
    {
        // All ten shard queries run concurrently; if any of them throws, the awaited WhenAll
        // throws and no partial result is returned.
        var shardResults = await Task.WhenAll(ShardKeys.Select(shardKey => QueryDailyShardAsync(shardKey, rangeStartUtc, rangeEndUtc, cancellationToken)));
        var results = shardResults
            .SelectMany(items => items)
            .GroupBy(item => item.HeroId, StringComparer.OrdinalIgnoreCase)
            .Select(group => new HeroDailyExecutionStats
            {
                HeroId = group.Key,
                ExecutionCount = group.Sum(item => item.ExecutionCount),
                ToolCallCount = group.Sum(item => item.ToolCallCount),
                InputTokens = group.Sum(item => item.InputTokens),
                CacheInputTokens = group.Sum(item => item.CacheInputTokens),
                OutputTokens = group.Sum(item => item.OutputTokens),
                CacheOutputTokens = group.Sum(item => item.CacheOutputTokens),
                TotalDurationMs = group.Sum(item => item.TotalDurationMs),
                LastCompletedAtUtc = group.Max(item => item.LastCompletedAtUtc)
            })
            .ToList();

        _logger.LogInformation("Loaded {HeroCount} hero execution aggregates for {RangeStartUtc} to {RangeEndUtc}", results.Count, rangeStartUtc, rangeEndUtc);
        return results;
    }

    public async Task<IReadOnlyList<HeroExecutionStatistic>> GetExecutionStatisticsAsync(
        DateTime? rangeStartUtc = null,
        DateTime? rangeEndUtc = null,
        CancellationToken cancellationToken = default)
    {
        // Rows are not aggregated here; sorting after the merge gives one chronological order
        // across all shards.
        var results = await Task.WhenAll(ShardKeys.Select(shardKey => QueryExecutionShardAsync(shardKey, rangeStartUtc, rangeEndUtc, cancellationToken)));
        return results
            .SelectMany(items => items)
            .OrderBy(item => item.CompletedAtUtc)
            .ToList();
    }

    private async Task<List<HeroDailyExecutionStats>> QueryDailyShardAsync(
        string shardKey,
        DateTime rangeStartUtc,
        DateTime rangeEndUtc,
        CancellationToken cancellationToken)
    {
        // A missing shard file is skipped before any connection is requested.
        if (!File.Exists(_connectionFactory.BuildShardPath(shardKey)))
        {
            return [];
        }

        await using var db = await _connectionFactory.CreateAsync(shardKey, cancellationToken);

        // The range is half-open: start is inclusive and end is exclusive. A record completed
        // exactly at midnight therefore falls only in the later of two adjacent day windows. Rows
        // with a null or empty HeroId are excluded.
        return await db.GetTable<HeroExecutionStatisticsRecord>()
            .Where(record =>
                record.HeroId != null &&
                record.HeroId != string.Empty &&
                record.CompletedAtUtc >= rangeStartUtc &&
                record.CompletedAtUtc < rangeEndUtc)
            .GroupBy(record => record.HeroId)
            .Select(group => new HeroDailyExecutionStats
            {
                HeroId = group.Key,
                ExecutionCount = group.Count(),
                ToolCallCount = group.Sum(item => item.ToolCallCount),
                InputTokens = group.Sum(item => item.InputTokens),
                CacheInputTokens = group.Sum(item => item.CacheInputTokens),
                OutputTokens = group.Sum(item => item.OutputTokens),
                CacheOutputTokens = group.Sum(item => item.CacheOutputTokens),
                TotalDurationMs = group.Sum(item => item.TotalDurationMs),
                LastCompletedAtUtc = group.Max(item => item.CompletedAtUtc)
            })
            .ToListAsync(cancellationToken);
    }

    private async Task<List<HeroExecutionStatistic>> QueryExecutionShardAsync(
        string shardKey,
        DateTime? rangeStartUtc,
        DateTime? rangeEndUtc,
        CancellationToken cancellationToken)
    {
        if (!File.Exists(_connectionFactory.BuildShardPath(shardKey)))
        {
            return [];
        }

        await using var db = await _connectionFactory.CreateAsync(shardKey, cancellationToken);

        return await db.GetTable<HeroExecutionStatisticsRecord>()
            .Where(record =>
                record.HeroId != null &&
                record.HeroId != string.Empty &&
                (!rangeStartUtc.HasValue || record.CompletedAtUtc >= rangeStartUtc.Value) &&
                (!rangeEndUtc.HasValue || record.CompletedAtUtc < rangeEndUtc.Value))
            .Select(record => new HeroExecutionStatistic
            {
                ExecutionMessageId = record.ExecutionMessageId,
                HeroId = record.HeroId!,
                ToolCallCount = record.ToolCallCount,
                InputTokens = record.InputTokens,
                CacheInputTokens = record.CacheInputTokens,
                OutputTokens = record.OutputTokens,
                CacheOutputTokens = record.CacheOutputTokens,
                TotalDurationMs = record.TotalDurationMs,
                Provider = record.Provider,
                Model = record.Model,
                CreatedAtUtc = record.CreatedAtUtc,
                CompletedAtUtc = record.CompletedAtUtc
            })
            .ToListAsync(cancellationToken);
    }
}
