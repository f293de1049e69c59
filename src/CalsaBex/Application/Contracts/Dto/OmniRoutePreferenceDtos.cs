/*
 * OmniRoute status and connection-test contracts. The health snapshot extends the shared health
 * DTO with runtime and model-catalog status and is Orleans-serialized, while the connection test
 * request and result are plain classes.
 */
using System.Text.Json.Serialization;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.OmniRouteHealthSnapshotDto")]
public sealed class OmniRouteHealthSnapshotDto : HealthStatusDto
{
    [Id(0)]
    public OmniRouteRuntimeStatusDto Runtime { get; set; } = new OmniRouteRuntimeStatusDto();

    [Id(1)]
    public OmniRouteModelCatalogStatusDto ModelCatalog { get; set; } = new OmniRouteModelCatalogStatusDto();
}

public class TestOmniRouteConnectionDto
{
    public string? ApiEndpoint { get; set; }
    public string? ApiKey { get; set; }
    public bool IgnoreSavedApiKey { get; set; }
}

public class OmniRouteConnectionTestResultDto
{
    public bool Success { get; set; }
    /// <summary>
    /// A result that is never populated reports this status with `Success` false.
    /// </summary>
    public string Status { get; set; } = "invalidResponse";
    public string Message { get; set; } = string.Empty;
    public int LatencyMs { get; set; }
    /// <summary>
    /// Nullable so that an absent count or HTTP status stays distinct from zero.
    /// </summary>
    public int? ModelCount { get; set; }
    public int? HttpStatusCode { get; set; }
    public string? TestedEndpoint { get; set; }
    public bool Authenticated { get; set; }
}
