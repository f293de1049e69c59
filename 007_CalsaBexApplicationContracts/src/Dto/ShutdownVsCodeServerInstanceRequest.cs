namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ShutdownVsCodeServerInstanceRequest
{
    [Id(0)] public string InstanceId { get; set; } = string.Empty;
}
