/*
 * The whole git configuration: a schema version string and three optional sections, each of which
 * may be null.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitConfigDocumentDto
{
    [Id(0)] public string SchemaVersion { get; set; } = string.Empty;
    [Id(1)] public GitConfigMonitoringDto? Monitoring { get; set; }
    [Id(2)] public GitConfigProfilesDto? Profiles { get; set; }
    [Id(3)] public GitConfigAiCommitDto? AiCommit { get; set; }
}
