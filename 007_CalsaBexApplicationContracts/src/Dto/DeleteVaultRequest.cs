using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DeleteVaultRequest
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public List<string> DeleteLocalFiles { get; set; } = [];
    [Id(2)] public bool HasPath { get; set; }
    [Id(3)] public string Path { get; set; } = string.Empty;
    [Id(4)] public bool HasCurrentInterfaceLanguage { get; set; }
    [Id(5)] public string CurrentInterfaceLanguage { get; set; } = string.Empty;
}
