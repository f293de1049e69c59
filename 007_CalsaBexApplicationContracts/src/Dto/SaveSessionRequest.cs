using System;
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SaveSessionRequest
{
    [Id(0)] public string SessionId { get; set; } = string.Empty;
    [Id(1)] public string Body { get; set; } = string.Empty;
    [Id(2)] public List<string> Entries { get; set; } = [];
    [Id(3)] public bool HasType { get; set; }
    [Id(4)] public string Type { get; set; } = string.Empty;
    [Id(5)] public bool HasActiveOnly { get; set; }
    [Id(6)] public bool ActiveOnly { get; set; }
    [Id(7)] public bool HasIncludeArchived { get; set; }
    [Id(8)] public bool IncludeArchived { get; set; }
    [Id(9)] public bool HasProjectId { get; set; }
    [Id(10)] public string ProjectId { get; set; } = string.Empty;
    [Id(11)] public List<Guid>? ProjectIds { get; set; } = [];
    [Id(12)] public string UserMetadata { get; set; } = string.Empty;
    [Id(13)] public List<string> DeleteFiles { get; set; } = [];
}
