/*
 * Serializable input message request: the content, an optional source context and an optional
 * timestamp.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CalreroInputMessageRequestDto
{
    [Id(0)] public string Content { get; set; } = string.Empty;
    [Id(1)] public string? SourceContext { get; set; }
    [Id(2)] public DateTime? Timestamp { get; set; }
}
