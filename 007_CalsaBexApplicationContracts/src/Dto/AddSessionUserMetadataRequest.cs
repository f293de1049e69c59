using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class AddSessionUserMetadataRequest
{
    [Id(0)] public string SessionId { get; set; } = string.Empty;
    [Id(1)] public List<string> Entries { get; set; } = [];
}
