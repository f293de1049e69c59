/*
 * Starts one agent process per session through a stdio transport, runs the ACP initialize and
 * new-session handshake, and keeps the resulting sessions in a map. CreateSessionAsync builds the
 * transport, RPC client, agent client and session in that order. It stores the session only after
 * the handshake succeeds; a session whose setup fails is disposed and never stored. Each session
 * gets a release callback that drops its key from the map, and DisposeAsync disposes all stored
 * sessions once.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AcpImp;
using TallaTia.Libs.Core.Process;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Starts ACP agents over stdio and keeps the sessions opened on them, keyed by the caller's
/// session id (or a new id when none is given).
/// </summary>
public sealed class ACPSessionManager : IACPSessionManager
{
    /// <summary>
    /// Sent as the protocol version in each initialize request.
    /// </summary>
    private const int ProtocolVersion = 1;

    private readonly IAcpPlatformConfigurationResolver _platformConfigurationResolver;
    private readonly ACPSessionManagerOptions _options;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger<ACPSessionManager> _logger;
    private readonly ICliResourceLimitProvider? _resourceLimitProvider;
    /// <summary>
    /// Keys are caller session ids compared ordinally; ActiveSessionCount and GetActiveSessions
    /// count only entries whose session reports IsActive.
    /// </summary>
    private readonly ConcurrentDictionary<string, ACPSession> _sessions = new(StringComparer.Ordinal);
    /// <summary>
    /// Stays 0 while the manager is live and becomes 1 once DisposeAsync runs; it is an int so
    /// Interlocked.Exchange can set it atomically.
    /// </summary>
    private int _isDisposed;

    public ACPSessionManager(
        IAcpPlatformConfigurationResolver platformConfigurationResolver,
        IOptions<ACPSessionManagerOptions> options,
        ILoggerFactory loggerFactory,
        ICliResourceLimitProvider? resourceLimitProvider = null)
    {
        _platformConfigurationResolver = platformConfigurationResolver ?? throw new ArgumentNullException(nameof(platformConfigurationResolver));
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        // Options are checked when the manager is built, so a bad configuration fails at
        // construction instead of at the first session.
        ConfigurationValidator.Validate(_options);
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        _logger = loggerFactory.CreateLogger<ACPSessionManager>();
        _resourceLimitProvider = resourceLimitProvider;
    }

    public int ActiveSessionCount => _sessions.Values.Count(session => session.IsActive);

    public async Task<IACPSession> CreateSessionAsync(
        string providerName,
        string? workingDirectory = null,
        CancellationToken cancellationToken = default,
        string? sessionId = null)
    {
        ObjectDisposedException.ThrowIf(_isDisposed != 0, this);
        ArgumentException.ThrowIfNullOrWhiteSpace(providerName);

        // A MaxSessions of zero or less means no limit. With MaxSessions 4 and four active
        // sessions, the next request throws before any process starts.
        if (_options.MaxSessions > 0 && ActiveSessionCount >= _options.MaxSessions)
        {
            throw new InvalidOperationException($"ACP session limit of {_options.MaxSessions} reached.");
        }

        var platformConfiguration = _platformConfigurationResolver.Resolve(providerName);
        platformConfiguration.Validate();

        // Without a caller id, the key is a new GUID in N format: 32 hex digits and no hyphens. A
        // caller id that is already in use replaces the stored session further down.
        var key = string.IsNullOrWhiteSpace(sessionId) ? Guid.NewGuid().ToString("N") : sessionId;
        // The working folder comes from the argument, then the options default, then the process's
        // current directory.
        var cwd = workingDirectory ?? _options.DefaultWorkingDirectory ?? Environment.CurrentDirectory;
        var transport = new StdioAcpTransport(
            platformConfiguration.GetExecutablePath(),
            platformConfiguration.GetArguments(),
            platformConfiguration.GetEnvironmentVariables(),
            platformConfiguration.GetStartupTimeout(),
            _loggerFactory.CreateLogger<StdioAcpTransport>(),
            _resourceLimitProvider);
        var rpcClient = new AcpRpcClient(transport);
        var agentClient = new AcpAgentClient(rpcClient);
        // The session is built before connecting, so the failure path has a single object to
        // dispose. Its agent session id is filled in after the new-session call, and its last
        // argument is the release callback that removes this key.
        var session = new ACPSession(
            agentClient,
            string.Empty,
            key,
            0,
            null!,
            cwd,
            _loggerFactory.CreateLogger<ACPSession>(),
            _ => ReleaseAsync(key));

        try
        {
            await transport.ConnectAsync(cancellationToken);
            // Callbacks are added before listening starts, so the agent's first updates find them.
            agentClient.RegisterCallback(session);
            rpcClient.StartListening();

            // Tells the agent that this client supports file read and write and terminals, and
            // gives the assembly version as the client version, which is null if the assembly has
            // none.
            await agentClient.InitializeAsync(
                new InitializeRequest
                {
                    ProtocolVersion = ProtocolVersion,
                    ClientInfo = new Implementation { Name = "calsabex", Version = typeof(ACPSessionManager).Assembly.GetName().Version?.ToString() },
                    ClientCapabilities = new ClientCapabilities
                    {
                        Fs = new FileSystemCapability { ReadTextFile = true, WriteTextFile = true },
                        Terminal = true
                    }
                },
                cancellationToken);

            var newSession = await agentClient.NewSessionAsync(
                new NewSessionRequest { Cwd = cwd, McpServers = [] },
                cancellationToken);

            session.SetSessionId(newSession.SessionId);
            session.SetModelState(newSession.Models);
            session.SetModeState(newSession.Modes);
        }
        catch
        {
            // Any failure, including cancellation, disposes the session with Terminate and
            // rethrows, so the session never reaches the map.
            await session.DisposeAsync(ACPSessionReleaseReason.Terminate);
            throw;
        }

        // The old session is removed and disposed before the new one is stored. If the old
        // session's release callback runs, it removes the same key while no new entry exists yet,
        // so the new session is kept.
        if (_sessions.TryRemove(key, out var replaced))
        {
            await replaced.DisposeAsync(ACPSessionReleaseReason.Terminate);
        }

        _sessions[key] = session;
        _logger.LogInformation(
            "Created ACP session {AcpSessionId} for {Provider} as {SessionKey} in {WorkingDirectory}",
            session.SessionId,
            providerName,
            key,
            cwd);
        return session;
    }

    public IACPSession? GetSession(string sessionId)
    {
        if (string.IsNullOrWhiteSpace(sessionId))
        {
            return null;
        }

        // Lookup by map key comes first; the scan of all sessions by agent session id is the
        // slower fallback.
        if (_sessions.TryGetValue(sessionId, out var session))
        {
            return session;
        }

        // The agent's own session id finds the session too.
        return _sessions.Values.FirstOrDefault(candidate => string.Equals(candidate.SessionId, sessionId, StringComparison.Ordinal));
    }

    public async Task<bool> TerminateSessionAsync(string sessionId)
    {
        // Returns false when no session matches either kind of id. Nothing here removes the key;
        // ReleaseAsync, the callback each session was built with, does that.
        if (GetSession(sessionId) is not ACPSession session)
        {
            return false;
        }

        await session.DisposeAsync(ACPSessionReleaseReason.Terminate);
        return true;
    }

    /// <summary>
    /// Returns a copied list, so later changes to the map do not affect the caller's enumeration.
    /// </summary>
    public IEnumerable<IACPSession> GetActiveSessions()
        => _sessions.Values.Where(session => session.IsActive).ToList();

    public async ValueTask DisposeAsync()
    {
        // Only the first call goes on; later and concurrent calls return at once.
        if (Interlocked.Exchange(ref _isDisposed, 1) != 0)
        {
            return;
        }

        // The sessions are copied first, so they can remove themselves through ReleaseAsync while
        // the loop runs.
        foreach (var session in _sessions.Values.ToList())
        {
            await session.DisposeAsync(ACPSessionReleaseReason.ManagerDispose);
        }

        _sessions.Clear();
    }

    /// <summary>
    /// A key that is already gone is simply ignored.
    /// </summary>
    private ValueTask ReleaseAsync(string key)
    {
        _sessions.TryRemove(key, out _);
        return ValueTask.CompletedTask;
    }
}
