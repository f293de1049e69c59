/*
 * Orleans-serializable overclock state: the total activation count, the last activation time, the
 * active and cooldown end times in UTC, the boost amount and an active flag.
 */
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.ConcurrencyOverclockStateDto")]
public class ConcurrencyOverclockStateDto
{
    [Id(0)]
    public int TotalCount { get; set; }

    [Id(1)]
    public DateTime? LastActivatedAtUtc { get; set; }

    [Id(2)]
    public DateTime? ActiveUntilUtc { get; set; }

    [Id(3)]
    public DateTime? CooldownUntilUtc { get; set; }

    [Id(4)]
    public int BoostAmount { get; set; }

    [Id(5)]
    public bool IsActive { get; set; }
}
