using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateVaultRequest
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Body { get; set; } = string.Empty;
    [Id(2)] public List<string> DeleteLocalFiles { get; set; } = [];
    [Id(3)] public bool HasPath { get; set; }
    [Id(4)] public string Path { get; set; } = string.Empty;
    [Id(5)] public bool HasCurrentInterfaceLanguage { get; set; }
    [Id(6)] public string CurrentInterfaceLanguage { get; set; } = string.Empty;
}
