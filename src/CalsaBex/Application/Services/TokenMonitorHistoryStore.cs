/*
 * Keeps a local SQLite history of usage polls: each poll becomes a usage_sample row with
 * period_sample and window_sample children, and it also adds into per-hour hourly_usage buckets.
 * Every public method first awaits EnsureSchemaAsync, which creates or upgrades the schema once
 * per store instance, and then opens its own connection through OpenAsync, which turns on foreign
 * keys and a busy timeout. Writes run in one BEGIN IMMEDIATE transaction that is rolled back on
 * any failure. Reads turn rows back into the DTO records, attach child rows with batched IN
 * queries, and page samples with an opaque cursor. All instants are stored as fixed-width UTC
 * text, so SQL comparisons and ORDER BY follow time order.
 */
using System.Data;
using System.Globalization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// The persistence for token-usage samples, hourly heatmap buckets, and
/// quota-window series in one WAL-journaled SQLite database.
///
/// • Opening at a path creates the database and schema if they do not exist.
///
/// • <see cref="SchemaVersion"/> is stamped in <c>user_version</c>. A database at
///   version 1 is upgraded in place before first use (additive columns); a
///   database at a version newer than this build is refused rather than
///   guessed at.
///
/// • Every method holds its own short-lived connection. SQLite serializes
///   writers; readers never block the single writer.
/// </summary>
public sealed class TokenMonitorHistoryStore
{
    /// <summary>
    /// The schema version stamped in <c>user_version</c>.
    /// </summary>
    public const int SchemaVersion = 2;

    /// <summary>
    /// Yields 28 characters, with seven fractional digits (100 ns, the full DateTimeOffset tick
    /// precision) and a literal Z. Every value is zero-padded to the same width, so text order
    /// matches time order, and formatting then parsing gives back the same instant. ParseTime
    /// requires exactly this shape, so a stored value in any other form fails to parse.
    /// </summary>
    private const string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'";

    private const int BusyTimeoutMs = 3000;

    /// <summary>
    /// Run in order inside one transaction, and only when user_version is 0. The usage_sample
    /// definition already has the three quota columns that the version-1 upgrade adds, so a new
    /// database and an upgraded one end with the same columns. The ON DELETE CASCADE clauses take
    /// effect only because every connection enables foreign_keys. The (sample_id, period) key
    /// rejects two periods with the same name in one sample. The hour text key on hourly_usage is
    /// what INSERT OR REPLACE matches on.
    /// </summary>
    private static readonly string[] SchemaStatements =
    [
        """
        CREATE TABLE usage_sample (
            id INTEGER PRIMARY KEY AUTOINCREMENT,
            observed_at_utc TEXT NOT NULL,
            source TEXT NOT NULL,
            status TEXT NOT NULL,
            failure_reason TEXT NULL,
            date_key TEXT NULL,
            total_tokens INTEGER NULL,
            cost_usd TEXT NULL,
            quota_source TEXT NULL,
            quota_status TEXT NULL,
            quota_failure_reason TEXT NULL
        )
        """,
        "CREATE INDEX ix_usage_sample_observed ON usage_sample (observed_at_utc, id)",
        """
        CREATE TABLE period_sample (
            sample_id INTEGER NOT NULL REFERENCES usage_sample (id) ON DELETE CASCADE,
            period TEXT NOT NULL,
            total_tokens INTEGER NOT NULL,
            cost_usd TEXT NOT NULL,
            cache_read_tokens INTEGER NULL,
            cache_write_tokens INTEGER NULL,
            output_tokens INTEGER NULL,
            timed_tokens INTEGER NULL,
            timed_output_tokens INTEGER NULL,
            timed_duration_ms INTEGER NULL,
            PRIMARY KEY (sample_id, period)
        )
        """,
        """
        CREATE TABLE window_sample (
            id INTEGER PRIMARY KEY AUTOINCREMENT,
            sample_id INTEGER NOT NULL REFERENCES usage_sample (id) ON DELETE CASCADE,
            provider TEXT NOT NULL,
            plan_label TEXT NULL,
            provider_status TEXT NOT NULL,
            kind TEXT NOT NULL,
            label TEXT NULL,
            window_minutes INTEGER NULL,
            used_percent REAL NULL,
            remaining_percent REAL NULL,
            resets_at_utc TEXT NULL,
            source_updated_at_utc TEXT NULL
        )
        """,
        "CREATE INDEX ix_window_sample_sample ON window_sample (sample_id)",
        """
        CREATE TABLE hourly_usage (
            hour_start_utc TEXT PRIMARY KEY,
            utc_offset_minutes INTEGER NOT NULL,
            tokens INTEGER NOT NULL,
            cost_usd TEXT NOT NULL,
            output_tokens INTEGER NULL,
            cache_read_tokens INTEGER NULL,
            cache_write_tokens INTEGER NULL,
            observed_seconds INTEGER NOT NULL,
            estimated INTEGER NOT NULL
        )
        """
    ];

    /// <summary>
    /// Adds exactly the quota columns that SchemaStatements creates directly, all nullable, so rows
    /// written before the upgrade read back with null quota fields. The two lists must be kept in
    /// step whenever a column is added.
    /// </summary>
    private static readonly string[] UpgradeFromVersion1Statements =
    [
        "ALTER TABLE usage_sample ADD COLUMN quota_source TEXT NULL",
        "ALTER TABLE usage_sample ADD COLUMN quota_status TEXT NULL",
        "ALTER TABLE usage_sample ADD COLUMN quota_failure_reason TEXT NULL"
    ];

