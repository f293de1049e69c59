/*
 * Starts the real web host once per test collection inside the test process and gives tests ways
 * to reach it. InitializeAsync puts the stub CLI folders on PATH, launches a python catalogue
 * server, and boots the host with its ports and data home rewritten through in-memory settings. It
 * then waits until a hosted StartSignal hands over the service provider and ApplicationStarted
 * fires, and DisposeAsync undoes these steps in reverse. Tests either call app services directly
 * in a scope, send hand-framed gRPC-Web requests over HTTP, or listen for SignalR hub pushes.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using CalsaBex.Application.Contracts;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using CalsaBex.Web;
using CalsaBex.Web.Hosting;
using Google.Protobuf;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>
/// xUnit builds one HostFixture for all classes marked with this collection name and disposes it
/// after the last one finishes.
/// </summary>
[CollectionDefinition(Name)]
public class HostCollection : ICollectionFixture<HostFixture>
{
    public const string Name = "Host";
}

/// <summary>
/// The real host started once in process, as host/Program.cs starts it, on free loopback ports with
/// its data in a fresh temp folder and the stand-in CLIs on PATH.
/// </summary>
public sealed class HostFixture : IAsyncLifetime
{
    /// <summary>
    /// Completed by StartSignal with the host's root service provider.
    /// RunContinuationsAsynchronously keeps the awaiting code from running inline inside the host's
    /// own startup call.
    /// </summary>
    private readonly TaskCompletionSource<IServiceProvider> started = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// The running host; it completes when the host stops, or faults if startup fails.
    /// </summary>
    private Task? run;
    /// <summary>
    /// The python catalogue process; it is killed on dispose.
    /// </summary>
    private System.Diagnostics.Process? catalogue;

    /// <summary>
    /// A uniquely named temp folder created when the fixture is constructed. It is the host's
    /// ServerData:Home and is deleted on dispose.
    /// </summary>
    public string Home { get; } = Directory.CreateTempSubdirectory("calsabex-host-").FullName;

    public HttpClient Http { get; private set; } = null!;

    /// <summary>The folder the catalogue stand-in serves (version index, gallery, templates, docs presets).</summary>
    public string Catalogue => Path.Combine(Home, "catalogue");

    public IServiceProvider Services { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        var root = AppContext.BaseDirectory;
        // Walks up from the test binaries until a folder containing stubs/agent-clis is found, so
        // the stubs must sit in some ancestor directory.
        while (!Directory.Exists(Path.Combine(root, "stubs", "agent-clis")))
        {
            root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar))!;
        }
        // Prepends both stub folders to PATH with ':' separators, so their executables are found
        // before any installed tool of the same name.
        Environment.SetEnvironmentVariable("PATH",
            $"{Path.Combine(root, "stubs", "agent-clis")}:{Path.Combine(root, "stubs", "host-clis")}:{Environment.GetEnvironmentVariable("PATH")}");

        // Points the gh CLI's config directory into the temp home, away from the user's own.
        Environment.SetEnvironmentVariable("GH_CONFIG_DIR", Path.Combine(Home, "gh"));

        // The remote hosts the settings name on 127.0.0.1:509x: the catalogue stand-in on a port of
        // its own, the others on free ports where nothing answers.
        var cataloguePort = FreePort();
        Directory.CreateDirectory(Catalogue);
        catalogue = System.Diagnostics.Process.Start("python3",
            [Path.Combine(root, "stubs", "web-hosts", "catalogue_host.py"), "--port", cataloguePort.ToString(), "--root", Catalogue]);
        var httpUrl = $"http://127.0.0.1:{FreePort()}";
        run = CalsaBexWebHostBootstrap.RunAsync<PCodeWebModule>(
            [],
            args => new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory,
                WebRootPath = Directory.CreateDirectory(Path.Combine(Home, "wwwroot")).FullName,
                ApplicationName = typeof(PCodeWebModule).Assembly.GetName().Name,
            },
            builder =>
            {
                var remotes = builder.Configuration.AsEnumerable()
                    .Where(pair => pair.Value?.Contains("127.0.0.1:509", StringComparison.Ordinal) == true)
                    .ToDictionary(pair => pair.Key, pair => (string?)System.Text.RegularExpressions.Regex.Replace(pair.Value!, @"127\.0\.0\.1:509\d",
                        match => $"127.0.0.1:{(match.Value.EndsWith('1') ? cataloguePort : FreePort())}"));
                // Added after the host's own configuration sources, so these values override the
                // settings they rewrite.
                builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>(remotes)
                {
                    ["ServerData:Home"] = Home,
                    ["Kestrel:Endpoints:Http:Url"] = httpUrl,
                    ["Kestrel:Endpoints:Grpc:Url"] = $"http://127.0.0.1:{FreePort()}",
                });
                // StartSignal only reports the service provider; it does no work of its own.
                builder.Services.AddHostedService(services => new StartSignal(services, started));
            });

        // Whichever finishes first decides the outcome: the start signal, the host task ending (a
        // startup failure), or a two-minute delay.
        var first = await Task.WhenAny(started.Task, run, Task.Delay(TimeSpan.FromMinutes(2)));
        if (first != started.Task)
        {
            // Awaiting the host task rethrows its fault, so a startup error surfaces before the
            // timeout exception.
            await run;
            throw new TimeoutException("The host did not start within two minutes.");
        }
        Services = await started.Task;
        var signal = new TaskCompletionSource();
        // CancellationToken.Register runs the callback at once if ApplicationStarted has already
        // fired, so this wait cannot miss it.
        Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStarted.Register(signal.SetResult);
        await signal.Task;
        // The client is created only after the host has started, with a trailing slash so relative
        // paths like "grpc/..." append to the base.
        Http = new HttpClient { BaseAddress = new Uri(httpUrl + "/") };
    }

    public async Task DisposeAsync()
    {
        // Shutdown order: stop the client and the host, wait for the host task, end the catalogue
        // process, then delete the home that both wrote into.
        Http.Dispose();
        Services.GetRequiredService<IHostApplicationLifetime>().StopApplication();
        await run!;
        catalogue!.Kill();
        await catalogue.WaitForExitAsync();
        Directory.Delete(Home, recursive: true);
    }

    /// <summary>One unary gRPC-Web call, as the browser front end makes it: POST /grpc/package.Service/Method.</summary>
    public async Task<T> WithAsync<T>(Func<IHeroAppService, Task<T>> call)
    {
        // Each call gets its own DI scope, which is disposed when the call's task finishes. The
        // service is called directly, not over HTTP.
        using var scope = Services.CreateScope();
        return await call(scope.ServiceProvider.GetRequiredService<IHeroAppService>());
    }

    /// <summary>
    /// A project in a folder of its own and a chat on a new claude hero, created over gRPC as the front end does; the hero
    /// runs the given executable instead of the claude on PATH when one is named.
    /// </summary>
    public async Task<(string ProjectId, string Folder, string SessionId)> OpenClaudeChatAsync(string name, string? executablePath = null)
    {
        // The project folder sits under the temp home; CreateDirectory also succeeds if the folder
        // already exists.
        var folder = Directory.CreateDirectory(Path.Combine(Home, "projects", name)).FullName;
        var project = (await CallAsync<CreateProjectResponse>("tallatia.project.v1.ProjectService/CreateProject",
            new CreateProjectRequest { Body = new CalsaBex.HttpApi.GrpcContracts.Project.V1.CreateProjectDto { Name = name, Path = folder } })).Result;
        var heroDto = new CalsaBex.Application.Contracts.Dto.CreateHeroDto
        {
            Name = name + " " + Guid.NewGuid().ToString("N")[..6],
            ExecutorType = CalsaBex.Models.AIProviderType.ClaudeCodeCli,
            CliEquipmentId = "claude-code",
            ModelEquipmentId = "claude-sonnet-4",
            Model = "claude-sonnet-4",
            IsEnabled = true
        };
        if (executablePath is not null)
        {
            // An executable path override makes the hero run that file instead of the claude found
            // on PATH.
            heroDto.Configuration.AdditionalSettings["provider.executablePath"] = executablePath;
        }
        var hero = await WithAsync(heroes => heroes.CreateAsync(heroDto));
        var chat = (await CallAsync<OpenChatSessionResponse>("tallatia.session.v1.SessionsService/OpenChatSession",
            new OpenChatSessionRequest { Body = new CreateChatSessionRequest { Title = name, ProjectId = project.Id, HeroId = hero.Id.ToString() } })).Result;
        return (project.Id, folder, chat.SessionId);
    }

    /// <summary>A MessagePack client of the message hub; each push of the named methods lands in the queue with its method.</summary>
    public async Task<HubConnection> ConnectHubAsync(ConcurrentQueue<(string Method, IDictionary<object, object> Message)> received, params string[] methods)
    {
        var connection = new HubConnectionBuilder().WithUrl(new Uri(Http.BaseAddress!, "hubs/message")).AddMessagePackProtocol().Build();
        foreach (var method in methods)
        {
            // Handlers are registered before StartAsync, so every push after the connection opens
            // has a handler. Each untyped argument is cast to a dictionary, and a push whose first
            // argument is not a map throws in the cast.
            connection.On(method, [typeof(object)], arguments =>
            {
                received.Enqueue((method, (IDictionary<object, object>)arguments[0]!));
                return Task.CompletedTask;
            });
        }
        await connection.StartAsync();
        return connection;
    }

    /// <summary>The first push of the method that the test wants, waited for up to 30 seconds.</summary>
    public static async Task<IDictionary<object, object>> ReceivedAsync(ConcurrentQueue<(string Method, IDictionary<object, object> Message)> received, string method, Func<IDictionary<object, object>, bool>? wanted = null)
    {
        // Polls every 100 ms for up to 30 seconds. The queue is never drained, so the earliest
        // matching push is returned, and a later call can return the same push again.
        for (var until = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < until; await Task.Delay(100))
        {
            // FirstOrDefault on the tuple yields a default value with a null Message when nothing
            // matches, which the pattern rejects.
            if (received.FirstOrDefault(item => item.Method == method && (wanted is null || wanted(item.Message))) is { Message: not null } found)
            {
                return found.Message;
            }
        }
        throw new TimeoutException($"no {method} arrived");
    }

    public async Task<TResponse> CallAsync<TResponse>(string method, IMessage request)
        where TResponse : IMessage<TResponse>, new()
    {
        var body = request.ToByteArray();
        // A gRPC-Web frame is a 5-byte prefix plus the body. Byte 0 stays 0 (an uncompressed data
        // frame), and bytes 1–4 hold the body length big-endian, so a 3-byte body gives an 8-byte
        // frame whose prefix is 00 00 00 00 03.
        var frame = new byte[5 + body.Length];
        BinaryPrimitives.WriteInt32BigEndian(frame.AsSpan(1), body.Length);
        body.CopyTo(frame, 5);
        using var message = new HttpRequestMessage(HttpMethod.Post, "grpc/" + method) { Content = new ByteArrayContent(frame) };
        message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/grpc-web+proto");
        message.Headers.Add("x-grpc-web", "1");
        using var response = await Http.SendAsync(message);
        var bytes = await response.Content.ReadAsByteArrayAsync();
        // A trailers-only reply carries grpc-status as a header and no data frame. That case, a
        // non-200 status, a reply shorter than a prefix, or a first frame that is not data all
        // throw with the status, headers and body text.
        if (response.StatusCode != HttpStatusCode.OK || response.Headers.Contains("grpc-status") || bytes.Length < 5 || bytes[0] != 0)
        {
            throw new GrpcCallException(method, $"{(int)response.StatusCode} {string.Join(",", response.Headers.Select(h => $"{h.Key}={string.Join(";", h.Value)}"))} {Encoding.UTF8.GetString(bytes)}");
        }
        var length = BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(1));
        // The trailer frame follows the data frame with its own 5-byte prefix, so its text starts
        // at 10 + length. For example, a 20-byte message puts the trailers at offset 30.
        var trailers = Encoding.UTF8.GetString(bytes, 10 + length, bytes.Length - 10 - length);
        // Spaces are removed before the search, so both "grpc-status: 0" and "grpc-status:0" count
        // as success.
        if (!trailers.Replace(" ", "").Contains("grpc-status:0\r\n", StringComparison.Ordinal))
        {
            throw new GrpcCallException(method, trailers);
        }
        // Parses only the message bytes, skipping the prefix and the trailer frame.
        return new MessageParser<TResponse>(() => new TResponse()).ParseFrom(bytes, 5, length);
    }

    private static int FreePort()
    {
        // Port 0 lets the OS pick an unused loopback port. The listener is released on return, so
        // the port is free for the host to bind later.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private sealed class StartSignal(IServiceProvider services, TaskCompletionSource<IServiceProvider> started) : IHostedService
    {
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // TrySetResult does not throw if the source was already completed.
            started.TrySetResult(services);
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}

/// <summary>
/// The message is "method: detail", where detail is the status, headers and body, or the trailer
/// text.
/// </summary>
public sealed class GrpcCallException(string method, string detail) : Exception($"{method}: {detail}");
