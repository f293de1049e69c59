using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// One model-list request to the gateway. Status is the connection test's word for the outcome
/// ("success", "unauthorized", "notFound", "httpError", "invalidResponse", "unreachable").
/// </summary>
public sealed record OmniRouteModelsFetchResult(
    bool Success,
    string Status,
    IReadOnlyList<OmniRouteModelCatalogEntrySnapshot> Entries,
    string? Error,
    int? HttpStatusCode,
    int DurationMs,
    DateTimeOffset AttemptedAtUtc,
    string BaseUrl,
    string ModelsEndpoint);

/// <summary>
/// Reads the gateway's OpenAI-compatible model list (GET /v1/models) and keeps the shared OmniRoute
/// catalog in the system configuration grain.
/// </summary>
public sealed class OmniRouteModelCatalogService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly global::Orleans.IGrainFactory _grainFactory;

    public OmniRouteModelCatalogService(IHttpClientFactory httpClientFactory, global::Orleans.IGrainFactory grainFactory)
    {
        _httpClientFactory = httpClientFactory;
        _grainFactory = grainFactory;
    }

    public async Task<OmniRouteModelsFetchResult> FetchModelsAsync(string baseUrl, string? apiKey, CancellationToken cancellationToken = default)
    {
        var attemptedAtUtc = DateTimeOffset.UtcNow;
        var modelsEndpoint = baseUrl.TrimEnd('/') + "/v1/models";
        var stopwatch = Stopwatch.StartNew();
        OmniRouteModelsFetchResult Result(string status, string? error, int? httpStatusCode, IReadOnlyList<OmniRouteModelCatalogEntrySnapshot>? entries = null) =>
            new(status == "success", status, entries ?? [], error, httpStatusCode, (int)stopwatch.ElapsedMilliseconds, attemptedAtUtc, baseUrl, modelsEndpoint);

        using var request = new HttpRequestMessage(HttpMethod.Get, modelsEndpoint);
        if (!string.IsNullOrWhiteSpace(apiKey))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        }

        try
        {
            var client = _httpClientFactory.CreateClient(nameof(OmniRouteModelCatalogService));
            using var response = await client.SendAsync(request, cancellationToken);
            var httpStatusCode = (int)response.StatusCode;
            if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            {
                return Result("unauthorized", $"OmniRoute refused the API key (HTTP {httpStatusCode}).", httpStatusCode);
            }

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return Result("notFound", "The endpoint does not serve a model list (HTTP 404).", httpStatusCode);
            }

            if (!response.IsSuccessStatusCode)
            {
                return Result("httpError", $"OmniRoute answered HTTP {httpStatusCode}.", httpStatusCode);
            }

            using var document = JsonDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
            if (!document.RootElement.TryGetProperty("data", out var data) || data.ValueKind != JsonValueKind.Array)
            {
                return Result("invalidResponse", "The answer has no model list.", httpStatusCode);
            }

            var entries = new List<OmniRouteModelCatalogEntrySnapshot>();
            foreach (var model in data.EnumerateArray())
            {
                var qualifiedModelId = model.TryGetProperty("id", out var id) && id.ValueKind == JsonValueKind.String ? id.GetString()! : null;
                if (string.IsNullOrWhiteSpace(qualifiedModelId))
                {
                    continue;
                }

                var ownedBy = model.TryGetProperty("owned_by", out var owner) && owner.ValueKind == JsonValueKind.String ? owner.GetString() : null;
                // Gateway ids read "provider/model"; an id without a provider part belongs to its owner.
                var separator = qualifiedModelId.IndexOf('/');
                entries.Add(new OmniRouteModelCatalogEntrySnapshot
                {
                    ProviderId = separator > 0 ? qualifiedModelId[..separator] : ownedBy,
                    ModelId = separator > 0 ? qualifiedModelId[(separator + 1)..] : qualifiedModelId,
                    QualifiedModelId = qualifiedModelId,
                    OwnedBy = ownedBy
                });
            }

            return Result("success", null, httpStatusCode, entries);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return Result("unreachable", "OmniRoute did not answer in time.", null);
        }
        catch (HttpRequestException exception)
        {
            return Result("unreachable", exception.Message, null);
        }
        catch (JsonException)
        {
            return Result("invalidResponse", "The answer is not valid JSON.", null);
        }
    }

    public async Task<OmniRouteModelCatalogSnapshot> ClearAsync(CancellationToken cancellationToken = default)
    {
        var snapshot = new OmniRouteModelCatalogSnapshot { LastAttemptedAtUtc = DateTimeOffset.UtcNow };
        await _grainFactory.GetSystemConfigurationGrain().SetOmniRouteModelCatalogAsync(snapshot);
        return snapshot;
    }

    /// <summary>
    /// A successful fetch replaces the entries; a failed one keeps the last entries, marked stale,
    /// with the error.
    /// </summary>
    public static OmniRouteModelCatalogSnapshot ApplySharedFetchResult(
        OmniRouteModelCatalogSnapshot previous,
        OmniRouteModelsFetchResult fetchResult)
    {
        return new OmniRouteModelCatalogSnapshot
        {
            Entries = fetchResult.Success ? fetchResult.Entries.ToList() : previous.Entries,
            LastAttemptedAtUtc = fetchResult.AttemptedAtUtc,
            LastSuccessfulRefreshAtUtc = fetchResult.Success ? fetchResult.AttemptedAtUtc : previous.LastSuccessfulRefreshAtUtc,
            IsStale = !fetchResult.Success,
            Source = fetchResult.ModelsEndpoint,
            LastError = fetchResult.Error,
            RefreshDurationMs = fetchResult.DurationMs,
            ApiEndpoint = fetchResult.BaseUrl.TrimEnd('/') + "/v1"
        };
    }
}

public static class OmniRouteModelCatalogProjection
{
    public static OmniRouteModelCatalogStatusDto ToStatusDto(OmniRouteModelCatalogSnapshot snapshot)
    {
        var dto = new OmniRouteModelCatalogStatusDto
        {
            Entries = snapshot.Entries.Select(entry => new OmniRouteModelCatalogEntryDto
            {
                ProviderId = entry.ProviderId ?? string.Empty,
                ModelId = entry.ModelId ?? string.Empty,
                QualifiedModelId = entry.QualifiedModelId ?? string.Empty,
                OwnedBy = entry.OwnedBy ?? string.Empty
            }).ToList(),
            LastAttemptedAtUtc = snapshot.LastAttemptedAtUtc,
            LastSuccessfulRefreshAtUtc = snapshot.LastSuccessfulRefreshAtUtc,
            IsStale = snapshot.IsStale,
            LastError = snapshot.LastError,
            RefreshDurationMs = snapshot.RefreshDurationMs,
            ApiEndpoint = snapshot.ApiEndpoint
        };
        if (!string.IsNullOrWhiteSpace(snapshot.Source))
        {
            dto.Source = snapshot.Source;
        }

        return dto;
    }
}
