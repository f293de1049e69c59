/*
 * Export options, a format and a flag set of metadata groups, plus the payload: one session, its
 * messages, and when it was exported.
 */
using System.Collections.Generic;
using System;

namespace CalsaBex.Application.Contracts.Dto;

public enum SessionExportFormat
{
    Json,
    Markdown,
}

[Flags]
public enum SessionExportMetadataScope
{
    None = 0,
    Project = 1,
    Paths = 2,
    Prompt = 4,
    Runtime = 8,
    Bindings = 16,
    ExtensionMetadata = 32,
    /// <summary>
    /// All sets every bit, 1+2+4+8+16+32 = 63; a new flag must be added here to be included.
    /// </summary>
    All = Project | Paths | Prompt | Runtime | Bindings | ExtensionMetadata,
}

[GenerateSerializer]
public class SessionExportDto
{
    [Id(0)] public DateTime ExportedAt { get; set; }
    [Id(1)] public SessionExportSessionDto Session { get; set; }
    [Id(2)] public List<SessionExportMessageDto> Messages { get; set; } = [];
}
