/*
 * Tests the SQLite-backed Orleans grain storage, the shard router, the silo endpoint allocator,
 * the user-question broker and the stream-line message parser on their own, with no host running.
 * Storage tests build a connection factory and a storage object over a temporary root owned by the
 * test instance, and call the factory's InitializeAllAsync before any read or write. Dispose
 * clears the SQLite connection pools and then deletes that root.
 */
using CalsaBex.Orleans;
using CalsaBex.Orleans.Storage;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Orleans;
using Orleans.Runtime;
using Orleans.Storage;
using Xunit;

namespace CalsaBex.Tests;

public sealed class OrleansTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own unused shard root and
    /// never sees another test's shard files.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "orleans-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // Pooled SQLite connections can keep the shard files open, so the pools are cleared first
        // to let the recursive delete below remove them.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        if (Directory.Exists(_root))
        {
            Directory.Delete(_root, recursive: true);
        }
    }

    /// <summary>
    /// The factory, the schema initializer, the layout guard and the storage share one options
    /// instance, so they all see the same root and shard count. Calling this twice for one test
    /// gives two factories over the same files.
    /// </summary>
    private (SqliteGrainStorage Storage, SqliteGrainShardConnectionFactory Factory) CreateStorage(int shardCount)
    {
        var options = Options.Create(new SqliteGrainStorageOptions { ShardRootPath = _root, ShardCount = shardCount });
        var factory = new SqliteGrainShardConnectionFactory(
            options,
            new SqliteGrainShardSchemaInitializer(options, NullLogger<SqliteGrainShardSchemaInitializer>.Instance),
            new SqliteGrainShardLayoutGuard(options, NullLogger<SqliteGrainShardLayoutGuard>.Instance),
            NullLogger<SqliteGrainShardConnectionFactory>.Instance);
        var storage = new SqliteGrainStorage(
            "Default",
            NullLogger<SqliteGrainStorage>.Instance,
            options,
            new SqliteGrainShardRouter(),
            factory);
        return (storage, factory);
    }

    [Fact]
    public async Task Grain_state_is_stored_read_back_and_guarded_by_its_etag()
    {
        var (storage, factory) = CreateStorage(shardCount: 4);
        await factory.InitializeAllAsync();
        var grainId = GrainId.Create("trustedskillprovider", "default");

        var written = new GrainState<TrustedSkillProviderSnapshot>(new TrustedSkillProviderSnapshot
        {
            Version = 3,
            Entries = [new TrustedSkillProviderEntryState { ProviderId = "vercel", DisplayName = "Vercel" }],
        });
        await storage.WriteStateAsync("TrustedSkillProviderGrain", grainId, written);

        var read = new GrainState<TrustedSkillProviderSnapshot>();
        await storage.ReadStateAsync("TrustedSkillProviderGrain", grainId, read);
        Assert.True(read.RecordExists);
        Assert.Equal(written.ETag, read.ETag);
        Assert.Equal(3, read.State.Version);
        Assert.Equal("vercel", Assert.Single(read.State.Entries).ProviderId);

        // A second writer with the etag from before the first update is refused.
        var stale = new GrainState<TrustedSkillProviderSnapshot>(read.State) { RecordExists = true, ETag = read.ETag };
        // Writing the read state moves the stored etag on and updates read.ETag. stale still holds
        // the old etag, so its write must fail with InconsistentStateException.
        await storage.WriteStateAsync("TrustedSkillProviderGrain", grainId, read);
        await Assert.ThrowsAsync<InconsistentStateException>(
            () => storage.WriteStateAsync("TrustedSkillProviderGrain", grainId, stale));

        await storage.ClearStateAsync("TrustedSkillProviderGrain", grainId, read);
        var cleared = new GrainState<TrustedSkillProviderSnapshot>();
        await storage.ReadStateAsync("TrustedSkillProviderGrain", grainId, cleared);
        Assert.False(cleared.RecordExists);
    }

    [Fact]
    public async Task Shard_files_refuse_a_changed_shard_count()
    {
        // The first factory lays out the root for four shards. The second opens the same root
        // asking for eight, and its initialization throws.
        await CreateStorage(shardCount: 4).Factory.InitializeAllAsync();

        await Assert.ThrowsAsync<InvalidOperationException>(
            () => CreateStorage(shardCount: 8).Factory.InitializeAllAsync());
    }

    [Fact]
    public void Shard_routing_is_stable_and_within_the_shard_count()
    {
        var router = new SqliteGrainShardRouter();

        // With 100 shards the index must fall between 0 and 99, and the same key must give the
        // same index on every call. A shard count of zero is refused.
        var index = router.ResolveShardIndex("session/42", 100);
        Assert.InRange(index, 0, 99);
        Assert.Equal(index, router.ResolveShardIndex("session/42", 100));
        Assert.Throws<ArgumentOutOfRangeException>(() => router.ResolveShardIndex("session/42", 0));
    }

    [Fact]
    public void Silo_endpoints_default_to_loopback_with_two_distinct_free_ports()
    {
        // The two nulls are the silo and gateway ports, as the second call shows by passing one
        // port into both places. When they are unset, the allocator picks two different free ports
        // on loopback.
        var allocation = new OrleansEndpointAllocator().Allocate(
            new OrleansPortAllocationOptions(System.Net.IPAddress.Loopback, false, null, null, false, false));

        Assert.Equal(System.Net.IPAddress.Loopback, allocation.SiloListeningIPAddress);
        Assert.NotEqual(allocation.SiloPort, allocation.GatewayPort);
        Assert.InRange(allocation.SiloPort, 1, 65535);

        // A silo port configured equal to the gateway port is refused.
        Assert.Throws<Volo.Abp.AbpException>(() => new OrleansEndpointAllocator().Allocate(
            new OrleansPortAllocationOptions(System.Net.IPAddress.Loopback, false, allocation.SiloPort, allocation.SiloPort, false, false)));
    }

    [Fact]
    public void A_user_question_takes_one_answer_and_only_once_it_was_asked()
    {
        using var broker = new UserQuestionBroker(CancellationToken.None);
        var answers = new List<ExecutorUserQuestionAnswer>();

        // An answer is refused until MarkAsked makes the id pending. The first answer after that
        // is delivered and clears it, so a repeat is refused again. An empty answer list is enough
        // for delivery.
        Assert.Equal(UserQuestionDeliveryResult.NotPending, broker.TryAnswer("q1", answers));
        broker.MarkAsked("q1");
        Assert.Equal(UserQuestionDeliveryResult.Delivered, broker.TryAnswer("q1", answers));
        Assert.Equal(UserQuestionDeliveryResult.NotPending, broker.TryAnswer("q1", answers));
    }

    [Fact]
    public void Claude_stream_lines_parse_to_messages_or_to_a_failure_code()
    {
        // A result line that reports an error still parses successfully, because the error is a
        // field of the message and not a parse failure. Malformed JSON, a top level that is not an
        // object, and an object without a type each give their own failure code.
        var result = CalsaBex.ClaudeHelper.Types.MessageParser.TryParseMessage(
            "{\"type\":\"result\",\"is_error\":true,\"result\":\"boom\"}");
        Assert.True(result.IsSuccess);
        Assert.True(Assert.IsType<CalsaBex.ClaudeHelper.Types.ResultMessage>(result.Message).IsError);

        Assert.Equal("invalid_json", CalsaBex.ClaudeHelper.Types.MessageParser.TryParseMessage("{").Failure!.FailureCode);
        Assert.Equal("top_level_non_object", CalsaBex.ClaudeHelper.Types.MessageParser.TryParseMessage("[1]").Failure!.FailureCode);
        Assert.Equal("missing_type", CalsaBex.ClaudeHelper.Types.MessageParser.TryParseMessage("{}").Failure!.FailureCode);
    }
}
