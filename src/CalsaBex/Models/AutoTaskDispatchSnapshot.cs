/*
 * Immutable record carrying a status string plus optional timestamp, error, prompt, project and
 * directory values.
 */
namespace CalsaBex.Models;

public sealed record AutoTaskDispatchSnapshot
{
    /// <summary>
    /// Must be set in the object initializer, while every other property may be left null.
    /// </summary>
    public required string Status { get; init; }

    public DateTime? UpdatedAtUtc { get; init; }

    public string? Error { get; init; }

    public string? PromptId { get; init; }

    public string? ProjectId { get; init; }

    public string? ProjectName { get; init; }

    public string? ProjectPath { get; init; }

    public string? RepositoryPath { get; init; }

    public string? WorkingDirectory { get; init; }
}
