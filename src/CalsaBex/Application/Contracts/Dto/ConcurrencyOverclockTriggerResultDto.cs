/*
 * Orleans-serializable result of an overclock trigger, giving whether activation happened and an
 * optional reason code.
 */
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.ConcurrencyOverclockTriggerResultDto")]
public class ConcurrencyOverclockTriggerResultDto
{
    [Id(0)]
    public bool Activated { get; set; }

    [Id(1)]
    public string? ReasonCode { get; set; }

    /// <summary>
    /// State and Status start as new instances, so neither is null after construction unless it is
    /// set to null later.
    /// </summary>
    [Id(2)]
    public ConcurrencyOverclockStateDto State { get; set; } = new();

    [Id(3)]
    public ConcurrencyStatusDto Status { get; set; } = new();
}
