/*
 * Reads one usage snapshot from a local gateway over HTTP and turns it into a usage result and a
 * quota result. All three public read methods go through ReadBothAsync, so each call sends exactly
 * one GET. ReadAsync then copies the quota limits onto the usage result. Empty addresses, 401/403,
 * other non-success statuses, timeouts, transport errors and malformed bodies all become a paired
 * readFailed result through Failed, which logs a warning instead of throwing. The named client
 * must be registered through AddHttpClient so that CreateClient picks up its timeout and handler
 * settings.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads token usage from Magpie's local gateway (<c>GET /v1/usage</c>, bearer API key). The
/// gateway counts prompt and completion tokens per model since it started; quota limits are read
/// from the same body's <c>limits</c> member when the gateway publishes one.
/// </summary>
public sealed class TokenMonitorMagpieReader : ITokenMonitorMagpieReader
{
    /// <summary>
    /// Registration and CreateClient both look the client up by this name, so the two must stay the
    /// same string.
    /// </summary>
    public const string HttpClientName = "TokenMonitorMagpie";
    private const string UsagePath = "/v1/usage";
    /// <summary>
    /// The date key is stamped from the reader's own local clock, not from anything the gateway
    /// returns.
    /// </summary>
    private const string DateKeyFormat = "yyyy-MM-dd";

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<TokenMonitorMagpieReader> _logger;

    public TokenMonitorMagpieReader(IHttpClientFactory httpClientFactory, ILogger<TokenMonitorMagpieReader> logger)
        : this(httpClientFactory, TimeProvider.System, logger)
    {
    }

    /// <summary>
    /// Lets a caller supply the clock that stamps DateKey; the public constructor passes the system
    /// clock.
    /// </summary>
    internal TokenMonitorMagpieReader(IHttpClientFactory httpClientFactory, TimeProvider timeProvider,
        ILogger<TokenMonitorMagpieReader> logger)
    {
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Redirects are not followed, so a 3xx answer is returned as is and ends in the non-success
    /// branch as invalidResponse. It is never replayed elsewhere with the bearer header.
    /// </summary>
    public static IHttpClientBuilder AddHttpClient(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // As with the host hub, the built-in loggers are removed so the API key never reaches a log.
        return HttpClientBuilderExtensions.RemoveAllLoggers(
            HttpClientBuilderExtensions.ConfigurePrimaryHttpMessageHandler(
                HttpClientFactoryServiceCollectionExtensions.AddHttpClient(services, HttpClientName,
                    client => { client.Timeout = TimeSpan.FromSeconds(MagpieDefaults.RequestTimeoutSeconds); }),
                static () => new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false }));
    }

    public async Task<TokenMonitorUsageReadResult> ReadAsync(MagpieConnection connection,
        CancellationToken cancellationToken = default)
    {
        var (usage, quota) = await ReadBothAsync(connection, cancellationToken).ConfigureAwait(false);
        // Limits are only attached to a successful usage read; when quota is unconfigured,
        // quota.Limits is null and the usage result carries no limits.
        return usage.Status == TokenMonitorUsageStatus.ok ? usage with { Limits = quota.Limits } : usage;
    }

    public async Task<TokenMonitorUsageReadResult> ReadUsageAsync(MagpieConnection connection,
        CancellationToken cancellationToken = default)
    {
        return (await ReadBothAsync(connection, cancellationToken).ConfigureAwait(false)).Usage;
    }

    public async Task<TokenMonitorQuotaReadResult> ReadQuotasAsync(MagpieConnection connection,
        CancellationToken cancellationToken = default)
    {
        return (await ReadBothAsync(connection, cancellationToken).ConfigureAwait(false)).Quota;
    }

    internal static Uri BuildUsageUri(string address)
    {
        var baseUri = new Uri(address, UriKind.Absolute);
        return new UriBuilder(baseUri)
        {
            Path = baseUri.AbsolutePath.TrimEnd('/') + UsagePath,
            Query = string.Empty,
            Fragment = string.Empty
        }.Uri;
    }

    private async Task<(TokenMonitorUsageReadResult Usage, TokenMonitorQuotaReadResult Quota)> ReadBothAsync(
        MagpieConnection connection, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(connection);
        // A blank address is reported as unreachable without creating a client or sending
        // anything.
        if (string.IsNullOrWhiteSpace(connection.Address))
        {
            return Failed(TokenMonitorFailureReason.unreachable, "address");
        }

        var client = _httpClientFactory.CreateClient(HttpClientName);
        using var request = new HttpRequestMessage(HttpMethod.Get, BuildUsageUri(connection.Address));
        // Without a key no Authorization header is sent; a gateway that then answers 401 or 403
        // yields unauthorized.
        if (!string.IsNullOrWhiteSpace(connection.ApiKey))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", connection.ApiKey);
        }

        try
        {
            using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            {
                return Failed(TokenMonitorFailureReason.unauthorized, "http-" + (int)response.StatusCode);
            }

            if (!response.IsSuccessStatusCode)
            {
                return Failed(TokenMonitorFailureReason.invalidResponse, "http-" + (int)response.StatusCode);
            }

            await using var body = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            using var document = await JsonDocument.ParseAsync(body, cancellationToken: cancellationToken)
                .ConfigureAwait(false);
            var root = document.RootElement;
            // Both the root and its total member must be JSON objects; anything else is an invalid
            // response, not an empty usage.
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("total", out var total)
                || total.ValueKind != JsonValueKind.Object)
            {
                return Failed(TokenMonitorFailureReason.invalidResponse, "invalid");
            }

            var prompt = ReadCount(total, "prompt_tokens");
            var completion = ReadCount(total, "completion_tokens");
            // ReadCount rejects a missing, negative or non-integer count. A sum past long.MaxValue
            // throws OverflowException. Both are caught below as invalidResponse. For example,
            // 1200 prompt plus 300 completion gives 1500.
            var totalTokens = checked(prompt + completion);
            // A missing cost_usd, or a number that does not fit in a decimal, becomes 0. A
            // non-number value makes TryGetDecimal throw InvalidOperationException, which ends the
            // read as invalid.
            var cost = total.TryGetProperty("cost_usd", out var costValue) && costValue.TryGetDecimal(out var parsedCost)
                ? parsedCost
                : 0m;
            // Only the all-time period is filled, since the counts cover everything since the
            // gateway started.
            var usage = new TokenMonitorUsageReadResult(
                Status: TokenMonitorUsageStatus.ok,
                DateKey: _timeProvider.GetLocalNow().ToString(DateKeyFormat, CultureInfo.InvariantCulture),
                TotalTokens: totalTokens,
                CostUsd: cost,
                Source: TokenMonitorUsageSource.magpie,
                Periods: new TokenMonitorPeriodsDto
                {
                    AllTime = new TokenMonitorPeriodDto
                    {
                        TotalTokens = totalTokens,
                        CostUsd = cost,
                        OutputTokens = completion
                    }
                });
            // A gateway without a limits member publishes no quota: that is "not configured", not
            // a failed read.
            var limits = root.TryGetProperty("limits", out var limitsValue)
                ? TokenMonitorLimitsParser.ParseLimits(limitsValue)
                : null;
            // A limits member that ParseLimits turns into null is also reported as unconfigured.
            var quota = limits is null
                ? new TokenMonitorQuotaReadResult(TokenMonitorUsageStatus.unconfigured, TokenMonitorQuotaSource.magpie)
                : new TokenMonitorQuotaReadResult(TokenMonitorUsageStatus.ok, TokenMonitorQuotaSource.magpie,
                    Limits: limits);
            return (usage, quota);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // The filter is true only when the caller's token was not cancelled, so this is the
            // HttpClient timeout. Cancellation by the caller propagates as an exception.
            return Failed(TokenMonitorFailureReason.timedOut, "timeout");
        }
        catch (HttpRequestException exception)
        {
            // Transport-level failures, such as a refused connection or a DNS error, land here.
            return Failed(TokenMonitorFailureReason.unreachable, "unreachable", exception);
        }
        catch (Exception exception) when (exception is JsonException or OverflowException or InvalidOperationException)
        {
            // InvalidOperationException covers JsonElement accessors used on the wrong value kind,
            // such as TryGetInt64 on a string.
            return Failed(TokenMonitorFailureReason.invalidResponse, "invalid", exception);
        }
    }

    /// <summary>
    /// A non-number value throws InvalidOperationException from TryGetInt64 before this
    /// JsonException is reached; both end as invalid.
    /// </summary>
    private static long ReadCount(JsonElement total, string name) =>
        total.TryGetProperty(name, out var value) && value.TryGetInt64(out var count) && count >= 0
            ? count
            : throw new JsonException($"total.{name} must be a non-negative integer.");

    /// <summary>
    /// Both halves carry the same status and reason, so callers of either ReadUsageAsync or
    /// ReadQuotasAsync see the same failure.
    /// </summary>
    private (TokenMonitorUsageReadResult Usage, TokenMonitorQuotaReadResult Quota) Failed(
        TokenMonitorFailureReason reason, string outcome, Exception? exception = null)
    {
        // Only the outcome and exception type are logged, never the address or the key.
        _logger.LogWarning("TokenMonitor Magpie read failed: {Outcome} ({ExceptionType}).", outcome,
            exception?.GetType().Name ?? "none");
        return (new TokenMonitorUsageReadResult(TokenMonitorUsageStatus.readFailed,
                Source: TokenMonitorUsageSource.magpie, FailureReason: reason),
            new TokenMonitorQuotaReadResult(TokenMonitorUsageStatus.readFailed, TokenMonitorQuotaSource.magpie, reason));
    }
}
