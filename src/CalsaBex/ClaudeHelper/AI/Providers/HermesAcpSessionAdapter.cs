/*
 * Launches a Hermes agent over stdio, runs the ACP handshake, and wraps the resulting session
 * together with the RPC client that carries it. CreateAsync validates the configuration, connects
 * the transport and starts listening, then sends initialize. It authenticates only when the agent
 * is not reported as authenticated and a method id resolves. It then opens a new session and
 * copies the session's id, model state and mode state onto ACPSession before registering it for
 * callbacks. If any step throws, the session and client are disposed before the exception is
 * rethrown. On success the adapter owns both.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AcpImp;
using TallaTia.Libs.Providers.Runtime;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Owns one initialized Hermes ACP transport/session pair.
/// </summary>
internal sealed class HermesAcpSessionAdapter : IAsyncDisposable
{
    private readonly AcpRpcClient _rpcClient;
    private readonly ACPSession _session;

    /// <summary>
    /// Private, so instances come only from CreateAsync, and each one holds a session whose
    /// handshake has completed.
    /// </summary>
    private HermesAcpSessionAdapter(AcpRpcClient rpcClient, ACPSession session)
    {
        _rpcClient = rpcClient;
        _session = session;
    }

    public IACPSession Session => _session;

    public static async Task<HermesAcpSessionAdapter> CreateAsync(
        HermesPlatformConfiguration platformConfiguration,
        string? workingDirectory,
        ILoggerFactory loggerFactory,
        CancellationToken cancellationToken,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
    {
        ArgumentNullException.ThrowIfNull(platformConfiguration);
        ArgumentNullException.ThrowIfNull(loggerFactory);

        // Validation runs before any process is started or any object is built.
        platformConfiguration.Validate();

        var transport = new StdioAcpTransport(
            platformConfiguration.GetExecutablePath(),
            platformConfiguration.GetArguments(),
            platformConfiguration.GetEnvironmentVariables(),
            platformConfiguration.GetStartupTimeout(),
            loggerFactory.CreateLogger<StdioAcpTransport>(),
            processOwnershipTracker: processOwnershipTracker);

        var rpcClient = new AcpRpcClient(transport);
        var agentClient = new AcpAgentClient(rpcClient);
        var session = new ACPSession(
            agentClient,
            workingDirectory: workingDirectory,
            logger: loggerFactory.CreateLogger<ACPSession>());

        try
        {
            await transport.ConnectAsync(cancellationToken);
            // Listening starts after the transport connects and before the first request is sent.
            rpcClient.StartListening();

            var initializeResponse = await agentClient.InitializeAsync(
                BuildInitializeRequest(platformConfiguration),
                cancellationToken);
            // A null list of auth methods is replaced with an empty one before method resolution.
            var authMethods = initializeResponse.AuthMethods ?? [];

            // The check is != true, so a null flag counts as not authenticated.
            if (initializeResponse.IsAuthenticated != true)
            {
                var methodId = platformConfiguration.Authentication.ResolveMethodId(authMethods);
                // If no method id resolves, authentication is skipped and the session request is
                // still sent.
                if (!string.IsNullOrWhiteSpace(methodId))
                {
                    await agentClient.AuthenticateAsync(
                        BuildAuthenticateRequest(platformConfiguration.Authentication, methodId),
                        cancellationToken);
                }
            }

            var newSessionResponse = await agentClient.NewSessionAsync(
                BuildNewSessionRequest(platformConfiguration, workingDirectory),
                cancellationToken);

            // Id, model and mode state are set before the session is registered for agent
            // callbacks.
            session.SetSessionId(newSessionResponse.SessionId);
            session.SetModelState(newSessionResponse.Models);
            session.SetModeState(newSessionResponse.Modes);
            agentClient.RegisterCallback(session);

            return new HermesAcpSessionAdapter(rpcClient, session);
        }
        catch
        {
            // Disposal runs in the same order as DisposeAsync, session first and then the RPC
            // client, before the original exception is rethrown.
            await session.DisposeAsync();
            await rpcClient.DisposeAsync();
            throw;
        }
    }

    public async ValueTask DisposeAsync()
    {
        await _session.DisposeAsync();
        await _rpcClient.DisposeAsync();
    }

    private static InitializeRequest BuildInitializeRequest(HermesPlatformConfiguration configuration)
    {
        // Declares protocol version 1 and tells the agent the client supports reading and writing
        // text files.
        return new InitializeRequest
        {
            ProtocolVersion = 1,
            ClientInfo = new Implementation
            {
                Name = configuration.ClientName,
                Version = configuration.ResolveClientVersion()
            },
            ClientCapabilities = new ClientCapabilities
            {
                Fs = new FileSystemCapability
                {
                    ReadTextFile = true,
                    WriteTextFile = true
                }
            }
        };
    }

    private static AuthenticateRequest BuildAuthenticateRequest(
        HermesAuthenticationConfiguration configuration,
        string methodId)
    {
        return new AuthenticateRequest
        {
            MethodId = methodId,
            MethodInfo = configuration.MethodInfo.Count > 0 ? configuration.MethodInfo : null
        };
    }

    private static NewSessionRequest BuildNewSessionRequest(
        HermesPlatformConfiguration configuration,
        string? workingDirectory)
    {
        // No MCP servers are passed. Settings come from the configured session defaults.
        return new NewSessionRequest
        {
            Cwd = workingDirectory,
            McpServers = [],
            Settings = configuration.SessionDefaults.ToDictionary()
        };
    }
}
