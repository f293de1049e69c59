/*
 * Fetches a stats document over HTTP from a connection's address and turns it into a usage result
 * and a quota result that share one response. ReadStatsAsync builds the URI and sends a GET with
 * the connection secret as a header under a timeout. It hands the body to ParseBodyAsync, which
 * unwraps gzip, and then to ParseAsync for a size-capped read into a pooled buffer. StatsParser
 * walks those bytes with a forward-only Utf8JsonReader and keeps only periods, devices and limits.
 * HTTP, timeout, size and JSON failures are logged through Failed and returned as readFailed
 * results rather than thrown, and ReadAsync folds the quota limits into the usage result.
 */
using System.Buffers;
using System.IO.Compression;
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
///     Reads TokenMonitor's <c>/api/stats</c> from the HostHub address of a connection.
///     <c>AllowAutoRedirect = false</c> because the address arrives in the connection envelope and
///     must not steer the client elsewhere.
/// </summary>
public sealed class TokenMonitorHostHubReader : ITokenMonitorHostHubReader
{
    /// <summary>
    /// Name under which AddHttpClient registers the configured client and under which
    /// ReadStatsAsync asks the factory for it. The two must stay equal, or CreateClient hands back
    /// a client without the redirect, decompression and cookie settings.
    /// </summary>
    public const string HttpClientName = "TokenMonitorHostHub";
    /// <summary>
    /// 32 MiB, that is 33,554,432 bytes. It is checked against an advertised Content-Length and
    /// against the bytes actually read, which for gzip bodies means the decompressed size.
    /// </summary>
    public const long DefaultMaxResponseBytes = 32L * 1024 * 1024;
    /// <summary>
    /// Applied twice per request: as HttpClient.Timeout and as the cancellation timer in
    /// ReadStatsAsync.
    /// </summary>
    public static readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromSeconds(5);

    private const string StatsPath = "/api/stats";
    private const string DateKeyFormat = "yyyy-MM-dd";
    /// <summary>
    /// Starting rental size for the body buffer, 16 KiB; ParseAsync asks for double the current
    /// length each time the buffer fills.
    /// </summary>
    private const int InitialBufferSize = 16 * 1024;

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<TokenMonitorHostHubReader> _logger;
    private readonly TimeSpan _requestTimeout;
    private readonly long _maxResponseBytes;

    /// <summary>
    /// Uses the system clock together with the default timeout and size cap.
    /// </summary>
    public TokenMonitorHostHubReader(IHttpClientFactory httpClientFactory,
        ILogger<TokenMonitorHostHubReader> logger) : this(httpClientFactory, TimeProvider.System, logger,
        DefaultRequestTimeout, DefaultMaxResponseBytes) { }

    /// <summary>
    /// Lets the clock, timeout and cap be supplied; the timeout and cap are stored without
    /// validation.
    /// </summary>
    internal TokenMonitorHostHubReader(IHttpClientFactory httpClientFactory, TimeProvider timeProvider,
        ILogger<TokenMonitorHostHubReader> logger, TimeSpan requestTimeout, long maxResponseBytes)
    {
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _requestTimeout = requestTimeout;
        _maxResponseBytes = maxResponseBytes;
    }

    /// <summary>
    /// Registers the named client that ReadStatsAsync uses and returns its builder for further
    /// configuration. Cookies are off because the factory pools and reuses handlers across clients,
    /// so a cookie container would carry state between connections. RemoveAllLoggers drops the
    /// factory's default request logging handlers.
    /// </summary>
    public static IHttpClientBuilder AddHttpClient(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        return HttpClientBuilderExtensions.RemoveAllLoggers(
            HttpClientBuilderExtensions.ConfigurePrimaryHttpMessageHandler(
                HttpClientFactoryServiceCollectionExtensions.AddHttpClient(services, HttpClientName,
                    client => { client.Timeout = DefaultRequestTimeout; }),
                static () => new SocketsHttpHandler
                {
                    AllowAutoRedirect = false,
                    AutomaticDecompression = DecompressionMethods.GZip,
                    UseCookies = false
                }));
    }

    internal static Uri BuildStatsUri(string address)
    {
        var baseUri = new Uri(address, UriKind.Absolute);
        return new UriBuilder(baseUri)
        {
            Path = baseUri.AbsolutePath.TrimEnd('/') + StatsPath,
            Query = string.Empty,
            Fragment = string.Empty
        }.Uri;
    }

