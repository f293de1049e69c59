/*
 * Carries image data as a stream with its content type, file name and length; the stream defaults
 * to Stream.Null, which reads as empty.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SessionLocalImageContent
{
    [Id(0)] public System.IO.Stream Content { get; set; } = System.IO.Stream.Null;
    [Id(1)] public string ContentType { get; set; } = string.Empty;
    [Id(2)] public string FileName { get; set; } = string.Empty;
    [Id(3)] public long Length { get; set; }
}
