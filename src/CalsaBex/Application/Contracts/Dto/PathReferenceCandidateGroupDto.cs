/*
 * A keyed and labelled group of path reference candidates, with an optional Error string alongside
 * them.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PathReferenceCandidateGroupDto
{
    [Id(0)] public string Key { get; set; } = string.Empty;
    [Id(1)] public string Label { get; set; } = string.Empty;
    [Id(2)] public List<PathReferenceCandidateDto> Candidates { get; set; } = [];
    [Id(3)] public string? Error { get; set; }
}
