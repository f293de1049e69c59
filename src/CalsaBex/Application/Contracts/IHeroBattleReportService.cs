/*
 * Builds the daily hero battle report for one calendar date, given as a DateOnly with no time
 * part.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface IHeroBattleReportService
{
    Task<HeroBattleReportDto> GetDailyHeroBattleReportAsync(
        DateOnly reportDate,
        CancellationToken cancellationToken = default);
}
