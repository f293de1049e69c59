/*
 * Serializable report of one achievement-relevant action by a viewer. It carries the UTC time, a
 * dedupe key, metadata and the project, an optional repository and the session.
 */
using System;
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class AchievementEventRequestDto
{
    [Id(0)] public string ViewerId { get; set; } = string.Empty;
    [Id(1)] public string SourceAction { get; set; } = string.Empty;
    [Id(2)] public DateTime OccurredAtUtc { get; set; }
    [Id(3)] public string SourceDedupeKey { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty dictionary with case-sensitive keys.
    /// </summary>
    [Id(4)] public Dictionary<string, string> Metadata { get; set; } = new();
    [Id(5)] public string ProjectId { get; set; } = string.Empty;
    [Id(6)] public string? RepositoryId { get; set; }
    [Id(7)] public string SessionId { get; set; } = string.Empty;
}
