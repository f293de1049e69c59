/*
 * Runs one historical timeline query from a request DTO and returns its response.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface IHistoricalTimelineQueryAppService
{
    Task<HistoricalTimelineQueryResponseDto> QueryAsync(HistoricalTimelineQueryRequestDto input);
}
