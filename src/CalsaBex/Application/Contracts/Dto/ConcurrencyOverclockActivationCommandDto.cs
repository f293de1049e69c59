/*
 * Orleans-serializable input for overclock activation: the current active count, the base
 * concurrency limit and an eligibility flag.
 */
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.ConcurrencyOverclockActivationCommandDto")]
public class ConcurrencyOverclockActivationCommandDto
{
    [Id(0)]
    public int CurrentActiveCount { get; set; }

    [Id(1)]
    public int BaseConcurrentLimit { get; set; }

    [Id(2)]
    public bool IsEligible { get; set; }
}
