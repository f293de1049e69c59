/*
 * Carries one exported session file: its format, file name, media type and text content, together
 * with the export data it was made from.
 */
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SessionExportFileDto
{
    [Id(0)] public SessionExportFormat Format { get; set; }
    [Id(1)] public string FileName { get; set; } = string.Empty;
    [Id(2)] public string MediaType { get; set; } = string.Empty;
    [Id(3)] public string Content { get; set; } = string.Empty;
    [Id(4)] public SessionExportDto Export { get; set; }
}
