/*
 * Describes one user-made phrase group with an id, name, enabled flag and order, and the phrases
 * it contains, each with its own order.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class StandardPhraseCustomGroupDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public bool Enabled { get; set; }
    [Id(3)] public int Order { get; set; }
    [Id(4)] public List<StandardPhraseEntryDto> Phrases { get; set; } = [];
}
