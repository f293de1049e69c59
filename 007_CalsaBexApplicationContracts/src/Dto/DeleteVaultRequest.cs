using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DeleteVaultRequest
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public List<string> DeleteLocalFiles { get; set; } = [];
}
