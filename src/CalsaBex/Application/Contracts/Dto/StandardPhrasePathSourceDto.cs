/*
 * Describes one path source for standard phrases with an id, label, enabled flag and order, the
 * same shape as a category.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class StandardPhrasePathSourceDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Label { get; set; } = string.Empty;
    [Id(2)] public bool Enabled { get; set; }
    [Id(3)] public int Order { get; set; }
}
