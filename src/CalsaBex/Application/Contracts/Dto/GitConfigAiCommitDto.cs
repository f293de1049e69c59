/*
 * Default choices for commits made by AI: behaviour, push, pull with rebase before push,
 * signed-off-by, and an optional co-author block. Each string is empty until set.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitConfigAiCommitDto
{
    [Id(0)] public string DefaultBehavior { get; set; } = string.Empty;
    [Id(1)] public string DefaultPush { get; set; } = string.Empty;
    [Id(2)] public string DefaultPullRebaseBeforePush { get; set; } = string.Empty;
    [Id(3)] public string DefaultSignedOffBy { get; set; } = string.Empty;
    [Id(4)] public GitConfigCoAuthoredByDto? DefaultCoAuthoredBy { get; set; }
}
