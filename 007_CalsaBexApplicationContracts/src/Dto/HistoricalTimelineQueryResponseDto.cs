using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HistoricalTimelineQueryResponseDto
{
    [Id(0)] public List<string> Items { get; set; } = [];
    [Id(1)] public string Pagination { get; set; } = string.Empty;
}
