/*
 * Connects callers to an OpenCode HTTP server and reports each attempt as a lifecycle result.
 * AcquireAsync either attaches to a configured base URL or asks the shared
 * OpenCodeStandaloneServerHost for a server on loopback that this process owns. It then probes
 * /global/health through an OpenCodeHttpClient, which sends the password as basic authentication.
 * A failure to start or probe becomes a lifecycle exception carrying an Unhealthy result, and
 * WarmupAsync turns that exception back into a plain result. InvalidateAsync stops only an owned
 * server, and each client instance stamps the time of its last successful acquire on every result.
 */
using System.ComponentModel;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace TallaTia.Libs.Providers.OpenCode;

/// <summary>
/// Overall state in a lifecycle result: AcquireAsync reports Ready or Unhealthy, and
/// InvalidateAsync reports Initializing.
/// </summary>
public enum OpenCodeStandaloneServerStatus
{
    Skipped,
    Initializing,
    Ready,
    Unhealthy,
}

/// <summary>
/// The step a result refers to. OwnedRuntime marks failures while obtaining the address,
/// HealthProbe and Attach mark a failed health check on an owned or attached server, Ready marks
/// success and Invalidated follows InvalidateAsync.
/// </summary>
public enum OpenCodeLifecycleStage
{
    None,
    Attach,
    OwnedRuntime,
    HealthProbe,
    Invalidated,
    Ready,
    Skipped,
}

/// <summary>
/// How to reach one OpenCode server: attach to BaseUrl when given, else start "opencode serve"
/// from ExecutablePath.
/// </summary>
public sealed class OpenCodeStandaloneServerOptions
{
    public string? ExecutablePath { get; init; }
    public string? BaseUrl { get; init; }
    public string? ServerPassword { get; init; }
    public string? WorkingDirectory { get; init; }
    public string? Workspace { get; init; }
    /// <summary>
    /// Limits how long the host waits for an owned server to accept TCP connections before giving
    /// up.
    /// </summary>
    public TimeSpan StartupTimeout { get; init; } = TimeSpan.FromSeconds(120);
    /// <summary>
    /// Becomes HttpClient.Timeout, so it limits each health request. When it expires, the probe is
    /// reported as an Unhealthy result.
    /// </summary>
    public TimeSpan RequestTimeout { get; init; } = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Used only for an owned server. It is merged with RunEnvironmentVariables, and those win on
    /// duplicate keys. An attached server never sees either dictionary.
    /// </summary>
    public IReadOnlyDictionary<string, string> EnvironmentVariables { get; init; } = new Dictionary<string, string>();
    public IReadOnlyDictionary<string, string> RunEnvironmentVariables { get; init; } = new Dictionary<string, string>();
    public IReadOnlyList<string> ExtraArguments { get; init; } = [];

    /// <summary>
    /// Returns "live" when this process will own the server and "attach" when BaseUrl names one. A
    /// BaseUrl that is only whitespace counts as absent.
    /// </summary>
    public string ExecutionProfile => string.IsNullOrWhiteSpace(BaseUrl) ? "live" : "attach";

    /// <summary>
    /// Identifies the runtime. For example, WorkingDirectory "/repo" with no BaseUrl gives
    /// "owned:/repo", a null WorkingDirectory gives "owned:", and BaseUrl X gives "attach:X".
    /// </summary>
    public string RuntimeKey => string.IsNullOrWhiteSpace(BaseUrl)
        ? "owned:" + (WorkingDirectory ?? string.Empty)
        : "attach:" + BaseUrl;
}

