using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto.ScopeSuggestion;

[GenerateSerializer]
public class ScopeDirectoryLayeringDto
{
    [Id(0)] public List<string> ProjectCards { get; set; } = [];
    [Id(1)] public List<string> ExpandedProjects { get; set; } = [];
    [Id(2)] public List<string> RepositoryCards { get; set; } = [];
    [Id(3)] public List<string> OmittedEntries { get; set; } = [];
    [Id(4)] public bool TruncatedByEntries { get; set; }
    [Id(5)] public bool TruncatedByBudget { get; set; }
}
