/*
 * Carries a project prompt split into front matter and body, plus the hash the caller expects the
 * stored prompt to have.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SaveProjectPromptRequestDto
{
    [Id(0)] public string FrontMatter { get; set; } = string.Empty;
    [Id(1)] public string Body { get; set; } = string.Empty;
    [Id(2)] public string ExpectedHash { get; set; } = string.Empty;
}
