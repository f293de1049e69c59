/*
 * Loads the stored Magpie settings and checks the connection with one GET to <base>/v1/models,
 * sending the API key as a bearer token when one is set. The result reports a status, the HTTP
 * code, the latency and the endpoint that was tested. Only the status code is used; the body is
 * not inspected.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;

namespace CalsaBex.Application.Services;

/// <summary>
/// Tests the stored Magpie connection with one authenticated model-list request.
/// </summary>
public sealed class MagpieConnectionProbeService
{
    private const string TestedPath = "/v1/models";

    private readonly MagpieServiceConfigurationStore _store;
    private readonly IHttpClientFactory _httpClientFactory;

    public MagpieConnectionProbeService(MagpieServiceConfigurationStore store, IHttpClientFactory httpClientFactory)
    {
        _store = store;
        _httpClientFactory = httpClientFactory;
    }

    public async Task<MagpieConnectionTestResultDto> TestConnectionAsync(CancellationToken cancellationToken = default)
    {
        var settings = await _store.GetAsync(cancellationToken);
        string? baseUrl;
        try
        {
            // An address the rules reject is treated like a blank one. The result is NotConfigured
            // rather than an error.
            baseUrl = MagpieGateway.NormalizeBaseUrl(settings.BaseUrl);
        }
        catch (UserFriendlyException)
        {
            baseUrl = null;
        }

        if (baseUrl is null)
        {
            return new MagpieConnectionTestResultDto
            {
                Status = MagpieConnectionStatuses.NotConfigured,
                Message = "No Magpie address is configured.",
                AccessPathHint = MagpieDefaults.DefaultBaseUrl
            };
        }

        var endpoint = MagpieGateway.BuildUri(baseUrl, TestedPath);
        var client = _httpClientFactory.CreateClient();
        // Each test takes a new client from the factory, so setting the timeout here affects only
        // this request.
        client.Timeout = TimeSpan.FromSeconds(MagpieDefaults.RequestTimeoutSeconds);
        using var request = new HttpRequestMessage(HttpMethod.Get, endpoint);
        if (!string.IsNullOrWhiteSpace(settings.ApiKey))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", settings.ApiKey);
        }

        // Timing starts after the request is built. With the default SendAsync completion, it runs
        // until the response body has been read.
        var stopwatch = Stopwatch.StartNew();
        try
        {
            using var response = await client.SendAsync(request, cancellationToken);
            var latency = (int)stopwatch.ElapsedMilliseconds;
            var unauthorized = response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden;
            // A 401 or 403 gives Unauthorized with a refused-key message. Any other failing code,
            // such as 500, is reported as Unreachable even though the server answered. Only a
            // success code sets Success.
            return new MagpieConnectionTestResultDto
            {
                Status = unauthorized ? MagpieConnectionStatuses.Unauthorized
                    : response.IsSuccessStatusCode ? MagpieConnectionStatuses.Reachable
                    : MagpieConnectionStatuses.Unreachable,
                Success = response.IsSuccessStatusCode,
                LatencyMs = latency,
                HttpStatusCode = (int)response.StatusCode,
                TestedEndpoint = endpoint.ToString(),
                Message = response.IsSuccessStatusCode
                    ? "Magpie answered."
                    : unauthorized ? "Magpie refused the API key." : $"Magpie answered HTTP {(int)response.StatusCode}."
            };
        }
        catch (Exception exception) when (exception is HttpRequestException
                                              || (exception is OperationCanceledException && !cancellationToken.IsCancellationRequested))
        {
            // This covers a network error or the client timeout, but not the caller's
            // cancellation. No HTTP code is set, and the default address is offered as a hint.
            return new MagpieConnectionTestResultDto
            {
                Status = MagpieConnectionStatuses.Unreachable,
                LatencyMs = (int)stopwatch.ElapsedMilliseconds,
                TestedEndpoint = endpoint.ToString(),
                Message = exception is HttpRequestException ? exception.Message : "Magpie did not answer in time.",
                AccessPathHint = MagpieDefaults.DefaultBaseUrl
            };
        }
    }
}