/// <summary>
/// Snapshot of one acquire, warm-up or invalidate attempt, returned directly or carried inside a
/// lifecycle exception.
/// </summary>
public sealed class OpenCodeStandaloneServerLifecycleResult
{
    public OpenCodeStandaloneServerStatus Status { get; init; }
    public OpenCodeLifecycleStage Stage { get; init; }
    public string? RuntimeKey { get; init; }
    /// <summary>
    /// The address actually used when one is known, otherwise the configured BaseUrl, which may be
    /// null for an owned server.
    /// </summary>
    public string? BaseUri { get; init; }
    public string? Version { get; init; }
    public string? ExecutionProfile { get; init; }
    public bool OwnsRuntime { get; init; }
    public string? WorkingDirectory { get; init; }
    /// <summary>
    /// UTC time taken when the attempt began, before any start or probe work.
    /// </summary>
    public DateTimeOffset AttemptedAt { get; init; }
    /// <summary>
    /// The last successful acquire on the same client instance, null until one succeeds. For a
    /// successful attempt it already holds that attempt's own time.
    /// </summary>
    public DateTimeOffset? LastSucceededAt { get; init; }
    public string? ErrorMessage { get; init; }
    public string? DiagnosticOutput { get; init; }
}

/// <summary>
/// Carries the full result across async calls. The message falls back to a generic text when
/// ErrorMessage is null.
/// </summary>
public sealed class OpenCodeStandaloneServerLifecycleException(OpenCodeStandaloneServerLifecycleResult result)
    : Exception(result.ErrorMessage ?? "The OpenCode runtime is unavailable.")
{
    public OpenCodeStandaloneServerLifecycleResult Result { get; } = result;
}

/// <summary>
/// A connected runtime: its address, HTTP client and the lifecycle result that connected it.
/// </summary>
public sealed class OpenCodeStandaloneServerConnection
{
    public required string RuntimeKey { get; init; }
    public required Uri BaseUri { get; init; }
    /// <summary>
    /// When handed out in a connection, this client has already passed one health check.
    /// </summary>
    public required OpenCodeHttpClient Client { get; init; }
    public required string ExecutionProfile { get; init; }
    public bool OwnsRuntime { get; init; }
    public required OpenCodeStandaloneServerLifecycleResult LifecycleResult { get; init; }
}

/// <summary>
/// HTTP access to one OpenCode server, with the server password as basic authentication.
/// </summary>
public sealed class OpenCodeHttpClient
{
    /// <summary>
    /// The user name paired with the server password in the basic credentials.
    /// </summary>
    private const string UserName = "opencode";
    private readonly HttpClient _httpClient;

    public OpenCodeHttpClient(Uri baseUri, string? serverPassword, TimeSpan requestTimeout)
    {
        BaseUri = baseUri;
        // BaseAddress lets requests use relative paths, and requestTimeout applies to every
        // request made through this client.
        _httpClient = new HttpClient { BaseAddress = baseUri, Timeout = requestTimeout };
        // Without a password, no Authorization header is sent at all.
        if (!string.IsNullOrEmpty(serverPassword))
        {
            // Example: password p gives "Basic " followed by the base64 of the UTF-8 text
            // "opencode:p".
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                "Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{UserName}:{serverPassword}")));
        }
    }

    public Uri BaseUri { get; }

    /// <summary>
    /// Asks /global/health; returns the reported version, or throws when the server is not healthy.
    /// </summary>
    public async Task<string?> GetHealthAsync(CancellationToken cancellationToken = default)
    {
        // The relative path is resolved against BaseAddress by standard URI rules, so a base
        // address with a path needs a trailing slash to keep its last segment. Addresses made by
        // the host end with a slash.
        using var response = await _httpClient.GetAsync("global/health", cancellationToken).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        // Any non-success status throws with the numeric code attached, which AcquireAsync turns
        // into an Unhealthy result.
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"OpenCode health check answered HTTP {(int)response.StatusCode}.", null, response.StatusCode);
        }

        // A body that is not JSON throws JsonException, and AcquireAsync treats that as unhealthy
        // too.
        using var document = JsonDocument.Parse(body);
        var root = document.RootElement;
        // Only an explicit JSON false counts as unhealthy; a missing or non-boolean "healthy"
        // field passes.
        if (root.TryGetProperty("healthy", out var healthy) && healthy.ValueKind == JsonValueKind.False)
        {
            throw new HttpRequestException("OpenCode reports itself unhealthy.");
        }

        // A missing "version" property gives a null version, not an error.
        return root.TryGetProperty("version", out var version) ? version.GetString() : null;
    }
}

