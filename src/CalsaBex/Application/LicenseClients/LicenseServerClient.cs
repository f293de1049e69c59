/*
 * Reports whether this installation is licensed and how many concurrent sessions it may run.
 * `GetLicenseInfoAsync` keeps one cached answer for five minutes behind a single-entry gate, so
 * concurrent callers share one request. `AskServerAsync` posts the machine name to the check path
 * and turns the reply into a `LicenseInfoDto`. Every failure or refusal becomes a free-tier DTO
 * whose source and reason metadata say why. `GetMaxConcurrentSessionsAsync` and
 * `HasValidLicenseAsync` both read through the same cache.
 */
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.Application.LicenseClients;

/// <summary>
/// Asks the licence server at License:ServerUrl whether this installation holds a licence. Only a
/// grant from the server that is valid, unexpired and names a session limit counts; with no server
/// address, no answer, a refusal or an expired grant, the free-tier limit applies.
/// </summary>
public sealed class LicenseServerClient : ILicenseService
{
    /// <summary>
    /// The name passed to `CreateClient` in `AskServerAsync`; any registration of this client must
    /// use the same name.
    /// </summary>
    public const string HttpClientName = "LicenseServer";
    /// <summary>
    /// Relative path appended to the configured server address.
    /// </summary>
    internal const string CheckPath = "api/license/check";

    // An answer is reused for this long, so status polls do not ask the server each time.
    private static readonly TimeSpan AnswerLifetime = TimeSpan.FromMinutes(5);

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IOptions<LicenseOptions> _licenseOptions;
    private readonly IOptions<SessionConcurrencyOptions> _sessionOptions;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<LicenseServerClient> _logger;
    /// <summary>
    /// Serialises the cache check and refresh. A caller arriving during a request waits for it and
    /// then gets its answer, instead of sending a second request.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Null until the first ask. After that it holds the last answer, including free-tier answers
    /// produced by failures, so a failed ask is also reused for five minutes.
    /// </summary>
    private LicenseInfoDto? _lastInfo;
    private DateTimeOffset _lastAskedAt;

