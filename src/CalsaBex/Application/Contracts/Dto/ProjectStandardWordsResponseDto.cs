/*
 * A project's loaded standard words as flat lists of sources, groups and phrases, with schema
 * version, load time, diagnostics and a FromCache flag saying whether the data came from a cache.
 */
using System;
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectStandardWordsResponseDto
{
    [Id(0)] public string SchemaVersion { get; set; } = string.Empty;
    [Id(1)] public Guid ProjectId { get; set; }
    [Id(2)] public string ProjectRoot { get; set; } = string.Empty;
    [Id(3)] public DateTimeOffset LoadedAt { get; set; }
    [Id(4)] public bool FromCache { get; set; }
    [Id(5)] public List<ProjectStandardWordSourceDto> Sources { get; set; } = [];
    [Id(6)] public List<ProjectStandardWordGroupDto> Groups { get; set; } = [];
    [Id(7)] public List<ProjectStandardWordPhraseDto> Phrases { get; set; } = [];
    [Id(8)] public List<ProjectStandardWordsDiagnosticDto> Diagnostics { get; set; } = [];
}
