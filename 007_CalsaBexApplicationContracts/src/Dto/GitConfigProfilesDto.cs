namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitConfigProfilesDto
{
    [Id(0)] public string? Items { get; set; }
    [Id(1)] public string? LastSelectedId { get; set; }
    [Id(2)] public string DefaultBehavior { get; set; } = string.Empty;
    [Id(3)] public string DefaultPush { get; set; } = string.Empty;
    [Id(4)] public string DefaultPullRebaseBeforePush { get; set; } = string.Empty;
    [Id(5)] public string DefaultSignedOffBy { get; set; } = string.Empty;
    [Id(6)] public string DefaultCoAuthoredBy { get; set; } = string.Empty;
}