    public LicenseServerClient(
        IHttpClientFactory httpClientFactory,
        IOptions<LicenseOptions> licenseOptions,
        IOptions<SessionConcurrencyOptions> sessionOptions,
        TimeProvider timeProvider,
        ILogger<LicenseServerClient> logger)
    {
        _httpClientFactory = httpClientFactory;
        _licenseOptions = licenseOptions;
        _sessionOptions = sessionOptions;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    public async Task<int> GetMaxConcurrentSessionsAsync()
        => (await GetLicenseInfoAsync()).MaxConcurrentSessions;

    public async Task<bool> HasValidLicenseAsync()
        => (await GetLicenseInfoAsync()).HasValidLicense;

    public async Task<LicenseInfoDto> GetLicenseInfoAsync()
    {
        // No token is passed, so while the server is slow every caller waits up to the request
        // timeout.
        await _gate.WaitAsync();
        try
        {
            var now = _timeProvider.GetUtcNow();
            // Asked at 10:00, the answer is reused at 10:04:59 and asked again at exactly 10:05,
            // because the test is `>=`.
            if (_lastInfo == null || now - _lastAskedAt >= AnswerLifetime)
            {
                _lastInfo = await AskServerAsync(now);
                // Uses `now` from before the request, so the lifetime counts from the start of the
                // ask.
                _lastAskedAt = now;
            }

            return _lastInfo;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<LicenseInfoDto> AskServerAsync(DateTimeOffset now)
    {
        var options = _licenseOptions.Value;
        // A missing, empty or relative `ServerUrl` fails `TryCreate`, and the free tier applies
        // without any request being sent.
        if (!Uri.TryCreate(options.ServerUrl, UriKind.Absolute, out var baseUri))
        {
            return FreeTier("baseline", "no-license-server");
        }

        LicenseCheckResponse? answer;
        try
        {
            var client = _httpClientFactory.CreateClient(HttpClientName);
            // The timeout is clamped to at least one second, so a configured 0 or a negative value
            // gives 1 s. When it expires, a `TaskCanceledException` is raised and caught below.
            client.Timeout = TimeSpan.FromSeconds(Math.Max(1, options.RequestTimeoutSeconds));
            var address = new Uri(baseUri.AbsoluteUri.TrimEnd('/') + "/" + CheckPath);
            using var response = await client.PostAsJsonAsync(address, new LicenseCheckRequest(Environment.MachineName));
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Licence server answered {StatusCode}; the free tier applies", (int)response.StatusCode);
                // For example, a 503 gives the reason "license-server-status-503".
                return FreeTier("fallback", "license-server-status-" + (int)response.StatusCode);
            }

            answer = await response.Content.ReadFromJsonAsync<LicenseCheckResponse>();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException or NotSupportedException)
        {
            // Only these four exception types fall back to the free tier. Any other exception
            // propagates to the caller, and the gate is still released.
            _logger.LogWarning(ex, "Licence server could not be asked; the free tier applies");
            return FreeTier("fallback", "license-server-unreachable");
        }

        // A null body (JSON null), `valid` false, or a session limit of zero or less is a refusal.
        // The server's reason is kept, with "license-refused" used when it is blank. For example,
        // {"valid":true,"maxConcurrentSessions":0} is refused.
        if (answer is not { Valid: true } || answer.MaxConcurrentSessions <= 0)
        {
            return FreeTier("baseline", string.IsNullOrWhiteSpace(answer?.Reason) ? "license-refused" : answer.Reason);
        }

        // A grant with no expiry is not treated as expired. An expiry equal to `now` counts as
        // expired.
        if (answer.ExpiresAtUtc is { } expiresAt && expiresAt <= now)
        {
            return FreeTier("baseline", "license-expired");
        }

        // The expiry is stored in round-trip "O" format, or as null when absent.
        return new LicenseInfoDto
        {
            HasValidLicense = true,
            MaxConcurrentSessions = answer.MaxConcurrentSessions,
            EffectiveConcurrencySource = "license",
            EffectiveConcurrencyMetadata = new Dictionary<string, string?>
            {
                ["edition"] = answer.Edition,
                ["expiresAtUtc"] = answer.ExpiresAtUtc?.ToString("O")
            }
        };
    }

    /// <summary>
    /// "baseline" marks a server that refused or was not configured; "fallback" marks a request
    /// that failed. Either way the free-tier session limit is taken from the session options.
    /// </summary>
    private LicenseInfoDto FreeTier(string source, string reason)
    {
        return new LicenseInfoDto
        {
            HasValidLicense = false,
            MaxConcurrentSessions = ProductionConstants.GetFreeTierMaxSessions(_sessionOptions),
            EffectiveConcurrencySource = source,
            EffectiveConcurrencyMetadata = new Dictionary<string, string?> { ["reason"] = reason }
        };
    }

    /// <summary>
    /// Serialised as {"machineName": ...}.
    /// </summary>
    private sealed record LicenseCheckRequest([property: JsonPropertyName("machineName")] string MachineName);

    /// <summary>
    /// Fields missing from the reply keep their defaults (false, 0, null), so a reply without
    /// "valid" counts as a refusal.
    /// </summary>
    private sealed class LicenseCheckResponse
    {
        [JsonPropertyName("valid")]
        public bool Valid { get; set; }

        [JsonPropertyName("maxConcurrentSessions")]
        public int MaxConcurrentSessions { get; set; }

        [JsonPropertyName("expiresAtUtc")]
        public DateTimeOffset? ExpiresAtUtc { get; set; }

        [JsonPropertyName("edition")]
        public string? Edition { get; set; }

        [JsonPropertyName("reason")]
        public string? Reason { get; set; }
    }
}
