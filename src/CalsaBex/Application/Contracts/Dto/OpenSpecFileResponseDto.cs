/*
 * Content of one OpenSpec file, with whether it is archived and an optional archive date.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class OpenSpecFileResponseDto
{
    [Id(0)] public string Content { get; set; } = string.Empty;
    [Id(1)] public bool IsArchived { get; set; }
    [Id(2)] public DateTime? ArchivedDate { get; set; }
}
