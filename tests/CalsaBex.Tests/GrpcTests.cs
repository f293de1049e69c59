/*
 * Tests the gRPC contract layer. It checks protobuf messages and their descriptors, the
 * JSON-to-message mapper's timestamp handling, and the time and GitHub auth services. It also
 * checks the template and docs-preset proxies, which run over a fake HTTP client factory. That
 * factory records request paths and answers each request from a test callback, so tests can assert
 * both the result and exactly which upstream URLs were called. Small fakes for the time provider,
 * the GitHub CLI and the call context keep each service's input fixed.
 */
using System.Reflection;
using CalsaBex.Application.Contracts;
using GitHubAuthStatusResponse = CalsaBex.Application.Contracts.Dto.GitHubAuthStatusResponse;
using GitHubAuthTokenResponse = CalsaBex.Application.Contracts.Dto.GitHubAuthTokenResponse;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using CalsaBex.HttpApi.GrpcContracts.Platform.V1;
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using CalsaBex.Web.GrpcServices;
using CalsaBex.Web.GrpcServices.Community;
using CalsaBex.Web.GrpcServices.Platform;
using CalsaBex.Web.Services;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Xunit;

namespace CalsaBex.Tests;

public class GrpcTests
{
    [Fact]
    public void Message_round_trips_through_its_descriptor()
    {
        var request = new GetSessionMessagesRequest { SessionId = "s-1", PageSize = 25 };

        // Serializes the message to bytes and parses it back through the descriptor's generic
        // parser rather than the typed parser.
        var parsed = (GetSessionMessagesRequest)GetSessionMessagesRequest.Descriptor.Parser.ParseFrom(request.ToByteArray());

        Assert.Equal(request, parsed);
        // Presence is tracked: PageSize was set explicitly and reports present, while Page was
        // never set and reports absent.
        Assert.True(parsed.HasPageSize);
        Assert.False(parsed.HasPage);
        // Reads the field by its proto name, not the C# property name, through the reflection
        // accessor.
        Assert.Equal("s-1", GetSessionMessagesRequest.Descriptor.FindFieldByName("session_id").Accessor.GetValue(parsed));
    }

    [Fact]
    public void Every_contract_descriptor_binds_to_its_message_class()
    {
        // Collects every generated Reflection class in the contracts namespaces and reads its
        // static file Descriptor.
        var files = typeof(SessionsReflection).Assembly.GetTypes()
            .Where(t => t.Namespace?.StartsWith("CalsaBex.HttpApi.GrpcContracts", StringComparison.Ordinal) == true && t.Name.EndsWith("Reflection", StringComparison.Ordinal))
            .Select(t => (FileDescriptor)t.GetProperty("Descriptor", BindingFlags.Public | BindingFlags.Static)!.GetValue(null)!)
            .ToList();

        // Guards against an empty scan by requiring at least one file that declares a service.
        Assert.Contains(files, f => f.Services.Count > 0);
        foreach (var message in files.SelectMany(f => f.MessageTypes).SelectMany(Flatten))
        {
            Assert.NotNull(message.ClrType);
            // Same checks identity: the message class's own static Descriptor must be the very
            // instance found in the file, not just an equal copy.
            var own = (MessageDescriptor)message.ClrType.GetProperty("Descriptor", BindingFlags.Public | BindingFlags.Static)!.GetValue(null)!;
            Assert.Same(message, own);
        }

        // Map fields add nested entry descriptors that have no class of their own.
        static IEnumerable<MessageDescriptor> Flatten(MessageDescriptor m) =>
            m.GetOptions()?.MapEntry == true ? [] : m.NestedTypes.SelectMany(Flatten).Prepend(m);
    }

