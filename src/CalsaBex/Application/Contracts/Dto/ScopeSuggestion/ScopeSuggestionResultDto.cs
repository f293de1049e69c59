/*
 * Orleans-serializable result of a scope suggestion: editable and reference items, layering,
 * summary, match and truncation flags, and an optional failure kind.
 */
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto.ScopeSuggestion;

[GenerateSerializer]
public sealed class ScopeSuggestionResultDto
{
    [Id(0)]
    public List<ScopeSuggestionItemDto>? Editable { get; set; }

    /// <summary>
    /// Id 7 sits out of order here, but serialization follows the Id number, not the declaration
    /// position.
    /// </summary>
    [Id(7)]
    public ScopeDirectoryLayeringDto? Layering { get; set; }

    [Id(1)]
    public List<ScopeSuggestionItemDto>? Reference { get; set; }

    [Id(2)]
    public string? Summary { get; set; }

    [Id(3)]
    public bool Matched { get; set; }

    [Id(4)]
    public bool Truncated { get; set; }

    [Id(5)]
    public int DroppedCount { get; set; }

    [Id(6)]
    public ScopeSuggestionFailureKind? Failure { get; set; }
}
