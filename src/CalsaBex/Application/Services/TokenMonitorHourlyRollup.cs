/*
 * Splits the growth between two consecutive samples that carry token totals into contributions per
 * UTC hour. Contribute checks the pair and derives the token, cost and today-period output and
 * cache deltas. SplitByHour cuts the interval at hour boundaries, and each segment takes a share
 * in proportion to its time, with the last segment taking the rounding residue. A change of
 * DateKey counts as a window reset, which puts the current sample's totals wholly in the current
 * hour. All helpers are static and keep no state between calls.
 */
namespace CalsaBex.Application.Services;

using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Orleans;

/// <summary>
/// 一次配额观察对各小时桶的归因（delta 按小时拆分的纯函数层）。
/// 卡片所需的 Tokens / CostUsd / Estimated 来自事实表本身；Output / CacheRead /
/// CacheWrite 是 today 时段推导值，作为补充量尽力分摊（分摊比例复用 tokens 比例），
/// 分摊数加总恒等于该次观察的 today 时段差分。
/// </summary>
internal static class TokenMonitorHourlyRollup
{
    /// <summary>
    /// Bucket width shared by FloorHour and SplitByHour.
    /// </summary>
    private static readonly TimeSpan OneHour = TimeSpan.FromHours(1);

    /// <summary>
    /// 计算一对相邻有值采样应当归因的小时桶贡献；不可归因（计数回退、同窗内倒退、
    /// 缺失值）时返回空。
    /// </summary>
    public static IReadOnlyList<TokenMonitorHourlyContribution> Contribute(
        TokenMonitorHistorySampleRecord? previousOk,
        TokenMonitorHistorySampleRecord currentOk,
        TokenMonitorHistoryOptions options,
        int offsetMinutes)
    {
        ArgumentNullException.ThrowIfNull(currentOk);
        ArgumentNullException.ThrowIfNull(options);

        // Without a previous sample, or with either token total missing, there is no delta to
        // split.
        if (previousOk is null || !currentOk.TotalTokens.HasValue || !previousOk.TotalTokens.HasValue)
        {
            return [];
        }

        var fromUtc = previousOk.ObservedAtUtc;
        var toUtc = currentOk.ObservedAtUtc;
        // An equal or backward timestamp is skipped only within one DateKey; with a different
        // DateKey it falls through to the reset branch below.
        if (toUtc <= fromUtc && string.Equals(previousOk.DateKey, currentOk.DateKey, StringComparison.Ordinal))
        {
            // 同观测时刻或时间倒退且没有发生窗口回退（无法按小时拆分）：跳过。
            return [];
        }

        if (!string.Equals(previousOk.DateKey, currentOk.DateKey, StringComparison.Ordinal))
        {
            // 窗口回退：基线全部落到当前小时；today 时段从
            // 当前采样重置，分摊等同"前值 0"的朴素做法。
            var resetBucketUtc = FloorHour(toUtc);
            // Output and cache values come straight from the current today period and may be null;
            // this single contribution has ObservedSeconds 0 and is kept even when every value is
            // zero.
            var ok = TodayComponents(currentOk);
            return
            [
                new TokenMonitorHourlyContribution(
                    resetBucketUtc,
                    offsetMinutes,
                    currentOk.TotalTokens.Value,
                    currentOk.CostUsd ?? 0m,
                    ok.Output,
                    ok.CacheRead,
                    ok.CacheWrite,
                    0,
                    Estimated: true)
            ];
        }

        if (currentOk.TotalTokens.Value < previousOk.TotalTokens.Value)
        {
            // 同窗内计数回退：跳过避免写入负增量。
            return [];
        }

        var tokensDelta = currentOk.TotalTokens.Value - previousOk.TotalTokens.Value;
        // A falling cost is clamped to zero rather than rejected, unlike a token drop, which
        // rejects the whole pair above.
        var costDelta = Math.Max(0m, (currentOk.CostUsd ?? 0m) - (previousOk.CostUsd ?? 0m));
        // Delta gives null when either side lacks the today value or the value went down, so that
        // component goes unattributed while tokens still split.
        var outputDelta = Delta(TodayComponents(previousOk).Output, TodayComponents(currentOk).Output);
        var cacheReadDelta = Delta(TodayComponents(previousOk).CacheRead, TodayComponents(currentOk).CacheRead);
        var cacheWriteDelta = Delta(TodayComponents(previousOk).CacheWrite, TodayComponents(currentOk).CacheWrite);

        // gap 异常：整段视为等速估算，仍按小时切分，但丢弃观测秒数
        // （避免连续性条带被放大）。
        var elapsed = toUtc - fromUtc;
        var estimated = elapsed > options.GapThreshold;

        var segments = SplitByHour(fromUtc, toUtc);
        var elapsedTicks = (decimal)elapsed.Ticks;
        var contributions = new List<TokenMonitorHourlyContribution>(segments.Count);

        // 分摊采用顺序剩余法：每段都基于"原始总量"求占比，未分摊的余量留到下一段，
        // 末段吞掉取整残差 → 加总恒等于原始总量。
        var tokensRemaining = tokensDelta;
        var costRemaining = costDelta;
        long? outputRemaining = outputDelta;
        long? cacheReadRemaining = cacheReadDelta;
        long? cacheWriteRemaining = cacheWriteDelta;

        for (var i = 0; i < segments.Count; i++)
        {
            var segment = segments[i];
            var isLast = i == segments.Count - 1;
            // Share is segment ticks over total ticks; e.g. 10:40 to 12:10 gives 20, 60 and 10
            // minute segments, so 1000 tokens split as floor(222.2)=222, floor(666.7)=666, and the
            // last gets 1000-222-666=112.
            var share = (decimal)segment.Length.Ticks / elapsedTicks;

            var tokens = isLast ? tokensRemaining : (long)Math.Floor(tokensDelta * share);
            // Truncating to 10 decimals toward zero stops earlier segments from taking more than
            // their share, and the last segment takes the leftover.
            var cost = isLast ? costRemaining : Math.Round(costDelta * share, 10, MidpointRounding.ToZero);
            var output = Allocate(outputDelta, outputRemaining, share, isLast, out outputRemaining);
            var cacheRead = Allocate(cacheReadDelta, cacheReadRemaining, share, isLast, out cacheReadRemaining);
            var cacheWrite = Allocate(cacheWriteDelta, cacheWriteRemaining, share, isLast, out cacheWriteRemaining);

            tokensRemaining -= tokens;
            costRemaining -= cost;

            // A gap counted as estimated records no observed seconds in any segment.
            var observedSeconds = estimated ? 0 : ObservedSecondsOf(segment);
            if (observedSeconds == 0 && tokens == 0 && cost == decimal.Zero &&
                (output ?? 0) == 0 && (cacheRead ?? 0) == 0 && (cacheWrite ?? 0) == 0)
            {
                // 全 0 贡献：跳过写入（省事实表行数）。
                continue;
            }

            contributions.Add(new TokenMonitorHourlyContribution(
                segment.HourStart,
                offsetMinutes,
                tokens,
                cost,
                output,
                cacheRead,
                cacheWrite,
                observedSeconds,
                estimated));
        }

        return contributions;
    }

