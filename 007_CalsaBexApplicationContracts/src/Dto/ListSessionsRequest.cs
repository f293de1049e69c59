using System;
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ListSessionsRequest
{
    [Id(0)] public bool HasType { get; set; }
    [Id(1)] public string Type { get; set; } = string.Empty;
    [Id(2)] public bool HasActiveOnly { get; set; }
    [Id(3)] public bool ActiveOnly { get; set; }
    [Id(4)] public bool HasIncludeArchived { get; set; }
    [Id(5)] public bool IncludeArchived { get; set; }
    [Id(6)] public bool HasProjectId { get; set; }
    [Id(7)] public string ProjectId { get; set; } = string.Empty;
    [Id(8)] public List<Guid>? ProjectIds { get; set; } = [];
    [Id(9)] public string UserMetadata { get; set; } = string.Empty;
}
