using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class QuavazoStatisticsReportDto
{
    [Id(0)] public string Range { get; set; } = string.Empty;
    [Id(1)] public string Metadata { get; set; } = string.Empty;
    [Id(2)] public string Summary { get; set; } = string.Empty;
    [Id(3)] public List<string> PublicSeries { get; set; } = [];
}
