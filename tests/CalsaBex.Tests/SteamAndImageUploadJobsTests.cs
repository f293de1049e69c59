/*
 * Sends the calls through the shared started host. The two Steam calls go over its gRPC endpoint
 * by full method name. The image upload goes to the domain service resolved from the host's
 * container.
 */
using CalsaBex.DomainServices;
using CalsaBex.HttpApi.GrpcContracts.Platform.V1;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>Write jobs the runtime sweep of the started host mended, called as the front end calls them.</summary>
[Collection(HostCollection.Name)]
public class SteamAndImageUploadJobsTests(HostFixture host)
{
    [Fact]
    public async Task Steam_configuration_saved_over_grpc_keeps_the_fields_a_later_update_leaves_out()
    {
        // The first save sets app id and user id, and the second carries only the API key. The
        // returned config must still hold the first two values and report that a key is present.
        await host.CallAsync<UpdateConfigResponse>("tallatia.platform.v1.SteamService/UpdateConfig",
            new UpdateConfigRequest { Body = new UpdateSteamConfigRequestDto { SteamAppId = 480, SteamUserId = "76561190000000001" } });
        var saved = (await host.CallAsync<UpdateConfigResponse>("tallatia.platform.v1.SteamService/UpdateConfig",
            new UpdateConfigRequest { Body = new UpdateSteamConfigRequestDto { ApiKey = "steam-key" } })).Result;

        Assert.Equal((480, "76561190000000001", true), (saved.SteamAppId, saved.SteamUserId, saved.HasApiKey));
    }

    [Fact]
    public async Task Steam_sync_over_grpc_runs_in_the_mode_asked()
    {
        // The mode string goes in as "full" and must come back unchanged in the result.
        var result = (await host.CallAsync<SyncResponse>("tallatia.platform.v1.SteamService/Sync",
            new SyncRequest { Body = new SteamSyncRequestDto { Mode = "full" } })).Result;

        Assert.Equal("full", result.Mode);
    }

    [Fact]
    public async Task An_uploaded_image_reports_the_size_written_to_disk()
    {
        // Ten thousand random bytes are uploaded, and the reported FileSize must equal that count.
        var bytes = new byte[10_000];
        Random.Shared.NextBytes(bytes);
        // The domain service is resolved inside a scope that is disposed when the test ends.
        using var scope = host.Services.CreateScope();

        var uploaded = await scope.ServiceProvider.GetRequiredService<IImagesDomainService>()
            .UploadImageAsync(new MemoryStream(bytes), Guid.NewGuid().ToString(), "shot.png", "image/png");

        Assert.Equal(bytes.Length, uploaded.FileSize);
    }
}
