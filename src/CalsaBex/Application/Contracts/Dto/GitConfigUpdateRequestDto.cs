/*
 * An update request with the same three optional sections as the configuration document, but with
 * no schema version.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitConfigUpdateRequestDto
{
    [Id(0)] public GitConfigMonitoringDto? Monitoring { get; set; }
    [Id(1)] public GitConfigProfilesDto? Profiles { get; set; }
    [Id(2)] public GitConfigAiCommitDto? AiCommit { get; set; }
}
