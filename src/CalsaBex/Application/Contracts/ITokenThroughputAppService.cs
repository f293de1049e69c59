/*
 * Declares reading token throughput statistics and a list of history snapshots covering a number
 * of minutes.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface ITokenThroughputAppService
{
    Task<TokenThroughputDto> GetStatisticsAsync();

    Task<List<TokenThroughputSnapshot>> GetHistoryAsync(int minutes);
}
