using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SaveSessionRequest
{
    [Id(0)] public string SessionId { get; set; } = string.Empty;
    [Id(1)] public string Body { get; set; } = string.Empty;
}
