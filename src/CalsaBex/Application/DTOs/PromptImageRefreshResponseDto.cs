using System.Collections.Generic;

namespace CalsaBex.Application.DTOs;

/// <summary>The outcome of an image refresh: one item a requested prompt; ready plus failed is the total.</summary>
public class PromptImageRefreshResponseDto
{
    public int TotalRequested { get; set; }
    public int ReadyCount { get; set; }
    public int FailedCount { get; set; }
    public List<PromptImageRefreshItemDto> Results { get; set; } = [];
}
