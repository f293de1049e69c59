/*
 * Calls endpoints of the started host whose answers depend on catalogue files, on configuration or
 * on external tools. Most tests first write JSON and content files under host.Catalogue, then call
 * a gRPC method through host.CallAsync or an HTTP route through host.Http. The GitHub test starts
 * a local Python server on a free port and points the host's GitHub settings at it. In its finally
 * block it logs gh out, clears those settings and stops the server.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;
using CalsaBex.HttpApi.GrpcContracts.Platform.V1;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>On the started host: promote images, the game-driver debug reset, plan occurrences, docs presets, agent CLI health, GitHub sign-in and the design site.</summary>
[Collection(HostCollection.Name)]
public class PlatformConfigTests(HostFixture host)
{
    /// <summary>
    /// Raw image bytes written as banner.png. The test only compares them byte for byte with what
    /// the image URL serves.
    /// </summary>
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGNgYGAAAAAEAAH2FzhVAAAAAElFTkSuQmCC");

    [Fact]
    public async Task Promote_image_url_answers_the_cached_image_and_an_unknown_key_404()
    {
        var folder = Directory.CreateDirectory(Path.Combine(host.Catalogue, "promote")).FullName;
        File.WriteAllBytes(Path.Combine(folder, "banner.png"), Png);
        // One promote, p1, is switched on for this platform. Its content below gives English title
        // and description text and points the image at banner.png.
        File.WriteAllText(Path.Combine(folder, "promote.json"), """{"promotes":[{"id":"p1","on":true,"platforms":["tallatia"]}]}""");
        File.WriteAllText(Path.Combine(folder, "promote_content.json"),
            """{"contents":[{"id":"p1","title":{"en":"Hi"},"description":{"en":"There"},"link":"https://example.invalid/","image":{"src":"banner.png","width":1,"height":1}}]}""");

        var promotes = (await host.CallAsync<GetPromotesResponse>("tallatia.platform.v1.SystemService/GetPromotes", new GetPromotesRequest { Locale = "en" })).Result;
        var url = Assert.Single(promotes.Items).Image.Url;

        // The returned URL starts with a slash, and trimming it keeps the request relative to
        // host.Http's base address. An image key of 32 zeros is not cached, so that request
        // answers 404.
        Assert.Equal(Png, await host.Http.GetByteArrayAsync(url.TrimStart('/')));
        Assert.Equal(HttpStatusCode.NotFound, (await host.Http.GetAsync("api/System/promotes/images/" + new string('0', 32))).StatusCode);
    }

    [Fact]
    public async Task Game_driver_probe_interval_override_is_cleared_with_null()
    {
        // Setting 30 and then null leaves no configured value. The response then drops
        // configuredProbeIntervalSeconds, and the effective interval equals the default one.
        await host.Http.PutAsJsonAsync("api/system/quavazo-game-driver/debug", new { probeIntervalSeconds = 30 });
        var reset = await host.Http.PutAsJsonAsync("api/system/quavazo-game-driver/debug", new { probeIntervalSeconds = (int?)null });
        var settings = await reset.Content.ReadFromJsonAsync<JsonElement>();

        Assert.Equal(HttpStatusCode.OK, reset.StatusCode);
        Assert.False(settings.TryGetProperty("configuredProbeIntervalSeconds", out _));
        Assert.Equal(settings.GetProperty("defaultProbeIntervalSeconds").GetInt32(), settings.GetProperty("effectiveProbeIntervalSeconds").GetInt32());
    }

    [Fact]
    public async Task First_page_of_plan_occurrences_is_read_without_a_cursor()
    {
        // The query gives a date range and a display time zone but no cursor parameter, and it
        // must still answer 200.
        var response = await host.Http.GetAsync("api/ScheduledPlans/occurrences?rangeStart=2026-01-01T00:00:00Z&rangeEnd=2026-01-31T00:00:00Z&displayTimeZone=UTC");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task Docs_preset_index_and_a_preset_reach_the_caller()
    {
        var folder = Directory.CreateDirectory(Path.Combine(host.Catalogue, "docs-presets", "agents")).FullName;
        // index.json sits one folder up, in docs-presets, and lists two agent presets. Only
        // claude.json is written, yet the index must list both, in the order the file gives them.
        File.WriteAllText(Path.Combine(folder, "..", "index.json"),
            """{"presets":[{"presetType":"agents","providerFileName":"claude.json","name":"Claude Code"},{"presetType":"agents","providerFileName":"codex.json","name":"Codex"}]}""");
        File.WriteAllText(Path.Combine(folder, "claude.json"), """{"name":"Claude Code","content":"# CLAUDE.md"}""");
        const string service = "tallatia.community.v1.DocsPresetsService/";

        var index = (await host.CallAsync<GetDocsPresetIndexResponse>(service + "GetDocsPresetIndex", new GetDocsPresetIndexRequest())).Result;
        var preset = (await host.CallAsync<GetDocsProviderPresetResponse>(service + "GetDocsProviderPreset",
            new GetDocsProviderPresetRequest { PresetType = "agents", ProviderFileName = "claude.json" })).Result;

        Assert.Equal(["agents/claude.json", "agents/codex.json"], index.Presets.Select(entry => entry.PresetType + "/" + entry.ProviderFileName));
        Assert.Equal(("Claude Code", "# CLAUDE.md"), (preset.Name, preset.Content));
    }

    [Fact]
    public async Task Health_finds_a_provider_entry_for_every_agent_cli_of_the_bundled_presets()
    {
        // The body is searched as raw text, so "not configured" must appear in no channel at all.
        // The one channel picked by its cliId must also report Healthy.
        var health = await host.Http.GetStringAsync("api/health/dual-monitoring?forceRefresh=true");
        var channels = JsonDocument.Parse(health).RootElement.GetProperty("channels").EnumerateArray().ToList();

        Assert.DoesNotContain("not configured", health);
        Assert.Equal("Healthy", channels.Single(channel => channel.GetProperty("cliId").GetString() == "codex").GetProperty("status").GetString());
    }

    [Fact]
    public async Task GitHub_sign_in_and_token_call_reach_the_github_stand_in()
    {
        var configuration = host.Services.GetRequiredService<IConfiguration>();
        var port = FreePort();
        var root = AppContext.BaseDirectory;
        // Walks up from the test output folder to the first ancestor that has a stubs folder,
        // which holds the server script.
        while (!Directory.Exists(Path.Combine(root, "stubs")))
        {
            root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar))!;
        }
        using var github = System.Diagnostics.Process.Start("python3",
            [Path.Combine(root, "stubs", "web-hosts", "github_host.py"), "--port", port.ToString(), "--client-id", "id26", "--client-secret", "secret26"]);
        // The host's live configuration gets OAuth and API base URLs on the local server, plus the
        // client id and secret the server was started with. The finally block sets these keys back
        // to null.
        var settings = new Dictionary<string, string?>
        {
            ["GitHub:OAuthBaseUrl"] = $"http://127.0.0.1:{port}/", ["GitHub:ApiBaseUrl"] = $"http://127.0.0.1:{port}/",
            ["GitHub:ClientId"] = "id26", ["GitHub:ClientSecret"] = "secret26",
        };
        foreach (var (key, value) in settings)
        {
            configuration[key] = value;
        }
        try
        {
            // Redirects are not followed, so the authorize response's Location header, which
            // carries the code in its query, can be read directly.
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            HttpResponseMessage? authorize = null;
            // The server may still be starting, so connection failures are retried every 100 ms.
            // From attempt 50 on, the exception filter no longer matches and the failure is
            // thrown.
            for (var attempt = 0; authorize is null; attempt++)
            {
                try
                {
                    authorize = await browser.GetAsync($"http://127.0.0.1:{port}/login/oauth/authorize?client_id=id26&redirect_uri=http://127.0.0.1/cb&state=s&login=octo-cat");
                }
                catch (HttpRequestException) when (attempt < 50)
                {
                    await Task.Delay(100);
                }
            }
            var code = System.Web.HttpUtility.ParseQueryString(authorize.Headers.Location!.Query)["code"];

            // The host exchanges the code with the local server and answers with the access token
            // and the signed-in user.
            var callback = await (await host.Http.PostAsJsonAsync("api/GitHubOAuth/callback", new { code, redirectUri = "http://127.0.0.1/cb" })).Content.ReadFromJsonAsync<JsonElement>();
            var token = callback.GetProperty("accessToken").GetString()!;
            // gh reads the token from standard input, and GH_API_URL sends its calls to the local
            // server. Closing the input lets gh see the end of the token and finish.
            var login = new System.Diagnostics.ProcessStartInfo("gh", "auth login --with-token") { RedirectStandardInput = true, Environment = { ["GH_API_URL"] = $"http://127.0.0.1:{port}" } };
            using (var gh = System.Diagnostics.Process.Start(login)!)
            {
                gh.StandardInput.Write(token);
                gh.StandardInput.Close();
                await gh.WaitForExitAsync();
            }
            // The host must hand back the same token, together with the login that was passed in
            // the authorize query.
            var handedOut = (await host.CallAsync<GetGitHubAuthTokenResponse>("tallatia.community.v1.GitHubAuthService/GetGitHubAuthToken", new GetGitHubAuthTokenRequest())).Result;

            Assert.Equal("octo-cat", callback.GetProperty("user").GetProperty("login").GetString());
            Assert.StartsWith("gho_", token);
            Assert.Equal((token, "octo-cat"), (handedOut.AccessToken, handedOut.User.Login));
        }
        finally
        {
            // Runs whether or not the assertions passed, so the host's GitHub settings and the gh
            // login do not carry over into other tests.
            System.Diagnostics.Process.Start("gh", "auth logout")!.WaitForExit();
            foreach (var key in settings.Keys)
            {
                configuration[key] = null;
            }
            github.Kill();
        }
    }

    [Fact]
    public async Task Design_site_index_and_a_document_come_from_the_catalogue()
    {
        var site = Directory.CreateDirectory(Path.Combine(host.Catalogue, "design-site", "designs", "calm")).FullName;
        File.WriteAllText(Path.Combine(site, "DESIGN.md"), "# Calm");
        File.WriteAllText(Path.Combine(host.Catalogue, "design-site", "design.json"), """{"entries":[{"slug":"calm","title":"Calm","previewLightImageUrl":"/previews/calm.png"}]}""");
        // The project folder is created under host.Home. The design index and the document are
        // then read through that project, by its id and the slug calm.
        var folder = Directory.CreateDirectory(Path.Combine(host.Home, "projects", "design-site")).FullName;
        var project = (await host.CallAsync<CreateProjectResponse>("tallatia.project.v1.ProjectService/CreateProject",
            new CreateProjectRequest { Body = new CreateProjectDto { Name = "design-site", Path = folder } })).Result;

        var index = (await host.CallAsync<GetProjectDesignSiteIndexResponse>("tallatia.project.v1.ProjectService/GetProjectDesignSiteIndex",
            new GetProjectDesignSiteIndexRequest { ProjectId = project.Id })).Result;
        var document = (await host.CallAsync<GetProjectDesignSiteDocumentResponse>("tallatia.project.v1.ProjectService/GetProjectDesignSiteDocument",
            new GetProjectDesignSiteDocumentRequest { ProjectId = project.Id, Slug = "calm" })).Result;

        Assert.Equal("Calm", Assert.Single(index.Entries).Title);
        Assert.Equal("# Calm", document.Content);
    }

    private static int FreePort()
    {
        // Port 0 makes the system pick a free loopback port. The listener is disposed on return,
        // which releases the port for the server started on it.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
