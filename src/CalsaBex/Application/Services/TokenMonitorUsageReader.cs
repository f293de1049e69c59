/*
 * Legacy usage is read from a JSON-lines file, summing only the records whose "at" falls on
 * today's local date into one "today" period. The file path comes from configuration or the save
 * layout. One cached result is kept, keyed by path, last-write time and local date key. A missing
 * file or an IO failure is returned without being cached, while a parse failure is cached like a
 * success until the file or the day changes.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads the legacy usage file: one JSON record a line ("at", "inputTokens", "outputTokens",
/// "cacheReadTokens", "cacheWriteTokens", "costUsd") and totals the records of the current local
/// date. The file lives at TokenMonitor:DataFile, else token-monitor/usage.jsonl under the data
/// directory. A result is reused while the file is unchanged; Reset forgets it.
/// </summary>
public sealed class TokenMonitorUsageReader : ITokenMonitorUsageReader, ITokenMonitorDataPathResolver
{
    /// <summary>
    /// The date key is also part of the cache key, so a new local day forces a recount even when
    /// the file is untouched.
    /// </summary>
    private const string DateKeyFormat = "yyyy-MM-dd";
    /// <summary>
    /// All four counts add to TotalTokens. Input tokens appear only in that total, with no period
    /// field of their own.
    /// </summary>
    private static readonly string[] Counts = ["inputTokens", "outputTokens", "cacheReadTokens", "cacheWriteTokens"];

    private readonly IConfiguration _configuration;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<TokenMonitorUsageReader> _logger;
    private readonly Lock _cacheLock = new();
    /// <summary>
    /// A null value means nothing is cached yet. The lock guards against ReadAsync and Reset
    /// running at the same time.
    /// </summary>
    private (string Path, DateTime WrittenAtUtc, string DateKey, TokenMonitorUsageReadResult Result)? _cached;

    public TokenMonitorUsageReader(IConfiguration configuration, TimeProvider timeProvider,
        ILogger<TokenMonitorUsageReader> logger)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string? ResolveDataFilePath()
    {
        // A configured value is trimmed and used as given; a blank or missing value falls back to
        // the save layout's data path.
        var configured = _configuration["TokenMonitor:DataFile"];
        return string.IsNullOrWhiteSpace(configured)
            ? SaveLayoutResolver.Resolve(_configuration, null).ResolveDataPath("token-monitor", "usage.jsonl")
            : configured.Trim();
    }

    public async Task<TokenMonitorUsageReadResult> ReadAsync(CancellationToken cancellationToken = default)
    {
        var path = ResolveDataFilePath();
        // A null path or a missing file reports notInstalled, and nothing is cached.
        if (path is null || !File.Exists(path))
        {
            return new TokenMonitorUsageReadResult(TokenMonitorUsageStatus.notInstalled, Source: TokenMonitorUsageSource.file);
        }

        var localNow = _timeProvider.GetLocalNow();
        var dateKey = localNow.ToString(DateKeyFormat, CultureInfo.InvariantCulture);
        // The write time is taken before reading, so a write during the read changes the time and
        // the next call recomputes.
        var writtenAt = File.GetLastWriteTimeUtc(path);
        lock (_cacheLock)
        {
            if (_cached is { } cached && cached.Path == path && cached.WrittenAtUtc == writtenAt && cached.DateKey == dateKey)
            {
                return cached.Result;
            }
        }

        TokenMonitorUsageReadResult result;
        try
        {
            var today = DateOnly.FromDateTime(localNow.DateTime);
            var period = new TokenMonitorPeriodDto { CacheReadTokens = 0, CacheWriteTokens = 0, OutputTokens = 0 };
            // The whole file is read and parsed on every cache miss.
            foreach (var line in await File.ReadAllLinesAsync(path, cancellationToken).ConfigureAwait(false))
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                using var document = JsonDocument.Parse(line);
                var record = document.RootElement;
                var at = record.GetProperty("at").GetDateTimeOffset();
                // Each record's time is converted to the local zone before comparing. For example,
                // 23:30 UTC counts toward the next day in a UTC+2 zone.
                if (DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(at, TimeZoneInfo.Local).DateTime) != today)
                {
                    continue;
                }

                foreach (var name in Counts)
                {
                    // A missing count adds 0. A non-integer or out-of-range count throws and turns
                    // the whole read into readFailed.
                    var value = record.TryGetProperty(name, out var count) ? count.GetInt64() : 0;
                    // The checked addition makes an overflowing total throw OverflowException,
                    // which is caught below.
                    period.TotalTokens = checked(period.TotalTokens + value);
                    if (name == "outputTokens") period.OutputTokens += value;
                    if (name == "cacheReadTokens") period.CacheReadTokens += value;
                    if (name == "cacheWriteTokens") period.CacheWriteTokens += value;
                }

                period.CostUsd += record.TryGetProperty("costUsd", out var cost) ? cost.GetDecimal() : 0m;
            }

            result = new TokenMonitorUsageReadResult(TokenMonitorUsageStatus.ok, dateKey, period.TotalTokens,
                period.CostUsd, TokenMonitorUsageSource.file, Periods: new TokenMonitorPeriodsDto { Today = period });
        }
        catch (Exception exception) when (exception is JsonException or FormatException or InvalidOperationException
                                              or KeyNotFoundException or OverflowException)
        {
            _logger.LogWarning("TokenMonitor usage file could not be read ({ExceptionType}).", exception.GetType().Name);
            result = new TokenMonitorUsageReadResult(TokenMonitorUsageStatus.readFailed, Source: TokenMonitorUsageSource.file,
                FailureReason: TokenMonitorFailureReason.invalidResponse);
        }
        catch (IOException exception)
        {
            // An IO failure returns without caching, so the next call tries the file again.
            _logger.LogWarning("TokenMonitor usage file could not be read ({ExceptionType}).", exception.GetType().Name);
            return new TokenMonitorUsageReadResult(TokenMonitorUsageStatus.readFailed, Source: TokenMonitorUsageSource.file,
                FailureReason: TokenMonitorFailureReason.processFailed);
        }

        lock (_cacheLock)
        {
            _cached = (path, writtenAt, dateKey, result);
        }

        return result;
    }

    /// <summary>
    /// After Reset, the next ReadAsync re-reads the file even when its path, write time and date
    /// are unchanged.
    /// </summary>
    public void Reset()
    {
        lock (_cacheLock)
        {
            _cached = null;
        }
    }
}
