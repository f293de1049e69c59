/*
 * Declares one asynchronous read that returns an achievement summary DTO for a given calendar
 * date, with optional cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application;

public interface IAchievementReportArchiveReader
{
    Task<HeroBattleReportAchievementSummaryDto> GetAsync(
        DateOnly reportDate,
        CancellationToken cancellationToken = default);
}
