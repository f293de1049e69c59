namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The code-server connection a client submits; a blank secret keeps the stored one.
/// </summary>
[GenerateSerializer]
public class UpdateVsCodeServerImplementationSettingsDto
{
    [Id(0)] public string? Host { get; set; }
    [Id(1)] public int Port { get; set; }
    [Id(2)] public string? AuthMode { get; set; }
    [Id(3)] public string? Secret { get; set; }
}
