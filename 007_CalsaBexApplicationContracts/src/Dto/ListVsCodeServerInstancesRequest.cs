namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ListVsCodeServerInstancesRequest
{
    [Id(0)] public string InstanceId { get; set; } = string.Empty;
}
