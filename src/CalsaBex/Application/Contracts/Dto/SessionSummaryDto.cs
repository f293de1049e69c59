/*
 * Summarizes one session for listing: id, title and status as strings, whether it is active, the
 * chat executor and hero, and per-stage executor and hero maps.
 */
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SessionSummaryDto
{
    [Id(0)] public string SessionId { get; set; } = string.Empty;
    [Id(1)] public string Title { get; set; } = string.Empty;
    [Id(2)] public string Status { get; set; } = string.Empty;
    [Id(3)] public bool IsActive { get; set; }
    [Id(4)] public AIProviderType? ChatExecutorType { get; set; }
    [Id(5)] public ChatHeroSummaryDto? ChatHero { get; set; }
    /// <summary>
    /// Non-nullable here, unlike the same map in the export session type, where it may be null.
    /// </summary>
    [Id(6)] public Dictionary<string, StageExecutorInfoDto> StageExecutorMap { get; set; } = new();
    [Id(7)] public Dictionary<string, StageHeroSelectionDto>? StageHeroSelectionMap { get; set; } = new();
}
