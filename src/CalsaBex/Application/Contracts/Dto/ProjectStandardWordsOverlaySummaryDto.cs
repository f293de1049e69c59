/*
 * Summarizes one user overlay file: source type, relative path, whether it exists, last write
 * time, and how many groups and phrases it holds.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectStandardWordsOverlaySummaryDto
{
    [Id(0)] public string SourceType { get; set; } = string.Empty;
    [Id(1)] public string RelativePath { get; set; } = string.Empty;
    [Id(2)] public bool Exists { get; set; }
    [Id(3)] public DateTimeOffset? LastModifiedAt { get; set; }
    [Id(4)] public int GroupCount { get; set; }
    [Id(5)] public int PhraseCount { get; set; }
}
