/*
 * Lists session background images with a total count and a maximum count.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SessionBackgroundImageListDto
{
    [Id(0)] public List<SessionBackgroundImageDto> Images { get; set; } = [];
    /// <summary>
    /// Set on its own, not computed from Images, so it need not equal Images.Count.
    /// </summary>
    [Id(1)] public int TotalCount { get; set; }
    [Id(2)] public int MaxCount { get; set; }
}
