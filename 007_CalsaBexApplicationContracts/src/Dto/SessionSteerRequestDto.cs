using System;
using System.Collections.Generic;
using CalsaBex.Application.DTOs;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SessionSteerRequestDto
{
    [Id(0)] public string Content { get; set; } = string.Empty;
    [Id(1)] public string ExecutionMessageId { get; set; } = string.Empty;
    [Id(2)] public List<SessionMessageImageRefDto> ImageRefs { get; set; } = [];
    [Id(3)] public List<PathReferenceDto>? PathReferences { get; set; } = [];
    [Id(4)] public string Mode { get; set; } = string.Empty;
    [Id(5)] public int? SessionResetOffsetMinutes { get; set; }
    [Id(6)] public DateTime ScheduledAtUtc { get; set; }
    [Id(7)] public List<SessionExportFileDto> Files { get; set; } = [];
    [Id(8)] public int TotalAnnotations { get; set; }
    [Id(9)] public string SessionId { get; set; } = string.Empty;
}
