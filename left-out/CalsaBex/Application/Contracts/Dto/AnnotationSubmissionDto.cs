/*
 * Orleans-serializable submission of one session's annotations, grouped per file, with submission
 * time and an optional global prompt.
 */
using Orleans;
using CalsaBex.Models;
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class AnnotationSubmissionDto
{
    [Id(0)]
    public string SessionId { get; set; } = string.Empty;
    [Id(1)]
    public List<FileAnnotationDto> Files { get; set; } = [];
    /// <summary>
    /// Set independently; nothing here keeps it equal to the annotations held in Files.
    /// </summary>
    [Id(2)]
    public int TotalAnnotations { get; set; }
    [Id(3)]
    public DateTime SubmittedAt { get; set; }
    [Id(4)]
    public string? GlobalPrompt { get; set; }
}
