/*
 * Names one suggested scope item by Kind and Id with an optional reason; the owner project id and
 * name are plain strings defaulting to empty.
 */
namespace CalsaBex.Application.Contracts.Dto.ScopeSuggestion;

[GenerateSerializer]
public class ScopeSuggestionItemDto
{
    [Id(0)] public string Kind { get; set; } = string.Empty;
    [Id(1)] public string Id { get; set; } = string.Empty;
    [Id(2)] public string? Reason { get; set; }
    [Id(3)] public string OwnerProjectId { get; set; } = string.Empty;
    [Id(4)] public string OwnerProjectName { get; set; } = string.Empty;
}
