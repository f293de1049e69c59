/*
 * Carries a full replacement list of project prompt collections, together with the index hash the
 * caller expects.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ReplaceProjectPromptCollectionsRequestDto
{
    [Id(0)] public List<ProjectPromptCollectionDto> Collections { get; set; } = [];
    [Id(1)] public string ExpectedIndexHash { get; set; } = string.Empty;
}
