/*
 * Points to a stored background image file by physical path, with an optional content type and the
 * name to offer on download.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SessionBackgroundImageContentResultDto
{
    [Id(0)] public string PhysicalPath { get; set; } = string.Empty;
    [Id(1)] public string? ContentType { get; set; }
    [Id(2)] public string DownloadName { get; set; } = string.Empty;
}
