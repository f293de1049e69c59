/*
 * Requests the gateway's model list once and turns every outcome into a MagpieFetchResult that
 * carries a kind, a message and the elapsed time. It sends GET <base>/v1/models, with the API key
 * as a bearer token when one is given. Status 401 or 403, status 404, and other failing statuses
 * each map to their own kind. A successful body is parsed from its "data" array into catalog
 * entries. Network errors, client timeouts and bad JSON become failure results, while cancellation
 * by the caller is not caught.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// Result of one catalog fetch. Success and Empty are usable (they replace the cached list); every
/// other kind is a failure with a message.
/// </summary>
public sealed record MagpieFetchResult(
    MagpieFetchKind Kind,
    IReadOnlyList<MagpieModelCatalogEntrySnapshot> Entries,
    string? Message,
    int DurationMs,
    MagpieUpstreamEnablement UpstreamEnablement)
{
    /// <summary>
    /// Empty counts as usable, so a gateway that lists no models still replaces the cached list.
    /// </summary>
    public bool IsUsable => Kind is MagpieFetchKind.Success or MagpieFetchKind.Empty;
}

/// <summary>
/// Fetches the gateway's generic model list (OpenAI-compatible <c>GET /v1/models</c>).
/// </summary>
public sealed class MagpieCatalogFetcher
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<MagpieCatalogFetcher> _logger;

    public MagpieCatalogFetcher(IHttpClientFactory httpClientFactory, ILogger<MagpieCatalogFetcher> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public async Task<MagpieFetchResult> FetchGenericAsync(
        string baseUrl,
        string magpieAgentId,
        string? apiKey,
        CancellationToken cancellationToken = default)
    {
        // The stopwatch starts before the client is created, so DurationMs covers setup, the
        // request and parsing.
        var stopwatch = Stopwatch.StartNew();
        // The enablement follows the kind: Success and Empty give Enabled, DisabledUpstream gives
        // DisabledUpstream, and every other kind gives Undetermined. A missing entry list becomes
        // an empty one.
        MagpieFetchResult Result(MagpieFetchKind kind, string? message, IReadOnlyList<MagpieModelCatalogEntrySnapshot>? entries = null) =>
            new(kind, entries ?? [], message, (int)stopwatch.ElapsedMilliseconds,
                kind is MagpieFetchKind.Success or MagpieFetchKind.Empty
                    ? MagpieUpstreamEnablement.Enabled
                    : kind == MagpieFetchKind.DisabledUpstream ? MagpieUpstreamEnablement.DisabledUpstream : MagpieUpstreamEnablement.Undetermined);

        var client = _httpClientFactory.CreateClient();
        // This timeout surfaces as an OperationCanceledException. The first catch turns it into
        // Unreachable.
        client.Timeout = TimeSpan.FromSeconds(MagpieDefaults.RequestTimeoutSeconds);
        using var request = new HttpRequestMessage(HttpMethod.Get, MagpieGateway.BuildUri(baseUrl, "/v1/models"));
        if (!string.IsNullOrWhiteSpace(apiKey))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        }

        try
        {
            using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // Auth failures are checked before 404, and 404 before other failing codes. So a 403
            // reads as Unauthorized, a 404 as NotRecognized and a 500 as InvalidResponse.
            if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            {
                return Result(MagpieFetchKind.Unauthorized, $"Magpie refused the API key (HTTP {(int)response.StatusCode}).");
            }

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return Result(MagpieFetchKind.NotRecognized, "The address does not serve a model list (HTTP 404).");
            }

            if (!response.IsSuccessStatusCode)
            {
                return Result(MagpieFetchKind.InvalidResponse, $"Magpie answered HTTP {(int)response.StatusCode}.");
            }

            // The whole body is read as a string. Text that is not JSON falls to the JsonException
            // catch and becomes InvalidResponse.
            using var document = JsonDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
            // A missing or non-array "data" property is reported as NotRecognized, the same kind
            // as a 404.
            if (!document.RootElement.TryGetProperty("data", out var data) || data.ValueKind != JsonValueKind.Array)
            {
                return Result(MagpieFetchKind.NotRecognized, "The answer has no model list.");
            }

            var entries = new List<MagpieModelCatalogEntrySnapshot>();
            foreach (var model in data.EnumerateArray())
            {
                // Models without a non-blank id are skipped, so one bad element does not fail the
                // whole list.
                var id = model.TryGetProperty("id", out var idValue) ? idValue.GetString() : null;
                if (string.IsNullOrWhiteSpace(id))
                {
                    continue;
                }

                // The list carries no display names, so the id is used as the display name.
                entries.Add(new MagpieModelCatalogEntrySnapshot
                {
                    Id = id,
                    DisplayName = id,
                    ContextLength = ReadInt(model, "context_length"),
                    MaxOutputTokens = ReadInt(model, "max_output_tokens")
                });
            }

            _logger.LogDebug("Magpie catalog for agent {MagpieAgentId}: {Count} models.", magpieAgentId, entries.Count);
            // If every element was skipped, the result is Empty, not Success, but it stays usable.
            return entries.Count == 0
                ? Result(MagpieFetchKind.Empty, "Magpie lists no models.")
                : Result(MagpieFetchKind.Success, null, entries);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // The when filter separates the client timeout from the caller's own cancellation.
            // Caller cancellation propagates instead of becoming Unreachable.
            return Result(MagpieFetchKind.Unreachable, "Magpie did not answer in time.");
        }
        catch (HttpRequestException exception)
        {
            return Result(MagpieFetchKind.Unreachable, exception.Message);
        }
        catch (JsonException)
        {
            return Result(MagpieFetchKind.InvalidResponse, "The answer is not valid JSON.");
        }
    }

    /// <summary>
    /// Only a JSON number that fits in Int32 is read. For example, 128000 gives 128000, while the
    /// string "128000" or a fraction gives null.
    /// </summary>
    private static int? ReadInt(JsonElement model, string name) =>
        model.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var number)
            ? number
            : null;
}
