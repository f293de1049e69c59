namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class EnvironmentCapabilities
{
    [Id(0)] public string Platform { get; set; } = string.Empty;
}