    /// <summary>
    /// Volatile so that the unlocked fast-path check sees a true written by another thread inside
    /// the gate. It is set only after the file is confirmed at SchemaVersion and is never reset, so
    /// a file replaced while the store lives is not checked again.
    /// </summary>
    private volatile bool _schemaReady;

    // One initializer at a time, process-wide: the store is shared and may be
    // hit by concurrent page loads. SemaphoreSlim, not lock, because schema
    // work awaits connection I/O.
    private readonly SemaphoreSlim _schemaGate = new(1, 1);

    /// <summary>Creates a store over the database file at <paramref name="databasePath"/>.</summary>
    public TokenMonitorHistoryStore(string databasePath)
    {
        // Empty or whitespace paths are rejected up front. Path.GetFullPath then fixes a relative
        // path against the current directory at construction time, so a later change of working
        // directory does not move the database.
        if (string.IsNullOrWhiteSpace(databasePath))
        {
            throw new ArgumentException("A history database path is required.", nameof(databasePath));
        }

        DatabasePath = Path.GetFullPath(databasePath);
    }

    /// <summary>Gets the absolute path of the SQLite database file.</summary>
    public string DatabasePath { get; }

    /// <summary>
    /// Resolves the database path from the configured options,
    /// falling back to the runtime data slot (<c>token-monitor/history.db</c>).
    /// </summary>
    public static string ResolveDatabasePath(IConfiguration configuration, TokenMonitorHistoryOptions options)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(options);

        // A whitespace-only setting counts as unset and falls through to SaveLayoutResolver. A
        // configured path is returned as given; it becomes absolute only when passed to the
        // constructor.
        if (!string.IsNullOrWhiteSpace(options.DatabasePath))
        {
            return options.DatabasePath;
        }

