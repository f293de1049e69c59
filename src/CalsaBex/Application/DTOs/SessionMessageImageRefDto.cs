namespace CalsaBex.Application.DTOs;

/// <summary>
/// A reference from a message to an image stored for a session. Only SessionId and ImageId identify
/// the image; the other fields are filled in when the reference is resolved.
/// </summary>
[GenerateSerializer]
public class SessionMessageImageRefDto
{
    [Id(0)] public string SessionId { get; set; } = string.Empty;
    [Id(1)] public string ImageId { get; set; } = string.Empty;
    [Id(2)] public string? CalreroImageUrl { get; set; }
    [Id(3)] public string? PreviewUrl { get; set; }
    [Id(4)] public string? FileName { get; set; }
    [Id(5)] public string? ContentType { get; set; }
    [Id(6)] public long? FileSize { get; set; }
}
