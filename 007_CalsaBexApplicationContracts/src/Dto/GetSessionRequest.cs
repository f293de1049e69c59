using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GetSessionRequest
{
    [Id(0)] public string SessionId { get; set; } = string.Empty;
}
