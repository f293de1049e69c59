/*
 * A GitHub user's login, name and email, plus an avatar link, which is the only field that may be
 * null.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitHubUserInfo
{
    [Id(0)] public string Login { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string? AvatarUrl { get; set; }
    [Id(3)] public string Email { get; set; } = string.Empty;
}
