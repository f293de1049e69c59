namespace CalsaBex.Application.Services;

/// <summary>
/// Outcome of a plan preflight: whether the run goes ahead, why not (a short reason code), the
/// command's exit code when it ran, and its output.
/// </summary>
public sealed record PlanPreflightResult(bool Passed, string? Reason, int? ExitCode, string Output);
