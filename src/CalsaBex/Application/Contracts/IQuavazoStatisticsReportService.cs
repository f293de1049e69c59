/*
 * Builds a statistics report over a time span, labelled by a range key the caller supplies.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface IQuavazoStatisticsReportService
{
    Task<QuavazoStatisticsReportDto> GetReportAsync(
        TimeSpan range,
        string rangeKey,
        CancellationToken cancellationToken = default);
}
