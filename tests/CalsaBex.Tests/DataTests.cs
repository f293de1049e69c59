/*
 * Tests the storage layer against real SQLite files. One test boots the data modules through
 * StartDataModulesAsync, which DomainTests also uses, and reads a project back through the
 * repository. The other tests build each store by hand from options, a schema initializer, a
 * connection factory and null loggers, then check round trips, upserts, dedupe, filtering, pooling
 * and compaction. Every file lives under a per-instance temporary root, and Dispose removes it
 * after clearing SQLite pools. The last theory checks that the migration service calls the schema
 * migrator and then the seeder, as the options allow.
 */
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.CalreroInputStorage.Infrastructure;
using CalsaBex.CalreroInputStorage.Options;
using CalsaBex.CalreroInputStorage.Repositories;
using CalsaBex.Data.EntityFrameworkCore;
using CalsaBex.Data.LinqToDb;
using CalsaBex.Data.Relational;
using CalsaBex.DomainServices;
using CalsaBex.HeroExecutionStatistics.Infrastructure;
using CalsaBex.HeroExecutionStatistics.Options;
using CalsaBex.HeroExecutionStatistics.Repositories;
using CalsaBex.HeroExecutionStatistics.Routing;
using CalsaBex.HeroHistoryStorage.Infrastructure;
using CalsaBex.HeroHistoryStorage.Options;
using CalsaBex.HeroHistoryStorage.Repositories;
using CalsaBex.HeroHistoryStorage.Routing;
using CalsaBex.MessageStorage.Infrastructure;
using CalsaBex.MessageStorage.Options;
using CalsaBex.MessageStorage.Repositories;
using CalsaBex.MessageStorage.Routing;
using CalsaBex.QuavazoStatistics.Infrastructure;
using CalsaBex.Models;
using CalsaBex.QuavazoStatistics.Repositories;
using CalsaBex.Telemetry;
using LinqToDB;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>
/// xUnit creates a new instance for each test, so each test gets its own _root and Dispose runs
/// after each test.
/// </summary>
public class DataTests : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no dashes, so parallel tests never share a folder or
    /// a database file.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "calsabex-data-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // Pooled SQLite connections can keep handles on the database files, so the pools are
        // cleared first or the recursive delete below may fail.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        // A test can end before anything is written, and deleting a folder that does not exist
        // would throw.
        if (Directory.Exists(_root))
        {
            Directory.Delete(_root, recursive: true);
        }
    }

    [Fact]
    public async Task Data_modules_migrate_an_empty_sqlite_file_and_the_project_repository_reads_it_back()
    {
        // The "main" folder does not exist yet; StartDataModulesAsync creates it and migrates the
        // empty file.
        var databasePath = Path.Combine(_root, "main", "calsabex.db");
        using var application = await StartDataModulesAsync(databasePath);
        using var scope = application.ServiceProvider.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IProjectRepository>();
        var project = new Project(ProjectId.New(), "Demo", Path.Combine(_root, "repo"), "demo");
        // autoSave: true commits the insert right away, so the reads below see the row.
        await repository.InsertAsync(project, autoSave: true);

        Assert.True(File.Exists(databasePath));
        // The lookup key is the project's NormalizedPath, which DomainTests shows is the full path
        // in upper case; "OTHER" below is in the normalized upper-case form but matches no stored
        // name.
        Assert.Equal("Demo", (await repository.GetByNormalizedPathAsync(project.NormalizedPath))?.Name);
        Assert.Null(await repository.GetByNormalizedNameAsync("OTHER"));
    }

    /// <summary>
    /// Starts the data modules (with the domain module below them) on a SQLite file and runs the
    /// schema migrator, as the host does on first start.
    /// </summary>
    internal static async Task<IAbpApplicationWithInternalServiceProvider> StartDataModulesAsync(
        string databasePath,
        Action<IServiceCollection>? configureServices = null)
    {
        // SQLite can create a missing database file but not its missing folders, so the folder is
        // made first.
        Directory.CreateDirectory(Path.GetDirectoryName(databasePath)!);
        // Only the Default connection string is supplied, pointing at the given file.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:Default"] = "Data Source=" + databasePath })
            .Build();
        var application = await AbpApplicationFactory.CreateAsync<CalsaBexDataLinqToDbModule>(options =>
        {
            // ReplaceConfiguration makes the modules read this in-memory configuration rather than
            // any appsettings, so every connection goes to the temporary file.
            options.Services.ReplaceConfiguration(configuration);
            // The web module adds the backend telemetry that the database interceptor uses.
            options.Services.AddCalsaBexBackendTelemetry(configuration);
            // Lets a caller add or override registrations before startup, as the workspace test
            // does for WorkspaceOptions.
            configureServices?.Invoke(options.Services);
        });
        // Services can be resolved from the application only after initialization.
        await application.InitializeAsync();
        // The scope is disposed before returning, so the returned application holds no open scope;
        // the caller owns and disposes the application.
        using var scope = application.ServiceProvider.CreateScope();
        // Creates the schema in the empty file; the project repository and the workspace test
        // depend on these tables.
        await scope.ServiceProvider.GetRequiredService<IEntityFrameworkCoreCalsaBexDbContextSchemaMigrator>().MigrateAsync();
        return application;
    }

    [Fact]
    public async Task Hero_execution_statistics_are_saved_per_shard_and_read_back_in_the_battle_report()
    {
        // The statistics store writes one file per shard inside DirectoryPath, so that folder is
        // under _root.
        var options = Options.Create(new HeroExecutionStatisticsOptions { DirectoryPath = Path.Combine(_root, "stats"), UseWalMode = false });
        var factory = new ShardedHeroExecutionStatisticsConnectionFactory(
            options,
            new ShardedHeroExecutionStatisticsSchemaInitializer(options, NullLogger<ShardedHeroExecutionStatisticsSchemaInitializer>.Instance),
            NullLogger<ShardedHeroExecutionStatisticsConnectionFactory>.Instance);
        // Only the store gets the shard resolver; the reader works from the factory alone, yet the
        // asserts expect it to return rows from both shard files.
        var store = new SqliteHeroExecutionStatisticsStore(new HeroExecutionStatisticsShardResolver(), factory, NullLogger<SqliteHeroExecutionStatisticsStore>.Instance);
        var reader = new SqliteHeroBattleReportReader(factory, NullLogger<SqliteHeroBattleReportReader>.Instance);
        // Midnight UTC; Run places each execution the given number of hours after it.
        var day = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc);

        // Only the id, hero and input tokens vary; output tokens are always 10, which makes the
        // token totals easy to trace.
        HeroExecutionStatistic Run(string id, string heroId, int input, int hour) => new()
        {
            ExecutionMessageId = id, HeroId = heroId, InputTokens = input, OutputTokens = 10, ToolCallCount = 1,
            TotalDurationMs = 1000, Provider = "p", Model = "m", CreatedAtUtc = day.AddHours(hour), CompletedAtUtc = day.AddHours(hour)
        };

        await store.SaveAsync(Run("a", "hero-1", 100, 1));
        await store.SaveAsync(Run("b", "hero-2", 50, 2));
        // Saving the same execution again replaces its row instead of adding one.
        await store.SaveAsync(Run("a", "hero-1", 300, 1));
        // Completed at the end of the range, so the half-open day range leaves it out.
        await store.SaveAsync(Run("c", "hero-1", 7, 24));

        // Shards follow the last character of the hero id: '1' (49) goes to 9, '2' (50) to 0.
        Assert.True(File.Exists(factory.BuildShardPath("9")));
        Assert.True(File.Exists(factory.BuildShardPath("0")));

        // Three items, not four, because the second save of "a" replaced its row; the order a, b,
        // c matches both the ids and the creation hours.
        var all = await reader.GetExecutionStatisticsAsync();
        Assert.Equal(["a", "b", "c"], all.Select(item => item.ExecutionMessageId));

        // The range runs from midnight up to the next midnight, so "c", completed at hour 24,
        // falls outside it.
        var daily = await reader.GetDailyHeroStatsAsync(day, day.AddDays(1));
        var hero1 = Assert.Single(daily, item => item.HeroId == "hero-1");
        // Only "a" counts for hero-1: 300 input + 10 output = 310. If the first save of "a" had
        // stayed as a row, the count would be 2 and the total 420.
        Assert.Equal(1, hero1.ExecutionCount);
        Assert.Equal(310, hero1.TotalTokens);
        // One entry each for hero-1 and hero-2.
        Assert.Equal(2, daily.Count);
    }

    [Fact]
    public async Task Input_messages_round_trip_and_an_unknown_id_is_not_found()
    {
        // The "input" folder is never created here, so the test also checks that the store side
        // creates the path it needs.
        var options = Options.Create(new CalreroInputStorageOptions { DatabasePath = Path.Combine(_root, "input", "input.db") });
        var store = new SqliteCalreroInputStore(
            new CalreroInputConnectionFactory(options, new CalreroInputSchemaInitializer(NullLogger<CalreroInputSchemaInitializer>.Instance)),
            NullLogger<SqliteCalreroInputStore>.Instance);
        var message = new CalreroInputMessage
        {
            Id = Guid.NewGuid(), Content = "hello", SourceContext = "chat",
            CreatedAtUtc = new DateTime(2026, 3, 1, 8, 30, 0, DateTimeKind.Utc)
        };

        // InsertAsync is expected to return the caller's Id rather than a new one.
        Assert.Equal(message.Id, await store.InsertAsync(message));

        var read = await store.GetAsync(message.Id);
        Assert.Equal("hello", read.Content);
        Assert.Equal("chat", read.SourceContext);
        // ClientTimestampUtc is never set, so it must come back as null and not as a default
        // DateTime.
        Assert.Null(read.ClientTimestampUtc);
        Assert.Equal(message.CreatedAtUtc, read.CreatedAtUtc);
        // DateTime equality compares ticks only, so the assert above would pass with an
        // Unspecified kind; this assert checks that reads restore the Utc kind.
        Assert.Equal(DateTimeKind.Utc, read.CreatedAtUtc.Kind);

        // A missing id throws EntityNotFoundException rather than returning null.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => store.GetAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task Quavazo_snapshots_are_upserted_per_bucket_and_read_by_range_and_latest()
    {
        var options = Options.Create(new QuavazoStatisticsOptions { DatabasePath = Path.Combine(_root, "quavazo", "stats.db") });
        var repository = new SqliteQuavazoStatisticsRepository(new QuavazoStatisticsConnectionFactory(
            options, new QuavazoStatisticsSchemaInitializer(NullLogger<QuavazoStatisticsSchemaInitializer>.Instance)));
        // The first bucket is at 10:00 UTC; Snapshot offsets each bucket from it in minutes.
        var start = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);

        QuavazoStatisticsSnapshotWriteModel Snapshot(int minute, long balance) => new()
        {
            BucketMinuteUtc = start.AddMinutes(minute), PublicBalance = balance, TotalBalance = balance * 2,
            UpdatedAtUtc = start.AddMinutes(minute), Source = "test"
        };

        await repository.UpsertSnapshotAsync(Snapshot(0, 10));
        await repository.UpsertSnapshotAsync(Snapshot(5, 20));
        // This snapshot has the same bucket minute as the first one, so it replaces balance 10
        // with 15 instead of adding a row.
        await repository.UpsertSnapshotAsync(Snapshot(0, 15));

        // Both bucket 0 and bucket 5 come back, so here the upper bound is inclusive, unlike the
        // half-open day range in the statistics test.
        var history = await repository.GetPublicHistoryAsync(start, start.AddMinutes(5));
        Assert.Equal([15L, 20L], history.Select(item => item.Balance));
        // The newest bucket at or before minute 9 is minute 5, whose balance is 20.
        Assert.Equal(20, (await repository.GetLatestPublicHistoryAsync(start.AddMinutes(9))).Balance);
        // There is no bucket at or before minute -1.
        Assert.Null(await repository.GetLatestPublicHistoryAsync(start.AddMinutes(-1)));
    }

    [Fact]
    public async Task A_lower_case_healthy_filter_lists_the_healthy_message_shards()
    {
        var directory = Directory.CreateDirectory(Path.Combine(_root, "messages")).FullName;
        // Pooling=False closes the file handle with the connection. The file is a valid SQLite
        // database holding one unrelated table, and the test expects it to be reported as healthy.
        await using (var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={Path.Combine(directory, "ab.db")};Pooling=False"))
        {
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            command.CommandText = "CREATE TABLE Notes (Id INTEGER);";
            await command.ExecuteNonQueryAsync();
        }
        // The service takes the folder from both the configuration and the options, so both point
        // at the same directory.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["MessageStorage:DirectoryPath"] = directory })
            .Build();
        var service = new CalsaBex.MessageStorage.Repositories.MessageDatabaseFileQueryService(
            configuration,
            Options.Create(new CalsaBex.MessageStorage.Options.MessageStorageOptions { DirectoryPath = directory }),
            NullLogger<CalsaBex.MessageStorage.Repositories.MessageDatabaseFileQueryService>.Instance);

        // The filter is sent in lower case while the reported status is "Healthy", so status
        // matching must ignore case.
        var page = await service.GetFilesAsync(new CalsaBex.Application.Contracts.Dto.DataManagement.MessageDatabaseFileQueryRequestDto { ValidationStatus = "healthy" });

        // ab.db is the only file in the folder.
        Assert.Equal("Healthy", Assert.Single(page.Items).ValidationStatus);
    }

    [Fact]
    public async Task Hero_history_skips_duplicate_dedupe_keys_and_filters_by_event_type()
    {
        var options = Options.Create(new HeroHistoryStorageOptions { DirectoryPath = Path.Combine(_root, "history"), UseWalMode = false });
        var factory = new ShardedHeroHistoryConnectionFactory(
            options,
            new ShardedHeroHistorySchemaInitializer(options, NullLogger<ShardedHeroHistorySchemaInitializer>.Instance),
            NullLogger<ShardedHeroHistoryConnectionFactory>.Instance);
        var repository = new SqliteHeroHistoryRepository(
            factory, new HeroHistoryShardResolver(NullLogger<HeroHistoryShardResolver>.Instance), NullLogger<SqliteHeroHistoryRepository>.Instance);
        var at = new DateTime(2026, 3, 1, 9, 0, 0, DateTimeKind.Utc);

        // Summary and DedupeKey both come from key, so the two "done" events share a dedupe key.
        HeroHistoryEventWriteModel Event(HeroHistoryEventType type, string key, int minute) => new()
        {
            HeroId = "hero-1", EventType = type, OccurredAtUtc = at.AddMinutes(minute),
            SourceCategory = HeroHistorySourceCategories.HeroAction, Summary = key, DedupeKey = key
        };

        // The third event repeats the dedupe key "done" of the second event in the same batch.
        var result = await repository.RecordBatchAsync(
        [
            Event(HeroHistoryEventType.ActionStarted, "start", 0),
            Event(HeroHistoryEventType.ActionCompleted, "done", 1),
            Event(HeroHistoryEventType.ActionCompleted, "done", 2)
        ]);
        // The three events requested become two inserted and one skipped as a duplicate.
        Assert.Equal((3, 2, 1), (result.RequestedCount, result.InsertedCount, result.DuplicateCount));

        // Only ActionCompleted is asked for, so the "start" event is filtered out.
        var page = await repository.QueryAsync(new HeroHistoryQuery
        {
            HeroId = "hero-1", EventTypes = [HeroHistoryEventType.ActionCompleted], PageSize = 10
        });
        var item = Assert.Single(page.Items);
        Assert.Equal(HeroHistoryEventType.ActionCompleted, item.EventType);
        // The survivor is the minute-1 event: the first event with a key is kept, and the later
        // one is dropped.
        Assert.Equal(at.AddMinutes(1), item.OccurredAtUtc);
    }

    [Fact]
    public async Task Hero_history_queries_leave_one_pooled_connection_open_on_the_shard_file()
    {
        var options = Options.Create(new HeroHistoryStorageOptions { DirectoryPath = Path.Combine(_root, "history"), UseWalMode = false });
        var factory = new ShardedHeroHistoryConnectionFactory(
            options,
            new ShardedHeroHistorySchemaInitializer(options, NullLogger<ShardedHeroHistorySchemaInitializer>.Instance),
            NullLogger<ShardedHeroHistoryConnectionFactory>.Instance);
        var resolver = new HeroHistoryShardResolver(NullLogger<HeroHistoryShardResolver>.Instance);
        var repository = new SqliteHeroHistoryRepository(factory, resolver, NullLogger<SqliteHeroHistoryRepository>.Instance);

        // Five queries for a hero that has no events; each query opens and disposes its own
        // context.
        for (var query = 0; query < 5; query++)
        {
            await repository.QueryAsync(new HeroHistoryQuery { HeroId = "hero-1", PageSize = 10 });
        }

        // Disposing each query's context hands its connection back to the pool, so every query
        // reuses the same open handle on the shard file.
        var shardPath = factory.BuildShardPath(resolver.ResolveShardKey("hero-1"));
        // On Linux, /proc/self/fd lists this process's open descriptors as symbolic links. Exactly
        // one resolving to the shard file means the queries reused one pooled handle: none would
        // mean no pooling, and up to five would mean leaked connections.
        Assert.Single(Directory.GetFiles("/proc/self/fd"), fd => new FileInfo(fd).LinkTarget == shardPath);
    }

    [Fact]
    public async Task A_deleted_legacy_message_stays_deleted_after_its_session_is_compacted()
    {
        var options = Options.Create(new MessageStorageOptions { DirectoryPath = Path.Combine(_root, "messages"), UseWalMode = false });
        var factory = new ShardedMessageConnectionFactory(
            options,
            new ShardedMessageSchemaInitializer(options, NullLogger<ShardedMessageSchemaInitializer>.Instance),
            NullLogger<ShardedMessageConnectionFactory>.Instance);
        // Maps a session id to its shard key, so the direct insert below and the store use the
        // same file.
        var resolver = new SessionMessageShardResolver();
        var store = new SqliteSessionMessageStore(factory, resolver, NullLogger<SqliteSessionMessageStore>.Instance);
        var sessionId = SessionId.New();
        var messageId = Guid.NewGuid();
        // The row is written straight through the factory with no events behind it, so it exists
        // only as a stored message row.
        await using (var db = await factory.CreateAsync(resolver.Resolve(sessionId)))
        {
            // Ids are stored as strings in "D" format, the same form the store is expected to
            // match against messageId.
            await db.InsertAsync(new SessionMessageRecord { Id = messageId.ToString("D"), SessionId = sessionId.Value, Timestamp = DateTime.UtcNow, CreationTime = DateTime.UtcNow });
        }

        // Metadata updates before the delete bring the session to the 100 events compaction needs.
        await store.AppendEventsBatchAsync(Enumerable.Range(0, 99).Select(n => (SessionMessageEvent)new MetadataUpdatedEvent
        {
            EventId = Guid.NewGuid(), SessionId = sessionId, MessageId = messageId, Timestamp = DateTimeOffset.UtcNow, Metadata = new() { ["n"] = n }
        }).ToList());
        // Returns true because the row exists. With the 99 metadata events this delete makes 100
        // events.
        Assert.True(await store.DeleteMessageAsync(messageId));
        // Compaction folds the event log; the asserts expect the delete to keep hiding the row
        // afterwards.
        await store.CompactSessionAsync(sessionId);

        Assert.Empty(await store.FoldSessionMessagesAsync(sessionId));
        Assert.Null(await store.GetMessageAsync(messageId));
    }

    /// <summary>
    /// Seeding happens only after migration: with AutoMigrateDatabase off, nothing runs even when
    /// AutoSeedData is on.
    /// </summary>
    [Theory]
    [InlineData(true, true, "migrate,seed")]
    [InlineData(true, false, "migrate")]
    [InlineData(false, true, "")]
    public async Task Database_migration_runs_the_schema_migrator_then_the_seeder_as_configured(bool autoMigrate, bool autoSeed, string expected)
    {
        // Both fakes append to this one list, so it records the call order across them.
        var calls = new List<string>();
        var service = new DatabaseMigrationService(
            new DbUpMigrator(NullLogger<DbUpMigrator>.Instance),
            Options.Create(new DatabaseOptions { AutoMigrateDatabase = autoMigrate, AutoSeedData = autoSeed }),
            NullLogger<DatabaseMigrationService>.Instance,
            new ConfigurationBuilder().Build(),
            new RecordingMigrator(calls),
            new RecordingSeeder(calls));

        await service.MigrateAsync();

        // Joining an empty list gives "", which matches the case where neither step runs.
        Assert.Equal(expected, string.Join(",", calls));
    }

    /// <summary>
    /// Records "migrate" in place of a real schema migration.
    /// </summary>
    private sealed class RecordingMigrator(List<string> calls) : IEntityFrameworkCoreCalsaBexDbContextSchemaMigrator
    {
        public Task MigrateAsync()
        {
            calls.Add("migrate");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Records "seed" in place of running the seed contributors.
    /// </summary>
    private sealed class RecordingSeeder(List<string> calls) : IDataSeeder
    {
        public Task SeedAsync(DataSeedContext context)
        {
            calls.Add("seed");
            return Task.CompletedTask;
        }
    }
}
