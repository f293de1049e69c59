/*
 * Holds one page of token monitor history samples and an optional token for the next page.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorHistoryPageDto
{
    [Id(0)] public List<TokenMonitorHistorySampleDto> Samples { get; set; } = [];
    [Id(1)] public string? NextPageToken { get; set; }
}
