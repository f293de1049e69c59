/*
 * Defines a serializable git query result: an outcome value plus optional snapshot, repository,
 * failure message and requested path, for returning across Orleans calls.
 */
namespace CalsaBex.Orleans;

[GenerateSerializer]
public enum ProjectGitCacheOutcome
{
    /// <summary>
    /// Members have explicit numbers, and serialized data carries these numbers, so changing one
    /// changes what earlier data reads as.
    /// </summary>
    FreshHit = 0,
    LazyRefresh = 1,
    Inline = 2,
    CooldownHit = 3,
    Failed = 4
}

[GenerateSerializer]
public sealed class ProjectGitQueryResult
{
    [Id(0)]
    public ProjectGitCacheOutcome Outcome { get; set; }

    [Id(1)]
    public ProjectGitSnapshot? Snapshot { get; set; }

    [Id(2)]
    public ProjectGitRepositorySnapshot? Repository { get; set; }

    [Id(3)]
    public string? FailureMessage { get; set; }

    [Id(4)]
    public string? RequestedRepositoryPath { get; set; }
}
