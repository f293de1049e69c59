/*
 * Serializable health snapshot for a code server, adding its base URL and a status message to the
 * inherited status.
 */
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public sealed class CodeServerHealthSnapshotDto : HealthStatusDto
{
    [Id(1)]
    public string BaseUrl { get; set; } = string.Empty;

    [Id(2)]
    public string StatusMessage { get; set; } = string.Empty;
}
