/*
 * Declares two Orleans-serializable message types: one carrying initial message content plus
 * optional hero, prompt, path, delay and project fields, one naming a project.
 */
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans keys each field by its Id number, so numbers must stay unique and unchanged once data is
/// exchanged.
/// </summary>
[GenerateSerializer]
public sealed class CalreroTaskInitialMessageCommand
{
    [Id(0)] public SessionId SessionId { get; init; }
    [Id(1)] public string Content { get; init; } = string.Empty;
    [Id(2)] public string? HeroId { get; init; }
    [Id(4)] public string? PromptId { get; init; }
    [Id(5)] public string? RepositoryPath { get; init; }
    [Id(6)] public string? WorkingDirectory { get; init; }
    [Id(7)] public int? DispatchDelayMilliseconds { get; init; }
    [Id(8)] public string? ProjectId { get; init; }
    [Id(9)] public string? ProjectName { get; init; }
    [Id(10)] public string? ProjectPath { get; init; }
    [Id(11)] public string? ImageRefsJson { get; init; }
}

[GenerateSerializer]
public sealed class CalreroTaskProjectReference
{
    [Id(0)] public ProjectId ProjectId { get; init; }
    /// <summary>
    /// Defaults to empty rather than null, so readers always get a non-null name.
    /// </summary>
    [Id(1)] public string ProjectName { get; init; } = "";
    [Id(2)] public string? ProjectPath { get; init; }
}