    /// <summary>
    ///     Performs one <c>/api/stats</c> read against a connection and returns the usage, with the
    ///     host's quota limits attached when the usage read succeeded.
    /// </summary>
    public async Task<TokenMonitorUsageReadResult> ReadAsync(HostHubConnection connection,
        CancellationToken cancellationToken = default)
    {
        // Usage and quota come from one request, so the limits attached below describe the same
        // response as the usage figures.
        var result = await ReadStatsAsync(connection, cancellationToken).ConfigureAwait(false);
        if (result.Usage.Status != TokenMonitorUsageStatus.ok)
        {
            // Any non-ok usage is returned untouched, without limits.
            return result.Usage;
        }

        return result.Usage with { Limits = result.Quota.Limits };
    }

    /// <summary>
    ///     Reads the host's aggregate and quota verdicts in one request. Both are derived from the
    ///     same bytes.
    /// </summary>
    public async Task<TokenMonitorHostHubStatsResult> ReadStatsAsync(HostHubConnection connection,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(connection);
        var address = connection.Address;
        // Only null or whitespace addresses are rejected here, before any request is made; other
        // malformed addresses surface when BuildStatsUri parses them.
        if (string.IsNullOrWhiteSpace(address))
        {
            return Failed(TokenMonitorFailureReason.unreachable, "address");
        }

        // The factory returns a new HttpClient on each call, so the timeout and header set below
        // apply to this read only and do not pile up across calls.
        var client = _httpClientFactory.CreateClient(HttpClientName);
        client.Timeout = _requestTimeout;
        // The secret is added without header validation, under the header name that the quota
        // reader defines.
        client.DefaultRequestHeaders.TryAddWithoutValidation(TokenMonitorHostHubQuotaReader.ManagementKeyHeader,
            connection.Secret);

        // HttpClient.Timeout stops covering the request once ResponseHeadersRead returns the
        // headers, so this timer is what bounds the body read as well.
        using var timeout = new CancellationTokenSource(_requestTimeout);
        // A linked source is only created when the caller's token can actually cancel; otherwise
        // the timer token is used on its own.
        using var linked = cancellationToken.CanBeCanceled
            ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token)
            : null;
        var requestToken = linked?.Token ?? timeout.Token;

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, BuildStatsUri(address));
            // ResponseHeadersRead returns as soon as the headers arrive, so the status and length
            // checks act before any body is read.
            using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead,
                    requestToken)
                .ConfigureAwait(false);
            // Status codes that the quota reader maps to a failure reason keep that reason. This
            // check runs before the generic success test so those codes are not reported as
            // invalidResponse.
            if (TokenMonitorHostHubQuotaReader.MapAuthStatus(response.StatusCode) is { } failure)
            {
                return Failed(failure, "http-" + ((int)response.StatusCode).ToString(
                    System.Globalization.CultureInfo.InvariantCulture));
            }

            // Remaining non-success codes become invalidResponse, logged with an outcome such as
            // http-500.
            if (response is not { IsSuccessStatusCode: true })
            {
                return Failed(TokenMonitorFailureReason.invalidResponse,
                    "http-" + ((int)response.StatusCode).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            // An advertised length over the cap fails without reading the body; a missing length
            // falls through to the capped read in ParseAsync.
            if (response.Content.Headers.ContentLength is { } advertised && advertised > _maxResponseBytes)
            {
                return Failed(TokenMonitorFailureReason.invalidResponse, "oversized");
            }

            // ParseBodyAsync's GZipStream leaves this stream open, so this using is what disposes
            // it.
            await using var body = await response.Content.ReadAsStreamAsync(requestToken).ConfigureAwait(false);
            var figures = await ParseBodyAsync(body, response.Content.Headers.ContentEncoding, requestToken)
                .ConfigureAwait(false);
            // A null from the parser is reported the same way as a thrown parse error, with the
            // outcome invalid.
            if (figures is null)
            {
                return Failed(TokenMonitorFailureReason.invalidResponse, "invalid");
            }

            // The date key is the UTC day at the moment the body was parsed, formatted with the
            // invariant culture.
            var observedAt = _timeProvider.GetUtcNow();
            var usage = new TokenMonitorUsageReadResult(
                Status: TokenMonitorUsageStatus.ok,
                TotalTokens: figures.TotalTokens,
                CostUsd: figures.CostUsd,
                Source: TokenMonitorUsageSource.hostHub,
                Periods: figures.Periods,
                DateKey: observedAt.ToString(DateKeyFormat, System.Globalization.CultureInfo.InvariantCulture));
            // An empty devices array fails both results. The usage keeps only its periods and date
            // key, and its totals and source are cleared.
            if (!figures.HasDevice)
            {
                return new TokenMonitorHostHubStatsResult(
                    usage with { Status = TokenMonitorUsageStatus.readFailed, TotalTokens = null, CostUsd = null,
                        Source = TokenMonitorUsageSource.None, FailureReason = TokenMonitorFailureReason.invalidResponse },
                    new TokenMonitorQuotaReadResult(TokenMonitorUsageStatus.readFailed, TokenMonitorQuotaSource.hostHub,
                        TokenMonitorFailureReason.invalidResponse));
            }

            // The quota is omitted (not failed) when its limits fail to read.
            var quota = figures.Limits is null
                ? new TokenMonitorQuotaReadResult(TokenMonitorUsageStatus.unconfigured, TokenMonitorQuotaSource.hostHub)
                : new TokenMonitorQuotaReadResult(TokenMonitorUsageStatus.ok, TokenMonitorQuotaSource.hostHub,
                    Limits: figures.Limits);
            return new TokenMonitorHostHubStatsResult(usage, quota);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // The filter lets this catch handle only cancellations the caller did not ask for,
            // that is the timer or HttpClient.Timeout; the caller's own cancellation propagates as
            // an exception.
            return Failed(TokenMonitorFailureReason.timedOut, "timeout");
        }
        catch (HttpRequestException exception)
        {
            // Transport failures arrive as HttpRequestException and are reported as unreachable.
            return Failed(TokenMonitorFailureReason.unreachable, "unreachable", exception);
        }
        catch (InvalidStatsBodyException exception)
        {
            // The size cap, an unsupported encoding and malformed JSON all end as invalidResponse
            // with the same outcome label.
            return Failed(TokenMonitorFailureReason.invalidResponse, "invalid", exception);
        }
        catch (JsonException exception)
        {
            return Failed(TokenMonitorFailureReason.invalidResponse, "invalid", exception);
        }
        catch (InvalidOperationException exception)
        {
            return Failed(TokenMonitorFailureReason.invalidResponse, "invalid", exception);
        }
    }

    /// <summary>
    /// Logs the short outcome label and, when an exception is given, only its type name. It then
    /// builds readFailed usage and quota results that carry the same reason.
    /// </summary>
    private TokenMonitorHostHubStatsResult Failed(TokenMonitorFailureReason reason, string outcome,
        Exception? exception = null)
    {
        if (exception is null)
        {
            _logger.LogWarning("TokenMonitor HostHub read failed: {Outcome}.", outcome);
        }
        else
        {
            _logger.LogWarning("TokenMonitor HostHub read failed: {Outcome} ({ExceptionType}).", outcome,
                exception.GetType().Name);
        }

        return new TokenMonitorHostHubStatsResult(
            new TokenMonitorUsageReadResult(TokenMonitorUsageStatus.readFailed, Source: TokenMonitorUsageSource.None,
                FailureReason: reason),
            new TokenMonitorQuotaReadResult(TokenMonitorUsageStatus.readFailed, TokenMonitorQuotaSource.hostHub, reason));
    }

    /// <summary>
    /// Decompresses when any Content-Encoding entry is gzip, compared case-insensitively. Any other
    /// non-empty encoding list throws InvalidStatsBodyException, which ReadStatsAsync reports as
    /// invalidResponse, and with no encoding the raw stream is parsed.
    /// </summary>
    private async Task<StatsFigures?> ParseBodyAsync(Stream body, ICollection<string> contentEncoding,
        CancellationToken cancellationToken)
    {
        if (contentEncoding.Any(encoding =>
                string.Equals(encoding, "gzip", StringComparison.OrdinalIgnoreCase)))
        {
            // The size cap in ParseAsync therefore counts decompressed bytes.
            await using var gzip = new GZipStream(body, CompressionMode.Decompress, leaveOpen: true);
            return await ParseAsync(gzip, cancellationToken).ConfigureAwait(false);
        }

        if (contentEncoding.Count > 0)
        {
            throw new InvalidStatsBodyException("Unsupported content encoding.");
        }

        return await ParseAsync(body, cancellationToken).ConfigureAwait(false);
    }

    // Bounded, chunked read with a cap independent of any advertised length.
    private async Task<StatsFigures?> ParseAsync(Stream stream, CancellationToken cancellationToken)
    {
        // Pooled arrays can be longer than requested, so growth is triggered by the array's actual
        // length, not by the requested size.
        var buffer = ArrayPool<byte>.Shared.Rent(InitialBufferSize);
        try
        {
            var count = 0;
            long total = 0;
            while (true)
            {
                if (count == buffer.Length)
                {
                    // The filled bytes are copied into the larger array and the old one is
                    // returned at once; the finally block returns whichever array is current.
                    var grown = ArrayPool<byte>.Shared.Rent(buffer.Length * 2);
                    buffer.AsSpan(0, count).CopyTo(grown);
                    ArrayPool<byte>.Shared.Return(buffer);
                    buffer = grown;
                }

                // One byte past the rest of the cap proves overflow without buffering it.
                var wanted = (int)Math.Min(buffer.Length - count, _maxResponseBytes - total + 1);
                // wanted never exceeds the free space in the buffer, so the int cast cannot
                // overflow. With a 32 MiB cap and 33,554,430 bytes already read, wanted is 3; if
                // all three bytes arrive, the total is 33,554,433 and the body is rejected.
                var read = await stream.ReadAsync(buffer.AsMemory(count, wanted), cancellationToken)
                    .ConfigureAwait(false);
                // A zero-byte read marks the end of the stream, and only then is the body parsed.
                if (read == 0)
                {
                    break;
                }

                total += read;
                if (total > _maxResponseBytes)
                {
                    throw new InvalidStatsBodyException("The body exceeds the size cap.");
                }

                count += read;
            }

            // Parsing uses just the filled part of the array, before the finally returns it. The
            // elements JsonElement.ParseValue produces do not depend on the buffer, so they stay
            // valid afterwards.
            return StatsParser.Parse(buffer.AsSpan(0, count));
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    /// <summary>
    /// TotalTokens and CostUsd are copies of periods.today's figures. HasDevice reports a non-empty
    /// devices array, and Limits is null when the limits value was absent, failed to capture or
    /// failed to parse.
    /// </summary>
    private sealed record StatsFigures(long TotalTokens, decimal CostUsd, bool HasDevice,
        TokenMonitorLimitsDto? Limits, TokenMonitorPeriodsDto Periods);

    /// <summary>
    /// Raised for the size cap and for unsupported encodings, so ReadStatsAsync can tell them apart
    /// from transport errors.
    /// </summary>
    private sealed class InvalidStatsBodyException(string message) : Exception(message);

    // Reads periods (today, month, allTime), devices and limits from the /api/stats body and skips
    // every other field. A body without a closed root, periods, devices or periods.today yields null.
    private static class StatsParser
    {
        /// <summary>
        /// Only the first periods and devices keys are read, and later duplicates are skipped.
        /// limits is retried on each repeated key while it is still null, so the first one that
        /// captures successfully wins.
        /// </summary>
        public static StatsFigures? Parse(ReadOnlySpan<byte> body)
        {
            // isFinalBlock is true because the whole body is already in memory.
            var reader = new Utf8JsonReader(body, isFinalBlock: true, state: default);
            // A root that is not an object throws rather than returning null.
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("The root value must be an object.");
            }

            JsonElement? today = null;
            JsonElement? month = null;
            JsonElement? allTime = null;
            JsonElement? limits = null;
            var hasPeriods = false;
            var hasDevices = false;
            var hasDevice = false;
            var closed = false;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    closed = true;
                    break;
                }

                // The helpers consume nested values, so each pass of this loop starts on a root
                // property name or on the closing brace.
                if (reader.TokenType != JsonTokenType.PropertyName)
                {
                    throw new JsonException("Expected a property name at the root.");
                }

                if (!hasPeriods && reader.ValueTextEquals("periods"u8))
                {
                    hasPeriods = true;
                    ReadPeriods(ref reader, ref today, ref month, ref allTime);
                    continue;
                }

                if (!hasDevices && reader.ValueTextEquals("devices"u8))
                {
                    hasDevices = true;
                    hasDevice = ReadDevices(ref reader);
                    continue;
                }

                if (limits is null && reader.ValueTextEquals("limits"u8))
                {
                    limits = CaptureValue(ref reader);
                    continue;
                }

                SkipValue(ref reader);
            }

            if (!closed || !hasPeriods || !hasDevices || today is null)
            {
                return null;
            }

            // A today period that does not parse rejects the whole body, while month and allTime
            // simply fall back to null.
            var todayPeriod = TokenMonitorLimitsParser.ParsePeriod(today.Value) ??
                              throw new JsonException("periods.today must contain totalTokens and costUsd.");
            var periods = new TokenMonitorPeriodsDto
            {
                Today = todayPeriod,
                Month = month is { } monthValue ? TokenMonitorLimitsParser.ParsePeriod(monthValue) : null,
                AllTime = allTime is { } allTimeValue ? TokenMonitorLimitsParser.ParsePeriod(allTimeValue) : null
            };
            var parsedLimits = limits is { } limitsValue
                ? TokenMonitorLimitsParser.ParseLimits(limitsValue)
                : null;
            return new StatsFigures(todayPeriod.TotalTokens, todayPeriod.CostUsd, hasDevice,
                parsedLimits, periods);
        }

        /// <summary>
        /// Walks the periods object to its closing brace, capturing today, month and allTime; every
        /// other member is skipped.
        /// </summary>
        private static void ReadPeriods(ref Utf8JsonReader reader, ref JsonElement? today, ref JsonElement? month,
            ref JsonElement? allTime)
        {
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("periods must be an object.");
            }

            // Depth of the periods object itself; only an EndObject at this depth ends the walk,
            // and nested ends are ignored.
            var depth = reader.CurrentDepth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject && reader.CurrentDepth == depth)
                {
                    return;
                }

                if (reader.TokenType != JsonTokenType.PropertyName)
                {
                    continue;
                }

                if (today is null && reader.ValueTextEquals("today"u8))
                {
                    // Unlike month and allTime, a today value that is not an object throws instead
                    // of being dropped.
                    if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
                    {
                        throw new JsonException("periods.today must be an object.");
                    }

                    today = JsonElement.ParseValue(ref reader);
                    continue;
                }

                // month and allTime are captured leniently: a value that fails to parse leaves
                // them null.
                if (month is null && reader.ValueTextEquals("month"u8))
                {
                    month = CaptureValue(ref reader);
                    continue;
                }

                if (allTime is null && reader.ValueTextEquals("allTime"u8))
                {
                    allTime = CaptureValue(ref reader);
                    continue;
                }

                SkipValue(ref reader);
            }

            throw new JsonException("periods is not closed.");
        }

        /// <summary>
        /// Reports only whether the array has at least one element; element contents are never
        /// examined.
        /// </summary>
        private static bool ReadDevices(ref Utf8JsonReader reader)
        {
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartArray)
            {
                throw new JsonException("devices must be an array.");
            }

            var depth = reader.CurrentDepth;
            var hasDevice = false;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndArray && reader.CurrentDepth == depth)
                {
                    return hasDevice;
                }

                // Any element counts, including null or a number. Containers are skipped whole so
                // that the next Read lands on the following element.
                hasDevice = true;
                SkipCurrent(ref reader);
            }

            throw new JsonException("devices is not closed.");
        }

        /// <summary>
        /// Reads the next value into a JsonElement through a copy of the reader, and the copy
        /// replaces the reader only on success.
        /// </summary>
        private static JsonElement? CaptureValue(ref Utf8JsonReader reader)
        {
            if (!reader.Read())
            {
                throw new JsonException("The body ended early.");
            }

            var snapshot = reader;
            try
            {
                var value = JsonElement.ParseValue(ref snapshot);
                reader = snapshot;
                return value;
            }
            catch (JsonException)
            {
                // The original reader is still on the value's first token, so it skips the value,
                // and the caller treats it as absent.
                SkipCurrent(ref reader);
                return null;
            }
        }

        /// <summary>
        /// Moves from a property name onto its value and consumes it.
        /// </summary>
        private static void SkipValue(ref Utf8JsonReader reader)
        {
            if (!reader.Read())
            {
                throw new JsonException("The body ended early.");
            }

            SkipCurrent(ref reader);
        }

        /// <summary>
        /// For a container, Skip moves to its matching end token. A primitive is already fully
        /// consumed by the Read that reached it.
        /// </summary>
        private static void SkipCurrent(ref Utf8JsonReader reader)
        {
            if (reader.TokenType is JsonTokenType.StartObject or JsonTokenType.StartArray)
            {
                reader.Skip();
            }
        }
    }
}
