/*
 * A statistics report for a named range, with metadata, a summary and the public balance series;
 * nested objects and the list start non-null.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class QuavazoStatisticsReportDto
{
    [Id(0)] public string Range { get; set; } = string.Empty;
    [Id(1)] public QuavazoStatisticsMetadataDto Metadata { get; set; } = new();
    [Id(2)] public QuavazoStatisticsSummaryDto Summary { get; set; } = new();
    [Id(3)] public List<QuavazoPublicHistoryPointDto> PublicSeries { get; set; } = [];
}
