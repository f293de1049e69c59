/*
 * Reports one prompt's image refresh: its id, status, message, the resulting image summary and
 * whether the result was a cache hit.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.DTOs;

[GenerateSerializer]
public class PromptImageRefreshItemDto
{
    [Id(0)] public string? PromptId { get; set; }
    [Id(1)] public string Status { get; set; } = string.Empty;
    [Id(2)] public string Message { get; set; } = string.Empty;
    [Id(3)] public PromptImageSummaryDto? ImageSummary { get; set; }
    [Id(4)] public bool CacheHit { get; set; }
}
