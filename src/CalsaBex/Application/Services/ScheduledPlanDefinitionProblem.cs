namespace CalsaBex.Application.Services;

/// <summary>
/// Describes a scheduled plan definition file that could not be read.
/// </summary>
public sealed record ScheduledPlanDefinitionProblem(string FilePath, string Message);
