/*
 * Reports a hero model sync: the model and agent CLI ids, how many heroes were updated, skipped or
 * failed together with their ids, and an optional error message.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SyncHeroModelResultDto
{
    [Id(0)] public string ModelId { get; set; } = string.Empty;
    [Id(1)] public string AgentCliId { get; set; } = string.Empty;
    /// <summary>
    /// Each count is a separate field from its id list, so a producer must keep them matched, e.g.
    /// two ids in UpdatedHeroIds with UpdatedHeroCount set to 2.
    /// </summary>
    [Id(2)] public int UpdatedHeroCount { get; set; }
    [Id(3)] public int SkippedHeroCount { get; set; }
    [Id(4)] public int FailedHeroCount { get; set; }
    [Id(5)] public List<string> UpdatedHeroIds { get; set; } = [];
    [Id(6)] public List<string> SkippedHeroIds { get; set; } = [];
    [Id(7)] public List<string> FailedHeroIds { get; set; } = [];
    [Id(8)] public string? ErrorMessage { get; set; }
}