public interface IOpenCodeStandaloneServerClient
{
    Task<OpenCodeStandaloneServerConnection> AcquireAsync(OpenCodeStandaloneServerOptions options, CancellationToken cancellationToken = default);

    Task<OpenCodeStandaloneServerLifecycleResult> WarmupAsync(OpenCodeStandaloneServerOptions options, CancellationToken cancellationToken = default);

    Task<OpenCodeStandaloneServerLifecycleResult> InvalidateAsync(OpenCodeStandaloneServerOptions options, string? reason, CancellationToken cancellationToken = default);
}

/// <summary>
/// Attaches to a configured OpenCode server or starts one through the standalone server host,
/// then checks its health. A failure is thrown as a lifecycle exception carrying the result.
/// </summary>
public sealed class OpenCodeStandaloneServerClient(OpenCodeStandaloneServerHost host) : IOpenCodeStandaloneServerClient
{
    /// <summary>
    /// Environment variable through which an owned server receives the password. The same password
    /// is sent as basic authentication by the HTTP client.
    /// </summary>
    private const string PasswordVariable = "OPENCODE_SERVER_PASSWORD";
    /// <summary>
    /// Time of the last successful acquire. It is shared by all calls on this instance and copied
    /// into every result, failures included.
    /// </summary>
    private DateTimeOffset? _lastSucceededAt;

    public async Task<OpenCodeStandaloneServerConnection> AcquireAsync(OpenCodeStandaloneServerOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        // Taken before any work, so even a failed result records when the attempt began.
        var attemptedAt = DateTimeOffset.UtcNow;
        // A BaseUrl that is empty or only whitespace means this process owns the server.
        var owns = string.IsNullOrWhiteSpace(options.BaseUrl);
        Uri baseUri;
        try
        {
            // In the owned case the host reuses or starts the process, and a blank ExecutablePath
            // falls back to the opencode default. In the attached case BaseUrl must be an absolute
            // URI.
            baseUri = owns
                ? await host.EnsureStartedAsync(
                    string.IsNullOrWhiteSpace(options.ExecutablePath) ? OpenCodeProvider.DefaultExecutable : options.ExecutablePath,
                    options.StartupTimeout,
                    cancellationToken,
                    OwnedEnvironment(options),
                    options.WorkingDirectory).ConfigureAwait(false)
                : new Uri(options.BaseUrl!, UriKind.Absolute);
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or IOException)
        {
            // Win32Exception is what the process start throws when the executable cannot be
            // launched, so the message names the configured path. Other caught exceptions, such as
            // the host's startup timeout, keep their own text.
            var message = ex is Win32Exception
                ? $"OpenCode executable '{options.ExecutablePath}' was not found or could not be started: {ex.Message}"
                : ex.Message;
            // No address is known yet, so the result's BaseUri falls back to options.BaseUrl and
            // the stage is OwnedRuntime.
            throw new OpenCodeStandaloneServerLifecycleException(
                Result(options, OpenCodeStandaloneServerStatus.Unhealthy, OpenCodeLifecycleStage.OwnedRuntime, attemptedAt, null, null, message));
        }

        // A new HTTP client is made on every acquire and handed to the caller inside the
        // connection.
        var client = new OpenCodeHttpClient(baseUri, options.ServerPassword, options.RequestTimeout);
        string? version;
        try
        {
            version = await client.GetHealthAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException
                                       or TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            // The stage separates a failed probe of an owned server from a failed attach. The host
            // keeps any started process, and a later acquire reuses it while it runs.
            throw new OpenCodeStandaloneServerLifecycleException(Result(options, OpenCodeStandaloneServerStatus.Unhealthy,
                owns ? OpenCodeLifecycleStage.HealthProbe : OpenCodeLifecycleStage.Attach, attemptedAt, baseUri, null, ex.Message));
        }

        // Set before Result is built, so the Ready result carries this success time.
        _lastSucceededAt = DateTimeOffset.UtcNow;
        var result = Result(options, OpenCodeStandaloneServerStatus.Ready, OpenCodeLifecycleStage.Ready, attemptedAt, baseUri, version, null);
        return new OpenCodeStandaloneServerConnection
        {
            RuntimeKey = options.RuntimeKey,
            BaseUri = baseUri,
            Client = client,
            ExecutionProfile = options.ExecutionProfile,
            OwnsRuntime = owns,
            LifecycleResult = result,
        };
    }

