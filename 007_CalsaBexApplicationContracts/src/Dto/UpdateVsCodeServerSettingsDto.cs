namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateVsCodeServerSettingsDto
{
    [Id(0)] public string? Language { get; set; }
    [Id(1)] public string CodeServer { get; set; } = string.Empty;
    [Id(2)] public bool Enabled { get; set; }
}
