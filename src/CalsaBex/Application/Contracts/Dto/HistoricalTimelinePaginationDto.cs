/*
 * Paging state returned with a timeline query: the page size, how many items came back, whether
 * more exist, and an optional next cursor.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HistoricalTimelinePaginationDto
{
    [Id(0)] public int PageSize { get; set; }
    [Id(1)] public int ReturnedCount { get; set; }
    [Id(2)] public bool HasMore { get; set; }
    [Id(3)] public string? NextCursor { get; set; }
}