    /// <summary>
    /// Does the same work as AcquireAsync but returns failures as a result instead of throwing. On
    /// success the connection and its HTTP client are dropped, while an owned server stays in the
    /// host for later acquires. Caller cancellation and other exception types still throw.
    /// </summary>
    public async Task<OpenCodeStandaloneServerLifecycleResult> WarmupAsync(OpenCodeStandaloneServerOptions options, CancellationToken cancellationToken = default)
    {
        try
        {
            return (await AcquireAsync(options, cancellationToken).ConfigureAwait(false)).LifecycleResult;
        }
        catch (OpenCodeStandaloneServerLifecycleException ex)
        {
            return ex.Result;
        }
    }

    public async Task<OpenCodeStandaloneServerLifecycleResult> InvalidateAsync(OpenCodeStandaloneServerOptions options, string? reason, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        var attemptedAt = DateTimeOffset.UtcNow;
        // Only a runtime this process started is stopped; an attached server belongs to someone else.
        if (string.IsNullOrWhiteSpace(options.BaseUrl))
        {
            // StopAsync waits on the host gate, so it runs after any start already in progress.
            await host.StopAsync().ConfigureAwait(false);
        }

        // Initializing signals that the next acquire starts over, and the given reason becomes
        // ErrorMessage. No address is known, so BaseUri falls back to options.BaseUrl.
        return Result(options, OpenCodeStandaloneServerStatus.Initializing, OpenCodeLifecycleStage.Invalidated, attemptedAt, null, null, reason);
    }

    /// <summary>
    /// Builds the owned server's environment: EnvironmentVariables first, then
    /// RunEnvironmentVariables overwriting the same keys, then the password. Example: {A=1} and
    /// {A=2, B=3} with password p give A=2, B=3 and OPENCODE_SERVER_PASSWORD=p. Keys are compared
    /// ordinally, so names that differ only in case stay separate.
    /// </summary>
    private static Dictionary<string, string> OwnedEnvironment(OpenCodeStandaloneServerOptions options)
    {
        var environment = new Dictionary<string, string>(options.EnvironmentVariables, StringComparer.Ordinal);
        foreach (var (key, value) in options.RunEnvironmentVariables)
        {
            environment[key] = value;
        }

        if (!string.IsNullOrEmpty(options.ServerPassword))
        {
            environment[PasswordVariable] = options.ServerPassword;
        }

        return environment;
    }

    /// <summary>
    /// OwnsRuntime and WorkingDirectory are derived from the options on every call, so every stage
    /// reports them the same way. BaseUri prefers the address actually used.
    /// </summary>
    private OpenCodeStandaloneServerLifecycleResult Result(
        OpenCodeStandaloneServerOptions options,
        OpenCodeStandaloneServerStatus status,
        OpenCodeLifecycleStage stage,
        DateTimeOffset attemptedAt,
        Uri? baseUri,
        string? version,
        string? error) => new()
    {
        Status = status,
        Stage = stage,
        RuntimeKey = options.RuntimeKey,
        BaseUri = baseUri?.ToString() ?? options.BaseUrl,
        Version = version,
        ExecutionProfile = options.ExecutionProfile,
        OwnsRuntime = string.IsNullOrWhiteSpace(options.BaseUrl),
        WorkingDirectory = options.WorkingDirectory,
        AttemptedAt = attemptedAt,
        LastSucceededAt = _lastSucceededAt,
        ErrorMessage = error,
    };
}