        return SaveLayoutResolver.Resolve(configuration, null).ResolveDataPath("token-monitor", "history.db");
    }

    /// <summary>
    /// Writes one collection sample plus the hourly buckets it advanced, in a
    /// single transaction.
    /// </summary>
    public async Task<long> InsertSampleAsync(
        TokenMonitorHistorySampleRecord sample,
        IReadOnlyList<TokenMonitorHourlyContribution> hourly,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(sample);
        ArgumentNullException.ThrowIfNull(hourly);

        // Schema setup runs before the connection opens, because it also creates the parent
        // directory and the tables that the inserts below need.
        await EnsureSchemaAsync(cancellationToken);

        await using var connection = await OpenAsync(cancellationToken);
        // IMMEDIATE takes the write lock at the start. A competing writer therefore waits here
        // under the busy timeout, rather than failing after reads, because the hourly upsert reads
        // a row before writing it.
        await ExecuteAsync(connection, "BEGIN IMMEDIATE", cancellationToken);

        try
        {
            // The generated id links every child row and is also the method's return value.
            var sampleId = await InsertSampleRowAsync(connection, sample, cancellationToken);

            foreach (var period in sample.Periods)
            {
                await InsertPeriodRowAsync(connection, sampleId, period, cancellationToken);
            }

            foreach (var window in sample.Windows)
            {
                await InsertWindowRowAsync(connection, sampleId, window, cancellationToken);
            }

            // Buckets are added in the same transaction as the sample. A failure therefore leaves
            // neither the sample nor any bucket additions, and a retried sample is not counted
            // twice into an hour.
            foreach (var bucket in hourly)
            {
                await UpsertHourlyRowAsync(connection, bucket, cancellationToken);
            }

            await ExecuteAsync(connection, "COMMIT", cancellationToken);
            return sampleId;
        }
        catch
        {
            // Rollback comes before rethrow. The await using then disposes the connection whether
            // the rollback worked or not.
            await TryRollbackAsync(connection);
            throw;
        }
    }

    /// <summary>Reads the most recent sample, whatever its status. Backs the page seed.</summary>
    public async Task<TokenMonitorHistorySampleRecord?> GetLatestSampleAsync(CancellationToken cancellationToken = default)
        => await GetLatestSampleCoreAsync(null, cancellationToken);

    /// <summary>Reads the most recent <c>ok</c> sample. Backs running-budget consumption.</summary>
    public async Task<TokenMonitorHistorySampleRecord?> GetLatestOkSampleAsync(CancellationToken cancellationToken = default)
        => await GetLatestSampleCoreAsync("status = 'ok'", cancellationToken);

    /// <summary>
    /// Reads the samples in <c>[from, to)</c> ordered ascending, keyset-paged over
    /// <c>(observed_at_utc, id)</c>. <paramref name="pageToken"/> is the opaque token
    /// from the previous page, or null for the first.
    /// </summary>
    public async Task<TokenMonitorHistoryQueryResult> QuerySamplesAsync(
        DateTimeOffset from,
        DateTimeOffset to,
        string? pageToken,
        int pageSize,
        CancellationToken cancellationToken = default)
    {
        // Checked before the token is decoded and before any database work.
        if (pageSize < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(pageSize), "The page size must be at least one.");
        }

        // A malformed token fails here as an ArgumentException, before the schema or a connection
        // is touched.
        var after = DecodePageToken(pageToken);

        await EnsureSchemaAsync(cancellationToken);

        await using var connection = await OpenAsync(cancellationToken);

        // The keyset clause resumes strictly after the last returned (time, id) pair, so rows that
        // share a timestamp are neither skipped nor repeated across pages. The [from, to) range is
        // applied again on every page, so callers must pass the same bounds together with the
        // token.
        var sql = """
            SELECT id, observed_at_utc, source, status, failure_reason, date_key, total_tokens, cost_usd,
                   quota_source, quota_status, quota_failure_reason
            FROM usage_sample
            WHERE observed_at_utc >= $from AND observed_at_utc < $to
            """
            + (after is null
                ? string.Empty
                : " AND (observed_at_utc > $afterAt OR (observed_at_utc = $afterAt AND id > $afterId))")
            + " ORDER BY observed_at_utc, id LIMIT $limit";

        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.Parameters.AddWithValue("$from", FormatTime(from));
        command.Parameters.AddWithValue("$to", FormatTime(to));
        // Asks for one row more than the page. For example, pageSize 50 requests 51; if 51 come
        // back, another page exists and the 51st row is dropped below.
        command.Parameters.AddWithValue("$limit", pageSize + 1);

        if (after is not null)
        {
            command.Parameters.AddWithValue("$afterAt", after.ObservedAtText);
            command.Parameters.AddWithValue("$afterId", after.Id);
        }

        var samples = await ReadSampleRowsAsync(command, cancellationToken);
        var hasMore = samples.Count > pageSize;

        if (hasMore)
        {
            samples.RemoveAt(samples.Count - 1);
        }

        // Children are loaded after the extra row is removed, so that row's periods and windows
        // are never fetched.
        await LoadChildrenAsync(connection, samples, cancellationToken);

        string? nextToken = null;

        if (hasMore && samples.Count > 0)
        {
            var last = samples[^1];
            // Reformatting the parsed time gives back the exact 28-character text that was stored.
            // The cursor therefore compares equal to its own row in the keyset clause.
            nextToken = EncodePageToken(FormatTime(last.ObservedAtUtc), last.Id);
        }

        return new TokenMonitorHistoryQueryResult(samples, nextToken);
    }

    /// <summary>Reads the heatmap buckets whose <c>hour_start_utc</c> falls in <c>[from, to)</c>.</summary>
    public async Task<IReadOnlyList<TokenMonitorHourlyContribution>> QueryHourlyAsync(
        DateTimeOffset from,
        DateTimeOffset to,
        CancellationToken cancellationToken = default)
    {
        await EnsureSchemaAsync(cancellationToken);

        await using var connection = await OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();
        // Ordered by the hour text, which thanks to the fixed-width format is time order.
        command.CommandText = """
            SELECT hour_start_utc, utc_offset_minutes, tokens, cost_usd, output_tokens, cache_read_tokens,
                   cache_write_tokens, observed_seconds, estimated
            FROM hourly_usage
            WHERE hour_start_utc >= $from AND hour_start_utc < $to
            ORDER BY hour_start_utc
            """;
        command.Parameters.AddWithValue("$from", FormatTime(from));
        command.Parameters.AddWithValue("$to", FormatTime(to));

        var buckets = new List<TokenMonitorHourlyContribution>();

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        while (await reader.ReadAsync(cancellationToken))
        {
            // Arguments are positional and must follow the column order of the SELECT. The
            // estimated flag is stored as 0 or 1 and read back as a bool with != 0.
            buckets.Add(new TokenMonitorHourlyContribution(
                ParseTime(reader.GetString(0)),
                reader.GetInt32(1),
                reader.GetInt64(2),
                ParseDecimal(reader.GetString(3)),
                ReadNullableInt64(reader, 4),
                ReadNullableInt64(reader, 5),
                ReadNullableInt64(reader, 6),
                reader.GetInt32(7),
                reader.GetInt64(8) != 0));
        }

        return buckets;
    }

    /// <summary>
    /// Reads the <c>ok</c>-poll quota-window series whose sample falls in
    /// <c>[from, to)</c>, ordered by provider, kind and observation time.
    /// </summary>
    public async Task<IReadOnlyList<TokenMonitorWindowSeriesPoint>> QueryWindowSeriesAsync(
        DateTimeOffset from,
        DateTimeOffset to,
        CancellationToken cancellationToken = default)
    {
        await EnsureSchemaAsync(cancellationToken);

        await using var connection = await OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();
        // Rows without quota_status (written before the version-1 upgrade) fall back to the
        // overall status, and a null quota_source falls back to a mapping from source. The CASE
        // has no ELSE, so an unlisted source yields NULL. Rows with a null used_percent are left
        // out, which lets GetDouble read column 3 without a null check. Ordering keeps each
        // provider and kind series together and in time order, with ids breaking ties.
        command.CommandText = """
            SELECT w.provider, w.kind, s.observed_at_utc, w.used_percent, w.resets_at_utc,
                   COALESCE(s.quota_source, CASE s.source WHEN 'hostHub' THEN 'hostHub' WHEN 'magpie' THEN 'magpie' END)
            FROM window_sample AS w
            JOIN usage_sample AS s ON s.id = w.sample_id
            WHERE COALESCE(s.quota_status, s.status) = 'ok' AND w.used_percent IS NOT NULL
              AND s.observed_at_utc >= $from AND s.observed_at_utc < $to
            ORDER BY w.provider, w.kind, s.observed_at_utc, s.id, w.id
            """;
        command.Parameters.AddWithValue("$from", FormatTime(from));
        command.Parameters.AddWithValue("$to", FormatTime(to));

        var points = new List<TokenMonitorWindowSeriesPoint>();

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        while (await reader.ReadAsync(cancellationToken))
        {
            points.Add(new TokenMonitorWindowSeriesPoint(
                reader.GetString(0),
                reader.GetString(1),
                ParseTime(reader.GetString(2)),
                reader.GetDouble(3),
                reader.IsDBNull(4) ? null : ParseTime(reader.GetString(4)),
                reader.IsDBNull(5) ? null : Enum.Parse<TokenMonitorQuotaSource>(reader.GetString(5))));
        }

        return points;
    }

    /// <summary>Deletes samples older than <paramref name="cutoff"/>; children cascade. Returns the deleted count.</summary>
    public async Task<int> PruneSamplesAsync(DateTimeOffset cutoff, CancellationToken cancellationToken = default)
    {
        await EnsureSchemaAsync(cancellationToken);

        await using var connection = await OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();
        // Period and window rows go through the cascade, which works because OpenAsync enabled
        // foreign_keys on this connection. The returned count covers only usage_sample rows, since
        // SQLite does not count rows removed by foreign-key actions. Hourly buckets are untouched.
        command.CommandText = "DELETE FROM usage_sample WHERE observed_at_utc < $cutoff";
        command.Parameters.AddWithValue("$cutoff", FormatTime(cutoff));

        return await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>Deletes hourly buckets older than <paramref name="cutoff"/>. Returns the deleted count.</summary>
    public async Task<int> PruneHourlyAsync(DateTimeOffset cutoff, CancellationToken cancellationToken = default)
    {
        await EnsureSchemaAsync(cancellationToken);

        await using var connection = await OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();
        // Runs independently of sample pruning, so buckets can be kept for a longer or shorter
        // span than samples.
        command.CommandText = "DELETE FROM hourly_usage WHERE hour_start_utc < $cutoff";
        command.Parameters.AddWithValue("$cutoff", FormatTime(cutoff));

        return await command.ExecuteNonQueryAsync(cancellationToken);
    }

    private async Task<TokenMonitorHistorySampleRecord?> GetLatestSampleCoreAsync(string? whereSql, CancellationToken cancellationToken)
    {
        await EnsureSchemaAsync(cancellationToken);

        await using var connection = await OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();
        // whereSql is spliced into the text as is, so only constant fragments like the one in
        // GetLatestOkSampleAsync belong there. Descending order on both keys picks the highest id
        // among rows that share the latest timestamp.
        command.CommandText = "SELECT id, observed_at_utc, source, status, failure_reason, date_key, total_tokens, cost_usd,"
            + " quota_source, quota_status, quota_failure_reason FROM usage_sample"
            + (whereSql is null ? string.Empty : $" WHERE {whereSql}")
            + " ORDER BY observed_at_utc DESC, id DESC LIMIT 1";

        var samples = await ReadSampleRowsAsync(command, cancellationToken);

        // An empty or fully filtered table yields null without running the child queries.
        if (samples.Count == 0)
        {
            return null;
        }

        await LoadChildrenAsync(connection, samples, cancellationToken);
        return samples[0];
    }

    /// <summary>
    /// Creates the database file and runs the schema setup once per store,
    /// even when API requests and the sampler race on first use.
    /// </summary>
    private async Task EnsureSchemaAsync(CancellationToken cancellationToken)
    {
        // Fast path: after the first success, callers skip the semaphore entirely.
        if (_schemaReady)
        {
            return;
        }

        // Sits outside the try, so a cancellation while waiting throws without reaching the
        // Release in finally, which would otherwise free a slot this caller never took.
        await _schemaGate.WaitAsync(cancellationToken);

        try
        {
            // Checked again because another caller may have finished the setup while this one
            // waited.
            if (_schemaReady)
            {
                return;
            }

            // GetDirectoryName yields null or empty for a root path, so only a real parent folder
            // is created. CreateDirectory does nothing if the folder already exists.
            var directory = Path.GetDirectoryName(DatabasePath);

            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            await using var connection = CreateConnection();
            await connection.OpenAsync(cancellationToken);
            // WAL mode is kept in the database file itself, so setting it once here covers later
            // connections; OpenAsync repeats only foreign_keys and busy_timeout, which last for
            // one connection.
            await ExecuteAsync(connection, "PRAGMA journal_mode = WAL", cancellationToken);
            await ExecuteAsync(connection, "PRAGMA synchronous = NORMAL", cancellationToken);
            await ExecuteAsync(connection, "PRAGMA foreign_keys = ON", cancellationToken);
            await ExecuteAsync(connection, $"PRAGMA busy_timeout = {BusyTimeoutMs}", cancellationToken);

            // A new, empty file reports user_version 0, which selects full creation.
            var version = await ReadUserVersionAsync(connection, cancellationToken);

            if (version == 0)
            {
                // The create statements and the version stamp commit together. A failure rolls all
                // of them back, leaving version 0, and the next call starts over.
                await ExecuteAsync(connection, "BEGIN IMMEDIATE", cancellationToken);

                try
                {
                    foreach (var statement in SchemaStatements)
                    {
                        await ExecuteAsync(connection, statement, cancellationToken);
                    }

                    await ExecuteAsync(connection, $"PRAGMA user_version = {SchemaVersion}", cancellationToken);
                    await ExecuteAsync(connection, "COMMIT", cancellationToken);
                }
                catch
                {
                    await TryRollbackAsync(connection);
                    throw;
                }
            }
            else if (version == 1)
            {
                // The ALTERs and the new version stamp are atomic. A database cannot be left at
                // version 1 with some columns already added, which would make a retried ALTER fail
                // on a duplicate column.
                await ExecuteAsync(connection, "BEGIN IMMEDIATE", cancellationToken);

                try
                {
                    foreach (var statement in UpgradeFromVersion1Statements)
                    {
                        await ExecuteAsync(connection, statement, cancellationToken);
                    }

                    await ExecuteAsync(connection, $"PRAGMA user_version = {SchemaVersion}", cancellationToken);
                    await ExecuteAsync(connection, "COMMIT", cancellationToken);
                }
                catch
                {
                    await TryRollbackAsync(connection);
                    throw;
                }
            }
            else if (version != SchemaVersion)
            {
                throw new InvalidOperationException(
                    $"The TokenMonitor history schema version {version} is not supported by this build (expected {SchemaVersion}).");
            }

            // Reached only after creation, upgrade or a version match succeeded; any exception
            // above leaves the flag false.
            _schemaReady = true;
        }
        finally
        {
            _schemaGate.Release();
        }
    }

    /// <summary>
    /// ReadWriteCreate lets the first open create the database file if it does not exist.
    /// </summary>
    private SqliteConnection CreateConnection()
    {
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = DatabasePath,
            Mode = SqliteOpenMode.ReadWriteCreate
        };

        return new SqliteConnection(builder.ToString());
    }

    private async Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken)
    {
        var connection = CreateConnection();

        try
        {
            await connection.OpenAsync(cancellationToken);
            await ExecuteAsync(connection, "PRAGMA foreign_keys = ON", cancellationToken);
            await ExecuteAsync(connection, $"PRAGMA busy_timeout = {BusyTimeoutMs}", cancellationToken);
            return connection;
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
    }

    private static async Task ExecuteAsync(SqliteConnection connection, string sql, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    private static async Task<long> ReadUserVersionAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = "PRAGMA user_version";
        var value = await command.ExecuteScalarAsync(cancellationToken);
        return Convert.ToInt64(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Best-effort rollback after a failed write. A second exception from
    /// ROLLBACK (the connection died mid-transaction) must not mask the
    /// original failure this rollback is cleaning up after.
    /// </summary>
    private static async Task TryRollbackAsync(SqliteConnection connection)
    {
        try
        {
            // Uses CancellationToken.None so that a cancellation that caused the failure does not
            // also stop the rollback.
            await ExecuteAsync(connection, "ROLLBACK", CancellationToken.None);
        }
        catch (SqliteException)
        {
            // Swallowed deliberately: the transaction is already being
            // abandoned, and the caller rethrows the original failure.
        }
    }

    /// <summary>
    /// One command holds the INSERT and SELECT last_insert_rowid(), and the scalar comes from that
    /// SELECT. The value is per connection, and this connection serves only this call, so it is
    /// this row's id. Enums are stored by name, and ReadSampleRowsAsync parses them back by name.
    /// </summary>
    private static async Task<long> InsertSampleRowAsync(
        SqliteConnection connection,
        TokenMonitorHistorySampleRecord sample,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO usage_sample (observed_at_utc, source, status, failure_reason, date_key, total_tokens, cost_usd,
                quota_source, quota_status, quota_failure_reason)
            VALUES ($observedAt, $source, $status, $failure, $dateKey, $total, $cost, $quotaSource, $quotaStatus, $quotaFailure);
            SELECT last_insert_rowid();
            """;
        command.Parameters.AddWithValue("$observedAt", FormatTime(sample.ObservedAtUtc));
        command.Parameters.AddWithValue("$source", sample.Source.ToString());
        command.Parameters.AddWithValue("$status", sample.Status.ToString());
        command.Parameters.AddWithValue("$failure", Nullable(sample.FailureReason?.ToString()));
        command.Parameters.AddWithValue("$dateKey", Nullable(sample.DateKey));
        command.Parameters.AddWithValue("$total", Nullable(sample.TotalTokens));
        // Cost is stored as invariant decimal text, not REAL, so the value round-trips exactly.
        // Null becomes SQL NULL through Nullable.
        command.Parameters.AddWithValue("$cost", Nullable(FormatDecimal(sample.CostUsd)));
        command.Parameters.AddWithValue("$quotaSource", Nullable(sample.QuotaSource?.ToString()));
        command.Parameters.AddWithValue("$quotaStatus", Nullable(sample.QuotaStatus?.ToString()));
        command.Parameters.AddWithValue("$quotaFailure", Nullable(sample.QuotaFailureReason?.ToString()));

        var value = await command.ExecuteScalarAsync(cancellationToken);
        return Convert.ToInt64(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A second period with the same name in one sample breaks the (sample_id, period) key, and
    /// that fails and rolls back the whole InsertSampleAsync transaction.
    /// </summary>
    private static async Task InsertPeriodRowAsync(
        SqliteConnection connection,
        long sampleId,
        TokenMonitorHistoryPeriodRecord period,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO period_sample (sample_id, period, total_tokens, cost_usd, cache_read_tokens,
                cache_write_tokens, output_tokens, timed_tokens, timed_output_tokens, timed_duration_ms)
            VALUES ($sample, $period, $total, $cost, $cacheRead, $cacheWrite, $output, $timedTokens, $timedOutput, $timedDuration)
            """;
        command.Parameters.AddWithValue("$sample", sampleId);
        command.Parameters.AddWithValue("$period", period.Period);
        command.Parameters.AddWithValue("$total", period.TotalTokens);
        command.Parameters.AddWithValue("$cost", FormatDecimal(period.CostUsd));
        command.Parameters.AddWithValue("$cacheRead", Nullable(period.CacheReadTokens));
        command.Parameters.AddWithValue("$cacheWrite", Nullable(period.CacheWriteTokens));
        command.Parameters.AddWithValue("$output", Nullable(period.OutputTokens));
        command.Parameters.AddWithValue("$timedTokens", Nullable(period.TimedTokens));
        command.Parameters.AddWithValue("$timedOutput", Nullable(period.TimedOutputTokens));
        command.Parameters.AddWithValue("$timedDuration", Nullable(period.TimedDurationMs));

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Reset and update times use FormatTime, so LoadChildrenAsync can read them back with
    /// ParseTime.
    /// </summary>
    private static async Task InsertWindowRowAsync(
        SqliteConnection connection,
        long sampleId,
        TokenMonitorHistoryWindowRecord window,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO window_sample (sample_id, provider, plan_label, provider_status, kind, label,
                window_minutes, used_percent, remaining_percent, resets_at_utc, source_updated_at_utc)
            VALUES ($sample, $provider, $plan, $providerStatus, $kind, $label, $minutes, $used, $remaining, $resets, $updated)
            """;
        command.Parameters.AddWithValue("$sample", sampleId);
        command.Parameters.AddWithValue("$provider", window.Provider);
        command.Parameters.AddWithValue("$plan", Nullable(window.PlanLabel));
        command.Parameters.AddWithValue("$providerStatus", window.ProviderStatus);
        command.Parameters.AddWithValue("$kind", window.Kind);
        command.Parameters.AddWithValue("$label", Nullable(window.Label));
        command.Parameters.AddWithValue("$minutes", Nullable(window.WindowMinutes));
        command.Parameters.AddWithValue("$used", Nullable(window.UsedPercent));
        command.Parameters.AddWithValue("$remaining", Nullable(window.RemainingPercent));
        command.Parameters.AddWithValue("$resets", Nullable(window.ResetsAtUtc is { } resets ? FormatTime(resets) : null));
        command.Parameters.AddWithValue("$updated", Nullable(window.SourceUpdatedAtUtc is { } updated ? FormatTime(updated) : null));

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Adds the contribution onto any existing row for its hour.
    /// Additive only: tokens, cost, output, cache and observed seconds are
    /// summed. The estimated flag sticks once set.
    /// </summary>
    private static async Task UpsertHourlyRowAsync(
        SqliteConnection connection,
        TokenMonitorHourlyContribution bucket,
        CancellationToken cancellationToken)
    {
        // Read first, then write the merged row. SQLite has no portable
        // "add into a decimal text column", so the add happens in memory.
        var hourKey = FormatTime(bucket.HourStartUtc);

        // The read happens inside the caller's immediate transaction, so no other writer can
        // change this hour's row between this read and the replace below.
        var existing = await ReadHourlyRowAsync(connection, hourKey, cancellationToken);

        // Worked example: an existing 1200 tokens, 0.40 USD and null output merged with an
        // incoming 300 tokens, 0.05 USD and 80 output gives 1500 tokens, 0.45 USD and 80 output. A
        // null count stays unreported rather than counting as zero. The hour and UTC offset come
        // from the incoming bucket.
        var merged = existing is null
            ? bucket
            : bucket with
            {
                Tokens = existing.Tokens + bucket.Tokens,
                CostUsd = existing.CostUsd + bucket.CostUsd,
                OutputTokens = AddNullable(existing.OutputTokens, bucket.OutputTokens),
                CacheReadTokens = AddNullable(existing.CacheReadTokens, bucket.CacheReadTokens),
                CacheWriteTokens = AddNullable(existing.CacheWriteTokens, bucket.CacheWriteTokens),
                ObservedSeconds = existing.ObservedSeconds + bucket.ObservedSeconds,
                Estimated = existing.Estimated || bucket.Estimated
            };

        await using var command = connection.CreateCommand();
        // The hour key is the primary key, so REPLACE swaps the whole row for the merged values
        // rather than adding a second row.
        command.CommandText = """
            INSERT OR REPLACE INTO hourly_usage (hour_start_utc, utc_offset_minutes, tokens, cost_usd,
                output_tokens, cache_read_tokens, cache_write_tokens, observed_seconds, estimated)
            VALUES ($hour, $offset, $tokens, $cost, $output, $cacheRead, $cacheWrite, $observed, $estimated)
            """;
        command.Parameters.AddWithValue("$hour", hourKey);
        command.Parameters.AddWithValue("$offset", merged.UtcOffsetMinutes);
        command.Parameters.AddWithValue("$tokens", merged.Tokens);
        command.Parameters.AddWithValue("$cost", FormatDecimal(merged.CostUsd));
        command.Parameters.AddWithValue("$output", Nullable(merged.OutputTokens));
        command.Parameters.AddWithValue("$cacheRead", Nullable(merged.CacheReadTokens));
        command.Parameters.AddWithValue("$cacheWrite", Nullable(merged.CacheWriteTokens));
        command.Parameters.AddWithValue("$observed", merged.ObservedSeconds);
        command.Parameters.AddWithValue("$estimated", merged.Estimated ? 1 : 0);

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null when the hour has no row yet. HourStartUtc is rebuilt from the key instead of
    /// being selected, so every ordinal here is one lower than in QueryHourlyAsync.
    /// </summary>
    private static async Task<TokenMonitorHourlyContribution?> ReadHourlyRowAsync(
        SqliteConnection connection,
        string hourKey,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT utc_offset_minutes, tokens, cost_usd, output_tokens, cache_read_tokens,"
            + " cache_write_tokens, observed_seconds, estimated FROM hourly_usage WHERE hour_start_utc = $hour";
        command.Parameters.AddWithValue("$hour", hourKey);

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        if (!await reader.ReadAsync(cancellationToken))
        {
            return null;
        }

        return new TokenMonitorHourlyContribution(
            ParseTime(hourKey),
            reader.GetInt32(0),
            reader.GetInt64(1),
            ParseDecimal(reader.GetString(2)),
            ReadNullableInt64(reader, 3),
            ReadNullableInt64(reader, 4),
            ReadNullableInt64(reader, 5),
            reader.GetInt32(6),
            reader.GetInt64(7) != 0);
    }

    /// <summary>
    /// Ordinals must match the 11-column SELECT shared by QuerySamplesAsync and
    /// GetLatestSampleCoreAsync. Periods and Windows are filled in afterwards by LoadChildrenAsync.
    /// </summary>
    private static async Task<List<TokenMonitorHistorySampleRecord>> ReadSampleRowsAsync(
        SqliteCommand command,
        CancellationToken cancellationToken)
    {
        var samples = new List<TokenMonitorHistorySampleRecord>();

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        while (await reader.ReadAsync(cancellationToken))
        {
            samples.Add(new TokenMonitorHistorySampleRecord
            {
                Id = reader.GetInt64(0),
                ObservedAtUtc = ParseTime(reader.GetString(1)),
                Source = Enum.Parse<TokenMonitorUsageSource>(reader.GetString(2)),
                Status = Enum.Parse<TokenMonitorUsageStatus>(reader.GetString(3)),
                FailureReason = reader.IsDBNull(4) ? null : Enum.Parse<TokenMonitorFailureReason>(reader.GetString(4)),
                DateKey = reader.IsDBNull(5) ? null : reader.GetString(5),
                TotalTokens = ReadNullableInt64(reader, 6),
                CostUsd = reader.IsDBNull(7) ? null : ParseDecimal(reader.GetString(7)),
                QuotaSource = reader.IsDBNull(8) ? null : Enum.Parse<TokenMonitorQuotaSource>(reader.GetString(8)),
                QuotaStatus = reader.IsDBNull(9) ? null : Enum.Parse<TokenMonitorUsageStatus>(reader.GetString(9)),
                QuotaFailureReason = reader.IsDBNull(10) ? null : Enum.Parse<TokenMonitorFailureReason>(reader.GetString(10))
            });
        }

        return samples;
    }

    /// <summary>
    /// Loads the child rows for a page of samples in two queries and stitches
    /// them in, so a page costs three round trips regardless of its size.
    /// </summary>
    private static async Task LoadChildrenAsync(
        SqliteConnection connection,
        List<TokenMonitorHistorySampleRecord> samples,
        CancellationToken cancellationToken)
    {
        // An empty page needs no child queries.
        if (samples.Count == 0)
        {
            return;
        }

        // Sample ids are primary keys, so ToDictionary never meets a duplicate. Every child row
        // returned matches an id in the IN list, so each lookup below finds its sample.
        var byId = samples.ToDictionary(sample => sample.Id);
        // The generated names and values are bound separately to each command, because each
        // command owns its parameters. For example, ids 7 and 9 give "$id0, $id1".
        var (inList, parameters) = BuildIdList(samples.Select(sample => sample.Id));

        await using (var periodCommand = connection.CreateCommand())
        {
            periodCommand.CommandText = "SELECT sample_id, period, total_tokens, cost_usd, cache_read_tokens,"
                + " cache_write_tokens, output_tokens, timed_tokens, timed_output_tokens, timed_duration_ms"
                + $" FROM period_sample WHERE sample_id IN ({inList}) ORDER BY sample_id, rowid";

            foreach (var (name, value) in parameters)
            {
                periodCommand.Parameters.AddWithValue(name, value);
            }

            await using var reader = await periodCommand.ExecuteReaderAsync(cancellationToken);

            while (await reader.ReadAsync(cancellationToken))
            {
                byId[reader.GetInt64(0)].Periods.Add(new TokenMonitorHistoryPeriodRecord
                {
                    Period = reader.GetString(1),
                    TotalTokens = reader.GetInt64(2),
                    CostUsd = ParseDecimal(reader.GetString(3)),
                    CacheReadTokens = ReadNullableInt64(reader, 4),
                    CacheWriteTokens = ReadNullableInt64(reader, 5),
                    OutputTokens = ReadNullableInt64(reader, 6),
                    TimedTokens = ReadNullableInt64(reader, 7),
                    TimedOutputTokens = ReadNullableInt64(reader, 8),
                    TimedDurationMs = ReadNullableInt64(reader, 9)
                });
            }
        }

        await using (var windowCommand = connection.CreateCommand())
        {
            windowCommand.CommandText = "SELECT sample_id, provider, plan_label, provider_status, kind, label,"
                + " window_minutes, used_percent, remaining_percent, resets_at_utc, source_updated_at_utc"
                + $" FROM window_sample WHERE sample_id IN ({inList}) ORDER BY sample_id, id";

            foreach (var (name, value) in parameters)
            {
                windowCommand.Parameters.AddWithValue(name, value);
            }

            await using var reader = await windowCommand.ExecuteReaderAsync(cancellationToken);

            while (await reader.ReadAsync(cancellationToken))
            {
                byId[reader.GetInt64(0)].Windows.Add(new TokenMonitorHistoryWindowRecord
                {
                    Provider = reader.GetString(1),
                    PlanLabel = reader.IsDBNull(2) ? null : reader.GetString(2),
                    ProviderStatus = reader.GetString(3),
                    Kind = reader.GetString(4),
                    Label = reader.IsDBNull(5) ? null : reader.GetString(5),
                    WindowMinutes = reader.IsDBNull(6) ? null : reader.GetInt32(6),
                    UsedPercent = reader.IsDBNull(7) ? null : reader.GetDouble(7),
                    RemainingPercent = reader.IsDBNull(8) ? null : reader.GetDouble(8),
                    ResetsAtUtc = reader.IsDBNull(9) ? null : ParseTime(reader.GetString(9)),
                    SourceUpdatedAtUtc = reader.IsDBNull(10) ? null : ParseTime(reader.GetString(10))
                });
            }
        }
    }

    /// <summary>
    /// Only the generated parameter names enter the SQL text; the ids themselves are bound as
    /// values. The counter starts at 0, so names run from $id0 to $id(n-1).
    /// </summary>
    private static (string InList, List<(string Name, object Value)> Parameters) BuildIdList(IEnumerable<long> ids)
    {
        var names = new List<string>();
        var parameters = new List<(string, object)>();

        var index = 0;

        foreach (var id in ids)
        {
            var name = "$id" + index;
            index++;

            names.Add(name);
            parameters.Add((name, id));
        }

        return (string.Join(", ", names), parameters);
    }

    /// <summary>
    /// Instants are stored in a fixed-width, culture-invariant shape so TEXT
    /// comparison and ORDER BY follow chronological order.
    /// </summary>
    private static string FormatTime(DateTimeOffset value) => value.ToUniversalTime().ToString(TimeFormat, CultureInfo.InvariantCulture);

    /// <summary>
    /// AssumeUniversal together with AdjustToUniversal returns values with a zero offset, matching
    /// what FormatTime wrote.
    /// </summary>
    private static DateTimeOffset ParseTime(string text)
        => DateTimeOffset.ParseExact(text, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

    /// <summary>
    /// The invariant culture always writes '.' as the decimal separator, and ParseDecimal reads
    /// that form back with NumberStyles.Number. The nullable overload passes null through for
    /// absent costs.
    /// </summary>
    private static string? FormatDecimal(decimal? value) => value?.ToString(CultureInfo.InvariantCulture);

    private static string FormatDecimal(decimal value) => value.ToString(CultureInfo.InvariantCulture);

    private static decimal ParseDecimal(string text) => decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);

    private static long? ReadNullableInt64(SqliteDataReader reader, int ordinal)
        => reader.IsDBNull(ordinal) ? null : reader.GetInt64(ordinal);

    /// <summary>
    /// Turns a missing value type into DBNull.Value so that the parameter binds as SQL NULL.
    /// </summary>
    private static object Nullable<T>(T? value) where T : struct
        => value.HasValue ? value.Value : DBNull.Value;

    private static object Nullable(string? value) => value is null ? DBNull.Value : value;

    /// <summary>
    /// Null means not reported. (null, 5) gives 5, (4, null) gives 4, (null, null) stays null, and
    /// (4, 5) gives 9.
    /// </summary>
    private static long? AddNullable(long? left, long? right)
    {
        if (right is null)
        {
            return left;
        }

        return left is null ? right : left.Value + right.Value;
    }

    /// <summary>
    /// The token is the stored time text, a '|' and the id, encoded as base64url without padding.
    /// '+' becomes '-', '/' becomes '_' and trailing '=' is dropped, so the token can be placed in
    /// a URL without escaping.
    /// </summary>
    private static string EncodePageToken(string observedAtText, long id)
    {
        var raw = observedAtText + '|' + id.ToString(CultureInfo.InvariantCulture);

        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(raw))
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }

    /// <summary>
    /// Null or empty means the first page.
    /// </summary>
    private static PageCursor? DecodePageToken(string? token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return null;
        }

        try
        {
            // Reverses the base64url mapping and restores the padding. A 10-character token gets
            // (4 - 10 % 4) % 4 = 2 '=' added, and a 12-character token gets none.
            var padded = token.Replace('-', '+').Replace('_', '/');
            padded = padded.PadRight(padded.Length + ((4 - padded.Length % 4) % 4), '=');

            var raw = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(padded));
            // The time text contains no '|', so the last separator always splits off the id.
            var separator = raw.LastIndexOf('|');

            if (separator < 0)
            {
                throw new FormatException("The page token has no separator.");
            }

            var observedAtText = raw[..separator];

            // Validates the cursor text before it is used as a bind parameter.
            ParseTime(observedAtText);

            // NumberStyles.None rejects signs, spaces and separators, so only plain non-negative
            // digits form an id.
            var id = long.Parse(raw[(separator + 1)..], NumberStyles.None, CultureInfo.InvariantCulture);

            return new PageCursor(observedAtText, id);
        }
        catch (Exception exception) when (exception is FormatException or ArgumentException or OverflowException)
        {
            // Base64, parse and overflow errors are all reported as one ArgumentException on the
            // token, with the cause kept as the inner exception.
            throw new ArgumentException("The page token is not valid.", nameof(token), exception);
        }
    }

    /// <summary>
    /// The time is kept as its validated text and bound as is, so the keyset clause compares it to
    /// the exact stored strings.
    /// </summary>
    private sealed record PageCursor(string ObservedAtText, long Id);
}
