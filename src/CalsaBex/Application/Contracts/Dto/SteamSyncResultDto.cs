/*
 * Reports one Steam achievement sync run: the mode used, whether sync was enabled and configured,
 * an error summary, the per-item results, and counts of skipped, attempted, succeeded and failed
 * items.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SteamSyncResultDto
{
    [Id(0)] public string Mode { get; set; } = string.Empty;
    [Id(1)] public bool Enabled { get; set; }
    [Id(2)] public bool Configured { get; set; }
    [Id(3)] public string ErrorSummary { get; set; } = string.Empty;
    [Id(4)] public List<SteamAchievementSyncItemDto> Items { get; set; } = [];
    /// <summary>
    /// These counters are plain fields, not computed from Items, so whoever fills the result must
    /// keep them consistent with the item flags.
    /// </summary>
    [Id(5)] public int Skipped { get; set; }
    [Id(6)] public int Attempted { get; set; }
    [Id(7)] public int Succeeded { get; set; }
    [Id(8)] public int Failed { get; set; }
}
