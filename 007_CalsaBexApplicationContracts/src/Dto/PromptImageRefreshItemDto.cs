namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PromptImageRefreshItemDto
{
    [Id(0)] public string PromptId { get; set; } = string.Empty;
    [Id(1)] public string Status { get; set; } = string.Empty;
    [Id(2)] public string Message { get; set; } = string.Empty;
    [Id(3)] public string ImageSummary { get; set; } = string.Empty;
    [Id(4)] public bool CacheHit { get; set; }
}
