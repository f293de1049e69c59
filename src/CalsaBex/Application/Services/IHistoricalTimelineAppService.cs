/*
 * Queries the historical timeline with a request DTO, and separately returns timeline samples with
 * no input beyond the cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public interface IHistoricalTimelineAppService
{
    Task<HistoricalTimelineQueryResponseDto> GetTimelineAsync(
        HistoricalTimelineQueryRequestDto input, CancellationToken cancellationToken = default);

    Task<HistoricalTimelineSamplesResponseDto> GetTimelineSamplesAsync(CancellationToken cancellationToken = default);
}
