/*
 * Counts what a layered scope directory listing held, with flags telling whether an entry limit or
 * a budget cut it short.
 */
namespace CalsaBex.Application.Contracts.Dto.ScopeSuggestion;

[GenerateSerializer]
public class ScopeDirectoryLayeringDto
{
    [Id(0)] public int ProjectCards { get; set; }
    [Id(1)] public int ExpandedProjects { get; set; }
    [Id(2)] public int RepositoryCards { get; set; }
    [Id(3)] public int OmittedEntries { get; set; }
    [Id(4)] public bool TruncatedByEntries { get; set; }
    [Id(5)] public bool TruncatedByBudget { get; set; }
}
