/*
 * Tests several service paths at once: the DLC debug overrides over a host catalog, the Quavazo
 * debug ledger edits, the favorites gRPC service over a file store in a temp folder, and the
 * adventure plugin file lookup. Grains are created directly and served by a DispatchProxy grain
 * factory keyed only by interface type. Their persistent state is held in memory, so each test
 * sees its own writes immediately. Each helper wires one service over fresh fakes, and each test
 * then drives only that service's public calls.
 */
using System.Reflection;
using CalsaBex.Application;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Options;
using CalsaBex.Application.Services;
using CalsaBex.Dlc;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using CalsaBex.Orleans;
using CalsaBex.Orleans.State;
using CalsaBex.Web.GrpcServices;
using CalsaBex.Web.GrpcServices.Config;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Orleans.Runtime;
using Volo.Abp;
using Xunit;

namespace CalsaBex.Tests;

public class GrpcGapsTests
{
    /// <summary>
    /// Every generic method call on the proxied IGrainFactory returns whatever object is registered
    /// under the call's first type argument, so the grain key is ignored. A type that was never
    /// registered makes the dictionary lookup throw. Non-generic calls throw NotSupportedException.
    /// </summary>
    public class GrainFactoryFake : DispatchProxy
    {
        public Dictionary<Type, object> Grains { get; } = [];

        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) =>
            targetMethod!.IsGenericMethod ? Grains[targetMethod.GetGenericArguments()[0]] : throw new NotSupportedException(targetMethod.Name);
    }

    /// <summary>
    /// Keeps state only in the State property. Read, write and clear do nothing, so an update is
    /// visible at once with no storage round trip. RecordExists always reports true.
    /// </summary>
    private sealed class MemoryState<T>(T state) : IPersistentState<T>
    {
        public T State { get; set; } = state;
        public string? Etag => null;
        public bool RecordExists => true;
        public Task ClearStateAsync() => Task.CompletedTask;
        public Task WriteStateAsync() => Task.CompletedTask;
        public Task ReadStateAsync() => Task.CompletedTask;
    }

    /// <summary>
    /// Returns the same fixed snapshot from both warmup and get.
    /// </summary>
    private sealed class HostCatalog(DlcCatalogSnapshot snapshot) : IDlcCatalogService
    {
        public Task<DlcCatalogSnapshot> WarmupAsync(CancellationToken cancellationToken = default) => Task.FromResult(snapshot);
        public Task<DlcCatalogSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default) => Task.FromResult(snapshot);
    }

    /// <summary>
    /// Builds a catalog with one entry. With verified set to true, the entry is enabled and carries
    /// a verified grant. With it set to false, the entry is failed, has a failure reason and has no
    /// grant.
    /// </summary>
    private static DlcCatalogSnapshot VerifiedTurboEngine(bool verified)
    {
        var descriptor = new DlcDescriptor { DlcId = "pcode.turbo-engine", DisplayName = "Turbo Engine" };
        return new DlcCatalogSnapshot(
        [
            new DlcCatalogEntry
            {
                CandidateName = "turbo-engine",
                DirectoryPath = "/dlc/turbo-engine",
                Descriptor = descriptor,
                Status = verified ? DlcLoadStatus.Enabled : DlcLoadStatus.Failed,
                LifecycleState = verified ? DlcLifecycleState.Enabled : DlcLifecycleState.Failed,
                IsEnabled = verified,
                FailureReason = verified ? null : "The grant signature does not verify.",
                VerifiedGrant = verified
                    ? new VerifiedDlcGrant { Descriptor = descriptor, Envelope = new DlcGrantEnvelope { DlcId = "pcode.turbo-engine" }, VerifiedAtUtc = DateTime.UtcNow }
                    : null
            }
        ]);
    }

    /// <summary>
    /// Wires the DLC debug service as follows. The option reader takes the TurboEngine toggle from
    /// options and reads through the same proxy factory, which serves a SystemConfigurationGrain
    /// whose state lives in memory. The access state grain resolves the add-on through an effective
    /// catalog that combines the host snapshot with that reader.
    /// </summary>
    private static DlcDebugStateAppService DlcDebugState(DlcCatalogSnapshot host)
    {
        var grains = DispatchProxy.Create<IGrainFactory, GrainFactoryFake>();
        var fake = (GrainFactoryFake)(object)grains;
        fake.Grains[typeof(ISystemConfigurationGrain)] = new SystemConfigurationGrain(
            NullLogger<SystemConfigurationGrain>.Instance, null!, null!, null!, new MemoryState<SystemConfigurationState>(new SystemConfigurationState()));
        var reader = new DlcProgramOptionReader(
            Options.Create(new DlcProgramOptions { TurboEngine = new DlcProgramToggleOptions { Enabled = true } }), grains);
        fake.Grains[typeof(IDlcAccessStateGrain)] = new DlcAccessStateGrain(
            new DlcEffectiveCatalogService(new HostCatalog(host), reader), NullLogger<DlcAccessStateGrain>.Instance, () => "calsabex.turbo-engine");
        return new DlcDebugStateAppService(grains, reader);
    }

    [Fact]
    public async Task Dlc_debug_disable_override_turns_a_verified_add_on_off_and_clearing_it_turns_it_back_on()
    {
        var service = DlcDebugState(VerifiedTurboEngine(verified: true));
        // With a verified host entry and the toggle enabled, the add-on is active before any
        // override is set.
        Assert.True((await service.GetAsync(null)).AccessState.IsActive);

        // Requested by the "pcode" descriptor id, while later requests use the "calsabex" id. The
        // tests expect both to reach the same add-on.
        var disabled = await service.UpdateAsync(new UpdateDlcDebugStateRequestDto { DlcId = "pcode.turbo-engine", DisableOverrideActive = true });
        Assert.True(disabled.DisableOverrideActive);
        Assert.Equal("debug", disabled.OverrideSource);
        Assert.False(disabled.AccessState.IsActive);
        // The override turns the effective state off, but HostIsActive stays true. The override
        // sits above the host result and does not change it.
        Assert.True(disabled.AccessState.HostIsActive);

        // A request naming only the id, with no override flag set, comes back with the disable
        // override cleared and the add-on active again.
        var cleared = await service.UpdateAsync(new UpdateDlcDebugStateRequestDto { DlcId = "calsabex.turbo-engine" });
        Assert.False(cleared.DisableOverrideActive);
        Assert.True(cleared.AccessState.IsActive);
    }

    [Fact]
    public async Task Dlc_debug_refuses_an_enable_override_and_an_enable_switch_leaves_a_failed_grant_inactive()
    {
        var service = DlcDebugState(VerifiedTurboEngine(verified: false));

        // An enable override on a failed grant is refused with a UserFriendlyException.
        await Assert.ThrowsAsync<UserFriendlyException>(() => service.UpdateAsync(
            new UpdateDlcDebugStateRequestDto { DlcId = "calsabex.turbo-engine", EnableOverrideActive = true }));

        // Switching the add-on on is accepted and stored, but without a verified grant the add-on
        // stays neither active nor verified, and no enable override appears.
        var switchedOn = await service.UpdateAsync(new UpdateDlcDebugStateRequestDto { DlcId = "calsabex.turbo-engine", IsEnabled = true });
        Assert.True(switchedOn.IsEnabled);
        Assert.False(switchedOn.AccessState.IsActive);
        Assert.False(switchedOn.AccessState.IsVerified);
        Assert.False(switchedOn.EnableOverrideActive);
    }

    /// <summary>
    /// Creates a real QuavazoGrain over in-memory state whose public and accumulated totals both
    /// start at publicBalance. It uses default allocation and auto-growth options. The ledger is
    /// returned next to the service so tests can read its snapshot directly, not only through the
    /// service.
    /// </summary>
    private static (QuavazoDebugAppService Service, QuavazoGrain Ledger) QuavazoDebug(long publicBalance)
    {
        var grains = DispatchProxy.Create<IGrainFactory, GrainFactoryFake>();
        var ledger = new QuavazoGrain(
            new MemoryState<QuavazoState>(new QuavazoState { PublicBalance = publicBalance, AccumulatedTotalBalance = publicBalance }),
            null!,
            Options.Create(new QuavazoAllocationOptions()),
            Options.Create(new QuavazoAutoGrowthOptions()),
            NullLogger<QuavazoGrain>.Instance,
            GameJobsTests.Stub<CalsaBex.SignalR.IMessageService>.Create());
        ((GrainFactoryFake)(object)grains).Grains[typeof(IQuavazoGrain)] = ledger;
        return (new QuavazoDebugAppService(grains), ledger);
    }

    [Fact]
    public async Task Quavazo_debug_sets_the_public_pool_in_the_ledger_and_raises_the_total_to_match()
    {
        var (service, ledger) = QuavazoDebug(publicBalance: 40);

        // Trace: the public pool goes from 40 to 500. The total started at 40 and is raised to 500
        // to match, and the ledger itself now holds 500.
        var result = await service.UpdateAsync(new UpdateQuavazoDebugStateRequestDto { PublicBalance = 500 });

        Assert.Equal(500, result.PublicBalance);
        Assert.Equal(500, result.TotalBalance);
        Assert.Equal(500, (await ledger.GetSnapshotAsync()).PublicBalance);
    }

    [Fact]
    public async Task Quavazo_debug_refuses_a_balance_out_of_range_or_another_field_and_leaves_the_ledger()
    {
        var (service, ledger) = QuavazoDebug(publicBalance: 40);
        // Reads the allowed range from the service, so the refusals below test exactly one step
        // past each bound.
        var range = await service.GetAsync();

        var below = await Assert.ThrowsAsync<UserFriendlyException>(() => service.UpdateAsync(new UpdateQuavazoDebugStateRequestDto { PublicBalance = range.MinimumAllowedBalance - 1 }));
        var above = await Assert.ThrowsAsync<UserFriendlyException>(() => service.UpdateAsync(new UpdateQuavazoDebugStateRequestDto { PublicBalance = range.MaximumAllowedBalance + 1 }));
        // The balance of 10 is in range. Only the extra "heroId" property makes this request fail,
        // and it fails with UnsupportedScope rather than a range error.
        var extra = await Assert.ThrowsAsync<UserFriendlyException>(() => service.UpdateAsync(new UpdateQuavazoDebugStateRequestDto
        {
            PublicBalance = 10,
            ExtraProperties = new() { ["heroId"] = System.Text.Json.JsonDocument.Parse("\"h-1\"").RootElement }
        }));

        Assert.Equal(QuavazoDebugErrorCodes.BalanceOutOfRange, below.Code);
        Assert.Equal(QuavazoDebugErrorCodes.BalanceOutOfRange, above.Code);
        Assert.Equal(QuavazoDebugErrorCodes.UnsupportedScope, extra.Code);
        // None of the three refused updates reached the ledger, which still holds the starting 40.
        Assert.Equal(40, (await ledger.GetSnapshotAsync()).PublicBalance);
    }

    /// <summary>
    /// Each call gets a fresh temp directory set as DataDir, so favorites never leak between tests.
    /// The store is handed out so tests can read its payload limit.
    /// </summary>
    private static FavoritesGrpcService Favorites(out FavoritesStore store)
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["DataDir"] = Path.Combine(root, "data") })
            .Build();
        store = new FavoritesStore(configuration);
        return new FavoritesGrpcService(new CalsaBex.Application.Services.FavoritesService(store), new GrpcMessageMapper(Options.Create(new JsonOptions())));
    }

    /// <summary>
    /// A minimal server call context with no deadline, no cancellation and empty metadata. Context
    /// propagation throws if anything asks for it.
    /// </summary>
    private sealed class CallContext : Grpc.Core.ServerCallContext
    {
        protected override string MethodCore => "test";
        protected override string HostCore => "localhost";
        protected override string PeerCore => "test";
        protected override DateTime DeadlineCore => DateTime.MaxValue;
        protected override Grpc.Core.Metadata RequestHeadersCore { get; } = [];
        protected override CancellationToken CancellationTokenCore => CancellationToken.None;
        protected override Grpc.Core.Metadata ResponseTrailersCore { get; } = [];
        protected override Grpc.Core.Status StatusCore { get; set; }
        protected override Grpc.Core.WriteOptions? WriteOptionsCore { get; set; }
        protected override Grpc.Core.AuthContext AuthContextCore => new(null, []);
        protected override Grpc.Core.ContextPropagationToken CreatePropagationTokenCore(Grpc.Core.ContextPropagationOptions? options) => throw new NotSupportedException();
        protected override Task WriteResponseHeadersAsyncCore(Grpc.Core.Metadata responseHeaders) => Task.CompletedTask;
    }

    [Fact]
    public async Task Favorites_are_kept_per_catalog_and_scope_and_updated_and_deleted_by_id()
    {
        var favorites = Favorites(out _);
        var payload = Google.Protobuf.WellKnownTypes.Value.ForString("fix the build");
        // Created without a session id, this favorite sits in server scope. The second favorite
        // below goes into session "s-1" of the same catalog.
        var created = (await favorites.CreateFavorite(new CreateFavoriteRequest { Body = new CreateFavoriteBody { CatalogId = "prompts", Payload = payload } }, new CallContext())).Result;
        await favorites.CreateFavorite(new CreateFavoriteRequest { Body = new CreateFavoriteBody { CatalogId = "prompts", SessionId = "s-1", Payload = payload } }, new CallContext());

        // Listing without a session returns only the server-scope favorite. Listing with "s-1"
        // returns only that session's favorite, so the two scopes stay separate.
        var serverScope = (await favorites.ListFavorites(new ListFavoritesRequest { CatalogId = "prompts" }, new CallContext())).Result.Items;
        Assert.Equal(created.Id, Assert.Single(serverScope).Id);
        Assert.Equal("fix the build", serverScope[0].Payload.StringValue);
        Assert.Equal("s-1", Assert.Single((await favorites.ListFavorites(new ListFavoritesRequest { CatalogId = "prompts", SessionId = "s-1" }, new CallContext())).Result.Items).SessionId);

        // The update replaces the string payload with a number, so a payload can change kind under
        // the same id.
        var updated = (await favorites.UpdateFavorite(new UpdateFavoriteRequest
        {
            CatalogId = "prompts", Id = created.Id, Body = new UpdateFavoriteBody { Payload = Google.Protobuf.WellKnownTypes.Value.ForNumber(7) }
        }, new CallContext())).Result;
        Assert.Equal(7, updated.Payload.NumberValue);

        await favorites.DeleteFavorite(new DeleteFavoriteRequest { CatalogId = "prompts", Id = created.Id }, new CallContext());
        // A second delete of an id that is already gone throws with the not-found code instead of
        // doing nothing.
        var missing = await Assert.ThrowsAsync<BusinessException>(() => favorites.DeleteFavorite(new DeleteFavoriteRequest { CatalogId = "prompts", Id = created.Id }, new CallContext()));
        Assert.Equal("PCode.Favorites.NotFound", missing.Code);
    }

    [Fact]
    public async Task Favorites_refuse_path_tokens_that_leave_the_store_and_payloads_over_the_limit()
    {
        var favorites = Favorites(out var store);

        // An id containing parent-directory segments is refused as invalid, and an empty session
        // id on a list is refused too.
        var escape = await Assert.ThrowsAsync<BusinessException>(() => favorites.GetFavorite(new GetFavoriteRequest { CatalogId = "prompts", Id = "../../secret" }, new CallContext()));
        Assert.Equal(FavoritesErrors.FavoriteInvalid, escape.Code);
        await Assert.ThrowsAsync<BusinessException>(() => favorites.ListFavorites(new ListFavoritesRequest { CatalogId = "prompts", SessionId = "" }, new CallContext()));

        var tooLarge = await Assert.ThrowsAsync<BusinessException>(() => favorites.CreateFavorite(new CreateFavoriteRequest
        {
            Body = new CreateFavoriteBody { CatalogId = "prompts", Payload = Google.Protobuf.WellKnownTypes.Value.ForString(new string('x', store.MaxPayloadBytes)) }
        }, new CallContext()));
        Assert.Equal("PCode.Favorites.PayloadTooLarge", tooLarge.Code);
        Assert.Empty((await favorites.ListFavorites(new ListFavoritesRequest { CatalogId = "prompts" }, new CallContext())).Result.Items);
    }

    /// <summary>
    /// Builds the catalog over a real memory cache, with separate bundled and mutable plugin
    /// directories.
    /// </summary>
    private static AdventureContentCatalogService AdventureCatalog(string bundled, string mutable) => new(
        new Microsoft.Extensions.Caching.Memory.MemoryCache(Options.Create(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions())),
        Options.Create(new AdventureContentPluginOptions { BundledPluginsDirectoryPath = bundled, PluginsDirectoryPath = mutable }),
        NullLogger<AdventureContentCatalogService>.Instance);

    /// <summary>
    /// Lays out one plugin: a manifest, an icon whose content is `asset`, an empty en-US locale,
    /// and a `secret.txt` at the plugin root. That file sits outside the assets and locales
    /// folders, so escape tests can aim at it.
    /// </summary>
    private static string AdventurePlugin(string root, string folder, string manifest, string asset)
    {
        var pluginRoot = Path.Combine(root, folder);
        Directory.CreateDirectory(Path.Combine(pluginRoot, "assets", "icons"));
        Directory.CreateDirectory(Path.Combine(pluginRoot, "locales"));
        File.WriteAllText(Path.Combine(pluginRoot, "manifest.json"), manifest);
        File.WriteAllText(Path.Combine(pluginRoot, "assets", "icons", "map.png"), asset);
        File.WriteAllText(Path.Combine(pluginRoot, "locales", "en-US.json"), "{}");
        File.WriteAllText(Path.Combine(pluginRoot, "secret.txt"), "secret");
        return pluginRoot;
    }

    [Fact]
    public async Task Adventure_plugin_files_come_from_the_plugin_its_manifest_names_and_a_bundled_plugin_wins()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        // The bundled "forest" plugin and the mutable "forest-copy" folder both declare a forest
        // id, the mutable one in different case. The "desert" manifest has no id at all.
        var bundled = AdventurePlugin(Path.Combine(root, "bundled"), "forest", """{ "pluginId": "forest" }""", "bundled");
        AdventurePlugin(Path.Combine(root, "mutable"), "forest-copy", """{ "pluginId": "Forest" }""", "mutable");
        var desert = AdventurePlugin(Path.Combine(root, "mutable"), "desert", "{}", "desert");
        var catalog = AdventureCatalog(Path.Combine(root, "bundled"), Path.Combine(root, "mutable"));

        // "forest" resolves to the bundled copy, not the mutable one. "desert" is found by its
        // folder name because its manifest names no id.
        Assert.Equal(Path.Combine(bundled, "assets", "icons", "map.png"), (await catalog.GetPluginAssetAsync("forest", "icons/map.png"))!.PhysicalPath);
        Assert.Equal(Path.Combine(desert, "locales", "en-US.json"), (await catalog.GetPluginLocaleAsync("desert", "en-US"))!.PhysicalPath);
        Assert.Null(await catalog.GetPluginLocaleAsync("desert", "fr-FR"));
        // "forest-copy" is only a folder name, and its manifest declares a different id, so the
        // folder name finds nothing.
        Assert.Null(await catalog.GetPluginAssetAsync("forest-copy", "icons/map.png"));
    }

    [Fact]
    public async Task Adventure_plugin_paths_that_leave_the_plugin_folder_are_not_served()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        AdventurePlugin(root, "forest", "{}", "x");
        // The mutable directory does not exist, so only the one plugin in the bundled root is
        // available.
        var catalog = AdventureCatalog(root, Path.Combine(root, "none"));

        // Each path climbs out of the place the lookup serves from. All three give null instead of
        // a file or an exception, including one that climbs out and then back into the same plugin
        // folder.
        Assert.Null(await catalog.GetPluginAssetAsync("forest", "../secret.txt"));
        Assert.Null(await catalog.GetPluginAssetAsync("forest", "../../forest/secret.txt"));
        Assert.Null(await catalog.GetPluginLocaleAsync("forest", "../en-US"));
    }
}
