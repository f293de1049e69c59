/*
 * Fetches a player's achievements for one app with a single request URL. The URL is retried in a
 * loop, and each attempt has its own timeout linked to the caller's token. A success is parsed
 * into SteamRemoteAchievement records. Rate limits, 5xx answers, network errors and timeouts wait
 * the configured delay and retry; when attempts run out, the last failure is thrown. Other 4xx
 * answers, unreadable JSON and refusals inside the payload fail at once. Caller cancellation is
 * never turned into a retry.
 */
using System.Net;
using System.Text.Json;
using CalsaBex.Application.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.Application;

/// <summary>
/// Reads a player's achievements of one app from the Steam Web API
/// (ISteamUserStats/GetPlayerAchievements). Each attempt is bounded by the configured HTTP
/// timeout; timeouts, rate limits and server errors are retried up to the configured count.
/// </summary>
public sealed class SteamWebApiClient : ISteamWebApiClient
{
    private const string PlayerAchievementsPath = "ISteamUserStats/GetPlayerAchievements/v1/";

    private readonly HttpClient _httpClient;
    private readonly IOptions<SteamOptions> _options;
    private readonly ILogger<SteamWebApiClient> _logger;

    public SteamWebApiClient(HttpClient httpClient, IOptions<SteamOptions> options, ILogger<SteamWebApiClient> logger)
    {
        _httpClient = httpClient;
        _options = options;
        _logger = logger;
    }

    public async Task<IReadOnlyList<SteamRemoteAchievement>> GetPlayerAchievementsAsync(
        SteamEffectiveConfiguration configuration,
        CancellationToken cancellationToken = default)
    {
        var options = _options.Value;
        // Key and user id are URL-escaped. The base URL's trailing slash is cut, so exactly one
        // slash precedes the path. The retry warning logs counts and the error code, never this
        // URL with its key.
        var url = $"{options.WebApiBaseUrl.TrimEnd('/')}/{PlayerAchievementsPath}?appid={configuration.AppId}&key={Uri.EscapeDataString(configuration.ApiKey)}&steamid={Uri.EscapeDataString(configuration.SteamUserId)}";
        // RetryCount 3 gives 4 attempts; a negative count still gives 1.
        var attempts = Math.Max(0, options.RetryCount) + 1;
        for (var attempt = 1; ; attempt++)
        {
            SteamWebApiException failure;
            // Created per attempt, so every attempt gets the full timeout and the caller's
            // cancellation still reaches the request.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // A timeout setting of 0 or below becomes one second.
            timeout.CancelAfter(TimeSpan.FromSeconds(Math.Max(1, options.HttpTimeoutSeconds)));
            try
            {
                using var response = await _httpClient.GetAsync(url, timeout.Token);
                if (response.IsSuccessStatusCode)
                {
                    await using var stream = await response.Content.ReadAsStreamAsync(timeout.Token);
                    using var document = await JsonDocument.ParseAsync(stream, cancellationToken: timeout.Token);
                    // A SteamWebApiException from parsing is not caught below, so a refused
                    // request is not retried.
                    return ParseAchievements(document.RootElement);
                }

                failure = response.StatusCode == HttpStatusCode.TooManyRequests
                    ? new SteamWebApiException(SteamErrorCodes.RateLimited, "The Steam Web API rate limit was reached.")
                    : new SteamWebApiException(SteamErrorCodes.Unavailable, $"The Steam Web API answered {(int)response.StatusCode}.");
                // For example, 403 is thrown at once here and escapes the catches, while 429, 500
                // or 503 fall through to the retry check.
                if (response.StatusCode != HttpStatusCode.TooManyRequests && (int)response.StatusCode < 500)
                {
                    throw failure;
                }
            }
            catch (OperationCanceledException exception) when (!cancellationToken.IsCancellationRequested)
            {
                // The filter leaves caller cancellation to propagate unchanged; only the
                // per-attempt timeout becomes a retryable Timeout.
                failure = new SteamWebApiException(SteamErrorCodes.Timeout, "The Steam Web API did not answer in time.", exception);
            }
            catch (HttpRequestException exception)
            {
                failure = new SteamWebApiException(SteamErrorCodes.Unavailable, "The Steam Web API could not be reached.", exception);
            }
            catch (JsonException exception)
            {
                // A body that is not valid JSON fails at once without retry.
                throw new SteamWebApiException(SteamErrorCodes.Unavailable, "The Steam Web API answer could not be read.", exception);
            }

            // With one attempt configured, the first failure is thrown here.
            if (attempt >= attempts)
            {
                throw failure;
            }

            _logger.LogWarning("Steam Web API attempt {Attempt} of {Attempts} failed with {ErrorCode}; retrying.", attempt, attempts, failure.ErrorCode);
            // A negative delay becomes zero; cancelling during the wait throws
            // OperationCanceledException.
            await Task.Delay(Math.Max(0, options.RetryDelayMilliseconds), cancellationToken);
        }
    }

    /// <summary>
    /// A playerstats answer without success is an error of the request (such as a private profile).
    /// </summary>
    internal static IReadOnlyList<SteamRemoteAchievement> ParseAchievements(JsonElement root)
    {
        if (!root.TryGetProperty("playerstats", out var stats))
        {
            throw new SteamWebApiException(SteamErrorCodes.Unavailable, "The Steam Web API answer has no player stats.");
        }

        // Only a literal false fails; a missing or true success flag goes on to the achievements.
        if (stats.TryGetProperty("success", out var success) && success.ValueKind == JsonValueKind.False)
        {
            var error = stats.TryGetProperty("error", out var message) ? message.GetString() : null;
            throw new SteamWebApiException(SteamErrorCodes.Unavailable, error ?? "The Steam Web API refused the request.");
        }

        // A missing or non-array achievements value yields an empty list rather than an error.
        if (!stats.TryGetProperty("achievements", out var achievements) || achievements.ValueKind != JsonValueKind.Array)
        {
            return [];
        }

        // Items without an apiname are skipped.
        return achievements.EnumerateArray()
            .Where(item => item.TryGetProperty("apiname", out _))
            .Select(item =>
            {
                // An achieved value of 1 counts as achieved; 0 or a missing flag does not.
                var achieved = item.TryGetProperty("achieved", out var flag) && flag.TryGetInt32(out var value) && value != 0;
                // Only a positive Unix-seconds value becomes a time; 0 or a missing value stays
                // null.
                var unlockTime = item.TryGetProperty("unlocktime", out var time) && time.TryGetInt64(out var seconds) && seconds > 0
                    ? DateTimeOffset.FromUnixTimeSeconds(seconds)
                    : (DateTimeOffset?)null;
                return new SteamRemoteAchievement(item.GetProperty("apiname").GetString()!, achieved, unlockTime);
            })
            .ToList();
    }
}
