using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

/// <summary>
/// A date or range the service rejects maps to InvalidReportDate or QuavazoHistoryInvalidRange in
/// PlatformErrorCodes.
/// </summary>
public interface IReportsAppService
{
    Task<HeroBattleReportDto> GetHeroBattleReportAsync(string date, CancellationToken cancellationToken = default);

    Task<QuavazoStatisticsReportDto> GetQuavazoHistoryReportAsync(string range, CancellationToken cancellationToken = default);
}
