using System;
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class AddSessionUserMetadataRequest
{
    [Id(0)] public string SessionId { get; set; } = string.Empty;
    [Id(1)] public List<string> Entries { get; set; } = [];
    [Id(2)] public bool HasType { get; set; }
    [Id(3)] public string Type { get; set; } = string.Empty;
    [Id(4)] public bool HasActiveOnly { get; set; }
    [Id(5)] public bool ActiveOnly { get; set; }
    [Id(6)] public bool HasIncludeArchived { get; set; }
    [Id(7)] public bool IncludeArchived { get; set; }
    [Id(8)] public bool HasProjectId { get; set; }
    [Id(9)] public string ProjectId { get; set; } = string.Empty;
    [Id(10)] public List<Guid>? ProjectIds { get; set; } = [];
    [Id(11)] public string UserMetadata { get; set; } = string.Empty;
    [Id(12)] public List<string> DeleteFiles { get; set; } = [];
    [Id(13)] public string Body { get; set; } = string.Empty;
}
