/*
 * Holds one phrase: its id, the text shown, an optional separate text to submit, and its order.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class StandardPhraseEntryDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string DisplayText { get; set; } = string.Empty;
    [Id(2)] public string? SubmittedText { get; set; }
    [Id(3)] public int Order { get; set; }
}
