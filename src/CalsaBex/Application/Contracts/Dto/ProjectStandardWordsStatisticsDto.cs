/*
 * Counts of groups, phrases, disabled entries and tags, plus a source status string.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectStandardWordsStatisticsDto
{
    [Id(0)] public int GroupCount { get; set; }
    [Id(1)] public int PhraseCount { get; set; }
    [Id(2)] public int DisabledEntryCount { get; set; }
    [Id(3)] public int TagCount { get; set; }
    [Id(4)] public string SourceStatus { get; set; } = string.Empty;
}
