/*
 * Orleans-serializable request for scope suggestions: free text, optional project, candidate
 * scopes and locale.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto.ScopeSuggestion;

[GenerateSerializer]
public sealed class ScopeSuggestionRequestDto
{
    /// <summary>
    /// Orleans matches members by Id, so keep existing numbers when adding fields.
    /// </summary>
    [Id(0)]
    public string? RequestText { get; set; }

    [Id(1)]
    public Guid? ProjectId { get; set; }

    [Id(2)]
    public List<ScopeCandidateDto>? Candidates { get; set; }

    [Id(3)]
    public string? Locale { get; set; }

    [Id(4)]
    public bool IncludeOtherProjects { get; set; }
}
