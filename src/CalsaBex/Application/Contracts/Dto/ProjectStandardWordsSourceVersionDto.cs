/*
 * Identifies one version of a standard words source: schema version, source type, relative and
 * full path, existence, last write time and a signature string.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectStandardWordsSourceVersionDto
{
    [Id(0)] public string SchemaVersion { get; set; } = string.Empty;
    [Id(1)] public string SourceType { get; set; } = string.Empty;
    [Id(2)] public string RelativePath { get; set; } = string.Empty;
    [Id(3)] public string FullPath { get; set; } = string.Empty;
    [Id(4)] public bool Exists { get; set; }
    [Id(5)] public DateTimeOffset? LastModifiedAt { get; set; }
    [Id(6)] public string Signature { get; set; } = string.Empty;
}