    [Fact]
    public void Mapper_reads_an_offsetless_timestamp_as_utc_only_when_repairing()
    {
        var mapper = new GrpcMessageMapper(Options.Create(new JsonOptions()));

        // When read from an object, the offsetless value is taken as UTC, so 03:04:05 stays
        // 03:04:05 UTC. The same text read from raw JSON throws, so the lenient reading applies
        // only on the object path.
        var message = mapper.ToMessage<OmniRouteModelCatalogStatusDto>(new { lastAttemptedAtUtc = "2024-01-02T03:04:05", isStale = true });

        Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), message.LastAttemptedAtUtc.ToDateTime());
        Assert.True(message.IsStale);
        Assert.ThrowsAny<Exception>(() => mapper.ToMessageFromJson<OmniRouteModelCatalogStatusDto>("{\"lastAttemptedAtUtc\":\"2024-01-02T03:04:05\"}"));
    }

    [Fact]
    public async Task Server_time_is_served_with_the_local_day_of_the_server_zone()
    {
        // Trace with a fixed +2h zone: 2024-03-10 23:30Z is 01:30 local on 2024-03-11. The local
        // date is therefore 2024-03-11 with an offset of 120 minutes, and local midnight that day
        // is 2024-03-10 22:00Z.
        var zone = TimeZoneInfo.CreateCustomTimeZone("UTC+02", TimeSpan.FromHours(2), "UTC+02", "UTC+02");
        var service = new TimeGrpcService(
            new ServerTimeAppService(new FixedTimeProvider(new DateTimeOffset(2024, 3, 10, 23, 30, 0, TimeSpan.Zero), zone)),
            new GrpcMessageMapper(Options.Create(new JsonOptions())));

        // A null context is passed because this call does not touch it in this test.
        var time = (await service.GetServerTime(new GetServerTimeRequest(), null!)).Result;

        Assert.Equal(new DateTime(2024, 3, 10, 23, 30, 0, DateTimeKind.Utc), time.ServerNowUtc.ToDateTime());
        Assert.Equal("2024-03-11", time.LocalDate);
        Assert.Equal(120, time.UtcOffsetMinutes);
        Assert.Equal(new DateTime(2024, 3, 10, 22, 0, 0, DateTimeKind.Utc), time.DayStartUtc.ToDateTime());
    }

    [Fact]
    public async Task GitHub_token_call_reports_the_login_state_and_hands_out_the_session_token()
    {
        var service = new GitHubAuthGrpcService(
            new GitHubAuthAppService(new SignedInGitHubCli()),
            new GrpcMessageMapper(Options.Create(new JsonOptions())));

        // The token comes straight from the fake CLI, so the response mirrors its success, login
        // state and token.
        var token = (await service.GetGitHubAuthToken(new GetGitHubAuthTokenRequest(), new CallContext())).Result;

        Assert.True(token.Success);
        Assert.True(token.IsAuthenticated);
        Assert.Equal("gho_secret", token.AccessToken);
    }

    /// <summary>
    /// The same minimal call context as in GrpcGapsTests: no deadline, no cancellation, empty
    /// metadata.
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
    public async Task Agent_template_type_index_comes_from_the_index_filtered_to_the_readers_languages()
    {
        var requested = new List<string>();
        // The fake answers only the index.json path. Every other path gets a 404.
        var proxy = TemplateProxy(request =>
        {
            requested.Add(request.RequestUri!.AbsolutePath);
            return request.RequestUri.AbsolutePath.EndsWith("/index.json", StringComparison.Ordinal)
                ? """{"templateType":"coder","templates":[{"id":"a","language":"en"},{"id":"b","language":"ja-JP"},{"id":"c","language":"ko-KR"}]}"""
                : null;
        });
        var templates = new AgentTemplateAppService(proxy);

        // With reader language "ja", the result keeps "a" (en) and "b" (ja-JP) and drops "c"
        // (ko-KR). LanguageScope.TotalCount still counts all three entries from before the filter.
        var index = (await templates.GetTypeIndexAsync("coder", "ja", CancellationToken.None)).Payload;

        Assert.Equal(["/templates/agents/coder/index.json"], requested);
        Assert.Equal(["a", "b"], index.Templates!.Select(t => t.Id));
        Assert.Equal(3, index.LanguageScope!.TotalCount);
        // The detail lookup gets a 404, which becomes agent_template_not_found. The ".." type is
        // refused as an invalid path, and the count of two requests shows it never went upstream.
        var missing = await Assert.ThrowsAsync<Volo.Abp.BusinessException>(() => templates.GetTemplateDetailAsync("coder", "gone.json", CancellationToken.None));
        Assert.Equal("agent_template_not_found", missing.Code);
        var escaping = await Assert.ThrowsAsync<Volo.Abp.BusinessException>(() => templates.GetTemplateDetailAsync("..", "x.json", CancellationToken.None));
        Assert.Equal("agent_template_invalid_path", escaping.Code);
        Assert.Equal(2, requested.Count);
    }

    [Fact]
    public async Task Docs_preset_index_is_proxied_with_its_cache_headers()
    {
        var requested = new List<string>();
        // The base URL ends with a slash. The recorded path shows index.json appended under
        // docs-presets.
        var docs = new CalsaBex.Application.Services.DocsPresetAppService(
            new AnswerFactory(request =>
            {
                requested.Add(request.RequestUri!.AbsolutePath);
                return "{}";
            }),
            Microsoft.Extensions.Configuration.MemoryConfigurationBuilderExtensions.AddInMemoryCollection(new Microsoft.Extensions.Configuration.ConfigurationBuilder(), new Dictionary<string, string?> { ["DocsPresets:BaseUrl"] = "http://index.test/docs-presets/" }).Build(),
            Microsoft.Extensions.Logging.Abstractions.NullLogger<CalsaBex.Application.Services.DocsPresetAppService>.Instance);

        var index = await docs.GetIndexAsync(CancellationToken.None);

        Assert.Equal(["/docs-presets/index.json"], requested);
        // The ETag set by the fake response is passed back to the caller in CacheHeaders.
        Assert.Equal(["\"v1\""], index.CacheHeaders["ETag"]);
        // A ".." provider is refused with the Http400 code before any request is made, which is
        // why only the index request was recorded.
        var escaping = await Assert.ThrowsAsync<Volo.Abp.BusinessException>(() => docs.GetProviderPresetAsync("..", "x.json", CancellationToken.None));
        Assert.Equal("PCode.Grpc.Http400", escaping.Code);
        Assert.Single(requested);
    }

    /// <summary>
    /// This base URL has no trailing slash, yet the recorded path is
    /// /templates/agents/coder/index.json.
    /// </summary>
    private static IndexTemplateProxy TemplateProxy(Func<HttpRequestMessage, string?> answer)
        => new(new AnswerFactory(answer),
            Microsoft.Extensions.Configuration.MemoryConfigurationBuilderExtensions.AddInMemoryCollection(new Microsoft.Extensions.Configuration.ConfigurationBuilder(), new Dictionary<string, string?> { ["TemplateIndex:BaseUrl"] = "http://index.test/templates" }).Build(),
            Microsoft.Extensions.Logging.Abstractions.NullLogger<IndexTemplateProxy>.Instance);

    /// <summary>
    /// Every client from this factory routes through Handler. A non-null answer becomes a 200 with
    /// the JSON body and an ETag of "v1", and a null answer becomes a 404.
    /// </summary>
    private sealed class AnswerFactory(Func<HttpRequestMessage, string?> answer) : IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => new(new Handler(answer));

        private sealed class Handler(Func<HttpRequestMessage, string?> answer) : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                => Task.FromResult(answer(request) is { } json
                    ? new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new StringContent(json), Headers = { ETag = new System.Net.Http.Headers.EntityTagHeaderValue("\"v1\"") } }
                    : new HttpResponseMessage(System.Net.HttpStatusCode.NotFound));
        }
    }

    /// <summary>
    /// Pins the current instant and the local zone so date and offset math is fixed.
    /// </summary>
    private sealed class FixedTimeProvider(DateTimeOffset now, TimeZoneInfo zone) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;

        public override TimeZoneInfo LocalTimeZone => zone;
    }

    /// <summary>
    /// Status returns an empty default response, while the session token call always reports
    /// success with a fixed token.
    /// </summary>
    private sealed class SignedInGitHubCli : IGitHubCliAuthService
    {
        public Task<GitHubAuthStatusResponse> GetStatusAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(new GitHubAuthStatusResponse());

        public Task<GitHubAuthTokenResponse> GetSessionTokenAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(new GitHubAuthTokenResponse { Success = true, IsAuthenticated = true, AccessToken = "gho_secret", TokenType = "bearer" });
    }
}
