/*
 * Holds one annotation over a span of lines in a form Orleans can serialize. Each Id number fixes
 * a property's wire slot, so renumbering breaks reading earlier-serialized data.
 */
using System;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class BlockAnnotationDto
{
    [Id(0)]
    public int StartLineNumber { get; set; }

    [Id(1)]
    public int EndLineNumber { get; set; }

    [Id(2)]
    public string OriginalContent { get; set; }

    [Id(3)]
    public string BlockType { get; set; }

    [Id(4)]
    public string AnnotationText { get; set; }

    [Id(5)]
    public DateTime Timestamp { get; set; }

    [Id(6)]
    public string Id { get; set; }
}