    /// <summary>
    /// When total has a value, remaining was seeded with that same value, so the null-forgiving
    /// reads hold; a null total keeps the component null in every segment.
    /// </summary>
    private static long? Allocate(long? total, long? remaining, decimal share, bool isLast, out long? nextRemaining)
    {
        if (!total.HasValue)
        {
            nextRemaining = null;
            return null;
        }

        var value = isLast ? remaining!.Value : (long)Math.Floor(total.Value * share);
        nextRemaining = remaining!.Value - value;
        return value;
    }

    private static (long? Output, long? CacheRead, long? CacheWrite) TodayComponents(TokenMonitorHistorySampleRecord sample)
    {
        // Only the first period named exactly "today" counts; without one, all three components
        // are null.
        var today = sample.Periods.FirstOrDefault(period => string.Equals(period.Period, "today", StringComparison.Ordinal));
        return (today?.OutputTokens, today?.CacheReadTokens, today?.CacheWriteTokens);
    }

    private static long? Delta(long? before, long? after)
    {
        // e.g. 50 then 80 gives 30, while 80 then 50, or a missing side, gives null.
        return before.HasValue && after.HasValue && after.Value >= before.Value
            ? after.Value - before.Value
            : null;
    }

    private static int ObservedSecondsOf(HourSegment segment)
    {
        // Each endpoint is rounded as whole seconds from the hour start, so a segment from
        // 10:40:00.4 to 11:00 counts 3600-2400=1200 seconds.
        var start = Math.Round((segment.Start - segment.HourStart).TotalSeconds, MidpointRounding.AwayFromZero);
        var end = Math.Round((segment.End - segment.HourStart).TotalSeconds, MidpointRounding.AwayFromZero);
        return (int)(end - start);
    }

    private static DateTimeOffset FloorHour(DateTimeOffset value)
    {
        var utc = value.ToUniversalTime();
        // Removes the remainder of UTC ticks modulo one hour, so 10:40:12Z becomes 10:00:00Z; the
        // result always has a zero offset.
        var floored = utc.Ticks - utc.Ticks % OneHour.Ticks;
        return new DateTimeOffset(floored, TimeSpan.Zero);
    }

    private static List<HourSegment> SplitByHour(DateTimeOffset from, DateTimeOffset to)
    {
        var segments = new List<HourSegment>();
        // Starts at the hour holding from and stops once a bucket reaches to; segments are clipped
        // to from and to, and empty ones are dropped, so a to that falls exactly on an hour adds
        // no trailing bucket.
        for (var bucket = FloorHour(from); bucket < to; bucket = bucket + OneHour)
        {
            var bucketEnd = bucket + OneHour;
            var start = from > bucket ? from : bucket;
            var end = to < bucketEnd ? to : bucketEnd;
            if (end > start)
            {
                segments.Add(new HourSegment(bucket, start, end));
            }
        }

        return segments;
    }

    private sealed record HourSegment(DateTimeOffset HourStart, DateTimeOffset Start, DateTimeOffset End)
    {
        public TimeSpan Length => End - Start;
    }
}

/// <summary>
/// 一次配额观察对单个小时桶的归因单元。
/// </summary>
public sealed record TokenMonitorHourlyContribution(
    DateTimeOffset HourStartUtc,
    int UtcOffsetMinutes,
    long Tokens,
    decimal CostUsd,
    long? OutputTokens,
    long? CacheReadTokens,
    long? CacheWriteTokens,
    int ObservedSeconds,
    bool Estimated);
