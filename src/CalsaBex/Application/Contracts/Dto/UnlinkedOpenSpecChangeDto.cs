/*
 * Describes one unlinked open spec change for listing: name, optional title and summary, task
 * progress, its files, and a reason when it cannot be imported.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UnlinkedOpenSpecChangeDto
{
    [Id(0)] public string Name { get; set; } = string.Empty;
    [Id(1)] public string? Title { get; set; }
    [Id(2)] public string? Summary { get; set; }
    /// <summary>
    /// The task counts are nullable, so an unknown count stays distinct from zero.
    /// </summary>
    [Id(3)] public int? TasksCompleted { get; set; }
    [Id(4)] public int? TasksTotal { get; set; }
    [Id(5)] public bool HasProposalFile { get; set; }
    [Id(6)] public List<string> Files { get; set; } = [];
    [Id(7)] public string? NotImportableReason { get; set; }
}
