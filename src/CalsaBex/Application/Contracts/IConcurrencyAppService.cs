/*
 * Exposes concurrency status, the current limit as an integer, and an overclock trigger.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface IConcurrencyAppService
{
    Task<ConcurrencyStatusDto> GetStatusAsync();
    Task<int> GetLimitAsync();
    Task<ConcurrencyOverclockTriggerResultDto> ActivateOverclockAsync();
}
