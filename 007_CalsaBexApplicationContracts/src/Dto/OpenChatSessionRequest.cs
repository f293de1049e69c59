namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class OpenChatSessionRequest
{
    [Id(0)] public string Body { get; set; } = string.Empty;
}
