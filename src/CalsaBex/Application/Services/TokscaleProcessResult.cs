namespace CalsaBex.Application.Services;

/// <summary>
/// Outcome of a single Tokscale subprocess run.
/// </summary>
public sealed record TokscaleProcessResult(
    TokscaleProcessOutcome Outcome,
    int? ExitCode,
    string StandardOutput);
