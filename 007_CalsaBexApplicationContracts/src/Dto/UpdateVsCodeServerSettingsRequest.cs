namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateVsCodeServerSettingsRequest
{
    [Id(0)] public string Body { get; set; } = string.Empty;
}
