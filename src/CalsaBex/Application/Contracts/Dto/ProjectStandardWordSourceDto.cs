/*
 * One standard word source file: its type, relative and full path, whether it exists, and its last
 * write time when known.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectStandardWordSourceDto
{
    [Id(0)] public string Type { get; set; } = string.Empty;
    [Id(1)] public string RelativePath { get; set; } = string.Empty;
    [Id(2)] public string FullPath { get; set; } = string.Empty;
    [Id(3)] public bool Exists { get; set; }
    [Id(4)] public DateTimeOffset? LastModifiedAt { get; set; }
}
