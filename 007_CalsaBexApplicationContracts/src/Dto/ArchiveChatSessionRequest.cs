using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ArchiveChatSessionRequest
{
    [Id(0)] public string SessionId { get; set; } = string.Empty;
}
